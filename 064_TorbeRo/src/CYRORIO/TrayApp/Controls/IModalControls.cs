using CYRORIO.TrayApp.ViewModel;

namespace CYRORIO.TrayApp.Controls
{
    /// <summary>A dialog view model that shows message boxes as overlays inside its window.</summary>
    public interface IModalControls
    {
        ModalControlsVM ModalControls { get; }
    }
}
