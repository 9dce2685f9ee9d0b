using System.Drawing;

namespace CYRORIO.TrayApp.Properties
{
    /// <summary>The tray's texts and images (no .resx in the tree: plain texts, and placeholder images).</summary>
    public static class Resources
    {
        public static Icon trayicon => SystemIcons.Application;
        public static Bitmap DialogTopBanner => new Bitmap(1, 1);

        public static string strSaveLogs => "Save logs...";
        public static string strDiagnostic => "Diagnostic...";
        public static string strAbout => "About";
        public static string strExit => "Exit";
        public static string strDiagnostic_Title => "Diagnostic";
        public static string strDiagnosticOkButton_Text => "Send";
        public static string strThankYouForFeedback => "The diagnostic logs have been sent. Thank you.";
        public static string strSending => "Sending...";
        public static string strLogDescriptionNoSelected_Text => "Select where to send the logs: to support or to e-mail.";
        public static string strServiceNotInstalled => "{0} is not installed";
        public static string strStopNService => "Stop {0}";
        public static string strStartNService => "Start {0}";
        public static string ErrorOnSaveLogs => "Error on saving logs";
        public static string ErrorOnStartingService => "Error on starting service";
        public static string ErrorOnStoppingService => "Error on stopping service";
        public static string ErrorOccurred => "An error occurred";
        public static string btnOk_Text => "_OK";
        public static string btnCancel_Text => "_Cancel";
        public static string btnApply_Text => "_Apply";
        public static string btnSendToSupport_Text => "Send";
        public static string lblEmailRequired_Text => "E-mail(s):";
    }
}
