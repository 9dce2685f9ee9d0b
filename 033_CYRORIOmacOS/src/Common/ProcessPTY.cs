/*
 * Runs a long-lived command on a background task and hands its output to the caller in batches.
 * Output and error lines are queued while the state is Run. A watcher task checks every 100 ms
 * and, once Stopwatch has run for NextPackageTimeOut milliseconds, drains both queues into a
 * ProcessPollerPackage delivered through NewPackage. Each stdout line restarts the stopwatch, so a
 * package goes out after a pause in output. When the process exits, the watcher stops, a last
 * package carries whatever is left, and the state becomes Completed.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace CYRORIO.macOS.Common
{
    public enum ProcessPollerState
    {
        Undefined,
        Run,
        Stop,
        Completed
    }

    public class ProcessPoller : Root.Common
    {
        public ProcessPollerSettings Settings { get; set; } = new ProcessPollerSettings();

        private ProcessPollerState _State = ProcessPollerState.Undefined;
        private bool _PackageWatcherRun = false;

        /// <summary>
        /// Created stopped, so no timed package is sent until the first stdout line starts it.
        /// After that each package restarts it, so packages keep coming every NextPackageTimeOut ms
        /// while the watcher runs, even when they are empty.
        /// </summary>
        public Stopwatch Stopwatch { get; set; } = new Stopwatch();

        public string ToolFileName { get; set; } = string.Empty;

        public string Arguments { get; set; } = string.Empty;

        object _CreateAndSendNewPackageLocker = new object();
        public ConcurrentQueue<string> StdOut { get; set; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> StdErr { get; set; } = new ConcurrentQueue<string>();

        public ProcessPoller(Root.Common parent) : base(parent) { }

        public ProcessPollerState State => _State;

        public Action<ProcessPollerPackage>? NewPackage { get; set; }

        public void OnNewPackage(ProcessPollerPackage package)
        {
            NewPackage?.Invoke(package);
        }

        /// <summary>
        /// Связанный процесс
        /// </summary>
        public Process? Process { get; set; }

        void PackageWatcherThreadStart()
        {
            _PackageWatcherRun = true;
            // Polls every 100 ms until PackageWatcherThreadStop clears the flag; packages are
            // timed only while the state is Run.
            Task.Run(() =>
                {
                    while (_PackageWatcherRun)
                    {
                        if (State == ProcessPollerState.Run)
                        {
                            // Output by Timeout
                            if (Settings.PackageMode == ProcessPollerPackageMode.PostfixAndTimeOut
                                || Settings.PackageMode == ProcessPollerPackageMode.PrefixAndPostfixAndTimeOut
                                || Settings.PackageMode == ProcessPollerPackageMode.TimeOut
                                )
                            {
                                // With the default 1000 ms and checks every 100 ms, a package goes
                                // out between 1000 and about 1100 ms after the last restart.
                                if (Stopwatch.ElapsedMilliseconds >= Settings.NextPackageTimeOut)
                                {
                                    CreateAndSendNewPackage();
                                    Stopwatch.Restart();
                                }
                            }
                        }
                        Sleep(100);
                    }
                }
            );
        }
        void PackageWatcherThreadStop()
        {
            // Clearing the flag ends the watcher loop at its next check. The final package is
            // built directly here so that lines queued since the last timed package are still
            // delivered.
            _PackageWatcherRun = false;
            Stopwatch.Stop();
            CreateAndSendNewPackage();
        }


        public void CreateAndSendNewPackage()
        {
            // The lock keeps the watcher's timed call and the final call from draining the queues
            // at the same time.
            lock (_CreateAndSendNewPackageLocker)
            {
                try
                {
                    // Counts are taken first, so lines added while draining stay queued for the
                    // next package instead of extending this one.
                    var listToCreate = StdOut.Count;
                    var errListToCreate = StdErr.Count;
                    string? p;

                    var package = new ProcessPollerPackage();

                    if (listToCreate > 0)
                        for (int i = 0; i < listToCreate; i++)
                        {
                            if (StdOut?.TryDequeue(out p) == true && p != null)
                            {
                                package.StdOut.Add(p);
                            }
                        }
                    if (errListToCreate > 0)
                        for (int i = 0; i < errListToCreate; i++)
                        {
                            if (StdErr?.TryDequeue(out p) == true && p != null)
                            {
                                package.StdErr.Add(p);
                            }
                        }
                    // Sent even when both lists are empty.
                    OnNewPackage(package);
                    return;
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
            }
        }

        public void AddToStdOut(string data)
        {
            StdOut.Enqueue(data);
        }

        public void AddToStdErr(string data)
        {
            StdErr.Enqueue(data);
        }

        public void Start(string toolFileName, string arguments)
        {
            ToolFileName = toolFileName;
            Arguments = arguments;

            Task.Run(() =>
            {
                Information($"Proc {ToolFileName} {Arguments} prepare...");

                // Cleared on the task before the process starts, so leftovers from an earlier run
                // are dropped.
                StdOut.Clear();
                StdErr.Clear();

                try
                {
                    Process = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = ToolFileName,
                            Arguments = Arguments,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            RedirectStandardError = true,
                            RedirectStandardOutput = true,
                            RedirectStandardInput = true,
                        },
                    };

                    // Stopping the stopwatch while lines are queued and restarting it afterwards
                    // measures the timeout from the most recent stdout line. Error lines do not
                    // restart it.
                    Process.OutputDataReceived += (object sender, DataReceivedEventArgs arg) =>
                    {
                        try
                        {
                            Stopwatch.Stop();

                            // Lines that arrive before the state is set to Run, just after the
                            // reads begin, are not queued.
                            if (_State == ProcessPollerState.Run)
                            {
                                if (arg != null && arg.Data != null)
                                    foreach (var d in arg.Data.Split(Environment.NewLine))
                                    {
                                        AddToStdOut(d);
                                    }
                            }
                        }
                        finally
                        {
                            Stopwatch.Restart();
                        }
                    };
                    Process.ErrorDataReceived += (object sender, DataReceivedEventArgs arg) =>
                    {
                        if (_State == ProcessPollerState.Run)
                        {
                            if (arg != null && arg.Data != null)
                                foreach (var d in arg.Data.Split(Environment.NewLine))
                                {
                                    AddToStdErr(d);
                                }
                        }
                    };

                    var result = Process.Start();
                    Process.BeginOutputReadLine();
                    Process.BeginErrorReadLine();

                    _State = ProcessPollerState.Run;

                    Information($"Proc {ToolFileName} {Arguments} Start() and WaitForExit()");
                    // Blocks this background task until the process exits; Start itself has
                    // already returned to its caller.
                    Process.WaitForExit();

                    // The watcher is stopped and the final package sent before the reads are
                    // cancelled.
                    PackageWatcherThreadStop();
                    Process?.CancelErrorRead();
                    Process?.CancelOutputRead();
                }
                catch (Exception ex)
                {
                    Error(ex);
                }
                finally
                {
                    // Completed is set even when starting the process failed.
                    _State = ProcessPollerState.Completed;
                    Process?.Close();
                    Information($"Proc {ToolFileName} {Arguments} Close");
                }
            });
            Information("thread.Start()");
            // The watcher starts right after the task is queued, usually before the process runs,
            // and idles until the state becomes Run.
            PackageWatcherThreadStart();
        }

        public void WriteLine(string input)
        {
            Process?.StandardInput.Flush();
            Process?.StandardInput.WriteLine(input);
        }
    }

    public class ProcessPollerPackage
    {
        public List<string> StdOut { get; set; } = new List<string>();
        public List<string> StdErr { get; set; } = new List<string>();
    }

    public enum ProcessPollerPackageMode
    {
        PrefixAndPostfixAndTimeOut,
        TimeOut,
        PostfixAndTimeOut,
    }

    public class ProcessPollerSettings
    {
        public ProcessPollerPackageMode PackageMode { get; set; } = ProcessPollerPackageMode.PostfixAndTimeOut;

        public string PackagePrefix { get; set; } = "Processes:";
        public string? PackagePostfix { get; set; }

        /// <summary>
        /// Milliseconds of stopwatch time before a timed package is sent.
        /// </summary>
        public int NextPackageTimeOut { get; set; } = 1000;
    }
}
