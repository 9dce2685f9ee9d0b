/*
 * Drives a full-screen diagnostic dialog that collects the user's contact choices, validates them,
 * sends a diagnostic log, then reports the outcome and closes. The constructor wraps a
 * DiagnosticVM in a proxy opened for editing, fills it from saved tray settings, and forwards its
 * property changes as this dialog's own. The OK command validates the input, commits the edit and
 * sends the log one of two ways: through an elevated helper on a background task, or through the
 * shared feedback service. Both routes end in OnSendComplited, which resets the sending state,
 * saves the user's choices and shows the result. Cancel asks the feedback service to cancel and
 * closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using TorbeRo.Shared.WPF;
using Microsoft.Extensions.Logging;
using CYRORIO.Agent.Feedback.Services;
using CYRORIO.TrayApp.Properties;
using CYRORIO.TrayApp.Utils;
using CYRORIO.Utils.Helpers;

namespace CYRORIO.TrayApp.ViewModel
{
    [Obfuscation]
    public class DiagnosticControlVM : DialogWindowVM
    {
        /// <summary>
        /// Set while a send runs. SendDisagnosticLog checks it to block a second send, and the OK
        /// command's CanExecute reads it.
        /// </summary>
        private bool m_sendingInProgress;
        /// <summary>
        /// The edited view model. The proxy in EditObject wraps this same instance, and
        /// OnSendComplited reads the user's choices from it.
        /// </summary>
        private readonly DiagnosticVM m_diagnosticVm;

        public bool SendingInProgress
        {
            get { return m_sendingInProgress; }
            set
            {
                m_sendingInProgress = value;
                OnPropertyChanged("SendingInProgress");
            }
        }

        public override string Title
        {
            get { return Resources.strDiagnostic_Title; }
        }

        public override System.Windows.ResizeMode ResizeMode
        {
            get { return System.Windows.ResizeMode.NoResize; }
        }

        public override System.Windows.Visibility BottomPanelVisibility
        {
            get { return System.Windows.Visibility.Visible; }
        }

        public override System.Windows.Visibility OkButtonVisibility
        {
            get { return System.Windows.Visibility.Visible; }
        }

        public override System.Windows.Visibility CancelButtonVisibility
        {
            get { return System.Windows.Visibility.Visible; }
        }

        public override string CancelButtonSharedSizeGroup
        {
            get { return "custom"; }
        }

        public override object OkButtonIcon
        {
            get
            {
                return UACHelper.GetShieldIcon();
            }
        }

        public override bool IsOkIconVisible
        {
            get
            {
                // True only when UACHelper returned a shield icon for the OK button.
                return OkButtonIcon != null;
            }
        }

        public CustomCommand OpenLogFolderCommand { get; private set; }

        public DiagnosticVM DiagnosticVM
        {
            get { return (DiagnosticVM)EditObject.ProxiedObject; }
        }

        public override string OkButtonText
        {
            get { return Resources.strDiagnosticOkButton_Text; }
        }

        public override bool OkButtonEnabled
        {
            // The enabled state comes from the wrapped view model. DiagnosticVm_PropertyChanged
            // relays its change notifications, so bindings re-read this value.
            get { return ((DiagnosticVM)EditObject.ProxiedObject).OkButtonEnabled; }
            protected set { base.OkButtonEnabled = value; }
        }

        public DiagnosticControlVM()
        {
            IsFullScreen = true;
            DialogMargin = new System.Windows.Thickness(15);
            OkButtonText = Resources.btnSendToSupport_Text;
            WindowStyle = System.Windows.WindowStyle.None;
            OpenLogFolderCommand = new CustomCommand(parameter =>
            {
                // Opens the folder that holds the log file in Explorer. Nothing happens when that
                // folder does not exist, and a start failure is shown in an error box rather than
                // leaving the command.
                var logPath = Path.GetDirectoryName(TrayAppSettings.LogPath);
                if (Directory.Exists(logPath))
                {
                    var psi = new ProcessStartInfo("explorer.exe", logPath);
                    try
                    {
                        Process.Start(psi);
                    }
                    catch (Exception e)
                    {
                        ShowMessageBox(new MessageBoxParameters()
                        {
                            OwnerWindow = OwnerWindow,
                            MessageText = e.Message,
                            Caption = Title,
                            MessageBoxButton = System.Windows.MessageBoxButton.OK,
                            MessageBoxImage = System.Windows.MessageBoxImage.Error
                        });
                    }
                }
            });
            OkButtonCommand = new CustomCommand(new CustomCommandParameters()
            {
                ExecuteMethod = parameter => { SendDisagnosticLog(); },
                CanExecuteMethod = parameter =>
                {
                    // Keeps OK disabled while a send is running.
                    return SendingInProgress == false;
                }
            });

            CancelButtonCommand = new CustomCommand(parameter =>
            {
                // Closes through the owning view model when there is one, otherwise closes the
                // window directly. The same close order is used after a send.
                Program.FeedbackService.Cancel();
                if (OwnerWindowVM != null)
                {
                    OnClosed();
                }
                else if (OwnerWindow != null)
                    OwnerWindow.Close();
            });


            m_diagnosticVm = new DiagnosticVM()
            {
                IsDescriptionRequired = false
            };
            // Removing the handler before adding it keeps exactly one handler attached.
            m_diagnosticVm.PropertyChanged -= DiagnosticVm_PropertyChanged;
            m_diagnosticVm.PropertyChanged += DiagnosticVm_PropertyChanged;
            // Program.FeedbackService is shared, so removing first stops this dialog's handler
            // from being attached twice.
            Program.FeedbackService.Completed -= FeedbackService_Completed;
            Program.FeedbackService.Completed += FeedbackService_Completed;
            m_diagnosticVm.UserEmail = TrayAppSettings.Instance.UserEmail;
            m_diagnosticVm.TicketIsEnabled = TrayAppSettings.Instance.SendToSupport;
            m_diagnosticVm.UserEmailIsEnabled = TrayAppSettings.Instance.SendToEmail;
            m_diagnosticVm.Ticket = TrayAppSettings.Instance.Ticket;
            m_diagnosticVm.UserEmailLabel = Resources.lblEmailRequired_Text;
            // The saved settings are copied in before the proxy is created and BeginEdit runs, so
            // the edit session starts from those values.
            EditObject = new DiagnosticVMProxy(m_diagnosticVm);
            EditObject.BeginEdit();
        }

        private void DiagnosticVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises each inner property change under the same name, so bindings to members
            // such as OkButtonEnabled refresh.
            OnPropertyChanged(e.PropertyName);
        }

        private void FeedbackService_Completed(object sender, FeedbackService.SubmitCompletedEventArgs e)
        {
            OnSendComplited(e, m_diagnosticVm, e.Success);
        }

        private void OnSendComplited(FeedbackService.SubmitCompletedEventArgs args, DiagnosticVM _diagnosticVM, bool result)
        {
            // Both handlers are detached first, so a completion is handled once and later service
            // events no longer reach this dialog. The non-elevated path re-attaches before each
            // send.
            Program.FeedbackService.Completed -= FeedbackService_Completed;
            m_diagnosticVm.PropertyChanged -= DiagnosticVm_PropertyChanged;
            SendingInProgress = false;
            OkButtonText = Resources.btnSendToSupport_Text;
            // A failed send that carries no exception gets a synthetic one, so the error branch
            // has a message to show. For example, result false with Error null ends in an error
            // box with the connection hint.
            if (args.Error == null && result == false)
            {
                args = new FeedbackService.SubmitCompletedEventArgs(new Exception("Error on sending feedback. Check internet connection and try again."));
            }

            // A cancelled send skips logging, saving and the message box, and just closes the
            // dialog.
            if (args.Error is OperationCanceledException == false && args.Cancelled == false)
            {
                bool _isError = args.Error != null;
                if (_isError)
                {
                    Program.Logger.Error(args.Error, "Error on sending feedback");
                }
                else
                {
                    Program.Logger.Information("Diagnostic log sent");
                }
                
                string _successMessage = _isError ? args.Error.Message :
                                         Resources.strThankYouForFeedback;
                
                // The user's choices are saved after every send that was not cancelled, failed
                // ones included.
                TrayAppSettings.Instance.UserEmail = _diagnosticVM.UserEmail;
                TrayAppSettings.Instance.SendToSupport = _diagnosticVM.TicketIsEnabled;
                TrayAppSettings.Instance.SendToEmail = _diagnosticVM.UserEmailIsEnabled;
                TrayAppSettings.Instance.Ticket = _diagnosticVM.Ticket;
                TrayAppSettings.Save();

                ShowMessageBox(new MessageBoxParameters()
                {
                    MessageText = _successMessage,
                    Caption = Title,

                    MessageBoxButton = System.Windows.MessageBoxButton.OK,
                    MessageBoxImage = _isError ? System.Windows.MessageBoxImage.Error : System.Windows.MessageBoxImage.Information,
                    OwnerWindow = OwnerWindow,
                    ActionOnClose = parameter =>
                    {
                        // After an error the dialog stays open so the user can try again. Only a
                        // success closes it when the box is dismissed.
                        if (_isError)
                            return;

                        if (OwnerWindowVM != null)
                        {
                            OnClosed();
                        }else 
                        if (OwnerWindow != null)
                            OwnerWindow.Close();
                    }
                });
            }
            else
            {
                if (OwnerWindowVM != null)
                {
                    OnClosed();
                }
                else if (OwnerWindow != null)
                    OwnerWindow.Close();
            }
        }

        private void SendDisagnosticLog()
        {
            // Ignores repeated OK clicks while a send is running.
            if (SendingInProgress)
                return;
            // When validation fails, the errors are shown and no send starts, so SendingInProgress
            // stays false.
            EditObject.Validate();
            if (EditObject.HasErrors)
            {
                ShowMessageBox(new MessageBoxParameters()
                {
                    OwnerWindow = OwnerWindow,
                    Caption = Title,
                    MessageText = EditObject.Error,
                    MessageBoxButton = System.Windows.MessageBoxButton.OK,
                    MessageBoxImage = System.Windows.MessageBoxImage.Error
                });
                return;
            }
            
            SendingInProgress = true;
            OkButtonText = Resources.strSending;
            try
            {
                // Commits the proxy's edit before the feedback config is built from the proxied
                // object.
                EditObject.EndEdit();
                if (UACHelper.IsUacSupported)
                {
                    try
                    {
                        // Runs the elevated send on the thread pool and resumes on the captured UI
                        // context, so OnSendComplited can update bindings and show dialogs. The &&
                        // short-circuits, so task.Result is read only when the task did not fault.
                        // A faulted task gives result false, with its exception passed as the
                        // error.
                        Task
                            .Factory
                            .StartNew(() => { return ElevatedRestart.SendDiagnosticLog(((DiagnosticVM)EditObject.ProxiedObject).GetFeedbackConfig()); })
                            .ContinueWith((task) => { OnSendComplited(new FeedbackService.SubmitCompletedEventArgs(task.Exception), m_diagnosticVm, !task.IsFaulted && task.Result); }, TaskScheduler.FromCurrentSynchronizationContext());
                    } catch(Exception ex)
                    {
                        // Handles exceptions thrown while the task is being scheduled, for example
                        // when no synchronization context is current, and reports them as a failed
                        // send.
                        OnSendComplited(new FeedbackService.SubmitCompletedEventArgs(ex), m_diagnosticVm, false);
                    }
                }
                else
                {
                    // Re-attaches the completion handler because OnSendComplited detaches it. The
                    // result arrives later through FeedbackService_Completed.
                    Program.FeedbackService.Completed -= FeedbackService_Completed;
                    Program.FeedbackService.Completed += FeedbackService_Completed;
                    Program.FeedbackService.StartSendAsync(((DiagnosticVM)EditObject.ProxiedObject).GetFeedbackConfig());
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged and rethrown. SendingInProgress and the sending
                // text remain set.
                Program.Logger.Error(ex, "Error on sending error log");
                throw;
            }
        }
    }
}
