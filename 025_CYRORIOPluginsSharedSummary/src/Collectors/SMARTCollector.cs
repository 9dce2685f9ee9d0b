/*
 * Polls SMART data through HddDataReadHelper and puts a result that carries the SMART list and a
 * null SummaryStateInfo. The helper is created before the first Refresh because Refresh reads
 * through it.
 */
using AlertCommon;
using CYRORIO.Plugins.Shared.Hdd;
using CYRORIO.Root;
using CYRORIO.Stat.Models.Entities;

using System;
using System.Collections.Generic;

namespace CYRORIO.Plugins.Shared.Summary.Collectors
{
    public class SMARTCollector : SummaryStateCollector
    {
        public HddDataReadHelper HddDataReadHelper { get; set; }

        public SMARTCollector(TimeSpan dueTime, TimeSpan period, Common common) : base(dueTime, period, common, "SMART")
        {
            HddDataReadHelper = new HddDataReadHelper(this);
            Refresh();
            PollingStart();
        }
        public override void Refresh()
        {
            PutResult(new SummaryStateInfoExt()
            {
                SummaryStateInfo = null,
                HddSmartInfoList = SMARTRead()
            });
        }

        public List<HddSmartInfo> SMARTRead()
        {
            var result = new List<HddSmartInfo>();

            try
            {
                // If reading throws, the error is logged and the empty list made above is
                // returned.
                result = HddDataReadHelper.GetHddSmartInfo();
            }
            catch (Exception ex)
            {
                Error(ex);
            }

            return result;
        }
    }
}
