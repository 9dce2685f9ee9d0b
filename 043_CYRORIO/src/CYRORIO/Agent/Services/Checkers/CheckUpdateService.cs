#region

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Services.Base;
using CYRORIO.Agent.Services.Settings;
using CYRORIO.Agent.Services.Support;
using CYRORIO.Agent.Settings.Options;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

#endregion

namespace CYRORIO.Agent.Services.Checkers;

/// <summary>
///     The Updater's class
/// </summary>
/// <seealso cref="UpdateServiceBase" />
public sealed class CheckUpdateService : UpdateServiceBase, ICheckUpdateService
{
	/// <summary>
	///     The key used to encrypt the UH file
	/// </summary>
	private const string HistoryCryptoKey = "HISTORY_ENCRYPTION_KEY_PLACEHOLDER";

	/// <summary>
	///     The application options
	/// </summary>
	private readonly AppOptions _appOptions;

	/// <summary>
	///     The service provider
	/// </summary>
	private readonly IServiceProvider _serviceProvider;

	/// <summary>
	///     The UH file path
	/// </summary>
	private readonly string _uhFilePath;

	/// <summary>
	///     The command service
	/// </summary>
	private ICommandService _commandService;

	/// <summary>
	///     The register service
	/// </summary>
	private IRegisterService _regService;

	/// <summary>
	/// Static, so the window length is shared by all instances of this service. Measured in hours.
	/// </summary>
	private static int _uoSleepDurationOnSpam = 1;

	public event EventHandler<Exception> OnError;

	/// <summary>
	///     The updater's description.
	/// </summary>
	/// <value></value>
	public string Description => "Check for updates";

	private List<Tuple<DateTime, string>> _whatCallUpdate = new List<Tuple<DateTime, string>>();

	/// <summary>
	/// Initializes an instance of the class.
	/// </summary>
	/// <param name="appOptions">The application options.</param>
	/// <param name="serviceProvider">The service provider.</param>
	/// <param name="notifyService">The notify service.</param>
	/// <param name="settingsService">The settings service.</param>
	/// <param name="clientFactory">The client factory.</param>
	/// <param name="loggerFactory">The logger factory.</param>
	public CheckUpdateService(IOptions<AppOptions> appOptions, IServiceProvider serviceProvider,
		INotifyService notifyService, ISettingsService settingsService, IHttpClientFactory clientFactory,
		ILoggerFactory loggerFactory) : base(notifyService, settingsService, clientFactory, loggerFactory)
	{
		_appOptions = appOptions.Value;
		_serviceProvider = serviceProvider;

		_uhFilePath = CyrorioUpdateHelper.GetUhFilePath();

		// History is loaded once at construction. A missing file leaves the list empty.
		GetUOHistory();
	}

	/// <summary>
	///     Performs the updater's logic.
	/// </summary>
	/// <returns>
	///     <see cref="bool"/>.
	/// </returns>
	protected override async Task<bool> TryUpdateAsync()
	{
		return await TryCheckUpdateAsync(true, true).ConfigureAwait(false);
	}

	/// <summary>
	/// Gets a value indicating whether the break a processing on an update success.
	/// </summary>
	/// <value><c>true</c> if true; otherwise, <c>false</c>.</value>
	protected override bool BreakProcessingOnUpdateSuccess => true;

	#region Methods

	/// <summary>
	/// Tries the check update.
	/// </summary>
	/// <param name="useCache">if set to <c>true</c> [use cache].</param>
	/// <param name="throwException">if set to <c>true</c> [throw exception].</param>
	/// <returns>
	/// Task&lt;bool&gt;
	/// </returns>
	public async Task<bool> TryCheckUpdateAsync(bool useCache, bool throwException)
	{
		try
		{
			// Services are resolved from the provider on first use. Later calls keep the resolved
			// instances.
			CheckServices();

			if (!_regService.IsRegistered)
			{
				_logger.Warning("Can't pefrorm checking agent update, because a computer isn't registered!");
				return false;
			}

			var checkUpdateResponseData = await GetNewBuildVersionAsync(useCache).ConfigureAwait(false);
			if (checkUpdateResponseData is not null)
			{
				string buildUrl = checkUpdateResponseData.BuildUrl;
				if (checkUpdateResponseData.NeedToUpdate)
				{
					// With automatic updates off, the build is only logged. Nothing is added to
					// history, so the throttle is untouched.
					if (!_appOptions.AutoUpdate)
					{
						_logger.Information("New agent build available: " + buildUrl);
						return false;
					}
					// A NeedToUpdate response without a URL cannot be forced and is not recorded.
					if (string.IsNullOrWhiteSpace(buildUrl))
					{
						_logger.Information("Newer client build available but it has not been provided.");
						return false;
					}

					// Updates only when the server build is strictly higher than the executing
					// assembly version. An unparsable server version throws and ends up in the
					// catch below.
					if (!ValidateVersion(checkUpdateResponseData.CurrentBuildNumber))
					{
						return false;
					}

					lock (_whatCallUpdate)
					{
						if (_whatCallUpdate.Count > 0)
						{
							var lastElement = _whatCallUpdate.LastOrDefault();

							// The throttle window is _uoSleepDurationOnSpam hours: normally 1
							// hour, or 12 to 23 hours after a throttle was triggered. Only the
							// newest history entry is checked against the window.
							if ((DateTime.UtcNow - lastElement.Item1).TotalMinutes <= (_uoSleepDurationOnSpam * 60))
							{
								if (buildUrl.EqualsIgnoreCase(lastElement.Item2))
								{
									// History holds at most three entries, so a count of 3 means
									// every recorded request was for this same build URL.
									int countCalls = _whatCallUpdate.Count(x => x.Item2.EqualsIgnoreCase(buildUrl));
									if (countCalls >= 3)
									{
										if (_uoSleepDurationOnSpam < 12)
										{
											// Random.Next(12, 24) yields 12 to 23 inclusive. The
											// value is only raised when it is still below 12, so
											// repeated throttling keeps the first long window
											// instead of rolling a new one.
											_uoSleepDurationOnSpam = _random.Next(12, 24);
										}

										_logger.Information($"Update {buildUrl} request was ignored because the last updates were created at {lastElement.Item1}. Please wait for {_uoSleepDurationOnSpam} hours to try again.");
										return false;
									}
								}
							}

						}
					}

					// A request that passes the throttle resets the window to 1 hour.
					_uoSleepDurationOnSpam = 1;

					// Recorded and saved before the update is forced, so the request counts even
					// if ForceUpdate fails.
					AddUOToHistory(DateTime.UtcNow, buildUrl);

					// Resolves services again before use so a still-null command service gets
					// another lookup.
					CheckServices();

					_commandService.ForceUpdate(buildUrl);
					return true;
				}

				return false;
			}

			// Reached only when the server returned no response body.
			_logger.Information("New client build not available.");
		}
		catch (Exception ex)
		{
			_logger.Error(ex, includeCallerInfo: true);

			_notifyService.Warning("NoConnectToUpdateService");

			// TryUpdateAsync passes true, so the base class sees failures. Other callers can pass
			// false to get false instead.
			if (throwException)
			{
				throw;
			}
		}
		return false;
	}

	/// <summary>
	/// Gets the new build version asynchronous.
	/// </summary>
	/// <param name="useCache">if set to <c>true</c> [use cache].</param>
	/// <returns>
	/// Task&lt;CheckUpdateResponseData&gt;
	/// </returns>
	private async Task<CheckUpdateResponseData> GetNewBuildVersionAsync(bool useCache)
	{
		try
		{
			CheckUpdateRequestData checkUpdateRequestData = new();

			RequestDataHelper.PrepareData(checkUpdateRequestData, _settingsService.GetOwnerId(true), _settingsService.IsNetworkAgent(),
					_settingsService.GetSELLARIOStageKey(), _logger);

			string endpoint = _settingsService.GetApiClientEndpoint();
			// The bool is written into the query as "True" or "False".
			string apiTargetUrl = $"{endpoint}/check?cache={useCache}";

			_logger.Debug(
				$"Try to request a Build Number of Agent. Address: {endpoint}. Platform: {checkUpdateRequestData.Computer.Platform}. SELLARIOStageKey: {checkUpdateRequestData.SELLARIOStageKey}");

			using var client = _clientFactory.CreateClientWithRequestId(string.Empty, checkUpdateRequestData.Computer.HID);

			var checkUpdateResponseData =
				await HttpHelper.PostAsync<CheckUpdateRequestData, CheckUpdateResponseData>(
					client, apiTargetUrl, checkUpdateRequestData).ConfigureAwait(false);

			// A server-reported error becomes a low-priority ProblemException, so it is handled
			// like any other failure.
			if (checkUpdateResponseData?.Error == true)
			{
				var exceptionData = new ProblemException(checkUpdateResponseData.ErrorCode,
					checkUpdateResponseData.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Low);
				throw exceptionData;
			}

			return checkUpdateResponseData;
		}
		catch (Exception ex)
		{
			OnError?.Invoke(this, ex);
			_logger.Error(ex, includeCallerInfo: true);
			// Rethrown after raising OnError, so the caller's catch logs it again and sends the
			// connection warning.
			throw;
		}
	}

	/// <summary>
	/// Saves the UO history.
	/// </summary>
	private void SaveUOHistory()
	{
		var dir = Path.GetDirectoryName(_uhFilePath);
		if (!Directory.Exists(dir))
		{
			Directory.CreateDirectory(dir);
		}

		lock (_whatCallUpdate)
		{
			try
			{
				string root = JsonConvert.SerializeObject(_whatCallUpdate);
				root = CryptoHelper.SimpleEncrypt(root, HistoryCryptoKey, null, CryptoAlgorithm.Aes);
				File.WriteAllText(_uhFilePath, root);
			}
			catch
			{
				// If writing the file fails, the in-memory history is emptied, so throttling
				// starts over from nothing.
				_whatCallUpdate.Clear();
			}
		}
	}

	/// <summary>
	/// Gets the UO history.
	/// </summary>
	private void GetUOHistory()
	{
		if (!File.Exists(_uhFilePath))
		{
			return;
		}

		try
		{
			lock (_whatCallUpdate)
			{
				_whatCallUpdate.Clear();

				string root = File.ReadAllText(_uhFilePath);
				root = CryptoHelper.SimpleDecrypt(root, HistoryCryptoKey, null, CryptoAlgorithm.Aes);
				_whatCallUpdate = JsonConvert.DeserializeObject<List<Tuple<DateTime, string>>>(root);
			}
		}
		catch
		{
			// Reached when the file cannot be read, decrypted or parsed. The list was already
			// cleared, so this overwrites the stored file with the current, usually empty,
			// history.
			SaveUOHistory();
		}
	}

	/// <summary>
	/// Adds the UO to history.
	/// </summary>
	/// <param name="timeUpdate">The time update.</param>
	/// <param name="buildUrl">The build URL.</param>
	private void AddUOToHistory(DateTime timeUpdate, string buildUrl)
	{
		lock (_whatCallUpdate)
		{
			// Drops the oldest entry first so the list never holds more than three requests, the
			// number the repeat check counts against.
			if (_whatCallUpdate.Count > 2)
			{
				_whatCallUpdate.RemoveAt(0);
			}

			_whatCallUpdate.Add(new Tuple<DateTime, string>(timeUpdate, buildUrl));
		}

		this.SaveUOHistory();
	}

	/// <summary>
	/// Validates the version.
	/// </summary>
	/// <param name="serverVersion">The server version.</param>
	/// <returns>
	/// True if agent's current build's version is lower then server's one.
	/// </returns>
	/// <exception cref="Exception">
	/// The server agent's build version is wrong!
	/// </exception>
	private bool ValidateVersion(string serverVersion)
	{
		var agentCurrent = Assembly.GetExecutingAssembly().GetName().Version;

		if (Version.TryParse(serverVersion, out var agentServer))
		{
			if (agentServer > agentCurrent)
			{
				return true;
			}

			_logger.Warning($"The server agent's build version is lower then the client's one! Agent's current version: {agentCurrent}. But, the agent server's one is: {agentServer}");
			return false;
		}
		throw new Exception($"The server agent's build version is wrong! ({serverVersion})");
	}

	/// <summary>
	/// Checks the services.
	/// </summary>
	private void CheckServices()
	{
		if (_regService is null)
		{
			_regService = (IRegisterService)_serviceProvider.GetService(typeof(IRegisterService));
		}

		if (_commandService is null)
		{
			_commandService = (ICommandService)_serviceProvider.GetService(typeof(ICommandService));
		}
	}
	#endregion Methods
}
