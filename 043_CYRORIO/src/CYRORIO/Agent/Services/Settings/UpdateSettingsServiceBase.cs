/*
 * Abstract base that fits settings refreshing into an update service: the inherited update step
 * only awaits TryUpdateSettingsAsync, which each subclass implements, and passes its result back
 * unchanged. Subclasses also inherit a lock object and an initialized flag to share.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Services.Base;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Mime;
using System.Threading.Tasks;

namespace CYRORIO.Agent.Services.Settings
{
    public abstract class UpdateSettingsServiceBase : UpdateServiceBase
    {
        protected readonly object _settingsLocker = new();

        protected bool _settingsInitialized;
        public UpdateSettingsServiceBase(
            INotifyService notifyService,
            ISettingsService settingsService,
            IHttpClientFactory clientFactory, 
            ILoggerFactory loggerFactory) : base(notifyService, settingsService, clientFactory, loggerFactory)
        {
        }
        
        /// <summary>
        /// Overridden to false, unlike the name-implied alternative of stopping after a successful
        /// update.
        /// </summary>
        protected override bool BreakProcessingOnUpdateSuccess => false;

        protected async override Task<bool> TryUpdateAsync()
        {
            // The result comes only from the subclass settings update; nothing else is checked.
            var settingsUpdated = await TryUpdateSettingsAsync();



            return settingsUpdated;
        }


        /// <summary>
        /// Each subclass implements this, and its bool becomes TryUpdateAsync's result.
        /// </summary>
        public abstract Task<bool> TryUpdateSettingsAsync();


       
    }
}
