/*
 * Company target with a display name; equality still compares CompanyGuid only.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileCompany : ProfileCompanyBaseData
    {
        public string Name { get; set; }
    }
}
