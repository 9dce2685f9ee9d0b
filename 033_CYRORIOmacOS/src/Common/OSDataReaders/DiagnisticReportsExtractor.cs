/*
 * Turns macOS diagnostic report text into readable output and gathers report files into one
 * folder. DiagnisticReportsExtractor works in one of two modes. It either splits a report into its
 * first brace-delimited header and the body after it, or walks the text character by character to
 * build an Item tree. For the tree it tracks its position in CurrentItem and keeps value-parsing
 * state in fields that persist across ExtractItems calls. DiagnosticReportsReader collects .ips
 * and .crash files from system and per-user report folders, prunes and refills the crash reports
 * folder, and lists that folder into ResultFiles ordered by creation time.
 */
using System.Text;

namespace CYRORIO.macOS.Common.OSDataReaders
{
    public class DiagnisticReportsExtractor
    {
        public const char BlockBegin = '{';
        public const char BlockEnd = '}';
        public const char ArrayBegin = '[';
        public const char ArrayEnd = ']';
        public const char Quote = '\"';
        public const char ValueDataBegin = ':';
        public const char NextItemSign = ',';
        public const char Space = ' ';

        /// <summary>
        /// True while the characters after a colon are being collected as a value. These four
        /// fields persist between ExtractItems calls, so a fresh parse needs a new instance.
        /// </summary>
        bool DataParsing = false;
        /// <summary>
        /// Nesting depth within the current value. Quotes, braces and brackets raise and lower it,
        /// and a quoted or bracketed value ends when it returns to zero. It drops below zero when a
        /// closing brace or bracket arrives before anything has been collected.
        /// </summary>
        int DataParsingCount = 0;
        /// <summary>
        /// Flips on each quote inside a value: true means the next quote opens a string, false
        /// means it closes one.
        /// </summary>
        bool DataParsingPositive = true;
        StringBuilder DataParsingString = new StringBuilder();

        public DiagnisticReportsExtractor() { }
        public string Result { get; set; }
        /// <summary>
        /// With base true, Result receives the header-and-details text. Otherwise the text is
        /// parsed into the Item tree reachable through CurrentItem, and Result is left unchanged.
        /// </summary>
        public void Extract(string file, bool @base = true)
        {
            string data = File.ReadAllText(file);
            if (@base)
                Result = ExtractHeaderAndText(data, file);
            else
                ExtractItems(data);
        }

        /// <summary>
        /// Everything before the first closing brace is the header: its braces and quotes are
        /// dropped and it is split on commas, one field per line under HEADER:. Example:
        /// {"app":"x","v":"1"} gives the lines " app : x " and " v : 1 ". The body follows under
        /// DETAILS: unchanged. With no closing brace, almost the whole text becomes header and the
        /// details are empty.
        /// </summary>
        private string ExtractHeaderAndText(string raw, string file)
        {
            StringBuilder tmp = new StringBuilder();
            StringBuilder body = new StringBuilder();
            var ch = raw.ToCharArray(); int i = 0;
            for (; i < ch.Length - 1; i++)
            {
                char c = ch[i];
                if (c != '}')
                    tmp.Append(c);
                else
                    break;
            }
            // Steps past the closing brace so it lands in neither part.
            i++;
            for (; i < ch.Length - 1; i++)
            {
                char c = ch[i];
                body.Append(c);
            }
            var headerdata = tmp.ToString().Trim('{').Replace('\"', ' ').Split(',');

            tmp.Clear();
            tmp.AppendLine($"HEADER:");
            tmp.AppendLine();

            foreach (var item in headerdata)
            {
                tmp.AppendLine(item);
            }
            tmp.AppendLine();

            tmp.AppendLine($"DETAILS:");
            tmp.AppendLine();

            return $"{tmp}{body}";
        }

        public Item CurrentItem { get; set; }

        /// <summary>
        /// Builds the tree in one pass. { and [ open a block or array child under CurrentItem. A
        /// quote inside a block opens a value item that collects the key, a colon switches to value
        /// collection, and closing marks move CurrentItem back to the parent. Example: for
        /// {"a":"x"} the root block gets one value child whose Data reads a : "x", and CurrentItem
        /// is back at the root when the loop ends. The return value is wherever CurrentItem stands.
        /// </summary>
        public Item ExtractItems(string str)
        {
            var chars = str.ToCharArray();
            for (int i = 0; i < chars.Length - 1; i++)
            {
                var ch = chars[i];
                // Text before the first brace or bracket has no item to attach to and is skipped.
                if (CurrentItem == null && ch != BlockBegin && ch != ArrayBegin)
                    continue;

                if (DataParsing)
                {
                    // Spaces before the value are skipped. A bare value such as 5 or true has no
                    // quote or bracket to count, so it ends before the next comma or closing
                    // bracket, which is then read again as structure.
                    if (ch == Space && DataParsingString.Length == 0)
                        continue;
                    if (DataParsingCount == 0 && DataParsingString.Length > 0 && (ch == NextItemSign || ch == BlockEnd || ch == ArrayEnd))
                    {
                        // For "n": 5 the key item's Data becomes n : 5, and the item is closed
                        // before the comma is replayed.
                        CurrentItem.Data.Append($" : {DataParsingString}");
                        DataParsing = false;
                        CloseItem(false);
                        i--;
                        continue;
                    }
                    switch (ch)
                    {
                        // Braces, brackets and quotes share one counter. The value {"k":[1]} moves
                        // it 1, 2, 1, 2, 1, 0 and ends at its final brace.
                        case BlockBegin:
                            DataParsingCount++;
                            break;
                        case BlockEnd:
                            DataParsingCount--;
                            break;
                        case '[':
                            DataParsingCount++;
                            break;
                        case ']':
                            DataParsingCount--;
                            break;
                        case '\"': // Value
                            if (DataParsingPositive)
                            {
                                DataParsingCount++;
                                DataParsingPositive = false;
                            }
                            else
                            {
                                DataParsingCount--;
                                DataParsingPositive = true;
                            }

                            break;

                    }
                    DataParsingString.Append(ch);
                    // A quoted or bracketed value ends when its closing quote or bracket brings the
                    // depth back to zero.
                    if (DataParsingCount <= 0 && (ch == BlockEnd || ch == ArrayEnd || ch == Quote))
                    {
                        // The value item stayed current after its key's closing quote, so closing
                        // it here moves CurrentItem back to the enclosing block.
                        CurrentItem.Data.Append($" : {DataParsingString}");
                        DataParsing = false;
                        CloseItem(false);
                    }
                }
                else
                {
                    // A negative count means the value just ended on a closing brace or bracket it
                    // had not opened. That character is read again here as structure, so it also
                    // closes its own block or array.
                    if (DataParsingCount < 0)
                    {
                        DataParsingCount = 0;
                        i--;
                        ch = chars[i];
                    }

                    switch (ch)
                    {
                        case BlockBegin:
                            BlockBegin_();
                            break;
                        case BlockEnd:
                            BlockEnd_();
                            break;
                        case ArrayBegin:
                            ArrayBegin_();
                            break;
                        case ArrayEnd:
                            ArrayEnd_();
                            break;
                        case Quote:
                            Quote_();
                            break;
                        // Starts a new value with an empty buffer and zero depth; the colon itself
                        // is not stored.
                        case ValueDataBegin:
                            DataParsing = true;
                            DataParsingString.Clear();
                            DataParsingCount = 0;
                            break;
                        case NextItemSign:
                            NextItemSign_();
                            break;
                        case Space:
                            Space_();
                            break;
                        default:
                            Default_(ch);
                            break;
                    }
                }
            }
            return CurrentItem;
        }

        private void BlockBegin_()
        {
            NewItem(ItemType.IsBlock);
        }
        private void BlockEnd_()
        {
            CloseItem(false);
        }
        private void ArrayBegin_()
        {
            NewItem(ItemType.IsArray);
        }
        private void ArrayEnd_()
        {
            CloseItem(false);
        }
        /// <summary>
        /// A quote either ends the key of the open value item, keeping that item current so the
        /// following colon attaches its value to it, or, inside a block, starts a new value item.
        /// Quotes directly inside an array change nothing here.
        /// </summary>
        private void Quote_()
        {
            if (CurrentItem.ItemType == ItemType.IsValue && CurrentItem.IsOpen)
                CloseItem(true);
            else if (CurrentItem.ItemType == ItemType.IsBlock)
                NewItem(ItemType.IsValue);
        }
        private void NextItemSign_()
        {

        }
        private void Space_()
        {
            Default_(' ');
        }
        /// <summary>
        /// Only value items store text, so characters that sit directly in blocks or arrays are
        /// dropped.
        /// </summary>
        private void Default_(char ch)
        {
            if (CurrentItem.ItemType == ItemType.IsValue)
                CurrentItem.Data.Append(ch);
        }

        /// <summary>
        /// The first item becomes the root; every later one is added as a child of the current item
        /// and takes its place.
        /// </summary>
        private void NewItem(ItemType itemType)
        {
            if (CurrentItem == null)
                CurrentItem = new Item();
            else
            {
                Item tmp = new Item();
                CurrentItem.Childs.Add(tmp);
                tmp.Parent = CurrentItem;
                CurrentItem = tmp;
            }
            CurrentItem.ItemType = itemType;
            CurrentItem.IsOpen = true;
        }

        /// <summary>
        /// With valuesWaiting true the item is only marked closed and stays current. With false,
        /// CurrentItem also moves to the parent, except at the root, which stays current.
        /// </summary>
        private void CloseItem(bool valuesWaiting)
        {
            CurrentItem.IsOpen = false;
            if (!valuesWaiting)
                if (CurrentItem.Parent != null)
                    CurrentItem = CurrentItem.Parent;

        }
    }

    public class Item
    {
        public Item() { }

        public Item Parent { get; set; }
        /// <summary>
        /// Counts ancestors: the root gives 0, a child of the root gives 1.
        /// </summary>
        public int Deep()
        {
            int res = 0;
            var item = Parent;
            while (item != null)
            {
                res++;
                item = item.Parent;
            }
            return res;
        }
        public ItemType ItemType { get; set; }
        public StringBuilder Data { get; set; } = new StringBuilder();
        public bool IsOpen { get; set; }
        public List<Item> Childs { get; set; } = new List<Item>();
    }

    public class DiagnosticReportsReader
    {
        /// <summary>
        /// /Library/Logs/DiagnosticReports
        /// </summary>
        public string SystemDiagnosticReports { get; set; } = "/Library/Logs/DiagnosticReports";

        /// <summary>
        /// Maximum age, measured by creation time, for files kept in the crash reports folder; the
        /// default is 180 days.
        /// </summary>
        public TimeSpan DepositoryDeep { get; set; } = new TimeSpan(180, 0, 0, 0);

        public List<string> ScanPaths { get; set; } = new List<string>();
        public List<string> ScanFiles { get; set; } = new List<string>();
        /// <summary>
        /// Keyed by creation time, so enumeration runs oldest first. A second file with the same
        /// creation time makes Add throw, which is reported through Error and leaves that file out.
        /// </summary>
        public SortedDictionary<DateTime, string> ResultFiles { get; set; } = new SortedDictionary<DateTime, string>();

        public Action<Exception>? ErrorEvent { get; set; }
        /// <summary>
        /// Hands exceptions to ErrorEvent; with no handler they are dropped and the scan carries
        /// on.
        /// </summary>
        public void Error(Exception ex)
        {
            ErrorEvent?.Invoke(ex);
        }

        public DiagnosticReportsReader() { }

        /// <summary>
        /// Lists only the crash reports folder; ResultFiles is rebuilt from it on every call.
        /// </summary>
        public void ScanOnlyCrashReportsDir()
        {
            try
            {
                ScanFiles.Clear();
                ResultFiles.Clear();
                try
                {
                    // If listing the folder fails, the loop below is skipped and ResultFiles stays
                    // empty.
                    ScanFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.ips"));
                    ScanFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.crash"));

                    foreach (var file in ScanFiles)
                    {
                        try
                        {
                            ResultFiles.Add(File.GetCreationTime(file), file);
                        }
                        catch (Exception ex) { Error(ex); }
                    }
                }
                catch (Exception ex) { Error(ex); }
            }
            catch (Exception ex) { Error(ex); }
        }
        /// <summary>
        /// Gathers .ips and .crash files from the system report folder, each user's
        /// Library/Logs/DiagnosticReports, and the direct subfolders of both. It then deletes
        /// crash-folder files older than DepositoryDeep, copies in each gathered file whose name is
        /// not already present, and lists the crash folder again. If the system folder or /Users
        /// cannot be listed, the outer catch reports it and the whole run stops.
        /// </summary>
        public void ScanAllSystemPaths()
        {
            try
            {
                ScanPaths.Add(SystemDiagnosticReports);
                ScanPaths.AddRange(Directory.GetDirectories(SystemDiagnosticReports));
                var user = "/Users";
                foreach (var item in Directory.GetDirectories(user))
                {
                    var userPath = System.IO.Path.Combine(item, "Library/Logs/DiagnosticReports");
                    if (Directory.Exists(userPath))
                        try
                        {
                            ScanPaths.Add(userPath);
                            ScanPaths.AddRange(Directory.GetDirectories(userPath));
                        }
                        catch (Exception ex) { Error(ex); }
                }

                foreach (var item in ScanPaths)
                {
                    try
                    {
                        ScanFiles.AddRange(Directory.GetFiles(item, "*.ips"));
                        ScanFiles.AddRange(Directory.GetFiles(item, "*.crash"));
                    }
                    catch (Exception ex) { Error(ex); }
                }


                //remove old files in Crash Reports folder
                var crFiles = new List<string>();
                crFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.ips"));
                crFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.crash"));
                var crWasChanged = false;
                foreach (var file in crFiles)
                {
                    try
                    {
                        // Example: with the default 180 days, a file created 181 days ago is
                        // deleted.
                        if (File.Exists(file) && DateTime.Now - File.GetCreationTime(file) > DepositoryDeep)
                        { File.Delete(file); crWasChanged = true; }
                    }
                    catch (Exception ex) { Error(ex); }
                }
                // Listing again after deletions stops deleted names from counting as present in
                // the copy step below.
                if (crWasChanged)
                {
                    crFiles = new List<string>();
                    crFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.ips"));
                    crFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.crash"));
                }

                //Copy new files from all paths to Crashe Reports folder 
                foreach (var file in ScanFiles)
                {
                    try
                    {
                        // Stays true, so the file is copied, only when no crash-folder file name
                        // contains this file's name, ignoring case.
                        var wasFound = true;
                        foreach (var crItem in crFiles)
                            try
                            {
                                // This tests containment, not equality, so report.ips also counts
                                // as present when old_report.ips exists.
                                if (Path.GetFileName(crItem).Contains(Path.GetFileName(file), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    wasFound = false;
                                    break;
                                }
                            }
                            catch (Exception ex) { Error(ex); }

                        var newFile = Path.Combine(Plugins.CommonDefines.CommonPaths.CrashReportsDir, Path.GetFileName(file));
                        if (wasFound)
                        {
                            File.WriteAllBytes(newFile, File.ReadAllBytes(file));
                            // Copying the source creation time gives the copy the original's age
                            // and its place in ResultFiles.
                            File.SetCreationTime(newFile, File.GetCreationTime(file));
                        }
                    }
                    catch (Exception ex) { Error(ex); }
                }

                ScanFiles.Clear();
                try
                {
                    ScanFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.ips"));
                    ScanFiles.AddRange(Directory.GetFiles(Plugins.CommonDefines.CommonPaths.CrashReportsDir, "*.crash"));
                }
                catch (Exception ex) { Error(ex); }

                foreach (var file in ScanFiles)
                {
                    try
                    {
                        ResultFiles.Add(File.GetCreationTime(file), file);
                    }
                    catch (Exception ex) { Error(ex); }
                }
                // Clears ScanFiles and ResultFiles and lists the crash folder again, so
                // ResultFiles ends up holding the folder's contents after the deletions and
                // copies.
                ScanOnlyCrashReportsDir();
            }
            catch (Exception ex) { Error(ex); }
        }
    }


    class PmsetReader
    {
        public PmsetReader()
        {

        }
    }

}
