/*
 * Defines a license reply holding only the Valid flag, false until set, with no error fields.
 */
using Newtonsoft.Json;

namespace CYRORIO.Agent.Models
{
    public class ComputerLicenseResponeData
    {
        public bool Valid { get; set; } = false;
        
    }
}
