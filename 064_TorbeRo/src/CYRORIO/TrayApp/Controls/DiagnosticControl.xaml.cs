using System.Windows.Controls;

namespace CYRORIO.TrayApp.Controls
{
    /// <summary>The diagnostic form (DataContext: DiagnosticControlVM, created in XAML).</summary>
    public partial class DiagnosticControl : UserControl
    {
        public DiagnosticControl()
        {
            InitializeComponent();
        }
    }
}
