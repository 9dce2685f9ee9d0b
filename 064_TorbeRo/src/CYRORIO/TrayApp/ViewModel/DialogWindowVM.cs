/*
 * A base view model for a WPF dialog window. Virtual read-only properties supply default size,
 * placement, chrome, button and theme settings, which derived view models override. Settable
 * properties raise PropertyChanged so bindings refresh. When OnLoaded receives the Window, it
 * stores it as OwnerWindow, which captures the native handle, and then merges the color-style
 * dictionary into the window's resources. Message boxes go through PrepareMessageBox and then
 * ShowMessageBox. They appear either as a separate modal BaseDialog or as an overlay in an owner
 * view model that implements IModalControls.
 */
using CYRORIO.Utils.Helpers;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TorbeRo.Shared;
using CYRORIO.TrayApp.Controls;
using CYRORIO.TrayApp.Dialogs;
using CYRORIO.TrayApp.Properties;
using TorbeRo.Shared.DynamicProxies;
using TorbeRo.Shared.WPF;

namespace CYRORIO.TrayApp.ViewModel
{
    public class DialogWindowVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Used as the prefix of log context strings, e.g. "DialogWindowVM.OwnerWindow.Set" in the
        /// OwnerWindow setter.
        /// </summary>
        private const string ClsName = "DialogWindowVM";

        #region public virtual properties

        /// <summary>
        /// Backing field for Title; this text stays until a derived class or a binding assigns a
        /// new title.
        /// </summary>
        private string m_title = "CYRORIO Agent";

        /// <summary>
        /// Returns an empty string here; derived view models override it to supply their own name.
        /// </summary>
        public virtual string WindowConfigName
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// DefaultWidth, DefaultHeight, DefaultTop and DefaultLeft all return -1 in this class;
        /// derived view models override them.
        /// </summary>
        public virtual int DefaultWidth
        {
            get
            {
                return -1;
            }
        }
        public virtual int DefaultHeight
        {
            get
            {
                return -1;
            }
        }
        /// <summary>
        /// By default the location is not saved but the size is, since SaveWindowSize returns true.
        /// </summary>
        public virtual bool SaveWindowLocation
        {
            get
            {
                return false;
            }
        }
        public virtual bool SaveWindowSize
        {
            get
            {
                return true;
            }
        }
        public virtual int DefaultTop
        {
            get
            {
                return -1;
            }
        }
        public virtual int DefaultLeft
        {
            get
            {
                return -1;
            }
        }
        public virtual double MinWidth
        {
            get
            {
                return 0;
            }
        }
        public virtual double MinHeight
        {
            get
            {
                return 0;
            }
        }
        /// <summary>
        /// Virtual with a public setter, so the title can change while the dialog is open and the
        /// binding updates through PropertyChanged.
        /// </summary>
        public virtual string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                OnPropertyChanged("Title");
            }
        }
        /// <summary>
        /// A new ImageSource is converted from the tray icon resource on every read; nothing is
        /// cached.
        /// </summary>
        public virtual ImageSource Icon
        {
            get
            {
                return WpfHelper.IconToImageSource(Resources.trayicon);
            }
        }
        /// <summary>
        /// Static, so it is shared by all dialogs and cannot be overridden; each read converts the
        /// banner bitmap again.
        /// </summary>
        public static ImageSource TopBannerImageSource
        {
            get
            {
                return WpfHelper.BitmapToImageSource(Resources.DialogTopBanner);
            }
        }
        public virtual ResizeMode ResizeMode
        {
            get
            {
                return ResizeMode.NoResize;
            }
        }
        public virtual SizeToContent SizeToContent
        {
            get
            {
                return SizeToContent.WidthAndHeight;
            }
        }
        public virtual WindowStartupLocation WindowStartupLocation
        {
            get
            {
                return WindowStartupLocation.CenterScreen;
            }
        }
        /// <summary>
        /// The field starts at the enum's zero value, WindowStyle.None, until a derived class sets
        /// it through the protected setter.
        /// </summary>
        private WindowStyle m_windowStyle;
        public WindowStyle WindowStyle
        {
            get { return m_windowStyle; }
            protected set
            {
                m_windowStyle = value;
                OnPropertyChanged("WindowStyle");
            }
        }
        public virtual bool SaveTopmost
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Topmost and IsPinned only store the value and notify; nothing in this class reads them.
        /// </summary>
        private bool m_topmost;
        public virtual bool Topmost
        {
            get { return m_topmost; }
            set
            {
                m_topmost = value;
                OnPropertyChanged("Topmost");
            }
        }
        private bool m_isPinned;
        public virtual bool IsPinned
        {
            get { return m_isPinned; }
            set
            {
                m_isPinned = value;
                OnPropertyChanged("IsPinned");
            }
        }
        public virtual bool SaveOrientation
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Starts as Orientation.Horizontal, the enum's zero value.
        /// </summary>
        private Orientation m_orientation;
        public Orientation Orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                OnPropertyChanged("Orientation");
            }
        }
        public virtual Visibility TopBannerVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual Visibility BottomPanelVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Button captions are read from the localized resources when the view model is
        /// constructed; only derived classes may replace them.
        /// </summary>
        private string m_okButtonText = Resources.btnOk_Text;
        public virtual string OkButtonText
        {
            get { return m_okButtonText; }
            protected set
            {
                m_okButtonText = value;
                OnPropertyChanged("OkButtonText");
            }
        }
        private string m_cancelButtonText = Resources.btnCancel_Text;
        public virtual string CancelButtonText
        {
            get { return m_cancelButtonText; }
            protected set
            {
                m_cancelButtonText = value;
                OnPropertyChanged("CancelButtonText");
            }
        }
        private string m_applyButtonText = Resources.btnApply_Text;
        public virtual string ApplyButtonText
        {
            get { return m_applyButtonText; }
            protected set
            {
                m_applyButtonText = value;
                OnPropertyChanged("ApplyButtonText");
            }
        }
        /// <summary>
        /// OK, Cancel and Apply buttons all start Collapsed, so a derived class must set a
        /// visibility to show any of them.
        /// </summary>
        private Visibility m_okButtonVisibility = Visibility.Collapsed;
        public virtual Visibility OkButtonVisibility
        {
            get { return m_okButtonVisibility; }
            protected set
            {
                m_okButtonVisibility = value;
                OnPropertyChanged("OkButtonVisibility");
            }
        }
        /// <summary>
        /// The OK button starts enabled; derived classes toggle it through the protected setter,
        /// for example while input is invalid.
        /// </summary>
        private bool m_okButtonEnabled = true;
        public virtual bool OkButtonEnabled
        {
            get { return m_okButtonEnabled; }
            protected set
            {
                m_okButtonEnabled = value;
                OnPropertyChanged("OkButtonEnabled");
            }
        }
        private Visibility m_cancelButtonVisibility = Visibility.Collapsed;
        public virtual Visibility CancelButtonVisibility
        {
            get { return m_cancelButtonVisibility; }
            protected set
            {
                m_cancelButtonVisibility = value;
                OnPropertyChanged("CancelButtonVisibility");
            }
        }
        private Visibility m_applyButtonVisibility = Visibility.Collapsed;
        public virtual Visibility ApplyButtonVisibility
        {
            get { return m_applyButtonVisibility; }
            protected set
            {
                m_applyButtonVisibility = value;
                OnPropertyChanged("ApplyButtonVisibility");
            }
        }
        /// <summary>
        /// Of the three IsCancel flags only CancelButtonIsCancel returns true by default.
        /// </summary>
        public virtual bool OkButtonIsCancel
        {
            get { return false; }
        }
        public virtual bool CancelButtonIsCancel
        {
            get { return true; }
        }
        public virtual bool ApplyButtonIsCancel
        {
            get { return false; }
        }
        /// <summary>
        /// Unlike the Cancel and Apply IsDefault flags, this one is settable and raises
        /// PropertyChanged, so it can change at run time.
        /// </summary>
        private bool m_okButtonIsDefault;
        public virtual bool OkButtonIsDefault
        {
            get { return m_okButtonIsDefault; }
            set
            {
                m_okButtonIsDefault = value;
                OnPropertyChanged("OkButtonIsDefault");
            }
        }
        public virtual bool CancelButtonIsDefault
        {
            get { return false; }
        }
        public virtual bool ApplyButtonIsDefault
        {
            get { return false; }
        }
        /// <summary>
        /// Every instance reports the same group name "buttonWidth" unless overridden.
        /// </summary>
        public virtual string CancelButtonSharedSizeGroup
        {
            get { return "buttonWidth"; }
        }
        public virtual Visibility MinimizeButtonVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }
        public virtual bool AllowDocking
        {
            get { return false; }
        }

        private DataErrorInfoProxy m_editObject;

        public DataErrorInfoProxy EditObject
        {
            get { return m_editObject; }
            set
            {
                m_editObject = value;
                OnPropertyChanged("EditObject");
            }
        }

        #endregion

        public event EventHandler Closed;
        /// <summary>
        /// Raises Closed only when at least one handler is attached, so calling it with no
        /// subscribers does nothing.
        /// </summary>
        public void OnClosed()
        {
            if (Closed == null)
                return;
            Closed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Plain setter with no notification. OnLoaded assigns it when the sender is another
        /// DialogWindowVM, and PrepareMessageBox tests it for IModalControls.
        /// </summary>
        private DialogWindowVM m_ownerWindowVM;
        public DialogWindowVM OwnerWindowVM
        {
            get { return m_ownerWindowVM; }
            set { m_ownerWindowVM = value; }
        }

        /// <summary>
        /// Read from BaseDialog's shared template dictionary when each instance is constructed.
        /// </summary>
        private object m_windowControlTemplate =
            BaseDialog.WindowTemplatesDictionary["windowControlTemplateNormal"];
        public virtual object WindowControlTemplate
        {
            get { return m_windowControlTemplate; }
            set
            {
                m_windowControlTemplate = value;
                OnPropertyChanged("WindowControlTemplate");
            }
        }

        /// <summary>
        /// OnLoaded passes this name to SetWindowColorStyle, which resolves it inside the Themes
        /// folder of the CYRORIO.TrayApp assembly.
        /// </summary>
        public virtual string ColorStyleFileName
        {
            get { return "WindowDefaultStyle.xaml"; }
        }

        /// <summary>
        /// Plain auto-style property; changing it raises no PropertyChanged.
        /// </summary>
        private string m_modalControlColorStyle = "ModalControlDefaultStyle.xaml";
        public string ModalControlColorStyle
        {
            get { return m_modalControlColorStyle; }
            set { m_modalControlColorStyle = value; }
        }

        private bool m_isFullScreen;
        public virtual bool IsFullScreen
        {
            get { return m_isFullScreen; }
            set
            {
                m_isFullScreen = value;
                OnPropertyChanged("IsFullScreen");
            }
        }

        private Thickness m_dialogMargin = new Thickness(0);
        public Thickness DialogMargin
        {
            get { return m_dialogMargin; }
            set
            {
                m_dialogMargin = value;
                OnPropertyChanged("DialogMargin");
            }
        }

        /// <summary>
        /// Thickness(left, top, right, bottom): 20 units left and right, 15 top and bottom around
        /// the hosted control.
        /// </summary>
        private Thickness m_controlMargin = new Thickness(20, 15, 20, 15);
        public Thickness ControlMargin
        {
            get { return m_controlMargin; }
            set
            {
                m_controlMargin = value;
                OnPropertyChanged("ControlMargin");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility m_titleBarVisibility;
        public virtual Visibility TitleBarVisibility
        {
            get { return m_titleBarVisibility; }
            set
            {
                m_titleBarVisibility = value;
                OnPropertyChanged("TitleBarVisibility");
            }
        }

        private Thickness? m_modalControlBorderThickness;
        /// <summary>
        /// Lazily computed. On the first read the border is 0 if IsFullScreen is true and 1
        /// otherwise, and that value is then cached. For example, a first read with IsFullScreen
        /// false fixes the thickness at 1 on every side until the setter is called.
        /// </summary>
        public virtual Thickness ModalControlBorderThickness
        {
            get
            {
                if (!m_modalControlBorderThickness.HasValue)
                    m_modalControlBorderThickness = new Thickness(IsFullScreen ? 0 : 1);

                return m_modalControlBorderThickness.Value;
            }
            set
            {
                m_modalControlBorderThickness = value;
                OnPropertyChanged("ModalControlBorderThickness");
            }
        }

        public virtual Visibility LogoVisibility
        {
            get { return Visibility.Collapsed; }
        }

        public virtual Visibility BackButtonVisibility
        {
            get { return Visibility.Visible; }
        }

        public virtual ScrollBarVisibility VerticalScrollBarVisibility
        {
            get { return ScrollBarVisibility.Auto; }
        }

        private bool m_isDocking;
        public virtual bool IsDocking
        {
            get { return m_isDocking; }
            set
            {
                m_isDocking = value;
                OnPropertyChanged("IsDocking");
            }
        }

        /// <summary>
        /// Nullable auto property with no notification; null means no result has been assigned.
        /// </summary>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// The minimize command looks up OwnerWindow each time it executes, not at construction, so
        /// it works once OnLoaded has set the window and does nothing before.
        /// </summary>
        public DialogWindowVM()
        {
            MinimizeButtonCommand = new CustomCommand(parameter =>
            {
                if (OwnerWindow != null)
                    OwnerWindow.WindowState = WindowState.Minimized;
            });
        }

        /// <summary>
        /// Skips silently if the name is null or empty, or if no window is attached yet. It then
        /// loads the dictionary by component URI and merges it into the window's resources.
        /// </summary>
        protected void SetWindowColorStyle(string colorStyleFileName)
        {
            if (string.IsNullOrEmpty(colorStyleFileName))
                return;

            if (OwnerWindow == null)
                return;

            var dictionary = Application.LoadComponent(
                            new Uri("/CYRORIO.TrayApp;component/Themes/" + colorStyleFileName, UriKind.Relative)
                                                ) as ResourceDictionary;
            // Each call appends another merged dictionary. When keys repeat, WPF uses the
            // dictionary added last, so calling this again with a different file overrides the
            // earlier theme.
            OwnerWindow.Resources.MergedDictionaries.Add(dictionary);

            // Re-announces the template so bindings fetch it again after the new resources are
            // merged.
            OnPropertyChanged("WindowControlTemplate");
        }

        private Window m_ownerWindow;
        /// <summary>
        /// Also captures the native handle: IntPtr.Zero when the window is cleared. Any exception
        /// is logged, and PropertyChanged is raised anyway.
        /// </summary>
        public virtual Window OwnerWindow
        {
            get { return m_ownerWindow; }
            set
            {
                try
                {
                    m_ownerWindow = value;
                    Handle = m_ownerWindow == null ? IntPtr.Zero : new WindowInteropHelper(m_ownerWindow).Handle;
                }
                catch (Exception ex)
                {
                    Program.Logger.Error(ex, $"{ClsName}.OwnerWindow.Set");
                }

                OnPropertyChanged("OwnerWindow");
            }
        }

        /// <summary>
        /// Public settable Handle and Source; Source is never assigned in this class.
        /// </summary>
        public IntPtr Handle { get; set; }
        public HwndSource Source { get; set; }

        /// <summary>
        /// Only MinimizeButtonCommand is created here; the OK, Cancel and Apply commands stay null
        /// unless a derived class assigns them.
        /// </summary>
        public ICommand MinimizeButtonCommand { get; protected set; }
        public ICommand OkButtonCommand { get; protected set; }
        public ICommand CancelButtonCommand { get; protected set; }
        public ICommand ApplyButtonCommand { get; protected set; }

        #region public properties
        public virtual object OkButtonIcon
        {
            get
            {
                return null;
            }
        }

        public virtual bool IsOkIconVisible
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The left margin drops from 25 to 23 when the OK icon is visible; the right margin is 25
        /// in both cases.
        /// </summary>
        public Thickness ButtonOkMargin
        {
            get
            {
                return IsOkIconVisible ? new Thickness(23, 0, 25, 0) : new Thickness(25, 0, 25, 0);
            }
        }
        #endregion

        /// <summary>
        /// Combines the two steps below, so callers that need to touch the dialog or control before
        /// it appears can call them separately.
        /// </summary>
        public MessageBoxResult ShowMessageBox(MessageBoxParameters parameters)
        {
            MessageBoxVM dataContext;
            UserControl userControl;
            BaseDialog baseDialog;
            PrepareMessageBox(parameters, out dataContext, out userControl, out baseDialog);
            return ShowMessageBox(dataContext, userControl, baseDialog);
        }

        /// <summary>
        /// Always builds a MessageBoxVM and MessageBoxControl. baseDialog stays null only when no
        /// owner window is given and OwnerWindowVM implements IModalControls; that null tells
        /// ShowMessageBox to use the overlay path.
        /// </summary>
        public void PrepareMessageBox(MessageBoxParameters parameters, out MessageBoxVM dataContext,
            out UserControl userControl, out BaseDialog baseDialog)
        {
            dataContext = new MessageBoxVM(parameters);
            userControl = new MessageBoxControl { DataContext = dataContext };
            baseDialog = null;

            if (parameters.OwnerWindow == null && OwnerWindowVM is IModalControls)
            {
                return;
            }

            // A supplied owner that is not currently visible is dropped, so the dialog is created
            // without an owner; a null owner stays null.
            var actualOwnerWindow = parameters.OwnerWindow;
            if (actualOwnerWindow?.IsVisible == false)
                actualOwnerWindow = null;

            // Placement is chosen from the supplied owner's Visibility: CenterOwner when it is
            // Visible, otherwise CenterScreen.
            baseDialog = new BaseDialog
            {
                Owner = actualOwnerWindow,
                WindowStartupLocation = parameters.OwnerWindow != null && parameters.OwnerWindow.Visibility == Visibility.Visible
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen
            };
        }

        /// <summary>
        /// With a BaseDialog, ShowDialog blocks until the dialog closes, and the result is then
        /// read from dataContext. The else branch relies on PrepareMessageBox leaving baseDialog
        /// null only when OwnerWindowVM implements IModalControls.
        /// </summary>
        public MessageBoxResult ShowMessageBox(MessageBoxVM dataContext, UserControl userControl, BaseDialog baseDialog)
        {
            if (baseDialog != null)
            {
                baseDialog.UserControl = userControl;
                baseDialog.ShowDialog();
            }
            else
            {
                var modalControl = OwnerWindowVM as IModalControls;
                modalControl.ModalControls.Show(new ModalControlItem { UserControl = userControl });
            }
            return dataContext.MessageBoxResult;
        }

        #region events
        /// <summary>
        /// A Window sender is stored as OwnerWindow before SetWindowColorStyle runs; that order
        /// matters because the style method returns early without a window. A DialogWindowVM sender
        /// only links the parent view model.
        /// </summary>
        public virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is Window)
            {
                OwnerWindow = (Window)sender;
                SetWindowColorStyle(ColorStyleFileName);
            }
            else if (sender is DialogWindowVM)
            {
                OwnerWindowVM = (DialogWindowVM)sender;
            }
        }

        /// <summary>
        /// Empty hook; derived view models override it to act once the window's content has
        /// rendered.
        /// </summary>
        public virtual void OnContentRendered(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Empty hook; an override can set e.Cancel to keep the window open.
        /// </summary>
        public virtual void Closing(object sender, CancelEventArgs e)
        {
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so derived classes can react to or extend every change notification; names are
        /// passed as literal strings by each setter.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        #endregion
    }
}
