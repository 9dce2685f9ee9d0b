namespace CYRORIO.Agent
{
    /// <summary>Entry names of the stat / group-task upload zip.</summary>
    public static class AddDataCons
    {
        public const string OWNERID = "ownerid";
        public const string HID = "hid";
        public const string DEF_GUID_FORMAT = "D";
        public const string JSON_RAW_DATA_ENTRY = "rawdata";
        public const string JSON_NAME_POSTFIX = ".json";
        public const string JSON_TYPES_DIVIDER = ", ";
        public const string JSON_RAW_TASK_DATA = "tasks.json";
        public const string JSON_RAW_TASK_REPORT_DATA = "reports.json";
    }
}
