/*
 * Fingerprints a group task descriptor as an uppercase hex SHA-256 string, or returns an empty
 * string when the descriptor is null.
 */
using CYRORIO.Control.Models;
using System.Security.Cryptography;
using System.Text;

namespace CYRORIO.Agent.ApplicationStartup
{
    internal class HashHelper
    {
        public static string GetHash(GroupTaskDescriptor? dataItem)
        {
            if (dataItem is not null)
            {
                // The three fields are joined with hyphens and hashed as ASCII, so any non-ASCII
                // character in Parameters becomes '?' before hashing.
                var data = $"{dataItem.GroupTaskGuid}-{dataItem.PluginCommandId}-{dataItem.Parameters}";
                using var sha256Hash = SHA256.Create();
                return Convert.ToHexString(sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(data)));
            }
            return string.Empty;
        }
    }
}
