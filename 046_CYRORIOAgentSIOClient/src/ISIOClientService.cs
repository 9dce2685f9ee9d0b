/*
 * Defines the socket client's connection contract: connect to a worker node endpoint through a
 * proxy connector, disconnect, expose state and owner and session ids, and raise connection, error
 * and pong-timeout events.
 */
using System;
using Quobject.SocketIoClientDotNet.Client;

namespace CYRORIO.Agent.SIO.Client
{
    public interface ISIOClientService
    {
        Guid OwnerId { get; set; }
        Guid SessionId { get; set; }
        bool IsClosed { get; }
        bool IsConnected { get; }
        void Connect(string workerNodeEndpoint, SuperSocket.ClientEngine.IProxyConnector proxy);
        void Disconnect();

        event EventHandler Connected;
        event EventHandler Closed;
        event EventHandler Disconnected;
        event EventHandler<object> Error;
        event EventHandler<TimeSpan> PongTimeout;
    }
}
