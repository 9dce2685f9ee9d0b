/*
 * Fetches the alert notification profile from the settings service, compares it with a copy cached
 * in local storage, rewrites that cache and publishes the notifications, post actions and
 * modification time through an event. TryUpdateSettingsAsync calls GetSettings, which works out
 * whether the remote data differs from the cache. The result is applied on the first successful
 * call or whenever a difference was found. AlertSettings and PostActions share one lock object.
 * Failures are logged and reported through OnError, so TryUpdateSettingsAsync returns false
 * instead of throwing.
 */
using SELLARIO.Settings.Client;
using Newtonsoft.Json;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Alert.Models.NotificationSettings;
using SELLARIO.Settings.Models;
using CYRORIO.Plugin.Base.Interfaces;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Extensions;

namespace CYRORIO.Agent.Services.Settings
{
	public sealed class UpdateAlertSettingsService : UpdateSettingsServiceBase, IUpdateAlertSettingsService
	{
		private const string SettingsStorageKey = "CyrorioAlertSettingsStorageKey";
		private const string CompanyIdStorageKey = "CompanyIdStorageKey";
		/// <summary>Named HTTP client of the settings service.</summary>
		private const string Source = "SettingsService";

		/// <summary>
		/// Odczytuje i aplikuje nowe ustawienia.
		/// </summary>
		/// <returns>True gdy udało się załadować dane</returns>
		public override async Task<bool> TryUpdateSettingsAsync()
		{
			try
			{
				var settings = await GetSettings();
				if (settings == null)
				{
					return false;
				}

				// A successful fetch with no detected change after initialization returns true
				// without touching the properties or raising AlertSettingsChanged.
				if (false == _settingsInitialized || settings.ApplyActions)
				{
					AlertSettings = settings.Notifications;
					PostActions = settings.PostActions;
					AlertSettingsChanged?.Invoke(this, new AlertSettingsChangedEventArgs(AlertSettings, PostActions, settings.LastModified));

					if (false == _settingsInitialized)
					{
						_settingsInitialized = true;
					}
				}

				return true;
			}
			catch (Exception exception)
			{
				// Exceptions rethrown by GetSettings end up here, so callers only see false plus
				// the OnError notification.
				_logger.Error(exception);
				OnError?.Invoke(this, exception);
			}

			return false;
		}

		public event EventHandler<AlertSettingsChangedEventArgs> AlertSettingsChanged;
		public event EventHandler<Exception> OnError;
		private readonly ICyrorioAlertSettingsClient _settingsClient;
		private readonly IStorageManager _storageManager;

		private Guid? _settingsCompanyId;
		private string _alertSettings;
		private CyrorioAlertPostAction _postActions;

		public UpdateAlertSettingsService(INotifyService notifyService, ISettingsService settingsService, IStorageManager storageManager, IHttpClientFactory clientFactory, ILoggerFactory loggerFactory) : base(notifyService, settingsService, clientFactory, loggerFactory)
		{
			_storageManager = storageManager;
			// The client is created once per service instance and tagged with a request id built
			// from GetHid.
			var httpClient = _clientFactory.CreateClientWithRequestId(Source, MSP360Data.GetHid());
			_settingsClient = new SettingsServiceClient(httpClient, _settingsService.GetSettingsServiceEndpoint(), _settingsService.GetSELLARIOStageKey());
		}

		public string Description => "alert settings";

		/// <summary>
		/// Nowe ustawienia alertów
		/// </summary>
		public string AlertSettings
		{
			// Both accessors take the same lock so that readers on other threads see a
			// consistently assigned reference.
			get
			{
				lock (_settingsLocker)
					return _alertSettings;
			}
			private set
			{
				lock (_settingsLocker)
					_alertSettings = value;
			}
		}

		/// <summary>
		/// Akcje wykonywane po wysłaniu alarmu
		/// </summary>
		public CyrorioAlertPostAction PostActions
		{
			get
			{
				lock (_settingsLocker)
					return _postActions;
			}
			private set
			{
				lock (_settingsLocker)
					_postActions = value;
			}
		}

		private async Task<AlertSettingsResult> GetSettings()
		{
			try
			{
				var defaultStorageId = _storageManager.GetDefaultStorageId();

				var profile = await _settingsClient.GetCyrorioHeaderAlertProfileAsync(
					_settingsService.GetOwnerId(),
					MSP360Data.GetHid());
				var settingsMetaData = profile?.SettingsMetaData;
				var postAction = profile?.PostActions;
				var lastModified = profile?.LastModified;

				//do we need to reset local storage
				var needToReload = false;

				// needToReload becomes true when there is no cache entry, when only one side has
				// post actions, when the two sides' post actions serialize to different JSON, or
				// when the MD5 values differ. If an entry exists but reads back as null, it stays
				// false.
				if (_storageManager.TryGetData<SettingsExtended>(defaultStorageId, SettingsStorageKey,
					out var localSettings))
				{
					if (localSettings != null)
					{
						if (localSettings.PostActions != null)
						{
							if (postAction == null)
							{
								needToReload = true;
							}
							else
							{
								// Post actions are compared by their serialized JSON, so two
								// distinct objects with identical content count as unchanged.
								var pasJsonEx = JsonConvert.SerializeObject(localSettings.PostActions);
								var pasJsonAct = JsonConvert.SerializeObject(postAction);
								if (pasJsonEx != pasJsonAct)
								{
									needToReload = true;
								}
							}
						}
						else
						{
							if (postAction != null)
							{
								needToReload = true;
							}
						}

						if (localSettings.Md5 != settingsMetaData?.Md5)
						{
							needToReload = true;
						}
					}
				}
				else
				{
					needToReload = true;
				}

				SettingsExtended remote = null;
				// A missing profile or metadata yields an empty result with ApplyActions false.
				// Storage is left untouched, nothing is applied, and TryUpdateSettingsAsync still
				// returns true.
				if (settingsMetaData == null)
				{
					_logger.Warning($"response from configured server is null");
					return new AlertSettingsResult();
				}

				// Keeps the later of the two timestamps. If the profile's own LastModified is
				// null, the lifted comparison is false and lastModified stays null.
				if (lastModified < settingsMetaData.LastModified)
				{
					lastModified = settingsMetaData.LastModified;
				}

				if (needToReload)
				{
					_logger.Information($"Fetch settings with MD5={settingsMetaData.Md5}, LastModified={lastModified}, PATH='{settingsMetaData.Path}'");
				}
				else
				{
					_logger.Information($"Load settings from local storage with MD5={settingsMetaData.Md5}, LastModified={lastModified}, PATH='{settingsMetaData.Path}'");
				}
				#region check reasoning why we're overwriting localstorage or not
				// Notifications are kept as a JSON string, which is how they are cached and passed
				// on.
				var notifications = JsonConvert.SerializeObject(profile.Notifications);
				var md5 = settingsMetaData.Md5;

				if(postAction == null)
				{
					_logger.Information($"Server returns no actions to post (postAction=null); localStorage data with actions would be reset");
				}
				else
				{
					_logger.Information($"Setting parameters to override localstorage");
				}
				
				// The cache is overwritten on every successful fetch, whether or not a change was
				// detected, so the next poll compares against the latest server data.
				remote = new SettingsExtended
				{
					Notifications = notifications,
					Md5 = md5,
					LastModified = lastModified,
					PostActions = postAction
				};
				#endregion

				_storageManager.SetData(defaultStorageId, SettingsStorageKey, remote, true);
				AlertSettingsResult settingsResult = new AlertSettingsResult();
				settingsResult.Notifications = remote.Notifications;
				settingsResult.PostActions = remote.PostActions;
				settingsResult.LastModified = remote.LastModified;
				// ApplyActions carries the change flag that TryUpdateSettingsAsync uses to decide
				// whether to apply and raise the event.
				settingsResult.ApplyActions = needToReload;
				return settingsResult;
			}
			catch (Exception exception)
			{
				_logger.Error(exception);
				_notifyService.Warning("Failed to load Alert settings.");
				// The user-facing warning is issued before rethrowing, and the caller then reports
				// the same exception through OnError.
				throw;
			}
		}

		/// <summary>
		/// Provides a class to hold existing Alert settings
		/// </summary>
		private class SettingsExtended
		{
			public DateTime? LastModified { get; set; }
			public string Notifications { get; set; }
			public string Md5 { get; set; }
			public CyrorioAlertPostAction PostActions { get; set; }
		}

		/// <summary>
		/// Provides a class to hold new Alert settings
		/// </summary>
		private class AlertSettingsResult
		{
			public DateTime? LastModified { get; set; }
			public string Notifications { get; set; }
			public CyrorioAlertPostAction PostActions { get; set; }
			public bool ApplyActions;
		}

		/// <summary>
		/// Loads the cached company id from storage only on first use, then prefers the settings
		/// service's current value when it is present and differs, persisting it. If the service
		/// returns null, the cached value is kept.
		/// </summary>
		Guid? GetCompanyIdFromProperSource(Guid defaultStorageId)
		{
			if (_settingsCompanyId == null && _storageManager.TryGetData<Guid>(defaultStorageId, CompanyIdStorageKey, out Guid companyId))
			{
				_settingsCompanyId = companyId;
			}

			var companyIdRecent = _settingsService.GetCompanyId();
			if (_settingsCompanyId != companyIdRecent && companyIdRecent.HasValue)
			{
				_logger.Information($"CompanyId from settings ({_settingsCompanyId}) differs from the real one from settings service ({companyIdRecent}) - saving the latter.");
				_settingsCompanyId = companyIdRecent;
				_storageManager.SetData(defaultStorageId, CompanyIdStorageKey, companyIdRecent.Value, true);
			}

			return _settingsCompanyId;
		}
	}
}
