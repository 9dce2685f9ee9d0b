/*
 * Wraps one ReportMessage for event handlers; the message is set in the constructor and exposed
 * through a property with a private setter.
 */
using System;
using CYRORIO.Plugin.Base.Models;

namespace CYRORIO.Plugin.Manager.EventArgs
{
    public class ReportMessageEventArgs : System.EventArgs
    {
        private ReportMessage _message;

        public ReportMessageEventArgs(ReportMessage message)
        {
            this.Message = message;
        }

        public ReportMessage Message {
            get => this._message;
            private set => this._message = value;
        }
    }
}
