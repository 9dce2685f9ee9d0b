/*
 * Holds one flag for the command queue poller. The poller sets it before it runs a queued command,
 * and the job end and error callbacks clear it, so queued commands run one at a time.
 */
using CYRORIO.Root;

namespace CYRORIO.DataProvider
{
    public class AsyncProcessingLocker : Common
    {
        /// <summary>
        /// Volatile, so a value written on one thread, such as the poller, is seen at once on
        /// another, such as a callback thread.
        /// </summary>
        private volatile int _locked; //0 - unlocked , 1 - locked

        //-----------------------------------------------------------------------------------
        public AsyncProcessingLocker(Common parent) : base(parent)
        {
        }

        //-----------------------------------------------------------------------------------
        public bool IsLocked()
        {
            Information($"[QUEUE] Locked == {_locked} ");
            return _locked != 0;
        }
        //-----------------------------------------------------------------------------------
        public void Lock()
        {
            _locked = 1;
            Information("[QUEUE][LOCK]");
        }
        //-----------------------------------------------------------------------------------
        public void Unlock()
        {
            _locked = 0;
            Information("[QUEUE][UNLOCK]");
        }
    }
}
