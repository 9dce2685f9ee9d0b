/*
 * ID strings shared by all plugins for information, scheduling, policy and async-operation
 * control. "GetInfo" and "ScheduledCall" match the defaults that Command.Extract builds from its
 * scheduleMode flag.
 */
using CYRORIO.Plugin.Commands.Model;
using System;

namespace CYRORIO.Plugin.Commands
{
    [Serializable]
    public static class CommonCommandID
    {
        public const string GetInfo = "GetInfo";
        public const string ScheduledCall = "ScheduledCall";
        public const string SetPolicy = "SetPolicy";
        public const string GetCurrentAsyncOperationStatus = "GetCurrentAsyncOperationStatus";
        public const string GetLatestAsyncOperationStatus = "GetLatestAsyncOperationStatus";
        public const string TryCancelAsyncOperation = "TryCancelAsyncOperation";
    }
}
