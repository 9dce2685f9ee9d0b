/*
 * Request body that only toggles a header alert profile's Disabled state.
 */
using System.ComponentModel.DataAnnotations;

namespace SELLARIO.Settings.Models.Profiles
{
    public class DisableHeaderAlertProfile
    {
        [Required]
        public bool Disabled { get; set; }
    }
}
