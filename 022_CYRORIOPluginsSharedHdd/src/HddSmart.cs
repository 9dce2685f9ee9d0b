/*
 * Answers scheduled and on-demand requests with SMART data for every disk drive, building a fresh
 * HddDataReadHelper for each request.
 */
using CYRORIO.DataProvider;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugin.Commands.Model;

namespace CYRORIO.Plugins.Shared.Hdd
{
    public class HddSmart : DataProvider.DataProvider
    {
        public HddSmart(Common common, bool localProvider) : base(common, localProvider) { MakeSynchronousExceptGroup = true;
        }

        public override void Initialization()
        {
        }

        public override void Terminate()
        {
        }

        /// <summary>
        /// Unlike Hdd, neither handler updates settings from the command, since the SMART path does
        /// not read alert settings.
        /// </summary>
        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) =>
            {
                return new HddDataReadHelper(this).GetHddSmartInfo();
            });
            RegisterHandler("GetInfo", (command, response) =>
            {
                return new HddDataReadHelper(this).GetHddSmartInfo();
            });
        }
    }
}
