/*
 * Command ID strings for antivirus requests, grouped into status queries, command-line tool
 * discovery and selection, and scan or maintenance actions. Each value is const, so it is copied
 * into referencing code at compile time and changing one means rebuilding every caller.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands
{
    [Serializable]
    public static class AntivirusCommandID
    {
        /// <summary>
        /// This is the same text as the GetInfo ID of other plugins; permission lists hold bare
        /// IDs, so all of these share one passive or audit entry.
        /// </summary>
        public const string GetInfo = "GetInfo";
        public const string GetStatus = "GetStatus";
        public const string CheckCondition = "CheckCondition";
        public const string GetSummaryIfPresent = "GetSummaryIfPresent";
        public const string GetLatestDataIfPresent = "GetLatestDataIfPresent";

        public const string QuickFindCommandLineTools = "QuickFindCommandLineTools"; 
        public const string FindCommandLineToolsOnSystemDisk = "FindCommandLineToolsOnSystemDisk";
        public const string FindCommandLineToolsInProgramFiles = "FindCommandLineToolsInProgramFiles"; 
        public const string GetCommandLineToolsList = "GetCommandLineToolsList"; 
        public const string GetActiveCommandLineTool = "GetActiveCommandLineTool"; 
        public const string SetActiveCommandLineTool = "SetActiveCommandLineTool"; 

        public const string QuarantineItems = "QuarantineItems";
        public const string QuickScan = "QuickScan";
        public const string FullScan = "FullScan";
        public const string PathScan = "PathScan";
        public const string BootRecordScan = "BootRecordScan";
        public const string SignatureUpdate = "SignatureUpdate";
        public const string CustomCommand = "CustomCommand";
        public const string GetHelp = "GetHelp";
    }
}
