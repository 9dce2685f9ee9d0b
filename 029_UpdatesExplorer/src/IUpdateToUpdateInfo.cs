/*
 * Maps a Windows Update API update object to an UpdateInfo record, turning most fields into
 * strings. The KB label is built in steps: first from the update ID, then overridden by the first
 * KB article ID when there is one. The install date comes from a lookup built by the caller and
 * keyed by revision number plus update ID. A private lock serializes calls, and a settable
 * callback sees each raw update before it is mapped.
 */
using CYRORIO.Stat.Models.Entities;
using CYRORIO.Plugins.Models.Policy;
using UpdatesPolicy = CYRORIO.Plugins.Models.Policy.UpdatesPolicy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using WUApiLib;

namespace UpdatesExplorer
{
    /// <summary>
    /// See Windows Update API
    /// </summary>
    public static class IUpdateToUpdateInfo
    {
        /// <summary>
        /// Invoked with the raw update at the start of every Convert call, inside the lock, so
        /// handlers run one at a time.
        /// </summary>
        public static Action<IUpdate>? NewDataIncoming { get; set; }

        private static object _UpdateInfoLocker = new object();

        /// <param name="updateDateLookup">key: Updates Lookup</param>
        public static UpdateInfo Convert(IUpdate2 update, Dictionary<string, DateTime> updateDateLookup)
        {
            // The lock covers both the callback and the whole mapping, so concurrent Convert calls
            // run one after another.
            lock(_UpdateInfoLocker)
            {
                NewDataIncoming?.Invoke(update);

                var newUpdate = new UpdateInfo()
                {
                    UpdateID = update.Identity.UpdateID,
                    //Пакет обновлений
                    KB = "ID" + update.Identity.UpdateID,
                };


                Regex regex = new Regex(@"ID(\w+)");
                MatchCollection matches = regex.Matches(newUpdate.KB);

                newUpdate.LastDeploymentChangeTimeUTC = update.LastDeploymentChangeTime;

                foreach (Match match in matches)
                {
                    // Only the first match is used, and \w stops at the first non-word character:
                    // an ID "ab12-cd" gives "IDab12-cd", which becomes "IDAB12".
                    newUpdate.KB = match.Value.ToUpper();
                    break;
                }
                if( ((update.KBArticleIDs != null) && update.KBArticleIDs.Count > 0))
                {
                    // A first article ID that already contains "kb", in any case, is kept as is; a
                    // bare number such as "123" becomes "KB123".
                    if(update.KBArticleIDs[0].Trim().ToLower().Contains("kb"))
                    {
                        newUpdate.KB = update.KBArticleIDs[0] ?? "";
                    }
                    else
                    {
                        newUpdate.KB = "KB"  + update.KBArticleIDs[0];
                    }
                }
                newUpdate.Title = update.Title;
                newUpdate.Size = update.MaxDownloadSize.ToString();
                //Доп. инфо
                if(update.RebootRequired)
                    newUpdate.Status = "Reboot required";
                // When an MSRC severity is present, it is put in front of the description and
                // separated from it by ". ".
                if(!string.IsNullOrEmpty(update.MsrcSeverity))
                    newUpdate.Description = update.MsrcSeverity + ". " + update.Description;
                else
                    newUpdate.Description = update.Description ?? "";

                // Flags are stored as bool.ToString() text, which is "True" or "False".
                newUpdate.IsBeta = update.IsBeta.ToString();
                newUpdate.IsDownloaded = update.IsDownloaded.ToString();
                newUpdate.IsHidden = update.IsHidden.ToString();
                newUpdate.IsInstalled = update.IsInstalled.ToString();
                newUpdate.IsMandatory = update.IsMandatory.ToString();
                newUpdate.IsUninstallable = update.IsUninstallable.ToString();
                // Enum names are stored rather than numbers; Enum.GetName returns null for a value
                // that has no named member.
                newUpdate.Type = Enum.GetName(typeof(UpdateType), update.Type);

                newUpdate.DownloadPriority = Enum.GetName(typeof(DownloadPriority), update.DownloadPriority);
                
                newUpdate.RebootRequired = update.RebootRequired.ToString();
                newUpdate.IsPresent = update.IsPresent.ToString();
                newUpdate.AutoSelection = update.AutoSelectOnWebSites.ToString();
                newUpdate.AutoDownload = string.Empty;
                newUpdate.InstalledBy = "Windows update center";
                //Категории
                if(update.Categories != null)
                foreach (ICategory category in update.Categories)
                {
                    if (category != null && category.Name != null)
                    {
                        newUpdate.Categories.Add(category.Name);
                    }
                }
                // Without an MSRC severity, the name of SeverityLevel.Unspecified is stored
                // instead.
                if(!string.IsNullOrEmpty(update.MsrcSeverity))
                    newUpdate.Severity = update.MsrcSeverity;
                else
                    newUpdate.Severity = Enum.GetName( typeof(UpdatesPolicy.SeverityLevel), UpdatesPolicy.SeverityLevel.Unspecified);
                // Получение даты установки патча
                var keyForDate = update.Identity != null ? $"{update.Identity.RevisionNumber}{update.Identity.UpdateID}" : "---";
                // The key is the revision number followed directly by the update ID, so revision
                // 201 and ID "ab12" give "201ab12". A missing key yields DateTime.MinValue, which
                // the next line treats as "no date".
                DateTime installDate = updateDateLookup.ContainsKey(keyForDate) ? updateDateLookup[keyForDate] : DateTime.MinValue;
                // Left empty unless the update is installed and a date was found. The format
                // "M/dd/yyyy" gives the month without a leading zero and a two-digit day, and "/"
                // is replaced by the current culture's date separator.
                newUpdate.InstalledOn = update.IsInstalled && installDate > DateTime.MinValue ? installDate.ToString("M/dd/yyyy") : string.Empty;
                return newUpdate;
            }
        }
    }
}
