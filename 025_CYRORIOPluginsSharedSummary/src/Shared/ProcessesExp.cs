using System.Diagnostics;
using System.Runtime.InteropServices;
using CYRORIO.Plugin.Commands;

namespace CYRORIO.Plugins.Extensions.ProcessesExp
{
    /// <summary>Starts a program in the session of the user at the console (Windows only).</summary>
    public static class ProcessLauncher
    {
        [DllImport("kernel32.dll")] private static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)] private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
        [DllImport("kernel32.dll")] private static extern bool CloseHandle(IntPtr handle);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        public static void LaunchProcessAsUser(string fileName, string arguments, string workingDirectory, bool hidden)
        {
            if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("Starting a process in the user's session needs Windows.");
            if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out var token))
                throw new StartProcessAsCurrentUserErrorException("No user is logged on at the console", new System.ComponentModel.Win32Exception());
            try
            {
                const int STARTF_USESHOWWINDOW = 1;
                const uint CREATE_NO_WINDOW = 0x08000000;
                var si = new STARTUPINFO { cb = Marshal.SizeOf<STARTUPINFO>(), lpDesktop = @"winsta0\default", dwFlags = hidden ? STARTF_USESHOWWINDOW : 0 };
                if (!CreateProcessAsUser(token, null, $"\"{fileName}\" {arguments}", IntPtr.Zero, IntPtr.Zero, false, hidden ? CREATE_NO_WINDOW : 0,
                        IntPtr.Zero, workingDirectory, ref si, out var pi))
                    throw new StartProcessAsCurrentUserErrorException(fileName, new System.ComponentModel.Win32Exception());
                CloseHandle(pi.hThread);
                CloseHandle(pi.hProcess);
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }

    /// <summary>Restarts or shuts down the machine with shutdown.exe (Windows only).</summary>
    public class WAPIHaltLock
    {
        public void Shutdown(bool forceAppsClosed, bool reboot)
        {
            if (!OperatingSystem.IsWindows()) throw new PlatformNotSupportedException("Restarting the machine is done on Windows only.");
            using var p = Process.Start("shutdown.exe", $"{(reboot ? "/r" : "/s")} /t 0{(forceAppsClosed ? " /f" : "")}");
        }
    }
}
