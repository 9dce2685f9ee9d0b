using System.Windows.Controls;

namespace CYRORIO.TrayApp.Controls
{
    public partial class MessageBoxControl : UserControl
    {
        public MessageBoxControl()
        {
            InitializeComponent();
        }
    }
}
