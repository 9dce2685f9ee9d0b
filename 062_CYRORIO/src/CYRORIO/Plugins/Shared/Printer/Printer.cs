using CYRORIO.Plugin.Commands.Model;
using CYRORIO.DataProvider;
using CYRORIO.Root;
using System;
using System.Collections.Generic;
using CYRORIO.Stat.Models.Entities;
using System.Management;
using Command = CYRORIO.Plugin.Commands.Model.Command;
using WMIHelper;

namespace CYRORIO.Plugins.Shared.Printer
{
    /// <summary>
    /// Defines for the <see cref="Printer"/> class.
    /// </summary>
    public static class Defines
    {
        #region DetectedErrorStateDictionary
            
        /// <summary>
        /// Dictionary of DetectedErrorState values.
        /// </summary>
        public static Dictionary<string, string> DetectedErrorStateDictionary { 
            get;
            // The setter is public, so callers can replace the whole table; DetectedErrorState
            // always reads the table that is set at the time of the call.
            set; } = new Dictionary<string, string>()
            {
                { ax.ay.A(), ax.ay.a() },
                { ax.ay.B(), ax.ay.b() },
                { ax.ay.C(), ax.ay.c() },
                { ax.ay.D(), ax.ay.d() },
                { ax.ay.E(), ax.ay.e() },
                { ax.ay.F(), ax.ay.f() },
                { ax.ay.G(), ax.ay.g() },
                { ax.ay.H(), ax.ay.h() },
                { ax.ay.I(), ax.ay.i() },
                { ax.ay.J(), ax.ay.j() },
                { ax.ay.K(), ax.ay.k() },
                { ax.ay.L(), ax.ay.l() }
            };

            /// <summary>
            /// Retrieves a string.
            /// </summary>
            /// <param name="state">The state value (an int) to be retrieved.</param>
            /// <returns>If the <paramref name="state"/> is found, that value is returned else <see cref="String.Empty"/>.</returns>
            public static string DetectedErrorState(string state)
            {
                // An empty state returns String.Empty without a lookup. A null state throws here,
                // because Length is read before the lookup.
                if (state.Length == 0) return String.Empty;
                // Lookups match the string exactly with the default comparer, so a key with extra
                // spaces or other formatting is not found and yields String.Empty.
                return DetectedErrorStateDictionary.TryGetValue(state, out var value) ? value : String.Empty;
            }
        #endregion

        #region PrinterStatusDictionary

            /// <summary>
            /// Dictionary of PrinterStatus values.
            /// </summary>
            public static Dictionary<string, string> PrinterStatusDictionary { 
                get;
                // The setter is public, so callers can replace the whole table; PrinterStatus
                // always reads whatever table is set at the time of the call.
                set; } = new Dictionary<string, string>()
                {
                    { ax.ay.A(), ax.ay.a() },
                    { ax.ay.B(), ax.ay.b() },
                    { ax.ay.C(), ax.ay.a() },
                    { ax.ay.D(), ax.ay.M() },
                    { ax.ay.E(), ax.ay.m() },
                    { ax.ay.F(), ax.ay.N() },
                    { ax.ay.G(), ax.ay.n() },
                    { ax.ay.H(), ax.ay.j() },
                };

            /// <summary>
            /// Retrieves a string .
            /// </summary>
            /// <param name="status">The status (an int) to be retrieved.</param>
            /// <returns>If the <paramref name="status"/> is found, that value is returned else <see cref="String.Empty"/>.</returns>
            public static string PrinterStatus(string status)
            {
                // Same rules as DetectedErrorState: empty gives String.Empty, null throws, and
                // unknown keys give String.Empty.
                if (status.Length == 0) return String.Empty;
                return PrinterStatusDictionary.TryGetValue(status, out var value) ? value : String.Empty;
            }

        #endregion

        #region ConfigManagerErrorCodeDictionary

        /// <summary>
        /// Dictionary of ConfigManagerErrorCode values.
        /// </summary>
        public static Dictionary<string, string> ConfigManagerErrorCodeDictionary
        {
            get;
            // The setter is public, so callers can replace the whole table; ConfigManagerErrorCode
            // always reads the table that is set at the time of the call.
            set;
        } = new Dictionary<string, string>()
                {
                    { ax.ay.A(), ax.ay.O() },
                    { ax.ay.B(), ax.ay.o() },
                    { ax.ay.C(), ax.ay.P() },
                    { ax.ay.D(), ax.ay.p() },
                    { ax.ay.E(), ax.ay.Q() },
                    { ax.ay.F(), ax.ay.q() },
                    { ax.ay.G(), ax.ay.R() },
                    { ax.ay.H(), ax.ay.r() },
                    { ax.ay.I(), ax.ay.S() },
                    { ax.ay.J(), ax.ay.s() },
                    { ax.ay.K(), ax.ay.T() },
                    { ax.ay.L(), ax.ay.t() },
                    { ax.ay.U(), ax.ay.u() },
                    { ax.ay.V(), ax.ay.v() },
                    { ax.ay.W(), ax.ay.w() },
                    { ax.ay.X(), ax.ay.x() },
                    { ax.ay.Y(), ax.ay.y() },
                    { ax.ay.Z(), ax.ay.z() },
                    { ax.ay.aA(), ax.ay.aa() },
                    { ax.ay.aB(), ax.ay.ab() },
                    { ax.ay.aC(), ax.ay.ac() },
                    { ax.ay.aD(), ax.ay.ad() },
                    { ax.ay.aE(), ax.ay.ae() },
                    { ax.ay.aF(), ax.ay.af() },
                    { ax.ay.aG(), ax.ay.ag() },
                    { ax.ay.aH(), ax.ay.ah() },
                    { ax.ay.aI(), ax.ay.ah() },
                    { ax.ay.ai(), ax.ay.aJ() },
                    { ax.ay.aj(), ax.ay.aK() },
                    { ax.ay.ak(), ax.ay.aL() },
                    { ax.ay.al(), ax.ay.aM() },
                    { ax.ay.am(), ax.ay.aN() }
    };

        /// <summary>
        /// Retrieves a string value.
        /// </summary>
        /// <param name="errorCode">The errorCode (an int) to be retrieved.</param>
        /// <returns>If the <paramref name="errorCode"/> is found, that value is returned else <see cref="String.Empty"/>.</returns>
        public static string ConfigManagerErrorCode(string errorCode)
        {
            // Same rules as the other lookups: empty gives String.Empty, null throws, and unknown
            // codes give String.Empty.
            if (errorCode.Length == 0) return String.Empty;
            return ConfigManagerErrorCodeDictionary.TryGetValue(errorCode, out var value) ? value : String.Empty;
        }

        #endregion
    }

    /// <summary>
    /// Manages the Printer information; serve as a Data Provider.  See <seealso cref="CYRORIO.DataProvider.DataProvider"/>.
    /// </summary>
    /// <seealso cref="CYRORIO.DataProvider.DataProvider"/>
    public class Printer : CYRORIO.DataProvider.DataProvider
    {
        /// <summary>
        /// Initializes a new instance of class <see cref="Printer"/>.
        /// </summary>
        /// <param name="common">The <see cref="Common"/> class instance to be used for Common methods/properties.  See <seealso cref="Common"/>.</param>
        /// <param name="localProvider">Determines if the provider is local or not.</param>
        /// <seealso cref="Common"/>
        public Printer(Common common, bool localProvider) : base(common, localProvider)
        {
            // Set before any handler runs so the base provider can apply it to how this provider's
            // commands are dispatched.
            MakeSynchronousExceptGroup = true;
        }


        /// <remarks>
        /// Allows for initialization of resources.
        /// </remarks>
        public override void Initialization()
        {
        }

        /// <remarks>
        /// Allows for registering command handlers.
        /// </remarks>
        public override void RegisterHandlers()
        {
            // "get_selected_printer_info"
            RegisterHandler(ax.ay.an(), PrinterInfoHandler);
            // Both command names are routed to the same handler, so each returns the full list of
            // installed printers.
            RegisterHandler(ax.ay.aO(), PrinterInfoHandler);
        }
        
        /// <remarks>
        /// Allows for releasing and cleaning up resources.
        /// </remarks>
        public override void Terminate()
        {
        }

        /// <summary>
        /// Retrieves the information of the installed printers.
        /// </summary>
        /// <returns>An object that contains the list of printers.</returns>
        public object GetPrinterInfo()
        {
            var listOfPrinters = new List<PrinterInfo>();
            try { 
                // Both the searcher and the collection it returns are disposed by these using
                // blocks, releasing their WMI resources even when an exception leaves the loop.
                using (var searcher = new ManagementObjectSearcher(ax.ay.ao(), ax.ay.aP()))
                {
                    using (var printerCollection = searcher.Get())
                    {
                        foreach (ManagementObject printer in printerCollection)
                        {
                            try
                            {
                                listOfPrinters.Add(new PrinterInfo()
                                {
                                    Name = printer.GetPropertyStr(ax.ay.ap()),
                                    PrinterStatus = Enum.GetName(typeof(ExtendedPrinterStatus), int.Parse(printer.GetPropertyStr(ax.ay.aQ()))),
                                    Status = Enum.GetName(typeof(ExtendedPrinterStatus), int.Parse(printer.GetPropertyStr(ax.ay.aq()))),
                                    StatusInfo = printer.GetPropertyStr(ax.ay.aR()),
                                    DetectedErrorState = Enum.GetName(typeof(DetectedErrorState), int.Parse(printer.GetPropertyStr(ax.ay.ar()))),
                                    ConfigManagerErrorCode = printer.GetPropertyStr(ax.ay.aS()),
                                    ShareName = printer.GetPropertyStr(ax.ay.@as()),
                                    SystemName = printer.GetPropertyStr(ax.ay.aT()),
                                    DriverName = printer.GetPropertyStr(ax.ay.at()),
                                    DeviceID = printer.GetPropertyStr(ax.ay.aU()),
                                    Location = printer.GetPropertyStr(ax.ay.au()),
                                    TimeOfLastReset = printer.GetPropertyStr(ax.ay.aV()),
                                    LastErrorCode = printer.GetPropertyStr(ax.ay.av()),
                                    ErrorCleared = printer.GetPropertyStr(ax.ay.aW()),
                                    ErrorDescription = printer.GetPropertyStr(ax.ay.aw())
                                });
                            }
                            catch (Exception eSub)
                            {
                                // A failure on one printer only loses that entry; the loop moves
                                // on to the next ManagementObject.
                                Error(eSub);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Error(e);
                // If the query or enumeration itself fails, any printers already added are
                // dropped, so callers get either a list the loop built without an outer failure or
                // an empty list, never a partial one that ended in an outer failure.
                listOfPrinters.Clear();
            }

            return listOfPrinters;
        }

        /// <summary>
        /// Handler for "get_selected_printer_info" and "get_default_printer_info".
        /// </summary>
        /// <param name="command">A model that is a decoding of the command being processed.</param>
        /// <param name="response">A model for sending a response.</param>
        /// <returns>An object that contains the response.</returns>
        private object PrinterInfoHandler(Command command, Response response)
        {
            // The command and response are not read; every request gets the same result.
            return GetPrinterInfo();
        }
    }
}
