/*
 * Integer codes returned by SNMP agents for Host Resources, Interfaces, TCP and Printer MIB
 * objects appear here as named enum members. Each member's numeric value equals the code the agent
 * sends, so a raw integer can be cast straight to its member. Codes without a member still cast,
 * but give an unnamed value that prints as its number.
 */
using System;

namespace CYRORIO.Common.Snmp.Convertors.Snmp.Enums
{
    // HR - Host Resources
    public enum HrDeviceTypeEnum
    {
        /// <summary>
        /// Each value is the last arc of the device-type OID under hrDeviceTypes, so a type OID
        /// ending in .6 is DiskStorage.
        /// </summary>
        Other = 1,
        Unknown = 2,
        Processor = 3,
        Network = 4,
        Printer = 5,
        DiskStorage = 6,
        // We don't care about other rarely used device types
        Video = 10,
        Audio = 11,
        Coprocessor = 12,
        Keyboard = 13,
        Modem = 14,
        ParallelPort = 15,
        Pointing = 16,
        SerialPort = 17,
        Tape = 18,
        Clock = 19,
        VolatileMemory = 20,
        NonVolatileMemory = 21,
    }

    public enum HrDeviceStatusEnum
    {
        Unknown = 1,
        Running = 2,
        Warning = 3,
        Testing = 4,
        Down = 5
    }

    public enum HrPrinterStatusEnum
    {
        Other = 1,
        Unknown = 2,
        Idle = 3,
        Printing = 4,
        Warmup = 5,
    }

    /// <summary>
    /// Masks put the first octet of the error-state string in the low byte and the second octet in
    /// the high byte, each octet read from its top bit down: 0x80 is LowPaper, 0x8000 is
    /// InputTrayMissing, and 0x84 is LowPaper with Jammed.
    /// </summary>
    [Flags]
    public enum HrPrinterDetectedErrorStateEnum
    {
        LowPaper = 1 << 7,
        NoPaper = 1 << 6,
        LowToner = 1 << 5,
        NoToner = 1 << 4,
        DoorOpen = 1 << 3,
        Jammed = 1 << 2,
        Offline = 1 << 1,
        ServiceRequested = 1 << 0,
        InputTrayMissing = 1 << 15,
        OutputTrayMissing = 1 << 14,
        MarkerSupplyMissing = 1 << 13,
        OutputNearFull = 1 << 12,
        OutputFull = 1 << 11,
        InputTrayEmpty = 1 << 10,
        OverduePreventMaint = 1 << 9,
    }

    public enum HrSWInstalledType
    {
        Unknown = 1,
        Os = 2,
        Driver = 3,
        Application = 4
    }

    public enum HrSWRunStatusEnum
    {
        Running = 1,
        Runnable = 2,
        NotRunnable = 3,
        Invalid = 4,
    }

    // IF - Interfaces
    public enum IfOperStatusEnum
    {
        Up = 1,
        Down = 2,
        Testing = 3,
        Unknown = 4,
        Dormant = 5,
        NotPresent = 6,
        LowerLayerDown = 7,
    }

    public enum TcpConnState
    {
        Closed = 1,
        Listen = 2,
        SynSent = 3,
        SynReceived = 4,
        Established = 5,
        FinWait1 = 6,
        FinWait2 = 7,
        CloseWait = 8,
        LastAck = 9,
        Closing = 10,
        TimeWait = 11,
        /// <summary>
        /// DeleteTCB is the value a manager writes to a connection's state to drop the connection,
        /// rather than a state an agent reports.
        /// </summary>
        DeleteTCB = 12
    }

    /// <summary>
    /// Units in which supply levels and capacities are counted; Percent means levels are given as
    /// percentages.
    /// </summary>
    public enum HrtMarkerSuppliesSupplyUnitTCEnum
    {
        Other = 1,
        Unknown = 2,
        TenThousandthsOfInches = 3,
        Micrometers = 4,
        Impressions = 7,
        Sheets = 8,
        Hours = 11,
        ThousandthsOfOunces = 12,
        TenthsOfGrams = 13,
        HundrethsOfFluidOunces = 14,
        TenthsOfMilliliters = 15,
        Feet = 16,
        Meters = 17,
        Items = 18,
        Percent = 19
    }

    public enum HrtMarkerSuppliesTypeEnum
    {
        Other = 1,
        Unknown = 2,
        Toner = 3,
        WasteToner = 4,
        Ink = 5,
        InkCartridge = 6,
        InkRibbon = 7,
        WasteInk = 8,
        Opc = 9,
        Developer = 10,
        FuserOil = 11,
        SolidWax = 12,
        RibbonWax = 13,
        WasteWax = 14,
        Fuser = 15,
        WascoronaWireteWax = 16,
        FuserOilWick = 17,
        CleanerUnit = 18,
        FuserCleaningPad = 19,
        TransferUnit = 20,
        TonerCartridge = 21,
        FuserOiler = 22,
        Water = 23,
        WasteWater = 24,
        GlueWaterAdditive = 25,
        WastePaper = 26,
        BindingSupply = 27,
        BandingSupply = 28,
        StitchingWire = 29,
        ShrinkWrap = 30,
        PaperWrap = 31,
        Staples = 32,
        Inserts = 33,
        Covers = 34
    }
}
