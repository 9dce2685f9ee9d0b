using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Constants;
using CYRORIO.Agent.Models.Commands;
using CYRORIO.Agent.Models.Commands.Enums;
using CYRORIO.Agent.Options;
using CYRORIO.Utils.Helpers;
using Microsoft.Extensions.Options;

namespace CYRORIO.Agent.Services.Support;

public sealed class NotifyService : INotifyService, IDisposable
{
    private readonly NotifyOptions _notifyOptions;
    private readonly ILogger<NotifyService>? _log;
    private UdpClient? _udpClient;
    /// <summary>
    /// Maps a message's Detail to the UTC time it was last sent. Entries are only added or
    /// overwritten, never removed here.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _cache = new();

    public NotifyService(IOptions<NotifyOptions> notifyOptions, ILoggerFactory? loggerFactory)
    {
        _notifyOptions = notifyOptions.Value;
        _log = loggerFactory?.CreateLogger<NotifyService>();
    }

    public async Task Notify(NotifyMessageData message, bool force = false)
    {
        if (message == null)
            throw new System.ArgumentException("message == null");

        if (!force)
        {
            // True here means the message is dropped: notifications are off, or its type ranks
            // below the configured level.
            var areSameMessages = _notifyOptions is not { Enabled: true } || message.Type < _notifyOptions.Level;
            if (!areSameMessages && _cache.TryGetValue(message.Detail, out var dateTime))
            {
                var span = DateTime.UtcNow - dateTime;
                // A repeat sent 5 s after the last one is dropped; one sent 11 s after goes out.
                areSameMessages = span.TotalSeconds <= 10;
            }

            if (areSameMessages)
            {
                _log?.Debug($"{nameof(Notify)} {message} is in cache");
                return;
            }
        }

        _log?.Information($"{nameof(Notify)} {message}");
        if (_udpClient is null)
        {
            _udpClient = new UdpClient();
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        try
        {
            var bytes = Encoding.UTF8.GetBytes(message.Serialize());
            await this._udpClient.SendAsync(bytes, bytes.Length, "127.0.0.1", 11012);
            var now = DateTime.UtcNow;
            // This runs only after a successful send, so a failed send does not mute a retry.
            // Forced sends are recorded too, so they still mute unforced repeats for ten seconds.
            _cache.AddOrUpdate(message.Detail, now, (_, _) => now);
        }
        catch(Exception ex)
        {
            _log?.Error(ex);
        }
    }

    public Task Info(string message, bool force = false)
    {
        return Notify(new NotifyMessageData
        {
            Type = NotifyType.Info,
            Title = ConstantSers.NAME,
            Detail = message
        }, force);
    }

    public Task Warning(string message, bool force = false)
    {
        return Notify(new NotifyMessageData
        {
            Type = NotifyType.Warning,
            Title = ConstantSers.NAME,
            Detail = message
        }, force);
    }

    public void Dispose()
    {
        this._udpClient?.Dispose();
    }
}
