/*
 * Holds the two alert state names as strings equal to their field names, "Warning" and "Problem".
 */
namespace CYRORIO.Alert.Models
{
    public static class AlertState
    {
        public static string Warning = nameof(Warning);
        public static string Problem = nameof(Problem);
    }
}
