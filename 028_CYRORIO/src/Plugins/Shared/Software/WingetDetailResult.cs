/*
 * Carries the outcome of a WinGet detail lookup: success and reboot flags, a message, and the
 * per-package detail records.
 */
using CYRORIO.Plugin.Software.WinGet;
using System.Collections.Generic;
using System.Reflection;

namespace CYRORIO.Plugins.Shared.Software
{
    [System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class WingetDetailResult
    {
        public bool IsCompletedSuccessfully { get; set; } = false;
        public bool IsRebootRequired { get; set; } = false;
        public string Message { get; set; }

        /// <summary>
        /// Null until assigned, since no list is created here.
        /// </summary>
        public List<SoftwareWinGetDetailInfo> DetailResult { get; set; }
    }
}
