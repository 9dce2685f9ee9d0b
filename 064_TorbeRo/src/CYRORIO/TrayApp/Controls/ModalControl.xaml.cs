using System.Windows.Controls;

namespace CYRORIO.TrayApp.Controls
{
    public partial class ModalControl : UserControl
    {
        public ModalControl()
        {
            InitializeComponent();
        }
    }
}
