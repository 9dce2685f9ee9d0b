using System;
using System.Collections.Generic;
using System.Threading;

namespace CYRORIO.Plugin.Commands.Model
{
    public partial class Command
    {
        private static int _innerCounter;

        public Command()
        {
            // A number per command created in this process, shown in UnitedID.
            InnerID = Interlocked.Increment(ref _innerCounter).ToString();
            IncomingTime = DateTime.Now;
            Parameters = new List<Parameter>();
        }

        public Command(string id) : this()
        {
            Id = id;
        }
    }
}
