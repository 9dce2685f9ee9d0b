using System.Drawing;

namespace CYRORIO.TrayApp.Properties
{
    /// <summary>The tray's texts and images (no .resx in the tree: each text is its name's words without the str/btn/lbl prefix; placeholder images).</summary>
    public static class Resources
    {
        public static Icon trayicon => SystemIcons.Application;
        public static Bitmap DialogTopBanner => new Bitmap(1, 1);

        public static string strSaveLogs => "Save logs";
        public static string strDiagnostic => "Diagnostic";
        public static string strAbout => "About";
        public static string strExit => "Exit";
        public static string strDiagnostic_Title => "Diagnostic title";
        public static string strDiagnosticOkButton_Text => "Diagnostic ok button text";
        public static string strThankYouForFeedback => "Thank you for feedback";
        public static string strSending => "Sending";
        public static string strLogDescriptionNoSelected_Text => "Log description no selected text";
        public static string strServiceNotInstalled => "Service not installed";
        public static string strStopNService => "Stop N service";
        public static string strStartNService => "Start N service";
        public static string ErrorOnSaveLogs => "Error on save logs";
        public static string ErrorOnStartingService => "Error on starting service";
        public static string ErrorOnStoppingService => "Error on stopping service";
        public static string ErrorOccurred => "Error occurred";
        public static string btnOk_Text => "Ok text";
        public static string btnCancel_Text => "Cancel text";
        public static string btnApply_Text => "Apply text";
        public static string btnSendToSupport_Text => "Send to support text";
        public static string lblEmailRequired_Text => "Email required text";
    }
}
