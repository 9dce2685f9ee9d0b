/*
 * Update request for a profile, carrying only bare company and computer ids.
 */
using SELLARIO.Settings.Models.Enums;

namespace SELLARIO.Settings.Models.Profiles
{
    public class UpdateProfileData : ProfileBaseData<ProfileCompanyBaseData, ProfileComputerBaseData>
    {

    }
}
