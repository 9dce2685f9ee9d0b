using System.Management;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.Shared.Hardware
{
    public interface IHardwareInventory
    {
        IEnumerable<PnpDeviceInfo> GetPnpDeviceInfo(CancellationToken ct);
    }

    /// <summary>
    /// Plug and Play devices from WMI Win32_PnPEntity. Windows only: elsewhere System.Management
    /// throws PlatformNotSupportedException.
    /// </summary>
    public class HardwareInventory : IHardwareInventory
    {
        public IEnumerable<PnpDeviceInfo> GetPnpDeviceInfo(CancellationToken ct)
        {
            using var searcher = new ManagementObjectSearcher("SELECT ConfigManagerErrorCode, Manufacturer, Name, PNPClass, PNPDeviceID, Present, Status, Service FROM Win32_PnPEntity");
            foreach (ManagementBaseObject device in searcher.Get())
            {
                ct.ThrowIfCancellationRequested();
                yield return new PnpDeviceInfo
                {
                    ConfigManagerError = (ConfigManagerError)Convert.ToUInt32(device["ConfigManagerErrorCode"] ?? 0u),
                    Manufacturer = device["Manufacturer"]?.ToString(),
                    Name = device["Name"]?.ToString(),
                    PNPClass = device["PNPClass"]?.ToString(),
                    PNPDeviceID = device["PNPDeviceID"]?.ToString(),
                    Present = device["Present"]?.ToString(),
                    Status = device["Status"]?.ToString(),
                    Service = device["Service"]?.ToString()
                };
            }
        }
    }
}
