/*
 * Keeps a process-wide cache of named Mutex objects, keyed by a name built from a path, and wraps
 * waiting on and releasing them. Every GetMutex overload ends in the three-argument form. Under a
 * static lock, that form builds the name and creates and caches the mutex on the first request,
 * then returns the cached instance afterwards, retrying up to four times. The acquire, release and
 * query methods all resolve through this cache, so a given path always maps to the same Mutex
 * object within the process.
 */
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace CYRORIO.Agent.Helpers
{
    public class MutexHelper
    {
        private readonly ILogger _logger;

        public MutexHelper(ILogger logger) {
            _logger = logger;
        }

        /// <summary>
        /// The cache is static and shared by every MutexHelper instance, and entries are only ever
        /// added.
        /// </summary>
        private static readonly Dictionary<string, Mutex> _mutexCache = new Dictionary<string, Mutex>();
        private static readonly object _sync = new object();

        private static string BuildMutexName(string path)
        {
            // Slashes of both kinds become underscores and the path is lowercased, so
            // "C:\App/Data" and "c:/app\data" both give the prefix followed by "c:_app_data".
            return Api.Sep_15.AppMutexPrefix + path.Replace('\\', '_').Replace('/', '_').ToLower();
        }

        public Mutex GetMutex(string path)
        {
            return GetMutex(path, out _);
        }

        public Mutex GetMutex(string path, out bool created)
        {
            return GetMutex(path, false, out created);
        }

        /// <param name="timeout">Not used: the retries of the 3-argument form bound the wait.</param>
        public Mutex GetMutex(string path, bool initiallyOwned, out bool created, int timeout) => GetMutex(path, initiallyOwned, out created);

        public Mutex GetMutex(string path, bool initiallyOwned, out bool created)
        {
            // The lock also covers the one-second sleeps between retries, so a failing lookup can
            // block other callers for about four seconds.
            lock (_sync)
            {


                string lastError = string.Empty;
                for (int i = 0; i < 4; i++)
                {
                    try
                    {
                        string name = BuildMutexName(path);

                        // The created value is true only when this call creates the OS mutex. A
                        // cache hit reports false and ignores initiallyOwned.
                        if (!_mutexCache.ContainsKey(name))
                        {
                            Mutex newMutex = new Mutex(initiallyOwned, name, out created);

                            _mutexCache.Add(name, newMutex);
                        }
                        else
                        {
                            created = false;
                        }

                        return _mutexCache[name];
                    }
                    catch (Exception e)
                    {
                        Thread.Sleep(1000);
                        lastError = e.Message;
                    }
                }

                // After four failed attempts, only the last exception's message is rethrown, as a
                // plain Exception.
                throw new Exception(lastError);
            }
        }

        public void AcquireMutex(string mutexName)
        {

            try
            {
                GetMutex(mutexName).WaitOne();
            }
            catch (AbandonedMutexException)
            {
                _logger.Warning(Api.Sep_15.CachedMutexWithName + mutexName);
            }

        }

        public void AcquireMutex(Mutex mutex)
        {
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                _logger.Warning(Api.Sep_15.CachedMutex);
            }
        }

        public bool AcquireMutex(Mutex mutex, int timeout)
        {


            try
            {
                return mutex.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException)
            {
                _logger.Warning(Api.Sep_15.CachedMutexWithTimeout);
                // An abandoned mutex is still acquired, so this returns true like a successful
                // wait.
                return true;
            }
        }

        public void ReleaseMutex(string mutexName)
        {
            // ReleaseMutex throws if the calling thread does not own the mutex.
            GetMutex(mutexName).ReleaseMutex();
        }

        public void ReleaseMutex(Mutex mutex)
        {
            mutex.ReleaseMutex();
        }

        public bool IsMutexExists(string mutexName)
        {
            try
            {
                // The result is true when the mutex was already cached or already existed
                // system-wide, because created is false in both cases.
                GetMutex(mutexName, out bool created);

                return !created;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, Api.Sep_15.GettingCachedMutexInformationError);
                throw;
            }
        }

        public bool IsMutexAquired(string mutexName)
        {
            var mutex = GetMutex(mutexName);

            bool isCaptured;
            try
            {
                // A zero-timeout wait probes ownership. If it succeeds, the mutex is released at
                // once and reported as not acquired. Mutex is re-entrant, so a thread that already
                // owns it also gets false.
                isCaptured = mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex is acquired by this wait, so it is released below like a free
                // one.
                isCaptured = true;
            }

            if (isCaptured)
            {
                mutex.ReleaseMutex();
                return false;
            }

            return true;
        }
    }
}
