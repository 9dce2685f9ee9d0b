// Stand-in for the WMI helper library (WMIHelper.WmiHelper): property readers and WQL queries over
// System.Management, with only the members the providers call. On Linux System.Management throws
// PlatformNotSupportedException, which the callers' error paths handle.
using System.Management;

namespace WMIHelper;

public static class WmiHelper
{
    public static object GetProperty(this ManagementBaseObject mo, string name)
    {
        try { return mo[name]; }
        catch (ManagementException) { return null; }
    }

    /// <summary>The property as text; "" when absent or null.</summary>
    public static string GetPropertyStr(this ManagementBaseObject mo, string name) =>
        GetProperty(mo, name)?.ToString() ?? "";

    public static int GetPropertyInt32(this ManagementBaseObject mo, string name) =>
        GetProperty(mo, name) is { } v ? Convert.ToInt32(v) : 0;

    public static long GetPropertyInt64(this ManagementBaseObject mo, string name) =>
        GetProperty(mo, name) is { } v ? Convert.ToInt64(v) : 0;

    public static IEnumerable<ManagementBaseObject> QueryWMI(string wql)
    {
        using var searcher = new ManagementObjectSearcher(wql);
        return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }

    public static IEnumerable<T> QueryWMI<T>(ManagementScope scope, ObjectQuery query, Func<ManagementBaseObject, T> select)
    {
        using var searcher = new ManagementObjectSearcher(scope, query);
        using var results = searcher.Get();
        return results.Cast<ManagementBaseObject>().Select(select).ToList();
    }

    /// <summary>The given property of every instance of a WMI class, as text.</summary>
    public static IList<string> GetWMIRecords(string className, string property) =>
        QueryWMI($"SELECT {property} FROM {className}").Select(mo => mo.GetPropertyStr(property)).ToList();
}
