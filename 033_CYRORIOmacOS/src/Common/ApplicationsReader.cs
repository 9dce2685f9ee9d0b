/*
 * Configures a reader that runs system_profiler for the applications data type in XML and maps
 * plist keys onto an ApplicationDescriptor. Each Add pairs a key with a setter that writes that
 * key's text value to the matching property of CurrentTResult, so properties whose key is absent
 * keep their empty-string default.
 */
using System;

namespace CYRORIO.macOS.Common
{
    public class ApplicationDescriptor
    {
        public string Name { get; set; } = string.Empty;
        public string LastModified { get; set; } = string.Empty;
        public string ObtainedFrom { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
    }
    public class ApplicationsReader : Reader<ApplicationDescriptor>
    {
        public ApplicationsReader(CYRORIO.Root.Common parent) : base(parent, "ApplicationsReader")
        {
            Init("system_profiler", "-xml SPApplicationsDataType", () =>
            {
                Begin()
                    .Add("_name", x => { CurrentTResult.Name = x; })
                    .Add("lastModified", x => { CurrentTResult.LastModified = x; })
                    .Add("obtained_from", x => { CurrentTResult.ObtainedFrom = x; })
                    .Add("path", x => { CurrentTResult.Path = x; })
                    .Add("version", x => { CurrentTResult.Version = x; });

            }, true);
        }
    }
}
