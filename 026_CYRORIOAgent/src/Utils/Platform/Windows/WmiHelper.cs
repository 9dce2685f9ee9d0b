using System.Management;
using System.Runtime.Versioning;

namespace CYRORIO.Utils.Platform.Windows
{
    [SupportedOSPlatform("windows")]
    public static class WmiHelper
    {
        public static WmiObject[] GetObjects(string query, string property, int max) => GetObjects(@"root\cimv2", query, property, max);

        /// <summary>Runs a WQL query and keeps the named property of at most <paramref name="max"/> objects.</summary>
        public static WmiObject[] GetObjects(string scope, string query, string property, int max)
        {
            using var searcher = new ManagementObjectSearcher(scope, query);
            using var results = searcher.Get();
            return results.Cast<ManagementBaseObject>().Take(max).Select(o =>
            {
                var item = new WmiObject();
                item.Properties.Add(new WmiProperty { Name = property, Value = o[property] });
                return item;
            }).ToArray();
        }
    }
}
