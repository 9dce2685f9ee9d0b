/*
 * Runs a Windows tray front end for the agent service. It shows the service's status, lets the
 * user start or stop the service, save a diagnostic log archive, and open the diagnostic and about
 * dialogs. The constructor builds a hidden main window, sets a NotInitialized state, starts the
 * notify service listening, then builds the tray icon and menu and reads the current service
 * status. Every status change, whether from AgentService events or from the start and stop
 * commands, goes through ChangeState. ChangeState records the status under a lock, and
 * UpdateTrayState then turns it into a cached TrayState and passes it to ChangeStateHandler to
 * swap and activate. Exit sets a flag so closing the main window is no longer cancelled, then
 * disposes the notifier and the icon and shuts the application down.
 */
using TorbeRo.Shared;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Common.Models;
using CYRORIO.TrayApp.Controls;
using CYRORIO.TrayApp.Dialogs;
using CYRORIO.TrayApp.Properties;
using CYRORIO.TrayApp.States;
using CYRORIO.TrayApp.Utils;
using CYRORIO.TrayApp.ViewModel;
using CYRORIO.Utils.Helpers;
using CYRORIO.Utils.Platform.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using ToolStripSeparator = System.Windows.Forms.ToolStripSeparator;

namespace CYRORIO.TrayApp
{
    public class TrayApplicationContext
    {
        #region Private Fields
        /// <summary>
        /// Set only by ExitApplication. While it is false, MainWindow_Closing turns a close into a
        /// hide, so the readonly window instance stays usable.
        /// </summary>
        private bool m_isExit;
        internal NotifyIcon? m_notifyIcon;
        internal ContextMenuStrip? m_contextMenuStrip;
        internal ToolStripMenuItem? mnuStartService;
        internal ToolStripMenuItem? mnuStopService;
        internal ToolStripMenuItem? mnuNotInstalled;
        internal NotifyService m_notifyService;
        /// <summary>
        /// The last status passed to ChangeState, where null means not installed. It is written
        /// under m_changeStateLock and read later inside the UpdateTrayState callback.
        /// </summary>
        private ServiceControllerStatus? m_currentServiceStatus;

        private ServiceStarted? m_serviceStartedState;
        private ServiceStopped? m_serviceStoppedState;
        private ServiceStarting? m_serviceStartingState;
        private ServiceStopping? m_serviceStoppingState;
        private ServiceNotInstalled? m_serviceNotInstalledState;
        /// <summary>
        /// Starts as a NotInitialized instance. It is replaced only when the current state's
        /// Deactivated returns true.
        /// </summary>
        private TrayState? m_currentState;
        /// <summary>
        /// Guards both the status field and the state swap. C# lock is re-entrant, so
        /// SetCurrentServiceState can call ChangeState while already holding it.
        /// </summary>
        private readonly object m_changeStateLock = new object();
        private ChangeStateDelegate? m_changeStateDelegate;
        // ReSharper disable once InconsistentNaming
        private readonly MainWindow MainWindow;
        /// <summary>
        /// Each dialog field is non-null only while its window is open. A second menu click
        /// activates the existing window instead of opening another.
        /// </summary>
        private BaseDialog? m_diagnosticDialog;
        private BaseDialog? m_aboutDialog;

        /// <summary>
        /// Each state is created once and then reused. Because of this, the same service status
        /// always yields the same instance, and the reference equality check in ChangeStateHandler
        /// can skip repeats.
        /// </summary>
        private ServiceStarted ServiceStartedState => m_serviceStartedState ??= new ServiceStarted(this);
        private ServiceStopped ServiceStoppedState => m_serviceStoppedState ??= new ServiceStopped(this);
        private ServiceStarting ServiceStartingState => m_serviceStartingState ??= new ServiceStarting(this);
        private ServiceStopping ServiceStoppingState => m_serviceStoppingState ??= new ServiceStopping(this);
        private ServiceNotInstalled ServiceNotInstalledState => m_serviceNotInstalledState ??= new ServiceNotInstalled(this);


        #endregion

        #region Constructor
        public TrayApplicationContext()
        {
            MainWindow = new MainWindow();
            MainWindow.Closing += MainWindow_Closing;

            // Starts with a state that no status maps to, so the first real state always differs
            // from it and gets activated.
            m_currentState = new NotInitialized(this);

            m_notifyService = new NotifyService();
            // Listening starts before InitializeContextMenus attaches the MessageReceived handler.
            m_notifyService.StartListen();

            InitializeContextMenus();
        }

        private void MainWindow_Closing(object? sender, CancelEventArgs e)
        {
            if (!m_isExit)
            {
                e.Cancel = true;
                MainWindow.Hide();
            }
        }

        /// <summary>
        /// Swaps the displayed state: it ignores null or unchanged states, asks the current state
        /// to deactivate, then activates the new one, all under m_changeStateLock.
        /// </summary>
        public void ChangeStateHandler(TrayState newState)
        {
            lock (m_changeStateLock)
            {
                // Equal states are ignored, so repeated events for the same service status never
                // re-run Activate on the state already shown. A status with no state (paused,
                // pause or continue pending) keeps the current one.
                if (newState == null || m_currentState == newState)
                {
                    return;
                }

                Program.Logger.Information($"Service state changed {newState}");

                // If the current state refuses to deactivate, the new state is dropped and the
                // current one stays. A later change to the same state is not equal to the current
                // one, so it will try again.
                if (m_currentState != null && !m_currentState.Deactivated())
                {
                    return;
                }

                m_currentState = newState;
                m_currentState.Activate();
            }
        }

        /// <summary>
        /// Hides the icon whenever a file exists at TrayAppSettings.LocalTraySettingsHide; only the
        /// file's presence matters, not its content. It runs at startup and again on a
        /// "checkhidetray" message, so creating or deleting that file and then sending the message
        /// toggles the icon.
        /// </summary>
        void CheckHideTray()
        {
            if (m_notifyIcon == null)
                return;

            var visible = true;
            if (File.Exists(TrayAppSettings.LocalTraySettingsHide))
                visible = false;

            m_notifyIcon.Visible = visible;
        }

        /// <summary>
        /// Create Notify Icon and context menu
        /// </summary>
        private void InitializeContextMenus()
        {
            // The icon starts invisible, with an "Initializing..." tooltip that stays until a
            // state is activated. CheckHideTray then decides whether it is shown.
            m_notifyIcon = new NotifyIcon
            {
                Text = $"{TrayAppSettings.ServiceDisplayName} {TrayAppSettings.ProductVersion} Initializing...",
                Icon = Resources.trayicon,
                BalloonTipTitle = TrayAppSettings.ServiceDisplayName,
                BalloonTipText = ("Remote Management Monitoring"),
                BalloonTipIcon = ToolTipIcon.Info,
                Visible = false
            };

            CheckHideTray();

            // Removing before adding keeps exactly one subscription if this method runs more than
            // once.
            m_notifyIcon.MouseClick -= NotifyIcon_MouseClick;
            m_notifyIcon.MouseClick += NotifyIcon_MouseClick;

            m_notifyService.MessageReceived -= CyrorioNotifyService_MessageReceived;
            m_notifyService.MessageReceived += CyrorioNotifyService_MessageReceived;

            //Create and configure content menu
            m_contextMenuStrip = new ContextMenuStrip {AutoSize = false};
            m_contextMenuStrip.Opening -= ContextMenu_Opening;
            m_contextMenuStrip.Opening += ContextMenu_Opening;

            m_contextMenuStrip.RenderMode = ToolStripRenderMode.System;
            // SaveLogs is static and touches no instance state, so it works no matter which tray
            // state is current.
            m_contextMenuStrip.Items.Add(Resources.strSaveLogs, null, SaveLogs!);
            m_contextMenuStrip.Items.Add(new ToolStripSeparator());

            InitMenuStopService();

            InitMnuStartService();

            mnuNotInstalled =
                new ToolStripMenuItem(string.Format(Resources.strServiceNotInstalled, TrayAppSettings.ServiceDisplayName)) {Visible = false, Enabled = false};
            m_contextMenuStrip.Items.Add(mnuNotInstalled);


            // Each service event maps to a status for ChangeState. NotInstalled passes null, which
            // GetSetServiceState turns into the not-installed state.
            AgentService.Instance.Started += (sender, args) => ChangeState(ServiceControllerStatus.Running);
            AgentService.Instance.Stopped += (sender, args) => ChangeState(ServiceControllerStatus.Stopped);
            AgentService.Instance.Stopping += (sender, args) => ChangeState(ServiceControllerStatus.StopPending);
            AgentService.Instance.Starting += (sender, args) => ChangeState(ServiceControllerStatus.StartPending);
            AgentService.Instance.NotInstalled += (sender, args) => ChangeState(null);

            m_contextMenuStrip.Items.Add(Resources.strDiagnostic, null, MnuDiagnosticDialog_Click!);
            m_contextMenuStrip.Items.Add(Resources.strAbout, null, MnuAboutDialog_Click);

            m_contextMenuStrip.Items.Add(new ToolStripSeparator());

            m_contextMenuStrip.Items.Add(Resources.strExit, null, MnuExit_Click);

            // Sized once here so the menu is already correct before it is first opened.
            m_contextMenuStrip.Size = GetMenuSize(m_contextMenuStrip.Items);

            // Reads the real status once at startup so the tray does not have to wait for the
            // first AgentService event. This runs last, after every menu item it may touch exists.
            SetCurrentServiceState();
            m_notifyIcon.ContextMenuStrip = m_contextMenuStrip;
        }

        private void SetCurrentServiceState()
        {
            lock (m_changeStateLock)
            {
                m_currentServiceStatus = AgentService.GetServiceStatus();
                ChangeState(m_currentServiceStatus);
            }
        }

        /// <summary>
        /// Maps a status to its cached state object. For example, Running gives ServiceStartedState
        /// and null gives ServiceNotInstalledState, while a value such as Paused falls through to
        /// null.
        /// </summary>
        private TrayState? GetSetServiceState(ServiceControllerStatus? serviceStatus)
        {
            if (serviceStatus.HasValue)
            {
                switch (serviceStatus)
                {
                    case ServiceControllerStatus.Stopped: return ServiceStoppedState;
                    case ServiceControllerStatus.Running: return ServiceStartedState;
                    case ServiceControllerStatus.StartPending: return ServiceStartingState;
                    case ServiceControllerStatus.StopPending: return ServiceStoppingState;
                }
            }
            else
            {
                return ServiceNotInstalledState;
            }

            return null;
        }

        /// <summary>
        /// Asks for a folder, builds a diagnostic zip that includes event logs, and writes it
        /// there. Cancelling the folder dialog writes nothing.
        /// </summary>
        public static void SaveLogs(object sender, EventArgs e)
        {
            try
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    // The name carries a UTC timestamp down to the second, so repeated saves to
                    // one folder get distinct files unless they fall within the same second.
                    var fileName = Path.Combine(dialog.SelectedPath, $"CYRORIO_logs_{DateTime.UtcNow:yyyyMMddTHHmmss}.zip");

                    var archiveConfig = new FeedbackConfig
                    {
                        IncludeEventLogs = true
                    };

                    // Blocks the calling thread until the archive is built. Running the async call
                    // through Task.Run keeps its continuation off the UI synchronization context,
                    // so waiting on Result does not deadlock.
                    var zipFile = Task.Run(
                        async () => await Program.FeedbackService.CreateDiagnosticZipData(archiveConfig)
                    ).Result;

                    File.WriteAllBytes(fileName, zipFile);
                }
            }
            catch (Exception exc)
            {
                // Any failure, whether from the folder dialog, archive creation or file write, is
                // logged and shown in an error box instead of escaping the menu click.
                Program.Logger.Error(exc, "SaveLogs");
                WpfHelper.InvokeMethod(() => new DialogWindowVM().ShowMessageBox(new MessageBoxParameters
                {
                    OwnerWindow = null,
                    MessageText = exc.Message,
                    Caption = Resources.ErrorOnSaveLogs,
                    MessageBoxButton = MessageBoxButton.OK,
                    MessageBoxImage = MessageBoxImage.Error
                }));
            }
        }

        private void InitMenuStopService()
        {
            mnuStopService = new ToolStripMenuItem(string.Format(Resources.strStopNService, TrayAppSettings.ServiceDisplayName), null, StopCYRORIOAgentService_Click!);

            // The shield marks that starting the service needs elevation when UAC is present. The
            // same check in StartService picks the elevated path.
            if (UACHelper.IsUacSupported)
            {
                UACHelper.ShowShieldIcon(mnuStopService);
            }

            m_contextMenuStrip!.Items.Add(mnuStopService);
        }

        private void InitMnuStartService()
        {
            mnuStartService = new ToolStripMenuItem(string.Format(Resources.strStartNService, TrayAppSettings.ServiceDisplayName), null, StartCYRORIOAgentService_Click!);

            if (UACHelper.IsUacSupported)
            {
                UACHelper.ShowShieldIcon(mnuStartService);
            }

            m_contextMenuStrip!.Items.Add(mnuStartService);
        }
        /// <summary>
        /// The order matters here. The flag is set first so the Closing handler lets the window
        /// close, and the icon is hidden before Dispose so it does not stay in the tray. Shutdown
        /// comes last, after every resource is released.
        /// </summary>
        private void ExitApplication()
        {
            m_isExit = true;
            MainWindow.Close();

            m_notifyService.Dispose();

            m_notifyIcon!.Visible = false;
            m_notifyIcon.Dispose();
            m_notifyIcon = null;

            Application.Current.Shutdown();
        }
        #endregion

        #region Events Handlers

        /// <summary>
        /// In both left and right mouse button we show the context menu
        /// </summary>
        private void NotifyIcon_MouseClick(object? sender, MouseEventArgs mouseEventArgs)
        {
            // Only left clicks are handled here, by faking a right click. The right click itself
            // opens the attached ContextMenuStrip, so both buttons end in the same menu.
            if (mouseEventArgs.Button == MouseButtons.Left)
            {
                ClickTimer_Tick(this, EventArgs.Empty);
            }
        }

        private void CyrorioNotifyService_MessageReceived(object? sender, MessageReceivedArgs e)
        {
            try
            {
                Program.Logger.Information("MessageReceived: " + e.Message.Title + "  " + e.Message.Detail);

                // A title of exactly "checkhidetray" (case-sensitive) is a command, not a message,
                // and only re-checks icon visibility. Any exception, such as a null title, is
                // caught and logged below.
                if (e.Message.Title.Equals("checkhidetray"))
                    CheckHideTray();
                else
                {
                    var iconType = ToolTipIcon.Info;
                    // Any type other than Info or Warning falls back to the Info icon.
                    switch (e.Message.Type)
                    {
                        case NotifyType.Info:
                            iconType = ToolTipIcon.Info;
                            break;
                        case NotifyType.Warning:
                            iconType = ToolTipIcon.Warning;
                            break;
                    }
                    // The 2000 is the balloon timeout in milliseconds.
                    m_notifyIcon!.ShowBalloonTip(2000, e.Message.Title, e.Message.Detail, iconType);
                }

            }
            catch (Exception error)
            {
                Program.Logger.Error(error, "MessageReceived");
            }
        }

        #endregion

        #region Context Menu

        /// <summary>
        /// Sends a right-button down and up pair through SendInput. No move flag is set, so the
        /// click lands at the current cursor position, which is over the icon that was just
        /// left-clicked.
        /// </summary>
        internal void ClickTimer_Tick(object? sender, EventArgs e)
        {
            var inputs = new INPUT[2];

            var mouseDownInput = new MOUSEINPUT
            {
                dwFlags = (uint) (MOUSEINPUTFLAGS.MOUSEEVENTF_RIGHTDOWN | MOUSEINPUTFLAGS.MOUSEEVENTF_ABSOLUTE),
                dx = 0,
                dy = 0,
                time = 0,
                mouseData = 0
            };

            var mouseUpInput = new MOUSEINPUT
            {
                dwFlags = (uint) (MOUSEINPUTFLAGS.MOUSEEVENTF_RIGHTUP | MOUSEINPUTFLAGS.MOUSEEVENTF_ABSOLUTE),
                dx = 0,
                dy = 0,
                time = 0,
                mouseData = 0
            };

            var inputUnionMouseDown = new InputUnion {mi = mouseDownInput};
            var inputUnionMouseUp = new InputUnion {mi = mouseUpInput};

            inputs[0] = new INPUT {type = (uint)InputType.INPUT_MOUSE, u = inputUnionMouseDown};
            inputs[1] = new INPUT {type = (uint)InputType.INPUT_MOUSE, u = inputUnionMouseUp};

            // ReSharper disable once BitwiseOperatorOnEnumWihtoutFlags
            Win32.SendInput(2, inputs, Marshal.SizeOf(inputs[0]));
        }

        /// <summary>
        /// Adds up the heights of all available items and takes the widest available item, then
        /// pads by 1 and 5. For example, two 22-high items that are 150 and 160 wide, plus a
        /// narrower 6-high separator, give a size of (161, 55).
        /// </summary>
        public static System.Drawing.Size GetMenuSize(ToolStripItemCollection items)
        {
            var height = 0;
            var width = 0;

            foreach (ToolStripItem item in items)
            {
                if (item.Available)
                {
                    height += item.Height;
                    if (item is not ToolStripSeparator)
                    {
                        width = Math.Max(width, item.Width);
                    }

                    width = Math.Max(width, item.Width);
                }
            }

            return new System.Drawing.Size(width + 1, height + 5);
        }

        /// <summary>
        /// Re-sized on each opening because state changes can alter which items are available. With
        /// AutoSize off, the menu would otherwise keep a stale size.
        /// </summary>
        private void ContextMenu_Opening(object? sender, CancelEventArgs e)
        {
            m_contextMenuStrip!.Size = GetMenuSize(m_contextMenuStrip.Items);
        }

        /// <summary>
        /// Click on 'Exit' menu item, close the dialog and the application
        /// </summary>
        internal void MnuExit_Click(object? sender, EventArgs e)
        {
            ExitApplication();
        }

        /// <summary>
        /// Opens the diagnostic dialog modally at a fixed 640 by 400. The Closed handler clears the
        /// field so the next click builds a fresh dialog.
        /// </summary>
        private void MnuDiagnosticDialog_Click(object? sender, EventArgs e)
        {
            if (m_diagnosticDialog != null)
            {
                m_diagnosticDialog.Activate();
                return;
            }

            var diagnosticUc = new DiagnosticControl();
            ((DiagnosticControlVM)diagnosticUc.DataContext).DialogMargin = new Thickness(0);
            m_diagnosticDialog = new BaseDialog()
            {
                UserControl = diagnosticUc,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = true,
            };

            m_diagnosticDialog.ClearValue(Window.SizeToContentProperty); //Reset so the windows don't need to be resized programmatically
            m_diagnosticDialog.Width = 640;
            m_diagnosticDialog.Height = 400;
            
            m_diagnosticDialog.Closed += (o, args) => m_diagnosticDialog = null;
            m_diagnosticDialog.ShowDialog();
        }

        /// <summary>
        /// Opens the about dialog modeless, so the tray stays usable while it is shown.
        /// AboutDialog_Closed clears the field so the next click creates a new dialog.
        /// </summary>
        private void MnuAboutDialog_Click(object? sender, EventArgs e)
        {
            if (m_aboutDialog != null)
            {
                m_aboutDialog.Activate();
                return;
            }

            var aboutControl = new AboutControl();
            m_aboutDialog = new BaseDialog
            {
                UserControl = aboutControl,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = true
            };
            m_aboutDialog.Closed += AboutDialog_Closed;
            m_aboutDialog.Show();
        }

        private void AboutDialog_Closed(object? sender, EventArgs eventArgs)
        {
            m_aboutDialog = null;
        }

        private void StartCYRORIOAgentService_Click(object sender, EventArgs e)
        {
            StartService();
        }

        private void StopCYRORIOAgentService_Click(object sender, EventArgs e)
        {
            StopService();
        }

        /// <summary>
        /// Shows StartPending at once, then starts the service: directly when UAC is not supported,
        /// otherwise through ElevatedRestart. The finally block runs on every path, including the
        /// early returns, and clears the saved status and re-checks so the tray ends on the
        /// service's real status.
        /// </summary>
        private void StartService()
        {
            AgentService.Instance.StopTimer();
            Program.Logger.Information("Starting AgentService with tray application launcher...");
            ChangeState(ServiceControllerStatus.StartPending);
            try
            {
                AgentService.Instance.ForceCheckStatus();

                // If the service is already running there is nothing to start. The finally block's
                // status check then moves the tray off StartPending.
                if (AgentService.GetServiceStatus() == ServiceControllerStatus.Running)
                {
                    Program.Logger.Information("An instance of the service is already running");
                    return;
                }


                if (!UACHelper.IsUacSupported)
                {
                    AgentService.Instance.StartService();
                    return;
                }

                // A false result means the elevated start did not happen, so the tray goes back to
                // Stopped before the status is re-checked.
                if (!ElevatedRestart.StartService())
                {
                    ChangeState(ServiceControllerStatus.Stopped);
                    AgentService.Instance.ForceCheckStatus();
                }

            }
            catch (Exception exc)
            {
                Program.Logger.Error(exc, "Error on starting service");
                // The tray is reset to Stopped before the error box so it never stays on
                // StartPending after a failure.
                ChangeState(ServiceControllerStatus.Stopped);
                WpfHelper.InvokeMethod(() => new DialogWindowVM().ShowMessageBox(new MessageBoxParameters
                {
                    OwnerWindow = null,
                    MessageText = exc.Message,
                    Caption = Resources.ErrorOnStartingService,
                    MessageBoxButton = MessageBoxButton.OK,
                    MessageBoxImage = MessageBoxImage.Error
                }));
            }
            finally
            {
                AgentService.Instance.ClearSavedStatus();
                AgentService.Instance.ForceCheckStatus();
            }
        }

        /// <summary>
        /// Works like StartService but with StopPending. Unlike StartService, the catch sets no
        /// state, so correcting the tray after an error is left to the status check in the finally
        /// block.
        /// </summary>
        private void StopService()
        {
            AgentService.Instance.StopTimer();

            ChangeState(ServiceControllerStatus.StopPending);
            try
            {
                Program.Logger.Information("Stopping AgentService with tray application launcher...");
                AgentService.Instance.ForceCheckStatus();

                if (!UACHelper.IsUacSupported)
                {
                    AgentService.Instance.StopService();
                    return;
                }

                if (!ElevatedRestart.StopService())
                {
                    AgentService.Instance.ForceCheckStatus();
                }
            }
            catch (Exception exc)
            {
                Program.Logger.Error(exc, "Error on stopping service");
                WpfHelper.InvokeMethod(() => new DialogWindowVM().ShowMessageBox(new MessageBoxParameters
                {
                    OwnerWindow = null,
                    MessageText = exc.Message,
                    Caption = Resources.ErrorOnStoppingService,
                    MessageBoxButton = MessageBoxButton.OK,
                    MessageBoxImage = MessageBoxImage.Error
                }));
            }
            finally
            {
                AgentService.Instance.ClearSavedStatus();
                AgentService.Instance.ForceCheckStatus();
            }
        }

        #endregion

        #region Public

        public delegate void ChangeStateDelegate(TrayState newState);
        #endregion

        #region Private
        /// <summary>
        /// Records the status and refreshes the tray. A null status means not installed.
        /// </summary>
        private void ChangeState(ServiceControllerStatus? currentState)
        {
            lock (m_changeStateLock)
            {
                m_currentServiceStatus = currentState;
                Program.Logger.Debug($"Service state changed {m_currentServiceStatus}");
                UpdateTrayState();
            }
        }

        /// <summary>
        /// Resolves the status inside the callback passed to WpfHelper.InvokeMethod, not when this
        /// method is called. If the callback runs later, it uses whatever status is current at that
        /// time.
        /// </summary>
        private void UpdateTrayState()
        {
            m_changeStateDelegate = ChangeStateHandler;

            WpfHelper.InvokeMethod(()=>
            {
                var currentState = GetSetServiceState(m_currentServiceStatus);
                // GetSetServiceState returns null for any status other than Stopped, Running,
                // StartPending, StopPending or not installed (null); ChangeStateHandler ignores it.
                m_changeStateDelegate.Invoke(currentState!);
            });
        }
        #endregion
    }
}
