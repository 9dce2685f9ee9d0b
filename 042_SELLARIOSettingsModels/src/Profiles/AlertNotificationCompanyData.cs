/*
 * Company entry in an alert profile's targets. It is keyed by Guid, carries a display name, and
 * its constructor starts it enabled.
 */
using System;

namespace SELLARIO.Settings.Models.Profiles
{
    public class AlertNotificationCompanyData
    {
        public AlertNotificationCompanyData()
        {
            Disabled = false;
        }

        public Guid CompanyGuid { get; set; }

        public string Name { get; set; }
        
        public bool Disabled { get; set; }
    }
}
