/*
 * OID strings used for SNMP requests. Scalar system values end in the .0 instance, table OIDs name
 * a table root to walk, and the two printer OIDs each address a single cell.
 */
namespace CYRORIO.Common.Snmp
{
    public static class SnmpConstants
    {
        public const string hSysNameOid = "1.3.6.1.2.1.1.5.0";
        public const string hrSysDescrOid = "1.3.6.1.2.1.1.1.0";
        public const string hrSysContactOid = "1.3.6.1.2.1.1.4.0";
        public const string hrSysUpTimeOid = "1.3.6.1.2.1.1.3.0";
        public const string hrDeviceTypesOid = "1.3.6.1.2.1.25.3.1";
        public const string hrDeviceTableOid = "1.3.6.1.2.1.25.3.2";
        public const string ipAddrTableOid = "1.3.6.1.2.1.4.20";
        public const string hrProcessorTableOid = "1.3.6.1.2.1.25.3.3";
        public const string hrStorageTableOid = "1.3.6.1.2.1.25.2.3";
        public const string ifTableOid = "1.3.6.1.2.1.2.2";
        public const string tcpConnTable = "1.3.6.1.2.1.6.13";
        public const string hrSWInstalledTableOid = "1.3.6.1.2.1.25.6.3";
        public const string hrSWRunTableOid = "1.3.6.1.2.1.25.4.2";
        /// <summary>
        /// The trailing .1 is the hrDeviceIndex, so these two OIDs read the printer with device
        /// index 1.
        /// </summary>
        public const string hrPrinterStatusOid = "1.3.6.1.2.1.25.3.5.1.1.1";
        public const string hrPrinterDetectedErrorStateOid = "1.3.6.1.2.1.25.3.5.1.2.1";
        public const string prtMarkerSuppliesTableOid = "1.3.6.1.2.1.43.11.1";
    }
}
