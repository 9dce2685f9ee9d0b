/*
 * Returns a software source's path, file name, command and arguments as strings, together with a
 * Verified flag and the inherited error fields.
 */
namespace CYRORIO.Agent.Models
{
    public class GetSoftwareSourcePathDataResponseData: ErrorResponseData
    {
        public string Path { get; set; }
        public string FileName { get; set; }
        public string Command { get; set; }
        public string Arguments { get; set; }
        public bool Verified { get; set; }
    }
}
