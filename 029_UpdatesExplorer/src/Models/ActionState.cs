using System.Text.Json;
using CYRORIO.Plugins.Models;
using CYRORIO.Root;
using UpdatesExplorer.Interfaces;

namespace UpdatesExplorer.Models
{
    /// <summary>
    /// State flag shared by the refresh loop and the download/install chain. All writes take _lock;
    /// reads are unlocked, so a check followed by a wait can still race with another caller.
    /// </summary>
    public class ActionState : Common, IActionState
    {
        private object _lock = new object();
        
        private int _state = 0;
        
        public bool IsRefresh => _state == 1;
        public bool IsDownload => _state == 10;
        
        public bool IsIdle => _state == 0;
        
        public bool IsInstall => _state == 20;
        
        public bool IsUninstall => _state == 30;
        public bool IsDownladOrInstallOrUninstall => _state == 40;

        public ActionState(Common parent) : base(parent)
        {
           
        }

        public void Refresh()
        {
            lock (_lock)
            {
                _state = 1;
            }
        }
        public void Download()
        {
            lock (_lock)
            {
                // Sets 10 only from idle (0) or refresh (1). From 40, set by
                // Start(), the value is left as is, so IsDownload stays false after Start().
                _state = _state < 10 ? 10 : _state;
            }
        }
        public void Install()
        {
            lock (_lock)
            {
                // Sets 20 only when below 20, so idle, refresh and download all give 20.
                _state = _state < 20 ? 20 : _state;
            }
        }
        public void Uninstall()
        {
            lock (_lock)
            {
                _state = 30;
            }
        }
        
        public void Idle()
        {
            lock (_lock)
            {
                _state = 0;
            }
        }

        public void Start()
        {
            lock (_lock)
            {
                _state = 40;
            }
        }
    }
}
