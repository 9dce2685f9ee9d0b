/*
 * Keeps a saved, encrypted list of file and directory paths that are due for deletion, and deletes
 * them on demand or ten minutes after the latest registration. The static constructor finds the
 * list file under the app data folder and loads it. Register and Reset change the in-memory list
 * and rewrite the file each time. Register also restarts a single delayed task, so a burst of
 * registrations leads to one Clear run ten minutes after the last one. Clear works from the front
 * of the list, deleting each path and dropping it, then saves the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Utils;
using CYRORIO.Utils.Constants;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Helpers
{
    public static class DeleteFileHelper
    {
        private static readonly string DfPath;
        private static List<string> DfData = [];
       
        /// <summary>
        /// Token for the pending delayed Clear; each CreateTaskClear call cancels the earlier one
        /// before making a new one.
        /// </summary>
        private static CancellationTokenSource? ClearFatalCancellationTokenSource;

        static DeleteFileHelper()
        {
            // The path must be set before LoadDfData runs, because LoadDfData reads from it.
            DfPath = GetDfPath();
            LoadDfData();
        }

        private static void LoadDfData()
        {
            if (!File.Exists(DfPath))
            {
                return;
            }

            try
            {
                lock (DfData)
                {
                    DfData.Clear();
                    // Any read, decrypt or JSON failure goes to the catch, which overwrites the
                    // file with the current list so the next load can succeed.
                    DfData = JsonConvert.DeserializeObject<List<string>>(CryptoHelper.SimpleDecrypt(File.ReadAllText(DfPath), ThreadSafeConstants.DeleteFileHelperKey));
                }
            }
            catch
            {
                SaveDfData();
            }
        }

        public static void Reset(string filePath)
        {
            // Paths are lower-cased on entry, so Register and Reset treat "/Tmp/A.log" and
            // "/tmp/a.log" as one entry.
            filePath = filePath.ToLower();

            lock (DfData)
            {
                DfData.Remove(filePath);
            }

            SaveDfData();
        }

        public static void Register(string filePath)
        {
            filePath = filePath.ToLower();

            lock (DfData)
            {
                // The Contains check keeps each path at most once, so registering a path again
                // only rewrites the file and restarts the timer.
                if (!DfData.Contains(filePath))
                {
                    DfData.Add(filePath);
                }
            }

            SaveDfData();
            CreateTaskClear();
        }

        public static void Clear()
        {
            lock (DfData)
            {
                // Always takes the first entry; the finally block removes it whether or not the
                // deletion worked, so a path that cannot be deleted does not stay at the head.
                while (true)
                {
                    var filePath = DfData.FirstOrDefault();
                    if (string.IsNullOrWhiteSpace(filePath))
                    {
                        break;
                    }

                    try
                    {
                        ClearPath(ref filePath);
                    }
                    catch
                    {
                        // One retry after a one-second pause covers a path that was only briefly
                        // in use.
                        Thread.Sleep(1000);
                        ClearPath(ref filePath);
                    }
                    finally
                    {
                        DfData.RemoveAt(0);
                    }
                }
            }

            SaveDfData();
        }

        /// <summary>
        /// Removes only the saved list; the in-memory entries and any pending timer are left as
        /// they are.
        /// </summary>
        public static void DeleteDfFile()
        {
            if (File.Exists(DfPath))
            {
                File.Delete(DfPath);
            }
        }

        private static string GetDfPath()
        {
            return AppHelper.CombineAppDataPath(ThreadSafeConstants.ProgramDataRmFolderName, ThreadSafeConstants.FatalDeleteFileName);
        }

        public static void CreateTaskClear()
        {
            if (ClearFatalCancellationTokenSource != null)
            {
                ClearFatalCancellationTokenSource.Cancel();
            }

            ClearFatalCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = ClearFatalCancellationTokenSource.Token;
            Task.Run(async () =>
            {
                // A cancelled token makes Task.Delay throw, which ends the task without clearing;
                // the check below covers a cancellation that arrives just as the delay finishes.
                await Task.Delay(TimeSpan.FromMinutes(10), cancellationToken);

                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                Clear();
            });
        }

        private static void SaveDfData()
        {
            var dfFolderPath = Path.GetDirectoryName(DfPath);
            if (!Directory.Exists(dfFolderPath))
            {
                Directory.CreateDirectory(dfFolderPath);
            }

            lock (DfData)
            {
                try
                {
                    var data = JsonConvert.SerializeObject(DfData);
                    data = CryptoHelper.SimpleEncrypt(data, ThreadSafeConstants.DeleteFileHelperKey);
                    File.WriteAllText(DfPath, data);
                }
                catch
                {
                    // A failed write empties the in-memory list instead of keeping entries that
                    // exist only in memory.
                    DfData.Clear();
                }
            }
        }

        private static void ClearPath(ref string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            if (Directory.Exists(filePath))
            {
                // A directory is deleted only when it holds no files; a non-recursive
                // Directory.Delete also throws if subdirectories remain, and Clear then retries
                // once.
                if (!Directory.GetFiles(filePath).Any())
                {
                    Directory.Delete(filePath);
                }
            }
        }
    }
}
