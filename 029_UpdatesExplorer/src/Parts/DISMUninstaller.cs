using CYRORIO.Plugins.CommonDefines;
using CYRORIO.Root;

namespace UpdatesExplorer.Tools
{
    /// <summary>
    /// Installed packages as DISM lists them (written to CommonPaths.UpdatesDir): a KB can be uninstalled when a package names it.
    /// </summary>
    public class DISMUninstaller : Common
    {
        private string _packages = string.Empty;

        public DISMUninstaller(Common common) : base(common) { }

        public void Update()
        {
            var list = Path.Combine(CommonPaths.UpdatesDir, "packages.txt");
            Directory.CreateDirectory(CommonPaths.UpdatesDir);
            using var dism = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("dism.exe", "/Online /Get-Packages /Format:Table") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true });
            File.WriteAllText(list, dism.StandardOutput.ReadToEnd());
            dism.WaitForExit();
            _packages = File.ReadAllText(list);
        }

        public bool CanUninstalled(string kb) =>
            !string.IsNullOrEmpty(kb) && _packages.Contains(kb.Replace("KB", "", StringComparison.OrdinalIgnoreCase), StringComparison.OrdinalIgnoreCase);
    }
}
