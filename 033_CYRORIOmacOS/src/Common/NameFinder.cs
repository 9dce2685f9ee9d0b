/*
 * Matches plist keys in system_profiler XML output line by line and passes each key's value to a
 * registered action. Find examines data[shift]: when that line holds <key>Name</key> for a
 * registered record, matched case-insensitively, and the next line holds a <string> or <integer>
 * value, the tags and tabs are stripped and the action receives the text. Each record fires once,
 * tracked by isFound, and NextRecordFound marks a completed item: in normal mode when an
 * already-found key appears again, in closing mode after an IsClosing record is handled. Nothing
 * in this class clears NextRecordFound or isFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;

namespace CYRORIO.macOS.Common
{
    public class NameFinder
    {
        public List<NameFinderRecord> Records { get; set; } = new List<NameFinderRecord>();
        public bool NextRecordFound { get; set; }
        public bool ClosingFindMode { get; private set; } = false;
        public NameFinder(bool closingFindModeOn = false)
        {
            ClosingFindMode = closingFindModeOn;
        }
        public void Add(string name, Action<string> action, NameFinderRecordType type = NameFinderRecordType.Undefined)
        {
            Records.Add(new NameFinderRecord() { Name = name, Action = action, Type = type });
        }
        public void Find(string[] data, int shift)
        {
            int cnt = 0;
            if (!ClosingFindMode)
            {
                foreach (var rd in Records)
                {
                    // The repeated key's line is not processed, so its value is not applied in
                    // this call.
                    if (data[shift].Contains("<key>" + rd.Name + "</key>", StringComparison.InvariantCultureIgnoreCase) && rd.isFound)
                    {
                        NextRecordFound = true;
                        return;
                    }
                }
            }

            foreach (var rd in Records)
            {
                bool curRecIsfound = false;
                // A key on the last line is ignored, since its value is read from data[shift + 1].
                if ((!rd.isFound) && shift + 1 < data.Length)
                {
                    if (data[shift].Contains("<key>" + rd.Name + "</key>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!ClosingFindMode)
                        {
                            // The record counts as found even when the value line holds neither
                            // <string> nor <integer>, so that key gets no value for the rest of
                            // the item.
                            rd.isFound = true;
                            curRecIsfound = true;
                        }
                        else
                        {
                            if (!rd.isFound)
                            {
                                rd.isFound = true;
                                curRecIsfound = true;
                            }
                        }
                    }
                }
                if (curRecIsfound)
                {
                    if (data[shift + 1].Contains("<string>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only the tags and tab characters are removed, so '\t\t<string>My
                        // App</string>' yields 'My App', but leading spaces would remain.
                        string vl = data[shift + 1].Replace("<string>", "").Replace("</string>", "").Replace("\t", "");
                        rd.Action?.Invoke(vl);
                        cnt++;
                    }
                    if (data[shift + 1].Contains("<integer>", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string vl = data[shift + 1].Replace("<integer>", "").Replace("</integer>", "").Replace("\t", "");
                        rd.Action?.Invoke(vl);
                        cnt++;
                    }

                    // Only IsClosing is tested here; other record types have no effect.
                    if (ClosingFindMode && rd.Type == NameFinderRecordType.IsClosing)
                    {
                        NextRecordFound = true;
                        return;
                    }
                }
            }
        }
    }
    public class NameFinderRecord
    {
        public string Name { get; set; }
        public Action<string> Action { get; set; }
        public bool isFound { get; set; }
        public NameFinderRecordType Type { get; set; }
    }
}
