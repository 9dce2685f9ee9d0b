/*
 * Turns the product list from the Antivirus helper into one SummaryStateInfo titled Antivirus,
 * with an OK, Warning or Alarm state and a readable description. The constructor builds the helper
 * with the parent's external logger, and GetSummaryStateInfo queries it again on each call. Any
 * exception during the query or the evaluation becomes an Alarm whose description is the exception
 * message, and it is also logged.
 */
namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    using System.Linq;
    using CYRORIO.Plugins.Shared.Antivirus;
    using CYRORIO.Root;
    using CYRORIO.Stat.Models.Entities;
    using System;

    public class AntivirusCollector : Common
    {
        private readonly Antivirus _Antivirus;

        public AntivirusCollector(Common parent) : base(parent) { _Antivirus = new Antivirus(parent.ExternalLogger); }

        public SummaryStateInfo GetSummaryStateInfo()
        {
            var AntivirusSI = new SummaryStateInfo { Title = "Antivirus", State = SummaryState.Pending, Description = "Pending" };

            try
            {
                var s = _Antivirus.GetAntivirusInfo();

                // Alarm with "Antivirus is disabled" is the default outcome. It stays unless the
                // loop below finds an enabled entry that qualifies, and an empty list changes the
                // text to "Antivirus not found".
                AntivirusSI.State = SummaryState.Alarm;
                AntivirusSI.Description = "Antivirus is disabled";

                if (s.Count == 0)
                {
                    AntivirusSI.State = SummaryState.Alarm;
                    AntivirusSI.Description = "Antivirus not found";
                }

                bool MultipleOneOne = false;

                // Only enabled entries named "Windows Defender" or of SCM type affect the result;
                // every other product in the list is ignored.
                foreach (var t in s.Where(x => x.Type == DefenderType.Antivirus || x.Type == DefenderType.SCM))
                {
                    if (t.Enabled)
                    {
                        if (t.DisplayName == "Windows Defender" || t.Type == DefenderType.SCM)
                        {
                            // The first match clears the default text, and each later match is
                            // joined with "." and a new line. An outdated Defender with
                            // auto-update off, followed by an up-to-date SCM product P, gives
                            // "Windows Defender is enabled. Not updated. Auto-update is off." then
                            // "P is enabled" on the next line.
                            if (!MultipleOneOne) { MultipleOneOne = true; AntivirusSI.Description = string.Empty; }
                            else AntivirusSI.Description = AntivirusSI.Description + "." + Environment.NewLine;

                            AntivirusSI.Description = AntivirusSI.Description + t.DisplayName + " is enabled";

                            if (!t.UpToDate)
                            {
                                // An earlier up-to-date entry keeps OK here. A later up-to-date
                                // entry lifts a Warning back to OK, so a single current product is
                                // enough for OK.
                                if (AntivirusSI.State != SummaryState.OK)
                                    AntivirusSI.State = SummaryState.Warning;

                                AntivirusSI.Description += ". Not updated";

                                if (!t.AutoUpdate)
                                    AntivirusSI.Description += ". Auto-update is off";
                            }
                            else AntivirusSI.State = SummaryState.OK;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AntivirusSI.State = SummaryState.Alarm;
                AntivirusSI.Description = ex.Message;
                Error(ex);
            }

            return AntivirusSI;
        }
    }
}
