/*
 * Lets a type expose a writable Disabled switch.
 */
namespace SELLARIO.Settings.Models
{
    public interface ISupportDisabled
    {
        bool Disabled { get; set; }
    }
}
