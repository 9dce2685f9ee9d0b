/*
 * Replaces the client HID with a freshly generated GUID. A named mutex keyed on the HID's registry
 * path guards the work, and a stored timestamp enforces a 60-second cooldown. After the new HID
 * and timestamp are stored, plus a backup copy on macOS and Linux, an agent restart is scheduled.
 * Once the try block is entered, the mutex is released on every path.
 */
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Helpers;
using CYRORIO.Agent.Services.Checkers;
using CYRORIO.Agent.Services.Factory;
using CYRORIO.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.Agent.Commands;

public static class CommandRegenerateClientHID
{
    public static async Task ExecuteAsync(ITaskDataFactory taskDataFactory, 
        ICheckHidService checkHidService, 
        ILogger logger)
    {
        var mutexHelper = new MutexHelper(logger);
        var mutex = mutexHelper.GetMutex(MSP360Data.GetWindowsRegistryHidPath());
        // With a zero timeout, a call made while another regeneration holds the mutex logs a
        // warning and returns at once instead of waiting.
        if (!mutexHelper.AcquireMutex(mutex, 0))
        {
            logger.Warning($"[HID-Regen] Acquire mutex failed");
            return;
        }

        var prevHID = MSP360Data.GetHid(false);

        try
        {
            // Skip regeneration if HID was regenerated recently
            var ts = MSP360Data.GetTimestamp();
            // A zero timestamp counts as never regenerated.
            if (ts != null && (ts is long tsLong ? tsLong : 0L) != 0)
            {
                TimeSpan? elapsed = null;
                try
                {
                    // The stored value is UtcNow ticks, so a regeneration 30 seconds ago gives an
                    // elapsed time of 30 s and is skipped. If FromBinary rejects the value,
                    // elapsed stays null and regeneration goes ahead.
                    var regenAt = DateTime.FromBinary(ts);
                    elapsed = DateTime.UtcNow - regenAt;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "[HID-Regen] FromBinary failed for timestamp", includeCallerInfo: true);
                }

                if (elapsed != null && elapsed.Value.TotalSeconds < 60)
                {
                    logger.Warning($"[HID-Regen] HID was regenerated {elapsed.Value.TotalSeconds}s ago, skipping");
                    return;
                }
            }

            var newGuidRaw = Guid.NewGuid();
            var format = "B";
            // Windows gets the braced upper-case form, while macOS and Linux below get the
            // lower-case form without braces.
            var hid = newGuidRaw.ToString(format).ToUpper();
            if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
            {
                hid = newGuidRaw.ToString().ToLower();
            }
            MSP360Data.SetHid(hid);
            // This stamp is what the 60-second check reads on later calls.
            MSP360Data.SetTimestamp(DateTime.UtcNow.Ticks);
            logger.Warning($"[HID-Regen] Regime Client Hid. PrevHid: {prevHID}, NewHid: {hid}");
            if (OperatingSystem.IsMacOS() || OperatingSystem.IsLinux())
            {
                try
                {
                    MSP360Data.SaveUnixBackupHid(hid, true);
                    logger.Warning($"[HID-Regen] Unix HID regenerated and backup: {hid}");
                }
                catch (Exception ex)
                {
                    // A failed backup is only logged, and the restart below still runs.
                    logger.Error(ex, "[HID-Regen] Unix HID save failed", includeCallerInfo: true);
                }
            }
            CommandRestart.RunTask(taskDataFactory, checkHidService, 100);
        }
        finally
        {
            mutexHelper.ReleaseMutex(mutex);
        }
    }
}
