/*
 * Answers network commands through one NetworkPerformance object created in Initialization and
 * shared by every registered handler. The scheduled call and GetInfo return the same result,
 * StatisticOn and StatisticOff start and stop collection, and GetStatistic reports it. If
 * construction throws, the error only goes to Error and the property stays unassigned.
 */
using System;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Plugins.Extensions.PerformanceCounters;
using CYRORIO.Root;

namespace CYRORIO.Plugins.Shared.Network
{
    public class Network : DataProvider.DataProvider
    {
        public NetworkPerformance NetworkPerformance { get; set; }

        public Network(Common common, bool localProvider) : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;
         }

        public override void Initialization()
        {
            try
            {
                NetworkPerformance = new(this);
            }
            catch (Exception e)
            {
                Error(e);
            }
        }
        public override void Terminate()
        {
        }
        public override void RegisterHandlers()
        {
            RegisterHandler("ScheduledCall", (command, response) => { return NetworkPerformance.GetInfo(); });

            RegisterHandler(NetworkCommandID.GetInfo, (command, response) => { return NetworkPerformance.GetInfo(); });
            // The statistic is put into the existing response with SetData, whereas the GetInfo
            // handlers return NetworkPerformance's result instead of the response.
            RegisterHandler(NetworkCommandID.GetStatistic, (command, response) => { response.SetData(NetworkPerformance.GetStatistic()); return response; });
            RegisterHandler(NetworkCommandID.StatisticOn, (command, response) =>
            {
                Parameter queueLength = command.Find("QUEUELENGTH");
                Parameter pollingTimeMs = command.Find("POLLINGTIMEMS");
                // int.Parse throws on a non-numeric value, so StatisticOn is not reached unless
                // both parameters parse.
                NetworkPerformance.StatisticOn(int.Parse(queueLength.Value), int.Parse(pollingTimeMs.Value));
                return response;
            });
            RegisterHandler(NetworkCommandID.StatisticOff, (command, response) => { NetworkPerformance.StatisticOff(); return response; });
        }
    }
}
