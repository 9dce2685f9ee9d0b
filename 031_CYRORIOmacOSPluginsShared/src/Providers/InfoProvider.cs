using CYRORIO.macOS.Common;

namespace CYRORIO.macOS.Plugins.Shared
{
    /// <summary>
    /// A provider answering the scheduled run and "GetInfo" with the same data, read on each call.
    /// </summary>
    public abstract class InfoProvider : CYRORIO.DataProvider.DataProvider
    {
        public CPURAMTotalReader CPURAMTotalReader { get; set; }

        protected InfoProvider(CYRORIO.Root.Common common, bool localProvider) : base(common, localProvider) { }

        public override void Initialization()
        {
            CPURAMTotalReader = new CPURAMTotalReader(this);
        }

        public override void Terminate() { }

        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) => GetInfo());
            RegisterHandler("GetInfo", (command, response) => GetInfo());
        }

        public abstract object GetInfo();
    }
}
