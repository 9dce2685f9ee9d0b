/*
 * Pushes summary results to a client over an asynchronous channel, and sends only when something
 * has changed. A GetInfo command opens the channel, stamps StartTime and replies at once with
 * Summary's last scheduled result. Prepare, run from Initialization, subscribes to Summary's
 * static callback, so each scheduled result reaches the handler. Through OnNewResult the handler
 * sends the first result, any result of a different length, or one whose component states differ
 * from the last one kept. Pushes stop one hour after the latest GetInfo request.
 */
namespace CYRORIO.Plugins.Shared.Summary
{
    using System;

    using CYRORIO.DataProvider;
    using CYRORIO.Plugin.Commands;
    using CYRORIO.Plugin.Commands.Model;
    using CYRORIO.Root;
    using CYRORIO.Stat.Models.Entities;
    using Command = CYRORIO.Plugin.Commands.Model.Command;

    public class SummaryAsyncReader : DataProvider
    {
        public SummaryAsyncReader(Common common, bool localProvider) : base(common, localProvider) { }
        public override void Initialization() { Prepare(); }

        /// <summary>
        /// The result that the next one is compared with. A null result clears it, so the next
        /// non-null result is sent at once.
        /// </summary>
        public SummaryInfo[] LastSendingResults { get; set; }
        public bool OpenAsyncChannel { get; set; }
        /// <summary>
        /// Set by each GetInfo request. Pushes stop once an hour has passed since then, until
        /// another request starts a new window.
        /// </summary>
        public DateTime StartTime { get; set; }

        public void Prepare()
        {
            // Each Prepare call adds one more handler to the static delegate shared with Summary.
            Summary.SummaryInfoNewForSummaryAsyncReader += data =>
                                                           {
                                                               try
                                                               {
                                                                   if (!OpenAsyncChannel) return;

                                                                   var newData = data;

                                                                   // Outside the one-hour window the result is dropped,
                                                                   // and LastSendingResults is left as it was.
                                                                   if (DateTime.UtcNow.Subtract(StartTime) > new TimeSpan(1, 0, 0))
                                                                   {
                                                                       return;
                                                                   }

                                                                   if (newData != null && LastSendingResults == null)
                                                                   {
                                                                       //We send an update without delay when we receive the first result
                                                                       OnNewResult(newData, null, new Command());
                                                                       LastSendingResults = newData;
                                                                       return;
                                                                   }

                                                                   if (newData != null && LastSendingResults != null)
                                                                   {
                                                                       // Only the first element is compared, by the State
                                                                       // of Antivirus, CPU, RAM, HDD, EventLog and Update.
                                                                       // For example, CPU going from OK to Warning causes a
                                                                       // send, while a changed description with the same
                                                                       // states does not.
                                                                       if (newData.Length == LastSendingResults.Length)
                                                                       {
                                                                           bool Modified = false;

                                                                           if (newData[0].Antivirus.State != LastSendingResults[0].Antivirus.State) Modified = true;
                                                                           if (newData[0].CPU.State != LastSendingResults[0].CPU.State) Modified = true;
                                                                           if (newData[0].RAM.State != LastSendingResults[0].RAM.State) Modified = true;
                                                                           if (newData[0].HDD.State != LastSendingResults[0].HDD.State) Modified = true;
                                                                           if (newData[0].EventLog.State != LastSendingResults[0].EventLog.State) Modified = true;
                                                                           if (newData[0].Update.State != LastSendingResults[0].Update.State) Modified = true;

                                                                           if (Modified) //Send if there was changes from the last result sent ( could omit to send when we receive the first result as descript Above)
                                                                           {
                                                                               OnNewResult(newData, null, new Command());
                                                                               LastSendingResults = newData;
                                                                               return;
                                                                           }
                                                                       }
                                                                       else
                                                                       {
                                                                           // A change in array length is always sent, whatever
                                                                           // the states are.
                                                                           OnNewResult(newData, null, new Command());
                                                                           LastSendingResults = newData;
                                                                           return;
                                                                       }
                                                                   }

                                                                   // Reached for an unchanged result or a null one. A
                                                                   // null clears the reference, so the next non-null
                                                                   // result is sent as if it were the first.
                                                                   LastSendingResults = newData;
                                                               }
                                                               catch (Exception ex)
                                                               {
                                                                   Error(ex);
                                                               }
                                                           };
        }

        public override void Terminate() { /* NOP */ }

        public override void RegisterHandlers()
        {
            RegisterHandler(SummaryCommandID.GetInfo, (command, response) =>
                                                      {
                                                          // Each request reopens the channel and restarts the
                                                          // one-hour window for pushes.
                                                          OpenAsyncChannel = true;
                                                          StartTime = DateTime.UtcNow;

                                                          // Replies with the cached result of the latest
                                                          // scheduled call, or with an empty array if none has
                                                          // run yet.
                                                          if (Summary.LastResultsForSummaryAsyncReader != null) response.SetData(Summary.LastResultsForSummaryAsyncReader);
                                                          else response.SetData(new SummaryInfo[] { });

                                                          return response;
                                                      });
        }
    }
}
