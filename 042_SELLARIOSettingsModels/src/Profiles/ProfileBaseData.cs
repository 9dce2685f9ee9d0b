/*
 * Shared profile shape: name, description, an opaque Data string, an all-computers switch, and
 * company and computer target arrays. The generic constraints let update requests carry bare id
 * entries while ProfileData carries the named subclasses.
 */
using SELLARIO.Settings.Models.Page;

namespace SELLARIO.Settings.Models.Profiles
{
    public class ProfileBaseData<TCompanyData, TComputerData>
        where TCompanyData : ProfileCompanyBaseData
        where TComputerData : ProfileComputerBaseData
    {
        public string Name { get; set; }
        public string Description { get; set; }

        public string Data { get; set; }

        public bool AllComputers { get; set; }

        public TCompanyData[] Companies { get; set; }

        public TComputerData[] Computers { get; set; }
    }
}
