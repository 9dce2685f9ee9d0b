/*
 * Provides one session GUID per process that is shared across processes through a named system
 * mutex and a stored value. On the first call, when GetMutex reports a first run, a new GUID is
 * created and stored. Otherwise the call waits for the mutex, reads the stored GUID, and creates
 * one only if none is stored. The GUID is cached in a static field, so later calls skip the mutex
 * entirely.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Helpers
{
    public class SessionHelper
    {
        const string LogTag = nameof(SessionHelper);

        static Mutex? SessionMutex;
        static Guid? SessionGuid;
        private const int WAIT_GET_SESSION_MS = 30000;    // 30s
        private const int WAIT_FIRST_RUN_MS = 60000;      // 60s

        public static async Task<Guid> GetSessionId(ILogger logger)
        {
            if (SessionGuid is not null)
            {
                return (Guid)SessionGuid;
            }

            var catName = $"[{nameof(SessionHelper)}.{nameof(GetSessionId)}]";
            var muttexAcquired = false;
            try
            {
                var mutexHelper = new MutexHelper(logger);

                var mutexName = MSP360Data.GetWindowsRegistrySELLARIOPath() + @"SessionGuidMutex";
                var isFirstRun = false;
                SessionMutex = mutexHelper.GetMutex(mutexName, true, out isFirstRun, WAIT_GET_SESSION_MS);

                if (isFirstRun)
                {
                    // On a first run the mutex counts as held from GetMutex, so finally releases
                    // it without an AcquireMutex call.
                    muttexAcquired = true;
                    SessionGuid = CreateSessionGuidFromStartup(logger);
                }
                else
                {
                    // This waits up to 60 s, and on timeout the exception is logged and rethrown
                    // with nothing released.
                    muttexAcquired = mutexHelper.AcquireMutex(SessionMutex, WAIT_FIRST_RUN_MS);
                    if (muttexAcquired == false)
                    {
                        throw new InvalidOperationException("Can't acquire mutex");
                    }

                    SessionGuid = MSP360Data.GetSessionId(true);
                    if (SessionGuid is null)
                    {
                        logger.Information($"{catName} SessionGuid is null, we are creating new one");
                        SessionGuid = CreateSessionGuidFromStartup(logger);
                    }
                    else
                    {
                        logger.Information($"{catName} SessionGuid is found, return it");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, catName, default, null, true);
                throw;
            }
            finally
            {
                if (muttexAcquired)
                {
                    // The guard is needed because releasing a Mutex the thread does not own
                    // throws.
                    SessionMutex.ReleaseMutex();   // Release Mutex
                }
            }
            return (Guid)SessionGuid;
        }

        private static Guid CreateSessionGuidFromStartup(ILogger logger)
        {
            var sessionGuid = Guid.NewGuid();
            MSP360Data.SetSessionId(sessionGuid);
            logger.Information("Created new session guid");
            return sessionGuid;
        }
    }
}
