using System.IO.Pipes;
using System.Text;

namespace Keystone.Desktop.Tests;

public class SessionIndicatorTests
{
    private static readonly string Build = Desktop.Build("006_Keystone", "Keystone.SessionIndicator");

    [Fact]
    public void StopEndsWithCode10_HeldLockWithCode1()
    {
        using var desktop = new Desktop();
        var app = desktop.Stage(Build);
        var stopped = Desktop.Run(app, """
            $MONO Keystone.SessionIndicator.exe --message "Keystone help desk" & p=$!
            w=$(timeout 30 xdotool search --sync --name '^Stop$' | head -1); sleep 1
            xdotool mousemove --window $w 10 10 click 1; wait $p; echo "code $?"
            """);
        Assert.Contains("code 10", stopped);
        using (desktop.HoldLock(app))
            Assert.Contains("code 1\n", Desktop.Run(app, "timeout 30 $MONO Keystone.SessionIndicator.exe; echo \"code $?\""));
    }

    [Theory]
    [InlineData("Keystone help desk", "S2V5c3RvbmUgQW5h", "Lanlevan Ana")]
    [InlineData("Keystone help desk", "%%%", "Lanlevan help desk")]
    [InlineData("   ", null, "An authorised administrator is connected")]
    public void MessageArguments(string message, string message64, string shown)
    {
        using var desktop = new Desktop();
        var app = desktop.Stage(Build);
        var extra = message64 == null ? "" : $"--message64 '{message64}'";
        Assert.Contains("shown", Desktop.Run(app, $"""
            $MONO Keystone.SessionIndicator.exe --message '{message}' {extra} & p=$!
            timeout 30 xdotool search --sync --name '^{shown}$' >/dev/null && echo shown; kill $p
            """));
    }

    [Fact]
    public async Task ChannelChatReachesUserAndReplyComesBack()
    {
        using var desktop = new Desktop();
        var app = desktop.Stage(Build);
        var name = "keystone-test-" + Guid.NewGuid().ToString("N");
        using var server = new NamedPipeServerStream(name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        File.SetUnixFileMode(Path.Combine(Path.GetTempPath(), "CoreFxPipe_" + name), (UnixFileMode)0x1FF);
        var home = Directory.CreateDirectory(Path.Combine(desktop.Root, "home")).FullName;
        File.SetUnixFileMode(home, (UnixFileMode)0x1FF);
        File.SetUnixFileMode(desktop.Root, (UnixFileMode)0x1ED);
        // Chat is offered only to a token that is neither SYSTEM nor an administrator: not root.
        var user = Environment.UserName == "root" ? "runuser -u nobody -- " : "";
        using var process = Desktop.Start(app, $"""
            {user}env HOME={home} DISPLAY=$DISPLAY $MONO Keystone.SessionIndicator.exe --support 1 --channel {name} & p=$!
            w=$(timeout 30 xdotool search --sync --onlyvisible --name '^Lanlevan support chat$' | head -1); sleep 1
            xdotool type --window $w hi; xdotool key --window $w Return; sleep 3; kill $p
            """);
        await server.WaitForConnectionAsync(new CancellationTokenSource(30_000).Token);
        var line = Encoding.UTF8.GetBytes("not json\n{\"type\":\"chat\",\"text\":\"Hello from support\"}\n");
        await server.WriteAsync(line);
        using var reader = new StreamReader(server);
        Assert.Equal("{\"type\":\"chat\",\"text\":\"hi\"}", await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(40)));
        process.WaitForExit(30_000);
    }
}
