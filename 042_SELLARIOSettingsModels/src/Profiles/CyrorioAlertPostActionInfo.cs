/*
 * Summary flags saying which post-action kinds a profile uses, one per PostActionType member, plus
 * whether it was customized.
 */
namespace SELLARIO.Settings.Models.Profiles
{
    public class CyrorioAlertPostActionInfo
    {
        public bool HasEmail { get; set; }

        public bool HasInApp { get; set; }

        public bool HasConnectWise { get; set; }

        public bool HasHaloPSA { get; set; }

        public bool HasScript { get; set; }

        public bool IsCustomized { get; set; }
    }
}
