/*
 * Decides which PnP devices to leave out of the hardware summary. A device is excluded when its
 * PNPClass, Name or PNPDeviceID contains any entry of the matching list, ignoring case. The lists
 * are public fields, so a caller can change them on each instance before calling Find.
 */
using CYRORIO.Plugins.Shared.Hardware;
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Root;
using System.Collections.Generic;
using System;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class HardwareCollectorExcludeLists
    {
        /// <summary>
        /// Entries are matched as substrings, not as exact class names, so any class that contains
        /// an entry is excluded too.
        /// </summary>
        public List<string> PNPClasses = new()
        {
            "AudioEndpoint",
            "DigitalMediaDevices",
            "MEDIA",
            "Miracast",
            "Monitor",
            "Keyboard",
            "Mouse",
            "Ports",
            "Printer",
            "PrintQueue",
            "SoftwareComponent",
            "SoftwareDevice",
            "WSDPrintDevice",
            "Bluetooth",
            "Display",
            "HIDClass",
            "Image",
            "XnaComposite",
            "WPD"
        };
        /// <summary>
        /// Any device name that contains one of these fragments, for example "(redirected", is
        /// excluded.
        /// </summary>
        public List<string> Names = new()
        {
            "(redirected",
            "Remote Desktop Keyboard Device",
            "Remote Audio",
            "Microsoft Remote Display Adapter",
            "Remote Desktop Mouse Device"
        };
        public List<string> PNPDeviceIDs = new()
        {
            @"STORAGE\VOLUMESNAPSHOT",
            @"SWD\MSDAS"
        };

        /// <summary>
        /// Returns true on the first match, checking PNPClass, then Name, then PNPDeviceID. A null
        /// property throws NullReferenceException, which Find does not catch.
        /// </summary>
        public bool Find(PnpDeviceInfo pnpDeviceInfo)
        {
            foreach (var i in PNPClasses)
            {
                if (pnpDeviceInfo.PNPClass.Contains(i, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            foreach (var i in Names)
            {
                if (pnpDeviceInfo.Name.Contains(i, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            foreach (var i in PNPDeviceIDs)
            {
                if (pnpDeviceInfo.PNPDeviceID.Contains(i, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
