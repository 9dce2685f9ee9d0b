/*
 * Exposes Hyper-V operations as command handlers on a data provider. Each handler gets its work
 * done by a single HyperVExplorer that is created on first use and then shared by all handlers.
 * Commands that act on one VM read its name from the command's VMNAME parameter, call the explorer
 * and reply with a short confirmation text. The two summary commands return the explorer's summary
 * object itself rather than filling in the supplied response.
 */
using CYRORIO.DataProvider;
using CYRORIO.Plugins.Extensions.HyperVExp;
using CYRORIO.Root;
using CYRORIO.Plugin.Commands;
using CYRORIO.Plugin.Commands.Model;


namespace CYRORIO.Plugins.Shared.HyperV
{
    public class HyperV : DataProvider.DataProvider
    {
        /// <summary>
        /// Passes both arguments to the base provider unchanged, then sets
        /// MakeSynchronousExceptGroup to true.
        /// </summary>
        public HyperV(Common common, bool localProvider) : base(common, localProvider) { MakeSynchronousExceptGroup = true; }
        public override void Initialization() { }
        public override void Terminate() {}

        /// <summary>
        /// Stays null until the HyperVExplorer property is first read.
        /// </summary>
        HyperVExplorer _HyperVExplorer;

        public HyperVExplorer HyperVExplorer
        {
            get
            {
                // The explorer is created on the first read and reused on every later read, so all
                // handlers work through the same instance.
                if (_HyperVExplorer == null)
                {
                    _HyperVExplorer = new HyperVExplorer(this);
                }

                return _HyperVExplorer;
            }
        }

        public override void RegisterHandlers()
        {
            // Keyed by a plain string rather than a HyperVCommandID, but does the same work as
            // GetInfo: it lists the VM names and passes them to the summary call.
            RegisterHandler("ScheduledCall", 
                (command, response) => 
            {
                return HyperVExplorer.GetSummaryInformation(HyperVExplorer.GetVMNames());
            });

            RegisterHandler(HyperVCommandID.GetInfo,
                  (command, response) =>
                  {
                      return HyperVExplorer.GetSummaryInformation(HyperVExplorer.GetVMNames());
                  });

            RegisterHandler(HyperVCommandID.RunHyperVService,
                  (command, response) =>
                  {
                      // The response carries whatever RunHyperVService returns, with no wrapping
                      // text.
                      response.SetData(HyperVExplorer.RunHyperVService());

                      return response;
                  });

            RegisterHandler(HyperVCommandID.StopHyperVService,
                  (command, response) =>
                  {
                      response.SetData(HyperVExplorer.StopHyperVService());

                      return response;
                  });

            RegisterHandler(HyperVCommandID.GetVMNames,
                  (command, response) =>
                  {
                      response.SetData(HyperVExplorer.GetVMNames());

                      return response;
                  });

            RegisterHandler(HyperVCommandID.GetState,
                 (command, response) =>
                 {
                     // The VMNAME parameter's value is passed to the explorer exactly as received.
                     Parameter nmVM = command.Find("VMNAME");

                     response.SetData(HyperVExplorer.GetState(nmVM.Value));

                     return response;
                 });

            RegisterHandler(HyperVCommandID.Enabled,
                  (command, response) =>
                  {
                      Parameter nmVM = command.Find("VMNAME");

                      // The explorer's return value is not used, so the reply only confirms that
                      // the call was made. For example, VMNAME "Test" produces "Enabled call for
                      // VM Test", whatever the VM's actual outcome.
                      HyperVExplorer.Enabled(nmVM.Value);

                      response.SetData($"Enabled call for VM {nmVM.Value}");

                      return response;
                  });

            RegisterHandler(HyperVCommandID.Disabled,
                  (command, response) =>
                  {
                      Parameter nmVM = command.Find("VMNAME");

                      HyperVExplorer.Disabled(nmVM.Value);

                      response.SetData($"Disabled call for VM {nmVM.Value}");

                      return response;
                  });

            RegisterHandler(HyperVCommandID.Paused,
                  (command, response) =>
                  {
                      Parameter nmVM = command.Find("VMNAME");

                      HyperVExplorer.Paused(nmVM.Value);

                      response.SetData($"Paused call for VM {nmVM.Value}");

                      return response;
                  });

            RegisterHandler(HyperVCommandID.Reboot,
                 (command, response) =>
                 {
                     Parameter nmVM = command.Find("VMNAME");

                     HyperVExplorer.Reboot(nmVM.Value);

                     response.SetData($"Reboot call for VM {nmVM.Value}");

                     return response;
                 });

            RegisterHandler(HyperVCommandID.Reset,
                 (command, response) =>
                 {
                     // Reset follows the same pattern as Reboot, but calls the explorer's separate
                     // Reset method.
                     Parameter nmVM = command.Find("VMNAME");

                     HyperVExplorer.Reset(nmVM.Value);

                     response.SetData($"Reset call for VM {nmVM.Value}");

                     return response;
                 });

            RegisterHandler(HyperVCommandID.Suspended,
                 (command, response) =>
                 {
                     Parameter nmVM = command.Find("VMNAME");

                     // Like the other per-VM handlers, the reply text is built from the VM name,
                     // not from any state read back from the VM.
                     HyperVExplorer.Suspended(nmVM.Value);

                     response.SetData($"Suspended call for VM {nmVM.Value}");

                     return response;
                 });

        }
    }
}
