/*
 * Declares two exception types: one signalling that administrator rights are required, and one for
 * upload failures that can carry a file name.
 */
namespace CYRORIO.Agent.Exceptions
{
    public class RequireAdministratorException : Exception
    {
        public RequireAdministratorException() { }

        public RequireAdministratorException(string message) : base(message) { }

        public RequireAdministratorException(string message, Exception innerException) : base(message, innerException) { }
    }

    internal class UploadFileException : Exception
    {
        /// <summary>
        /// No constructor assigns this, so it stays null unless the thrower sets it.
        /// </summary>
        public string? FileName { get; set; }

        public UploadFileException() { }

        public UploadFileException(string message) : base(message) { }

        public UploadFileException(string message, Exception innerException) : base(message, innerException) { }
    }
}
