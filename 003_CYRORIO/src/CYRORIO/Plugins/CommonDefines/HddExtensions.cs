/*
 * Marks each disk entry as OK, Warning or Alarm from its used-space percentage and the
 * low-disk-space thresholds in SettingsAlerts. Entries excluded by the label, name,
 * removable-drive or boot-volume rules still get their percentage but stay OK.
 */
using CYRORIO.Stat.Models.Entities;

namespace CYRORIO.Plugins.CommonDefines;

public static class HddExtensions
{
    /// <summary>
    /// Changes the entries in place. Errors go to onErrror, which is ignored when null. A threshold
    /// error is reported per entry and the loop goes on; any other error is reported once and ends
    /// the loop.
    /// </summary>
    public static void FillAlerts(this IEnumerable<DiskLetter> letters, Action<Exception> onErrror)
    {
        try
        {
            if( letters == null )
                return;

            // Without low-disk settings nothing is touched, not even the percentage.
            if( SettingsAlerts.Settings.LowDiskSpace == null )
                return;

            foreach( var letter in letters )
            {
                if( letter == null )
                    continue;

                // The 100.0 factor forces floating-point division. For example, total 500 and free
                // 125 give 100*375/500 = 75.00. A zero total with zero free gives NaN, which fails
                // both threshold tests and stays OK.
                letter.CurrentPercent = Math.Round( 100.0 * ( letter.TotalSpace - letter.AvailableFreeSpace ) / letter.TotalSpace, 2 );
                letter.CurrentState = SummaryState.OK;
                letter.CurrentDescription = "Ok";

                if(SettingsAlerts.FilterVolumeLabel(letter.VolumeLabel) &&
                   SettingsAlerts.FilterVolumeLabel(letter.LetterName) &&
                   SettingsAlerts.FilterRemovableDisk(letter.LetterName) &&
                   SettingsAlerts.FilterBootVolume(letter.LetterName))
                    try
                    {
                        // Strict comparisons, with the alarm threshold checked first. With alarm
                        // 90 and warning 80, a value of 85 gives Warning, 95 gives Alarm, and
                        // exactly 80 stays OK.
                        if( letter.CurrentPercent > SettingsAlerts.Settings.LowDiskSpace.AlertPercent )
                        {
                            letter.CurrentState = SummaryState.Alarm;
                            letter.CurrentDescription = "Alarm";
                        }
                        else
                        if( letter.CurrentPercent > SettingsAlerts.Settings.LowDiskSpace.WarningPercent )
                        {
                            letter.CurrentState = SummaryState.Warning;
                            letter.CurrentDescription = "Warning";
                        }
                    }
                    catch( Exception ex )
                    {
                        onErrror?.Invoke( ex );
                    }
            }
        }
        catch( Exception ex )
        {
            onErrror?.Invoke( ex );
        }
    }
}
