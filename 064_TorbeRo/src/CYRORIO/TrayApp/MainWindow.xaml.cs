using System.Windows;
using TorbeRo.Shared;

namespace CYRORIO.TrayApp
{ 
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the window from its markup; this must run before any member is used.
            InitializeComponent();
        }
    }
}
