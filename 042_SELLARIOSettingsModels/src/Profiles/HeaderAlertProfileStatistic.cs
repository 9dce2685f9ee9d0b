/*
 * Aggregate counts of header alert profiles by target kind, plus whether a global one exists.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class HeaderAlertProfileStatistic
    {
        public int TotalCount { get; set; }

        public bool HasGlobal { get; set; }

        public int CompanyCount { get; set; }

        public int ComputerCount { get; set; }

        public int TagCount { get; set; }
    }
}
