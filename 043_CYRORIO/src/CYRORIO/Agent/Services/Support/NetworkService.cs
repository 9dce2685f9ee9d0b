/*
 * Runs a LAN discovery exchange over UDP on one fixed port. A long-running loop broadcasts an
 * encrypted ping every hour while the settings mark this machine as a network agent. A receive
 * loop answers pings with this machine's MAC address and collects the replies of other machines.
 * Replies are cached by hardware id, and once no new reply has arrived for 60 seconds the whole
 * cache is posted to the API's network update endpoint. Start and Stop share one replaceable token
 * source, so Restart gives both loops a fresh token and a new listening socket.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using CYRORIO.Agent.Common.Helpers;
using CYRORIO.Agent.Extensions;
using CYRORIO.Agent.Models;
using CYRORIO.Agent.Settings.Services;
using CYRORIO.Utils;
using CYRORIO.Utils.Exceptions;
using CYRORIO.Utils.Extensions;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Services.Support;

public sealed class NetworkService: IDisposable, INetworkService
{
	private readonly ISettingsService settingsService;
	private readonly ILogger<NetworkService> logger;
	private readonly System.Net.Http.IHttpClientFactory clientFactory;
	/// <summary>
	/// The same port is used for listening, for direct replies and for broadcasts.
	/// </summary>
	private const int Port = 48678;
	private UdpClient? udpClient;
	/// <summary>
	/// Keyed by the sender's hardware id, so a later reply from the same machine replaces its
	/// earlier one. Entries are never removed here, so each upload carries every machine heard
	/// since startup.
	/// </summary>
	private readonly ConcurrentDictionary<string, UdpPingResultData> dataCache = new();

	/// <summary>
	/// True while a DelayUpdate task is pending. HandleDelayUpdate sets it under _timeLocker, so a
	/// burst of replies starts only one waiting upload.
	/// </summary>
	private volatile bool delayUpdate;

	/// <summary>
	/// TypeNameHandling.All writes a $type into every object. This lets the receiver rebuild the
	/// concrete ping or result type behind BaseRequestData, and the binder limits which types may
	/// be created.
	/// </summary>
	private readonly JsonSerializerSettings settings = new()
	{
		TypeNameHandling = TypeNameHandling.All,
		SerializationBinder = new RequestTypeBinder()
	};

	private sealed class RequestTypeBinder : Newtonsoft.Json.Serialization.DefaultSerializationBinder
	{
		public override Type BindToType(string? assemblyName, string typeName)
		{
			var type = base.BindToType(assemblyName, typeName);

			if(!IsAllowed(type))
				throw new JsonSerializationException($"Type {typeName} is not allowed");

			return type;
		}

		/// <summary>
		/// Arrays are judged by their element type. A generic type passes only if its definition is
		/// Nullable&lt;&gt;, is in System.Collections.Generic or is under the application's
		/// namespace prefix, and every type argument also passes. For example, List&lt;string&gt;
		/// is allowed, but Dictionary&lt;string, Type&gt; fails because Type is not in the list.
		/// </summary>
		private static bool IsAllowed(Type type)
		{
			if(type.IsArray)
				return IsAllowed(type.GetElementType()!);

			if(type.IsGenericType)
			{
				var definition = type.GetGenericTypeDefinition();

				if(definition != typeof(Nullable<>) && definition.Namespace != "System.Collections.Generic" && !(definition.Namespace?.StartsWith("CYRORIO.") ?? false))
					return false;

				return type.GetGenericArguments().All(IsAllowed);
			}

			return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || (type.Namespace?.StartsWith("CYRORIO.") ?? false);
		}
	}

	private CancellationTokenSource cancelDelayUpdateToken = new();

	private readonly object _tokenLocker = new();

	private DateTime delayUpdateTime = DateTime.MinValue;

	private readonly object _timeLocker = new();

	public NetworkService(ISettingsService settingsService, System.Net.Http.IHttpClientFactory clientFactory, ILoggerFactory loggerFactory)
	{
		this.settingsService = settingsService;
		this.logger = loggerFactory.CreateLogger<NetworkService>();
		this.clientFactory = clientFactory;
	}


	/// <summary>
	/// The token source is replaced before anything starts, so both loops and later DelayUpdate
	/// runs observe the new one. pauseTime delays only the first broadcast. Receive throws if a
	/// socket still exists, so Start needs a Stop before it can run again.
	/// </summary>
	public void Start(TimeSpan? pauseTime = null)
	{
		CancelToken = new CancellationTokenSource();

		Task.Factory.StartNew(async () =>
		{
			await UpdateHandleErrorAsync(pauseTime, CancelToken.Token);
		}, CancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

		Receive(CancelToken.Token);
	}

	public void Stop()
	{
		// Cancels both loops, gives them a second to notice, then closes the socket so Receive can
		// bind again.
		CancelToken.Cancel();

		Task.Delay(1_000).Wait();

		Close();
	}

	public void Restart(TimeSpan? pauseTime = null)
	{
		Stop();

		Start(pauseTime);
	}

	public void Broadcast()
	{
		try
		{
			Send(new UdpPingRequestData());
		}
		catch(Exception exception)
		{
			logger.Error(exception);
		}
	}

	private CancellationTokenSource CancelToken
	{
		get
		{
			lock(_tokenLocker)
			{
				return cancelDelayUpdateToken;
			}
		}
		set
		{
			lock(_tokenLocker)
			{
				cancelDelayUpdateToken = value;
			}
		}
	}

	/// <summary>
	/// The loop keeps ticking hourly even when the machine is not a network agent, so a change to
	/// that setting takes effect at the next tick. Cancellation ends the loop quietly.
	/// </summary>
	private async Task UpdateHandleErrorAsync(TimeSpan? pauseTime, CancellationToken token)
	{
		try
		{
			if(pauseTime.HasValue)
				await Task.Delay(pauseTime.Value, token);

			while(!token.IsCancellationRequested)
			{
				if(settingsService.IsNetworkAgent())
					Broadcast();

				await Task.Delay(TimeSpan.FromMinutes(60), token);
			}
		}
		catch(OperationCanceledException)
		{
		}
	}

	private void Receive(CancellationToken token)
	{
		if(udpClient != null)
			throw new Exception("Понг уже запущен");

		logger.Debug($"Подключаем понг {Port} порта");

		udpClient = new UdpClient();

		udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);

		// Binds on all IPv4 interfaces, so both broadcast and directed datagrams arrive here.
		udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, Port));

		Task.Factory.StartNew(async () =>
		{
			try
			{
				while(!token.IsCancellationRequested)
				{
					var result = await udpClient.ReceiveAsync(CancelToken.Token);

					// A datagram that arrives just as cancellation fires is dropped instead of
					// handled.
					if(token.IsCancellationRequested)
						break;

					logger.Debug($"Данные получены от= {result.RemoteEndPoint.Address}");

					HandleReceive(result);
				}
			}
			catch(OperationCanceledException)
			{

			}
			catch(Exception exception)
			{
				logger.Error(exception);
			}
		}, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
	}

	private void Close()
	{
		if(udpClient != null)
		{
			logger.Debug($"Закрываем понг {Port} порта");

			udpClient.Close();
			udpClient.Dispose();

			udpClient = null;
		}
	}

	private void HandleReceive(UdpReceiveResult result)
	{
		try
		{
			var request = JsonConvert.DeserializeObject<BaseRequestData>(
				CryptoHelper.SimpleDecrypt(System.Text.Encoding.UTF8.GetString(result.Buffer), Constants.NET_KEY),
				settings);

			if(request == null)
				return;

			// Ignores messages from another owner or another stage key. It also ignores this
			// machine's own broadcasts that come back to it, which carry the same hardware id.
			if(request.Agent.OwnerId != settingsService.GetOwnerId() || request.Computer.HID == MSP360Data.GetHid() || request.SELLARIOStageKey != settingsService.GetSELLARIOStageKey())
				return;

			switch(request)
			{
				case UdpPingRequestData:
					{
						logger.Debug($"Данные PING получены от= {result.RemoteEndPoint.Address}");

						// The reply goes to the sender's address on the fixed port, not to the
						// port it sent from.
						Send(result.RemoteEndPoint.Address, new UdpPingResultData { MacAddress = GetMacAddress() });

						break;
					}
				case UdpPingResultData data:
					{
						dataCache.AddOrUpdate(data.Computer.HID, data, (k, d) => data);

						// Each reply pushes back the upload deadline.
						HandleDelayUpdate();

						break;
					}
			}
		}
		catch(Exception exception)
		{
			logger.Error(exception);
		}
	}

	private void Send(IPEndPoint endPoint, BaseRequestData data)
	{
		// PrepareData is given the owner id, agent flag and stage key that HandleReceive compares
		// on the receiving side.
		RequestDataHelper.PrepareData(data, settingsService.GetOwnerId(), settingsService.IsNetworkAgent(), settingsService.GetSELLARIOStageKey(), logger);

		// Любые сообщения по сети шифруются ключом
		var endData = System.Text.Encoding.UTF8.GetBytes(CryptoHelper.SimpleEncrypt(JsonConvert.SerializeObject(data, settings), Constants.NET_KEY));

		// The send runs without being awaited, on a new broadcast-enabled client, so the caller
		// never waits. Errors from the send itself stay inside that task.
		Task.Run(async () =>
		{
			using var udpClient = new UdpClient
			{
				EnableBroadcast = true
			};

			await udpClient.SendAsync(endData, endData.Length, endPoint);
		});
	}

	private void Send(IPAddress ip, BaseRequestData data)
	{
		IPEndPoint endPoint = new(ip, Port);

		Send(endPoint, data);
	}

	private void Send(BaseRequestData data)
	{
		IPEndPoint endPoint = new(GetBroadcastAddress() ?? IPAddress.Broadcast, Port);

		Send(endPoint, data);
	}

	public static IPAddress? GetBroadcastAddress()
	{
		// Interfaces with the most gateways are tried first. The first IPv4 unicast address of the
		// first Ethernet interface that is up decides the result.
		foreach(var network in NetworkInterface.GetAllNetworkInterfaces().OrderByDescending(d => d.GetIPProperties().GatewayAddresses.Count).Where(d => d.NetworkInterfaceType == NetworkInterfaceType.Ethernet && d.OperationalStatus == OperationalStatus.Up))
		{
			foreach(UnicastIPAddressInformation address in network.GetIPProperties().UnicastAddresses)
			{
				if(address.Address.AddressFamily == AddressFamily.InterNetwork)
					return GetBroadcastAddress(address);
			}
		}

		return null;
	}

	public static IPAddress GetBroadcastAddress(UnicastIPAddressInformation unicastAddress) => GetBroadcastAddress(unicastAddress.Address, unicastAddress.IPv4Mask);

	public static IPAddress GetBroadcastAddress(IPAddress address, IPAddress mask)
	{
		var ipAdressBytes = address.GetAddressBytes();

		var subnetMaskBytes = mask.GetAddressBytes();

		var broadcastAddress = BitConverter.ToUInt32(ipAdressBytes, 0) | ~BitConverter.ToUInt32(subnetMaskBytes, 0);

		return new IPAddress(BitConverter.GetBytes(broadcastAddress));
	}

	/// <summary>
	/// Always records the latest reply time. Only the caller that finds no pending upload starts
	/// DelayUpdate.
	/// </summary>
	private void HandleDelayUpdate()
	{
		lock(_timeLocker)
		{
			delayUpdateTime = DateTime.UtcNow;

			if(delayUpdate)
				return;

			delayUpdate = true;
		}

		try
		{
			Task.Run(DelayUpdate, CancelToken.Token);
		}
		catch(OperationCanceledException)
		{
		}
	}

	/// <summary>
	/// Polls every 100 ms until 60 seconds have passed since the last reply. For example, replies
	/// at 0 s and 30 s lead to an upload at about 90 s. The finally block clears the flag even when
	/// the upload throws, so later replies can schedule another upload.
	/// </summary>
	private async Task DelayUpdate()
	{
		try
		{
			while(!CancelToken.Token.IsCancellationRequested)
			{
				lock(_timeLocker)
				{
					if((DateTime.UtcNow - delayUpdateTime).TotalSeconds > 60)
						break;
				}

				await Task.Delay(100, CancelToken.Token);
			}

			await UpdateNetwork();
		}
		catch(OperationCanceledException)
		{
		}
		finally
		{
			delayUpdate = false;
		}
	}

	/// <summary>
	/// Chooses the interface by the same order and filter as GetBroadcastAddress. Returns null when
	/// no interface qualifies.
	/// </summary>
	public static string? GetMacAddress()
	{
		var network = NetworkInterface.GetAllNetworkInterfaces().OrderByDescending(d => d.GetIPProperties().GatewayAddresses.Count).Where(d => d.NetworkInterfaceType == NetworkInterfaceType.Ethernet && d.OperationalStatus == OperationalStatus.Up).FirstOrDefault();

		return network?.GetPhysicalAddress().ToString();
	}

	private async Task UpdateNetwork()
	{
		try
		{
			// Takes a snapshot of every cached reply, reducing each to its hardware id and MAC
			// address.
			var data = new UpdateNetworkData
			{
				Agents = dataCache.Values.Select(d => new UpdateNetworkData.UdpData
				{
					HID = d.Computer.HID,
					MacAddress = d.MacAddress
				}).ToArray()
			};

			RequestDataHelper.PrepareData(data, settingsService.GetOwnerId(), settingsService.IsNetworkAgent(), settingsService.GetSELLARIOStageKey(), logger);

			var url = settingsService.GetApiClientEndpoint();

			var endpoint = url + ApiClientUrl.UPDATE_NETWORK;
			
			logger.Information("Отправка данных на сервер по адресу: " + url + " agent : " + data.SELLARIOStageKey);

			using var client = clientFactory.CreateClientWithRequestId(Constants.CLIENT_NAME, data.Computer.HID);

			var response = await HttpHelper.PostAsync<UpdateNetworkData, ErrorResponseData>(client, endpoint, data);

			// An error flag in the server's response becomes a low-priority ProblemException,
			// which is logged and rethrown to DelayUpdate.
			if(response?.Error == true)
				throw new ProblemException(response.ErrorCode, response.ErrorText, AppHelper.GetComputerName(), ProblemPriority.Low);
		}
		catch(Exception exception)
		{
			logger.Error(exception);

			throw;
		}
	}

	/// <summary>
	/// Disposing only stops the service.
	/// </summary>
	public void Dispose() => Stop();
}
