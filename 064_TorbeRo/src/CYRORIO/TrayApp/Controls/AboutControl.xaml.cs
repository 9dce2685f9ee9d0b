using System.Windows;
using System.Windows.Controls;
using CYRORIO.TrayApp.Utils;
using CYRORIO.TrayApp.ViewModel;

namespace CYRORIO.TrayApp.Controls
{
    /// <summary>The product's name and version, in a window with its own caption and close button.</summary>
    public partial class AboutControl : UserControl
    {
        private class AboutVM : DialogWindowVM
        {
            public AboutVM()
            {
                Title = CYRORIO.TrayApp.Properties.Resources.strAbout;
                WindowStyle = WindowStyle.ToolWindow;
                TitleBarVisibility = Visibility.Collapsed;
            }
        }

        public AboutControl()
        {
            InitializeComponent();
            DataContext = new AboutVM();
            productText.Text = TrayAppSettings.ServiceDisplayName;
            versionText.Text = "Version " + TrayAppSettings.ProductVersion;
        }
    }
}
