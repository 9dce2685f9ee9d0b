using System;

namespace CYRORIO.Stat.Models
{
    /// <summary>
    /// Stand-in for the missing string table that marks SummaryState values; each accessor gives its own name (see README).
    /// </summary>
    public static class StatUtils
    {
        [Obsolete] public const string SS = nameof(SS);
        [Obsolete] public const string SA = nameof(SA);
    }
}
