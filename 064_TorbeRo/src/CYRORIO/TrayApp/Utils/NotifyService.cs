using System.Net;
using System.Net.Sockets;
using System.Text;
using CYRORIO.Agent.Models.Commands;

namespace CYRORIO.Agent.Common.Models
{
    public class MessageReceivedArgs : EventArgs
    {
        public MessageReceivedArgs(NotifyMessageData message) => Message = message;

        public NotifyMessageData Message { get; }
    }

    /// <summary>Receives the agent's notices: UDP datagrams on 127.0.0.1:11012, UTF-8 "Type|Title|Detail" as
    /// <see cref="NotifyMessageData.Serialize"/> writes them.</summary>
    public sealed class NotifyService : IDisposable
    {
        public const int Port = 11012;
        private UdpClient _client;

        /// <summary>Raised on the synchronization context StartListen ran on (the UI thread), if any.</summary>
        public event EventHandler<MessageReceivedArgs> MessageReceived;

        public void StartListen()
        {
            _client = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
            _ = ListenAsync(_client, SynchronizationContext.Current);
        }

        private async Task ListenAsync(UdpClient client, SynchronizationContext context)
        {
            while (true)
            {
                UdpReceiveResult received;
                try
                {
                    received = await client.ReceiveAsync();
                }
                catch (Exception ex) when (ex is ObjectDisposedException or SocketException)
                {
                    return;
                }

                var message = Parse(Encoding.UTF8.GetString(received.Buffer));
                if (message == null)
                {
                    continue;
                }
                if (context != null)
                    context.Post(_ => MessageReceived?.Invoke(this, new MessageReceivedArgs(message)), null);
                else
                    MessageReceived?.Invoke(this, new MessageReceivedArgs(message));
            }
        }

        /// <summary>The type by name; the detail keeps any further '|'. Null for a datagram of another form.</summary>
        public static NotifyMessageData Parse(string text)
        {
            var parts = text.Split('|', 3);
            if (parts.Length < 3 || !Enum.TryParse<NotifyType>(parts[0], out var type))
            {
                return null;
            }
            return new NotifyMessageData { Type = type, Title = parts[1], Detail = parts[2] };
        }

        public void Dispose() => _client?.Dispose();
    }
}
