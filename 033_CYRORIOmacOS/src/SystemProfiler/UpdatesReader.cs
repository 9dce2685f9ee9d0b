/*
 * Lists installed and available macOS software updates by running the softwareupdate tool and
 * parsing its text output line by line. GetInstalled reads the history, skips its first two lines
 * and tries to split each line into a name and an install date. GetAvailable keeps the lines of
 * the pending-update list that contain an asterisk. Both build results in a local list rather than
 * the base Results, log per-line errors and carry on, and return an empty array when nothing is
 * found.
 */
using CYRORIO.macOS.Common;
using CYRORIO.macOS.Tools;
using CYRORIO.Root;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Cyrorio.macOS.SystemProfiler
{
    public class UpdateDescriptor
    {
        public UpdateDescriptor()
        {
        }
        public string Name { get; set; }
        public DateTime InstalledOn { get; set; }
    }
    public class UpdatesReader : Reader<UpdateDescriptor>
    {
        public UpdatesReader(CYRORIO.Root.Common parent) : base(parent, "UpdatesReader")
        {
        }

        public UpdateDescriptor[] GetInstalled()
        {
            List<UpdateDescriptor> results = new List<UpdateDescriptor>();
            try
            {
                RawData = new ProcessExecutor(this).Start("softwareupdate", "--history");
                RawDataSaveIfAllowed();
                RawDataAsArray = RawData.Split("\n");
                int i = 0;
                foreach (string str in RawDataAsArray)
                {
                    try
                    {
                        if (i > 1)
                        {
                            Regex regexPattern = new Regex(@"\t+");
                            string Name = regexPattern.Replace(str, " ");
                            Regex regex = new Regex(@"\s+");
                            Name = regex.Replace(str, " ");
                            HashSet<string> hash = new HashSet<string>();
                            // Drops repeated number tokens after their first occurrence, compared
                            // case-insensitively. Because '.' matches any character, runs such as
                            // 2.0 or 10:30 all count, so 'Tool 2.0 2.0' becomes 'Tool 2.0 '.
                            Name = Regex.Replace(Name, @"\d+.\d+", me =>
                            {
                                return hash.Add(me.Value.ToUpperInvariant()) ? me.Value : string.Empty;
                            });
                            if (Name != null)
                            {
                                UpdateDescriptor ud = new UpdateDescriptor();
                                ud.Name = Name;
                                try
                                {
                                    string trimmed = Name.Trim();
                                    string[] parts = trimmed.Split(new char[]
                                    {
                                        ' ',
                                        ','
                                    }, StringSplitOptions.RemoveEmptyEntries);
                                    // Lines with fewer than three tokens keep the collapsed line
                                    // as Name and a default InstalledOn.
                                    if (parts.Length >= 3)
                                    {
                                        string lastPart = parts[parts.Length - 1];
                                        string dateText = parts[parts.Length - 2];
                                        // The date is normally the second-to-last token, before a
                                        // time containing ':'. If the last token has no colon, it
                                        // is taken as the date instead. Only that token is parsed,
                                        // so InstalledOn does not keep the time of day.
                                        if (!lastPart.Contains(':'))
                                        {
                                            dateText = lastPart;
                                        }
                                        // DateTime.Parse uses the current culture. A token it
                                        // rejects throws, the exception is swallowed below, and
                                        // Name stays the full collapsed line with a default
                                        // InstalledOn.
                                        DateTime installedOn = DateTime.Parse(dateText);
                                        // The name is the text before the first occurrence of the
                                        // date token, so tokens 'Tool', '2.0', date and time give
                                        // 'Tool 2.0'.
                                        string name = trimmed.Substring(0, trimmed.IndexOf(dateText)).Trim();
                                        ud.Name = name;
                                        ud.InstalledOn = installedOn;
                                    }
                                }
                                catch
                                {
                                }
                                results.Add(ud);
                            }
                        }
                        i++;
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return results.ToArray();
        }

        public UpdateDescriptor[] GetAvailable()
        {
            List<UpdateDescriptor> results = new List<UpdateDescriptor>();
            try
            {
                string raw = new ProcessExecutor(this) { OnDebugOutsLog = true }.Start("softwareupdate", "-l");
                if (!raw.Contains("*"))
                {
                    return new UpdateDescriptor[0];
                }
                string[] array = raw.Split("\n");
                foreach (string str in array)
                {
                    try
                    {
                        if (str.Contains("*"))
                        {
                            UpdateDescriptor ud = new UpdateDescriptor();
                            // Each line containing '*' becomes one entry: asterisks become spaces
                            // and the 'Label:' prefix is removed, so '* Label: Tool-2.0' gives
                            // 'Tool-2.0'. InstalledOn stays at its default.
                            ud.Name = str.Replace('*', ' ').Trim();
                            Regex regexPattern2 = new Regex(@"Label:");
                            ud.Name = regexPattern2.Replace(ud.Name, "").Trim();
                            results.Add(ud);
                        }
                    }
                    catch (Exception ex)
                    {
                        Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex);
            }
            return results.ToArray();
        }
    }
}
