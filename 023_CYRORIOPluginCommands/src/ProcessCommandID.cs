/*
 * Command ID strings for the process plugin: querying one process, a list or a tree; closing,
 * killing, restarting and starting processes, with arguments or as the current user; and turning
 * statistics on and off.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands
{
    [Serializable]
    public static class ProcessCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string GetProcess = "GetProcess";
        public const string GetProcesses = "GetProcesses";
        public const string GetProcessesTree = "GetProcessesTree";
        public const string Close = "Close";
        public const string Kill = "Kill";
        public const string Restart = "Restart";
        public const string Start = "Start";
        public const string StartArgs = "StartArgs";
        public const string StartAsCurrentUser = "StartAsCurrentUser";
        public const string GetStatistic = "GetStatistic";
        public const string StatisticOn = "StatisticOn";
        public const string StatisticOff = "StatisticOff";
    }
}
