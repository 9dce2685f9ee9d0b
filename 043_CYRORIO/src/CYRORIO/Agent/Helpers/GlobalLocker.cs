/*
 * Gives a named instance an exclusive lock file, held open with no sharing for as long as this
 * process keeps the lock. Lock and UnLock share a dictionary of open streams keyed by instance
 * name and guarded by locking that dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Utils.Constants;
using Serilog;

namespace CYRORIO.Agent.Helpers
{
    public static class GlobalLocker
    {
        /// <summary>
        /// Each open stream is what holds the lock; disposing it releases the file for other
        /// processes.
        /// </summary>
        private static readonly Dictionary<string, FileStream> Locks = new();

        public static bool Lock(string instanceName, ILogger logger)
        {
            var lockFilePath = AppHelper.GetLockFilePath(instanceName);
            var lockFolderPath = Path.GetDirectoryName(lockFilePath);
            if (!Directory.Exists(lockFolderPath))
            {
                Directory.CreateDirectory(lockFolderPath!);
            }

            try
            {
                lock (Locks)
                {
                    // A name this process has already locked counts as success, and the file is
                    // not opened again.
                    if (Locks.ContainsKey(instanceName))
                    {
                        return true;
                    }

                    // A leftover file that can be opened exclusively is stale, so it is deleted
                    // before a fresh one is created.
                    if (File.Exists(lockFilePath))
                    {
                        // Opening, then deleting, fails while another process holds the file (on Unix
                        // only the open does), which sends this call to the catch and returns false.
                        File.Open(lockFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                        File.Delete(lockFilePath);
                    }

                    var fileStream = File.Open(lockFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    Locks.Add(instanceName, fileStream);
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Warning(ex, ThreadSafeConstants.RmFileLockedText + lockFilePath);
                return false;
            }
        }

        public static bool UnLock(string instanceName)
        {
            try
            {
                lock (Locks)
                {
                    if (!Locks.ContainsKey(instanceName))
                    {
                        // Unlocking a name this process never locked is treated as success.
                        return true;
                    }

                    // The stream is closed before the file is deleted; the entry is removed last,
                    // so a failed delete leaves the name registered and returns false.
                    Locks[instanceName].Dispose();
                    var lockFilePath = AppHelper.GetLockFilePath(instanceName);
                    if (File.Exists(lockFilePath))
                    {
                        File.Delete(lockFilePath);
                    }

                    Locks.Remove(instanceName);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
