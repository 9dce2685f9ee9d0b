namespace CYRORIO.Utils
{
    /// <summary>The rest of the agent's identity store (legacy agent 043): each value a small file beside the HID file.</summary>
    public static partial class MSP360Data
    {
        private static string StorePath(string name) => Path.Combine(Path.GetDirectoryName(HidPath), name);

        private static string Read(string name) => File.Exists(StorePath(name)) ? File.ReadAllText(StorePath(name)).Trim() : null;

        private static void Write(string name, string value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(HidPath));
            File.WriteAllText(StorePath(name), value);
        }

        public static void SetHid(string hid)
        {
            lock (HidPath)
            {
                Write("hid", hid);
                _hid = hid;
            }
        }

        /// <summary>Mutex names of the HID and of the settings root (named as the Windows registry keys that hold them there).</summary>
        public static string GetWindowsRegistryHidPath() => @"SOFTWARE\CYRORIO\HID";

        public static string GetWindowsRegistrySELLARIOPath() => @"SOFTWARE\CYRORIO\";

        public static long GetTimestamp() => long.TryParse(Read("timestamp"), out var ts) ? ts : 0;

        public static void SetTimestamp(long timestamp) => Write("timestamp", timestamp.ToString());

        /// <summary>Copy of the HID outside the store (Linux/macOS), to bring it back when the store is lost.</summary>
        public static string GetUnixBackupHid() => Read("hid.bak");

        public static void SaveUnixBackupHid(string hid, bool overwrite)
        {
            if (overwrite || GetUnixBackupHid() == null)
            {
                Write("hid.bak", hid);
            }
        }

        /// <param name="create">true stores a new id when none is kept.</param>
        public static Guid GetSessionId(bool create)
        {
            if (Guid.TryParse(Read("session"), out var id))
            {
                return id;
            }
            id = create ? Guid.NewGuid() : Guid.Empty;
            if (create)
            {
                SetSessionId(id);
            }
            return id;
        }

        public static void SetSessionId(Guid sessionId) => Write("session", sessionId.ToString());

        public static bool GetNetworkAgent() => Read("networkagent") == bool.TrueString;

        public static void SetNetworkAgent(bool networkAgent) => Write("networkagent", networkAgent.ToString());
    }
}
