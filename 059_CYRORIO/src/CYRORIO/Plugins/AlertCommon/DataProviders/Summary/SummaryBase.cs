/*
 * Exposes summary data through command handlers backed by a ResultCollectorBase that the derived
 * CreateResultCollector builds during Initialization. Each info request first applies any settings
 * carried by the command, replacing the collector when they are accepted, then asks it for a
 * result. GetData also publishes every result through static hooks but returns it only on every
 * tenth call or when important alerts exist; the counter is static, so all instances share it.
 */
using CYRORIO.Plugin.Base;
using CYRORIO.Plugin.Commands;
using CYRORIO.Stat.Models.Entities;
using System.ComponentModel.DataAnnotations;
using CYRORIO.Plugins.CommonDefines;
using CYRORIO.DataProvider;
using CYRORIO.Plugin.Commands.Model;
using CYRORIO.Root;
using CYRORIO.Alert.Models;
using Command = CYRORIO.Plugin.Commands.Model.Command;

namespace CYRORIO.Plugins.AlertCommon.DataProviders.Summary
{
    public abstract class SummaryBase : CYRORIO.DataProvider.DataProvider
    {
        /// <summary>
        /// Assigned by CreateResultCollector; every handler except Terminate uses it directly.
        /// </summary>
        protected ResultCollectorBase _resultCollector;

        /// <summary>
        /// Static, so the callback here and the stored result below are shared by every instance
        /// and always hold the latest GetData result.
        /// </summary>
        public static Action<SummaryInfo[]>? SummaryInfoNewForSummaryAsyncReader { get; set; }
        public static object? LastResultsForSummaryAsyncReader { get; set; } = null;

        private const int InitiationsBeforeAntivirusOutput = 10;
        private static volatile int _countInitiationsBeforeAntivirusOutputIncreaseInTimes = InitiationsBeforeAntivirusOutput;
        private CancellationTokenSource? _cancellationTokenSource;

        public SummaryBase(CYRORIO.Root.Common common, bool localProvider)
            : base(common, localProvider)
        {
            MakeSynchronousExceptGroup = true;

            this.Information(CommonPaths.GetFoldersReport());

            // Without a cancellable token, a private source is created so Terminate has something
            // to cancel.
            if (!this.CancellationToken.CanBeCanceled)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                this.CancellationToken = _cancellationTokenSource.Token;
            }
        }

        protected abstract void CreateResultCollector();

        public override void Initialization()
        {
            try
            {
                CYRORIO.DataProvider.DataProvider.PermissionsCheckingOff = false;
                CreateResultCollector();
            }
            catch (Exception exc)
            {
                Error(exc);
            }
        }

        public override void Terminate()
        {
            _resultCollector?.Close();

            _cancellationTokenSource?.Cancel();
        }

        public override void RegisterHandlers()
        {
            RegisterHandler(nameof(GetData), GetData);
            RegisterHandler(SummaryCommandID.GetInfo, GetInfo);
            RegisterHandler(SummaryCommandID.GetRefreshedInfo, GetRefreshedInfo);
            RegisterHandler(SummaryCommandID.GetPerformanceInfo, GetPerformanceInfo);
            RegisterHandler(SummaryCommandID.Restart, Restart);
        }

        /// <summary>
        /// Settings in the command are applied first, so the result already reflects them.
        /// </summary>
        public SummaryInfo[] GetInfo(Command command, bool addAntivirusActivityInfo, bool onlyRefresh, out bool importantAlertsExist)
        {
            GetRefreshedInfo(command);

            return new SummaryInfo[] { _resultCollector.GetResult(addAntivirusActivityInfo, onlyRefresh, out importantAlertsExist) };
        }

        protected abstract void OnRestartCommand(Command command);

        object? GetData(Command command, Response response)
        {
            SummaryInfo[] result = GetInfo(command, true, false, out var importantAlertsExist);

            LastResultsForSummaryAsyncReader = result;
            SummaryInfoNewForSummaryAsyncReader?.Invoke(result);

            // Counter trace: call 1 sees 10 and sends; calls 2 to 10 see 9 down to 1 and return
            // null unless important alerts exist; call 11 sees 0, resets to 10 and sends.
            if (_countInitiationsBeforeAntivirusOutputIncreaseInTimes <= 0)
            {
                _countInitiationsBeforeAntivirusOutputIncreaseInTimes = InitiationsBeforeAntivirusOutput;
            }

            // Both operands are bool, so | gives the same result as || while evaluating both
            // sides.
            bool sendImmediately = _countInitiationsBeforeAntivirusOutputIncreaseInTimes == InitiationsBeforeAntivirusOutput | importantAlertsExist;
            _countInitiationsBeforeAntivirusOutputIncreaseInTimes--;

            if (!sendImmediately)
            {
                // Null means nothing to send now; the result was still stored and passed to the
                // callback above.
                return null;
            }

            return result;
        }

        /// <summary>
        /// Refresh-only with addAntivirusActivityInfo true, returning the array itself rather than
        /// the response.
        /// </summary>
        object? GetInfo(Command command, Response response)
        {
            return GetInfo(command, true, true, out _);
        }

        object? GetRefreshedInfo(Command command, Response response)
        {
            // Also refresh-only, but with addAntivirusActivityInfo false and the array wrapped in
            // the response.
            SummaryInfo[] result = GetInfo(command, false, true, out _);
            response.SetData(result);
            return response;
        }

        object? GetPerformanceInfo(Command command, Response response)
        {
            response.SetData(_resultCollector.GetPerformanceInfo());
            return response;
        }

        void GetRefreshedInfo(Command c)
        {
            // GetSettings is true when the command carries settings; once they are accepted, the
            // current collector is closed and a new one is built through CreateResultCollector.
            if (new SettingsManager(this).GetSettings(c, out var newNotification, out var newPostActionSettings, out var setWhat))
            {
                (bool setError, string errorOrMessage) = SettingsAlerts.SetNewAlerts(newNotification, newPostActionSettings, setWhat);

                if (setError)
                {
                    this.Error(errorOrMessage);
                }
                else
                {
                    this.Information(errorOrMessage);

                    _resultCollector.Close();
                    CreateResultCollector();
                }
            }
        }

        object? Restart(Command c, Response response)
        {
            // Restart handling is left entirely to the derived class; the response goes back
            // unchanged.
            OnRestartCommand(c);
            return response;
        }
    }
}
