/*
 * Reads the whole Windows Update history and returns one UpdateInfo per distinct KB number found
 * in entry titles. Entries whose title has no "KB" followed by digits are left out. When several
 * entries name the same KB, only the first one returned by the history query is kept.
 */
using CYRORIO.Stat.Models.Entities;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using WUApiLib;

namespace UpdatesExplorer
{
    public class UpdatesHistory
    {
        public static UpdateStatus UpdateStatus { get; set; } = new UpdateStatus();

        public List<UpdateInfo> ScanJournal()
        {
            UpdateStatus.ClearDownloadStatus();
            var result = new List<UpdateInfo>();
            var updatesDataBase = new UpdateSessionClass();
            var historyData = updatesDataBase.CreateUpdateSearcher();
            var historyCount = historyData.GetTotalHistoryCount(); //количество скаченных обновлений
            // With no history, an empty list is returned without calling QueryHistory.
            if (historyCount < 1)
                return result;
            // Queries from index 0 for the total count, fetching every entry in one call.
            var entities = historyData.QueryHistory(0, historyCount); //запрос обновлений за указанный диапазон
            foreach (IUpdateHistoryEntry update in entities) //из обновлений
            {
                if (update != null && update.Title != null)
                {
                    var info = new UpdateInfo() { KB = "--------" };
                    Regex regex = new Regex(@"KB(\d+)");
                    // Only the first KB match in a title is used, since the loop exits after it
                    // either way: for a title holding "KB123" and later "KB456", only KB123 is
                    // checked.
                    foreach (Match match in regex.Matches(update.Title))
                    {
                        //проверка, есть ли в списке
                        bool canAdd = true;
                        info.KB = match.Value;
                        foreach (var check in result)
                        {
                            // KBs are compared case-insensitively after trimming, so a repeat of
                            // an already listed KB drops this entry.
                            if (check.KB.ToLower().Trim() == info.KB.ToLower().Trim())
                            {
                                canAdd = false;
                                break;
                            }
                        }
                        if (!canAdd)
                            break;

                        //если дошли до этого места, добавляем обновление в список                            
                        info.InstalledOn = update.Date.ToString();
                        info.Title = update.Title;
                        // Every returned entry is marked installed, as the text "True".
                        info.IsInstalled = true.ToString();
                        info.Description = update.Description;
                        result.Add(info);
                        break;
                    }
                }
            }
            return result;
        }
    }
}
