namespace CYRORIO.Utils
{
    /// <summary>Hardware id of this machine: a GUID kept in a file under the local application data.</summary>
    public static partial class MSP360Data
    {
        private static readonly string HidPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "CYRORIO", "hid");
        private static string _hid;

        /// <param name="cached">true returns the id read earlier in this process, false reads the store again.</param>
        public static string GetHid(bool cached = false)
        {
            if (cached && _hid != null)
            {
                return _hid;
            }
            lock (HidPath)
            {
                var hid = File.Exists(HidPath) ? File.ReadAllText(HidPath).Trim() : null;
                if (string.IsNullOrEmpty(hid))
                {
                    hid = Guid.NewGuid().ToString();
                    Directory.CreateDirectory(Path.GetDirectoryName(HidPath));
                    File.WriteAllText(HidPath, hid);
                }
                return _hid = hid;
            }
        }
    }
}
