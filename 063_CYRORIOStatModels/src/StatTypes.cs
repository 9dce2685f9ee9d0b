/*
 * Names each collector type by a lowercase string constant, and GetAllTypes gathers those
 * constants by reflection into one sorted array.
 */
using System.Linq;

namespace CYRORIO.Stat.Models
{
  //Constants for all the types different of collectors that exist.
  public static class StatTypes
  {
    public const string Alert = "alert";
    public const string LiveAlert = "livealert";
    public const string Antivirus = "antivirus";
    public const string EventLog = "eventtotal";
    /// <summary>
    /// The string value, not the field name, is what callers receive, e.g. PnpDevice yields
    /// "hardware".
    /// </summary>
    public const string PnpDevice = "hardware";
    public const string Hdd = "hdd";
    public const string HddSmart = "hddsmart";
    public const string Host = "host";
    public const string HotFix = "hotfix";
    public const string HyperVData = "hyperv";
    public const string TotalMemory = "memory";
    public const string ProcessRuntime = "runtime";
    public const string Service = "service";
    public const string Software = "software";
    public const string SQLServer = "sqlserver";
    public const string Domain = "domain";
    public const string Printer = "printer";
    public const string Update = "update";
    public const string Summary = "summary";
    public const string SnmpDevice = "snmpdevice";
    public const string Command = "command";


    public static string[] GetAllTypes()
    {
      // Every public static field is read and cast to string, so a non-string field added here
      // would make the cast throw; the result is ordered by string value, not declaration order,
      // e.g. "alert" precedes "antivirus" and "command".
      return typeof(StatTypes).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy)
        .Select(field => (string)field.GetValue(typeof(StatTypes))).OrderBy(s => s).ToArray();
    }
  }
}
