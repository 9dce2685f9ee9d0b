/*
 * Keeps a file rewritten with the current local time at a fixed interval. Start writes the record
 * once, then starts a stopwatch and a thread that loops until the CancellationToken is cancelled,
 * rewriting the record whenever the elapsed time passes PollingFrequencyMs. Every write goes
 * through SaveRecord, and messages go to the optional logging delegates.
 */
using CYRORIO.Plugins.CommonDefines;
using System.Diagnostics;

namespace WatchdogClient
{
    public class WDClient
    {
        #region Properties

        public CancellationToken CancellationToken { get; set; }

        #endregion Properties

        #region Logging

        /// <summary>
        /// If these delegates are left null, OnInformation and OnError drop their messages
        /// silently.
        /// </summary>
        public Action<string>? LogInformation { get; set; }
        public Action<string, Exception?>? LogError { get; set; }
        public void OnInformation(string message)
        {
            LogInformation?.Invoke(message);
        }
        public void OnError(string message, Exception? exception)
        {
            LogError?.Invoke(message, exception);
        }

        #endregion Logging

        #region Polling

        public Thread? PollingThread { get; set; }
        public int PollingFrequencyMs { get; set; } = 10000;
        public Stopwatch PollingWatch { get; set; } = new();

        #endregion Polling

        public WDClient(CancellationToken cancellationToken)
        {
            CancellationToken = cancellationToken;
        }
        public void Start()
        {
            OnInformation("[WatchDog] Start record writing");
            // The first write happens here, before the thread starts, so the file exists without
            // waiting one interval.
            SaveRecord();

            OnInformation("[WatchDog] Polling prepare...");
            PollingWatch.Start();
            PollingThread = new Thread(() =>
            {
                while (!CancellationToken.IsCancellationRequested)
                {
                    // The check runs after each 100 ms sleep, so with 10000 ms a write lands about
                    // 10.0 to 10.1 s after the last one.
                    if (PollingWatch.ElapsedMilliseconds > PollingFrequencyMs)
                    {
                        this.SaveRecord();
                        PollingWatch.Restart();
                    }
                    else
                    {
                        Thread.Sleep(100);
                    }
                }
                this.OnInformation("[WatchDog] Cancel request by CancellationToken... Polling thread done.");
            });
            OnInformation("[WatchDog] Polling thread start...");
            PollingThread.Start();
            OnInformation("[WatchDog] Polling thread start...Ok");
        }

        public void SaveRecord()
        {
            try
            {
                File.WriteAllText(CommonPaths.MacOSWatchdogRecordFile, DateTime.Now.ToString());
                this.OnInformation("[WatchDog] Save Record ");
            }
            catch (Exception ex)
            {
                // Failures are logged rather than thrown, so the polling loop keeps running.
                this.OnError("[WatchDog] Save Record exception", ex);
            }
        }
    }
}
