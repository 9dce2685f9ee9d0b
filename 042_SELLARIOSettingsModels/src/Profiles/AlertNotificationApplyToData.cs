/*
 * Target set for an alert profile: an all-companies switch plus lists of companies, computers and
 * tag ids. The constructor starts every list empty. A JSON payload that omits a list therefore
 * leaves it empty rather than null.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class AlertNotificationApplyToData
    {
        public AlertNotificationApplyToData()
        {
            AllCompanies = false;
            Companies = new AlertNotificationCompanyData[0];
            Computers = new AlertNotificationComputerData[0];
            ComputerTags = new int[0];
        }

        public bool AllCompanies { get; set; }

        public AlertNotificationCompanyData[] Companies { get; set; }

        public AlertNotificationComputerData[] Computers { get; set; }

        public int[] ComputerTags { get; set; }
    }
}
