using System;
using CYRORIO.Control.Models;
using System.Security.Cryptography;
using System.Text;

#nullable disable

namespace CYRORIO.Agent.Helpers
{
    internal class CyrorioMD5Helper
    {
        public static string CalculateTaskHash(GroupTaskDescriptor groupTaskDescriptor)
        {
            if (groupTaskDescriptor is null)
            {
                return string.Empty;
            }

            string tempHashString = $"{groupTaskDescriptor.GroupTaskGuid}:{groupTaskDescriptor.PluginCommandId}:{groupTaskDescriptor.Parameters}";

            string result;

            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                // ASCII encoding turns any non-ASCII character in the parameters into '?', so two
                // tasks differing only there get the same hash.
                byte[] inputBytes = Encoding.ASCII.GetBytes(tempHashString);
                // Produces 32 uppercase hex characters from the 16-byte digest.
                result = Convert.ToHexString(md5.ComputeHash(inputBytes));
            }

            return result;
        }
    }
}
