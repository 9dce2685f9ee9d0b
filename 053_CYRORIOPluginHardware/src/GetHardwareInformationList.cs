/*
 * Answers the scheduled GetInfo plugin command with the hardware inventory's Plug and Play
 * devices, sorted by class and then by name.
 */
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Shared.Hardware;
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugin.Hardware
{
    public class GetHardwareInformationList : IPluginCommandHandler
    {
        private readonly IHardwareInventory hardwareInventory;

        public GetHardwareInformationList(IHardwareInventory hardwareInventory)
        {
            this.hardwareInventory = hardwareInventory;
        }

        [PluginCommand("GetInfo", Description = "TODO: Description", IsSheduled = true)]
        public async Task<IReadOnlyCollection<PnpDeviceInfo>> Execute(CancellationToken ct)
        {
            // Tuple ordering compares PNPClass first and uses Name only to break ties; ToList
            // materialises the list before the method returns, and the method never awaits.
            return hardwareInventory.GetPnpDeviceInfo(ct)
                                    .OrderBy(device => (device.PNPClass, device.Name))
                                    .ToList();
        }
    }
}
