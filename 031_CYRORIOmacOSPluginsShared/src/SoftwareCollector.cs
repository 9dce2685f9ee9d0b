/*
 * Reads the installed applications and turns them into SoftwareInfo entries with a cleaned vendor
 * name. It repeats the read until two successive non-empty reads return the same count, and uses
 * only that last read. A lock keeps concurrent calls from reading at the same time.
 */
using CYRORIO.macOS.Common;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYRORIO.macOS.Plugins.Shared
{
    public class SoftwareCollector : CYRORIO.Root.Common
    {
        private object _Lock = new object();

        public SoftwareCollector(CYRORIO.Root.Common common) : base(common)
        {
        }

        public string LastRawData { get; set; }

        public SoftwareInfo[] GetInfo()
        {
            Information("GET INFO START...", false);
            lock (_Lock)
            {
                List<SoftwareInfo> result = new List<SoftwareInfo>();
                try
                {
                    // Starting at 0 means the first non-empty read is only remembered; with counts
                    // 120, 121, 121 the third read is used, and if no two successive non-empty
                    // counts match within five tries, the result is empty.
                    int? lastApplicationCount = 0;
                    ApplicationsReader reader = new ApplicationsReader(this);
                    for (int i = 0; i < 5; i++)
                    {
                        ApplicationDescriptor[] appsRead = reader.Read();
                        int? applicationCount = appsRead?.Length;
                        // A null or empty read is ignored and does not reset the remembered count.
                        if (applicationCount>0)
                        {
                            if (lastApplicationCount != applicationCount) lastApplicationCount = applicationCount;
                            else
                            {
                                foreach (ApplicationDescriptor currentAppRead in appsRead)
                                {
                                    if (!string.IsNullOrEmpty(currentAppRead?.Name))
                                    {
                                        SoftwareInfo currentApp = new SoftwareInfo();
                                        currentApp.Name = currentAppRead.Name;
                                        currentApp.Version = currentAppRead.Version;
                                        try
                                        {
                                            // \W+ removes every non-word character, so "a b-c"
                                            // becomes "abc" while underscores stay; a null
                                            // ObtainedFrom makes Regex.Replace throw, leaving
                                            // Vendor unset, but the app is still added.
                                            currentApp.Vendor = Regex.Replace(currentAppRead.ObtainedFrom, @"\W+", "", RegexOptions.IgnoreCase);
                                            if (currentApp.Vendor.Equals("unknown", StringComparison.InvariantCultureIgnoreCase) || currentApp.Vendor.Equals("identified_developer", StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                // These two markers are compared after cleaning and
                                                // turned into an empty vendor.
                                                currentApp.Vendor = string.Empty;
                                            }

                                        }
                                        catch (Exception E)
                                        {
                                            Information("Vendor converting error: " + E.Message, true);
                                        }
                                        result.Add(currentApp);
                                    }
                                }
                                // Stops retrying as soon as one stable read has been converted.
                                break;
                            }
                        }
                    }
                    Information($"Results count {result?.Count}", false);
                }
                catch (Exception E)
                {
                    Error(E);
                }
                Information("GET INFO ...DONE", false);
                // Returns whatever was gathered, which is an empty array when reading failed or
                // never stabilised.
                return result.ToArray();
            }
        }
    }
}
