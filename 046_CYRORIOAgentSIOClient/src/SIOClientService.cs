using System;
using System.Linq;
using System.Threading.Tasks;
using CYRORIO.Agent.SIO.Client.Common;
using CYRORIO.Agent.SIO.Client.Interfaces;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;

namespace CYRORIO.Agent.SIO.Client
{
    /// <summary>
    /// Socket.IO link to the worker node: identifies the agent in the handshake query, runs each
    /// rm-invoke through the command context and answers with rm-invoke:response; answers rm-ping.
    /// </summary>
    public sealed class SIOClientService : ISIOClientService, IDisposable
    {
        private readonly ICommandContext _commandContext;
        private readonly string _hardwareId;
        private readonly SIOLogger _logger;
        private readonly DateTime _started = DateTime.UtcNow;
        private Socket _socket;
        private DateTime _lastPing;

        public SIOClientService(ICommandContext commandContext, string hardwareId, ILoggerFactory loggerFactory)
        {
            _commandContext = commandContext;
            _hardwareId = hardwareId;
            _logger = new SIOLogger(loggerFactory.CreateLogger<SIOClientService>());
        }

        public Guid OwnerId { get; set; }
        public Guid SessionId { get; set; }
        public bool IsClosed { get; private set; } = true;
        public bool IsConnected { get; private set; }

        public event EventHandler Connected;
        public event EventHandler Closed;
        public event EventHandler Disconnected;
        public event EventHandler<object> Error;
        public event EventHandler<TimeSpan> PongTimeout;

        /// <summary>
        /// The served socket library has no proxy hook, so <paramref name="proxy"/> is not applied.
        /// </summary>
        public void Connect(string workerNodeEndpoint, SuperSocket.ClientEngine.IProxyConnector proxy)
        {
            Disconnect();
            var options = new IO.Options { ForceNew = true, Reconnection = true };
            options.Query = new() { [SioConstants.ProviderId] = OwnerId.ToString(), [SioConstants.HardwareId] = _hardwareId, [SioConstants.SessionId] = SessionId.ToString() };
            var socket = IO.Socket(workerNodeEndpoint, options);
            socket.On(Socket.EVENT_CONNECT, () =>
            {
                IsConnected = true;
                _lastPing = DateTime.UtcNow;
                Connected?.Invoke(this, EventArgs.Empty);
            });
            socket.On(Socket.EVENT_DISCONNECT, reason =>
            {
                IsConnected = false;
                _logger.Error($"Disconnected from worker node: {reason}");
                if ("ping timeout".Equals(reason as string))
                {
                    PongTimeout?.Invoke(this, DateTime.UtcNow - _lastPing);
                }
                Disconnected?.Invoke(this, EventArgs.Empty);
            });
            socket.On(Socket.EVENT_ERROR, OnError);
            socket.On(Socket.EVENT_CONNECT_ERROR, OnError);
            socket.On(SioConstants.RmPing, data =>
            {
                _lastPing = DateTime.UtcNow;
                socket.Emit(SioConstants.RmPingResponse, new JObject
                {
                    [SioConstants.PongTime] = (data as JObject)?[SioConstants.PongTime] ?? _lastPing,
                    [SioConstants.UpTime] = (long)(_lastPing - _started).TotalSeconds
                });
            });
            socket.On(SioConstants.RmInvoke, data => Task.Run(() => Invoke(socket, data as JObject)));
            _socket = socket;
            IsClosed = false;
        }

        private void Invoke(Socket socket, JObject request)
        {
            var response = new JObject
            {
                [SioConstants.CallId] = request?[SioConstants.CallId],
                [SioConstants.ChannelId] = request?[SioConstants.ChannelId]
            };
            try
            {
                var method = (string)request[SioConstants.Method];
                var args = (request[SioConstants.MethodArg] as JArray)?
                    .Select(a => a.Type == JTokenType.String ? (string)a : a.ToString(Newtonsoft.Json.Formatting.None)).ToArray();
                response["result"] = _commandContext.ExecuteCommand((string)request[SioConstants.ProfileFn], method, args);
            }
            catch (Exception exception)
            {
                _logger.Error(exception);
                var error = exception as IError;
                response[SioConstants.Error] = true;
                response[SioConstants.ErrorCode] = error?.ErrorCode ?? exception.HResult;
                response[SioConstants.ErrorCaption] = error?.Caption ?? exception.GetType().Name;
                response[SioConstants.ErrorDescription] = error?.Description ?? exception.Message;
            }
            socket.Emit(SioConstants.RmInvokeResponse, response);
        }

        private void OnError(object error)
        {
            _logger.Error($"Socket error: {error}");
            Error?.Invoke(this, error);
        }

        public void Disconnect()
        {
            if (_socket == null)
            {
                return;
            }
            _socket.Off();
            _socket.Close();
            _socket = null;
            IsConnected = false;
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose() => Disconnect();
    }
}
