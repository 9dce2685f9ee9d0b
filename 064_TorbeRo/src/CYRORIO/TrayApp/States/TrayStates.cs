using CYRORIO.TrayApp.Utils;

namespace CYRORIO.TrayApp.States
{
    /// <summary>What the tray shows for one status of the agent service: the icon's text and which service items are offered.</summary>
    public abstract class TrayState
    {
        protected readonly TrayApplicationContext Context;

        protected TrayState(TrayApplicationContext context) => Context = context;

        public abstract void Activate();

        /// <summary>False keeps this state current.</summary>
        public virtual bool Deactivated() => true;

        protected void Show(string status, bool start, bool stop, bool enabled)
        {
            Context.m_notifyIcon!.Text = $"{TrayAppSettings.ServiceDisplayName} {TrayAppSettings.ProductVersion} {status}";
            Context.mnuStartService!.Visible = start;
            Context.mnuStopService!.Visible = stop;
            Context.mnuStartService.Enabled = Context.mnuStopService.Enabled = enabled;
            Context.mnuNotInstalled!.Visible = !start && !stop;
        }

        public override string ToString() => GetType().Name;
    }

    /// <summary>Before the first status is read (the icon says "Initializing...").</summary>
    public class NotInitialized(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() { }
    }

    public class ServiceStarted(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() => Show("Running", false, true, true);
    }

    public class ServiceStopped(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() => Show("Stopped", true, false, true);
    }

    public class ServiceStarting(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() => Show("Starting...", true, false, false);
    }

    public class ServiceStopping(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() => Show("Stopping...", false, true, false);
    }

    public class ServiceNotInstalled(TrayApplicationContext context) : TrayState(context)
    {
        public override void Activate() => Show("not installed", false, false, false);
    }
}
