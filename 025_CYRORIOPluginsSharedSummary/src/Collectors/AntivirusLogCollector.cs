/*
 * Turns new antivirus event-log entries into one AntivirusActivity alert for the summary. Build
 * reads the events that follow a bookmark kept in CommonPaths.AVAlertLogFile and maps each entry's
 * properties onto an Event. It keeps at most ten events, wraps them in an AlertAntivirusActivity
 * copied into a SummaryAlertInfo, and saves the advanced bookmark. The alert and its id are held
 * in static properties shared by all instances, and one static lock serialises Build. While
 * LastAlert is set, every call returns that same object without reading the log. A separate
 * instance lock guards bookmark file reads and writes.
 */
namespace CYRORIO.Plugins.Shared.Summary.Collectors ;

using System ;
using System.Collections.Generic ;
using System.Globalization ;
using System.IO ;
using System.Linq ;
using System.Text.RegularExpressions ;

using CYRORIO.Alert.Models ;
using CYRORIO.Alert.Models.Data ;
using CYRORIO.Plugins.CommonDefines ;
using CYRORIO.Plugins.Shared.Antivirus ;
using CYRORIO.Root ;
using CYRORIO.Stat.Models.Entities ;

public class AntivirusLogCollector : Common
{
    public AntivirusLogCollector(Common parent) : base(parent) { }

    /// <summary>
    /// Returns the text of the first regex match in input, or null when nothing matches; a new
    /// Regex is built on every call.
    /// </summary>
    public string FirstMatch(String input, string pattern)
    {
        var r = new Regex(pattern);
        var m = r.Matches(input);

        if (m.Count > 0)
        {
            return m.First().Value;
        }

        return null;
    }

    /// <summary>
    /// Build replaces this value through LoadBookmark before any read, so there a null means the
    /// file was missing or unreadable.
    /// </summary>
    public LogEntryBookmark Bookmark { get; set; } = LogEntryBookmark.FromString(string.Empty);

    public static string LastAlertGUID { get; set; }
    public static SummaryAlertInfo LastAlert { get; set; }
    public static object LastAlertLocker { get; set; } = new();

    private readonly object _LoadSaveLocker = new();

    public SummaryAlertInfo Build()
    {
        lock (LastAlertLocker)
        {
            if (LastAlert != null) return LastAlert;

            List<Event> Events = new() ;

            LoadBookmark();

            // No stored bookmark, as on a first run or after a read failure. The whole log is
            // walked only to move the bookmark to the newest entry, which is then saved, and null
            // is returned, so older events never raise an alert.
            if (Bookmark == null)
            {
                //To avoid very first double event scanning
                Bookmark = LogEntryBookmark.FromString(string.Empty);

                //Reading event log for very first time and skipping events
                foreach (var entry in EventLogScanner.ReadEvents(Bookmark))
                    Bookmark = entry.Bookmark;

                SaveBookmark();
                return null;
            }

            foreach (var entry in EventLogScanner.ReadEvents(Bookmark))
                try
                {
                    // The type is the AntivirusLogEventID name of the entry id, lower-cased with
                    // underscores turned into spaces and then title-cased; for example, a name
                    // SOME_NAME becomes "Some Name". An id with no enum name makes GetName return
                    // null, so the entry lands in the catch below and is left out.
                    Event e = new() { Type = System.Enum.GetName(typeof(AntivirusLogEventID), entry.Id).ToLower().Replace("_", " "), DateTime = entry.TimeCreated.Value };
                    e.Type = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(e.Type) ;

                    // Message keeps the first line of the entry text up to its last non-blank
                    // character, because "." stops at a newline. ThreatLink is the first "https"
                    // run, up to the next whitespace.
                    e.Message = PercentSignFilter(FirstMatch(entry.Message, ".+[^\\s\\n]+"));
                    e.ThreatLink = PercentSignFilter(FirstMatch(entry.Message, "https[^\\s\\n]+"));

                    if (entry.Properties.Keys.Contains("Threat Name"))
                        e.ThreatName = PercentSignFilter(entry.Properties["Threat Name"]);

                    if (entry.Properties.Keys.Contains("Category Name"))
                        e.CategoryName = PercentSignFilter(entry.Properties["Category Name"]);

                    if (entry.Properties.Keys.Contains("Source Name"))
                        e.SourceName = PercentSignFilter(entry.Properties["Source Name"]);

                    if (entry.Properties.Keys.Contains("Process Name"))
                        e.ProcessName = PercentSignFilter(entry.Properties["Process Name"]);

                    if (entry.Properties.Keys.Contains("Path"))
                    {
                        var pathdata = entry.Properties["Path"];

                        if (pathdata != null)
                        {
                            // Path data is split into "file:" and "process:" tokens that end at
                            // ";", "|" or ",". For example, "file:_C:\x\b.exe;process:_app.exe"
                            // gives Path "C:\x\b.exe", ProcessName "app.exe" and ObjectName
                            // "b.exe". Without a file token the whole text becomes the path.
                            e.Path = FirstMatch(pathdata, @"file:[^;|,]+");

                            if (e.Path != null)
                            {
                                e.Path = e.Path.Replace("file:_", "");
                                e.Path = e.Path.Replace("file:", "");
                            }
                            else e.Path = pathdata;

                            // This overwrites any Process Name taken above, and leaves it null
                            // when there is no process token.
                            e.ProcessName = FirstMatch(pathdata, @"process:[^;|,]+");

                            if (e.ProcessName != null)
                            {
                                e.ProcessName = e.ProcessName.Replace("process:_", "");
                                e.ProcessName = e.ProcessName.Replace("process:", "");
                            }

                            if (e.Path != null)
                                e.ObjectName = Path.GetFileName(e.Path);

                            // When the path yields no file name, a token such as "pid:42" names
                            // the object instead.
                            if (string.IsNullOrEmpty(e.ObjectName))
                                e.ObjectName = FirstMatch(pathdata, @"pid:\d+");
                        }
                    }

                    e.Path = PercentSignFilter(e.Path);
                    e.ProcessName = PercentSignFilter(e.ProcessName);
                    e.ObjectName = PercentSignFilter(e.ObjectName);

                    // Action Name is used only when Action ID is present and is not "9". A
                    // non-empty Cleaning Action below replaces it in every case.
                    if (entry.Properties.Keys.Contains("Action ID") && "9" != entry.Properties["Action ID"].Trim())
                    {
                        if (entry.Properties.Keys.Contains("Action Name"))
                            e.ActionName = PercentSignFilter(entry.Properties["Action Name"]);
                    }

                    if (entry.Properties.Keys.Contains("Cleaning Action"))
                    {
                        var x = PercentSignFilter(entry.Properties["Cleaning Action"]);
                        if (!string.IsNullOrEmpty(x)) e.ActionName = x;
                    }

                    string actionStatus = null;

                    if (entry.Properties.Keys.Contains("Status"))
                        if (PercentSignFilter(entry.Properties["Status"]) is var s && s != null)
                            actionStatus = s;

                    Information("ACTION STATUS " + actionStatus);

                    // ActionStatus joins Status and Additional Actions String with "; ", giving
                    // for example "A; B". It stays null when both are missing or empty.
                    if (entry.Properties.Keys.Contains("Additional Actions String"))
                        if (PercentSignFilter(entry.Properties["Additional Actions String"]) is var s && s != null)
                        {
                            if (string.IsNullOrEmpty(actionStatus)) actionStatus = s;
                            else actionStatus += "; " + s;
                        }

                    if (!string.IsNullOrEmpty(actionStatus)) e.ActionStatus = actionStatus;
                    else e.ActionStatus = null;

                    if (entry.Properties.Keys.Contains("Error Code"))
                    {
                        var errorCode = entry.Properties["Error Code"];

                        // Error Description is taken only for an Error Code that parses as a
                        // non-zero integer.
                        if (int.TryParse(errorCode, out var x) && x != 0)
                        {
                            if (entry.Properties.Keys.Contains("Error Description"))
                                e.ErrorDescription = PercentSignFilter(entry.Properties["Error Description"]);
                        }
                    }

                    if (entry.Properties.Keys.Contains("Severity Name"))
                        e.SeverityName = PercentSignFilter(entry.Properties["Severity Name"]);

                    Events.Add(e);
                    // The bookmark moves only after the event has been added, so the saved
                    // position is that of the last entry mapped without error.
                    Bookmark = entry.Bookmark;
                }
                catch (Exception ex)
                {
                    Error(ex);
                }

            // With no new events no alert is made and nothing is saved, so the next call reloads
            // the same stored position.
            if (Events.Count == 0) return null;

            var x1 = new SummaryAlertInfo { IsNewAlert = true } ;

            //Generate new Antivirus activity alert id
            LastAlertGUID = System.Guid.NewGuid().ToString();

            AlertAntivirusActivity A = new()
            {
                AlertId = LastAlertGUID,
                Type = (AlertType.AntivirusActivity).ToString(),
                State = AlertState.Problem,
                Title = "Antivirus activity found",
                Message = "Antivirus activity found.",
                BeginUtcTime = DateTime.UtcNow,
                Detail = new()
            };

            A.Message = $@"{Events.Count} of {Events.Count} events attached";
            // Only the first ten events are attached. For example, 14 events give "10 of 14 events
            // attached", and events 11 to 14 are dropped.
            if (Events.Count > 10)
            {
                A.Message = $@"{10} of {Events.Count} events attached";
                Events.RemoveRange(10, Events.Count - 10);
            }

            A.Detail.Events = Events.ToArray();

            A.Detail.DataThreshold = new AlertAntivirusActivity.DetailData.ThresholdData { MinDuration = new TimeSpan(0, 0, 0) };
            A.UpdateData();

            x1.CopyFrom(A);

            // The bookmark is saved only once the alert is built. The alert is then cached, so
            // later calls return it unchanged.
            SaveBookmark();

            LastAlert = x1;

            return x1;
        }
    }

    /// <summary>
    /// Returns its input unchanged, null included.
    /// </summary>
    private string PercentSignFilter(string @in) => @in;

    private bool SaveBookmark()
    {
        lock (_LoadSaveLocker)
        {
            try
            {
                // Logs any failure and returns false. Build ignores the result, so a failed save
                // leaves the file at its old position.
                File.WriteAllText(CommonPaths.AVAlertLogFile, LogEntryBookmark.ToString(Bookmark));
                return true;
            }
            catch (Exception ex) { Error(ex); }

            return false;
        }
    }

    private void LoadBookmark()
    {
        lock (_LoadSaveLocker)
        {
            try
            {
                // A missing file or a read error sets Bookmark to null, which Build treats as a
                // first run.
                if (File.Exists(CommonPaths.AVAlertLogFile))
                    Bookmark = LogEntryBookmark.FromString(File.ReadAllText(CommonPaths.AVAlertLogFile));
                else Bookmark = null;

                return;
            }
            catch (Exception ex) { Error(ex); Bookmark = null; return; }
        }
    }
}
