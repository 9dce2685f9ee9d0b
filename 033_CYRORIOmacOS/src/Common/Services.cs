/*
 * Lists launchd jobs and starts, restarts or stops one by label through launchctl. Read runs
 * 'launchctl list' three times with Sleep(1000) between runs and keeps the longest output. It
 * skips the first line as the header and turns each remaining tab-separated line with at least
 * three fields into a ServiceDescriptor of PID, last exit status and label, all kept as text. Each
 * control method builds one launchctl command and returns its standard output, after QuoteArgument
 * has quoted the label.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text;

namespace CYRORIO.macOS.Common
{
    public class ServiceDescriptor
    {
        public ServiceDescriptor()
        {
        }

        public string PID { get; set; }
        public string LastExitCode { get; set; }
        public string ProcessName { get; set; }
    }

    public class ServicesReader : Reader<ServiceDescriptor>
    {
        public ServicesReader(CYRORIO.Root.Common parent) : base(parent, "ServicesReader")
        {
        }
        public ServiceDescriptor[] Read()
        {
            try
            {
                Results.Clear();
                var str = new ProcessExecutor(this).Start("launchctl", "list");
                // The first output is kept only if it is non-empty; a later run replaces it only
                // when it is strictly longer.
                if (!string.IsNullOrEmpty(str))
                {
                    RawData = str;
                }
                Sleep(1000);
                var str2 = new ProcessExecutor(this).Start("launchctl", "list");
                if ( str2?.Length > RawData.Length)
                {
                    RawData = str2;
                }
                Sleep(1000);
                var str3 = new ProcessExecutor(this).Start("launchctl", "list");
                if ( str3?.Length > RawData.Length)
                {
                    RawData = str3;
                }
                RawDataSaveIfAllowed();
                RawDataAsArray = RawData.Split("\n");
                int i = 0;
                foreach (string line in RawDataAsArray)
                {
                    try
                    {
                        // i counts every line, so only the very first line is skipped, whether or
                        // not it has three fields.
                        if (i>0)
                        {
                            string[] dt = line.Split("\t");
                            if (dt != null && dt.Length >= 3)
                            {
                                try
                                {
                                    ServiceDescriptor pd = new ServiceDescriptor();
                                    pd.PID = dt[0];
                                    pd.LastExitCode = dt[1];
                                    pd.ProcessName = dt[2];
                                    Results.Add(pd);
                                }
                                catch (System.Exception ex)
                                {
                                    Error(ex);
                                }
                            }
                        }
                        i++;
                    }
                    catch (System.Exception ex)
                    {
                        Error(ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Error(ex);
            }
            return Results.ToArray();
        }

        public string Start(string serviceName)
        {
            var pe = new CYRORIO.macOS.Common.ProcessExecutor(this);
            var start = pe.Start("launchctl", "start "+QuoteArgument(serviceName));
            return start;
        }
        public string Restart(string serviceName)
        {
            var pe = new CYRORIO.macOS.Common.ProcessExecutor(this);
            // kickstart -k kills a running instance of the job before starting it again.
            var start = pe.Start("launchctl", "kickstart -k "+QuoteArgument(serviceName));
            return start;
        }
        public string Stop(string serviceName)
        {
            var pe = new CYRORIO.macOS.Common.ProcessExecutor(this);
            var stop = pe.Start("launchctl", "stop "+QuoteArgument(serviceName));
            return stop;
        }

        /// <summary>
        /// Wraps value in quotes so it stays one argument when the argument string is split.
        /// Backslashes are counted and written only once the next character is known: doubled plus
        /// one before a quote, unchanged before other characters, and doubled at the end before the
        /// closing quote. For example, the characters a, backslash, quote, b become a quoted string
        /// with three backslashes before the inner quote, and a trailing backslash becomes two.
        /// Null or empty input returns an empty string, so the command then carries no label.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
