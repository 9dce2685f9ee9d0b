using System.Windows;
using System.Windows.Controls;
using CYRORIO.TrayApp.ViewModel;

namespace CYRORIO.TrayApp.Dialogs
{
    /// <summary>The window every dialog is shown in: it takes the user control's DialogWindowVM as its own DataContext.</summary>
    public partial class BaseDialog : Window
    {
        private static ResourceDictionary s_resourceDictionary;
        private UserControl m_userControl;

        /// <summary>The dialogs' window templates and message box pictures (Themes/DialogResources.xaml).</summary>
        public static ResourceDictionary ResourceDictionary => s_resourceDictionary ??=
            (ResourceDictionary)Application.LoadComponent(new Uri("/CYRORIO.TrayApp;component/Themes/DialogResources.xaml", UriKind.Relative));

        public static ResourceDictionary WindowTemplatesDictionary => ResourceDictionary;

        public BaseDialog()
        {
            InitializeComponent();
        }

        public UserControl UserControl
        {
            get => m_userControl;
            set
            {
                m_userControl = value;
                content.Content = value;
                DataContext = value?.DataContext;
                if (DataContext is DialogWindowVM vm)
                {
                    Loaded += vm.OnLoaded;
                    ContentRendered += vm.OnContentRendered;
                    Closing += vm.Closing;
                    // A view model closes its window itself; closing the window tells the view model.
                    Closed += (sender, args) => vm.OnClosed();
                }
            }
        }
    }
}
