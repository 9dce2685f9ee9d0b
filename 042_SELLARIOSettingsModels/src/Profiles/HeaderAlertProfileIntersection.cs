/*
 * One computer together with the summaries of the profiles that apply to it.
 */
using System.Collections.Generic;

namespace SELLARIO.Settings.Models.Profiles
{
    public class HeaderAlertProfileIntersection
    {
        public string Hid { get; set; }
        public string ComputerName { get; set; }

        public IEnumerable<HeaderAlertProfileInfo> Profiles { get; set; }
    }
}
