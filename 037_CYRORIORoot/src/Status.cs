namespace CYRORIO.Root
{
    /// <summary>Progress of a long operation (download, installation, removal).</summary>
    public enum Status
    {
        WaitingForLaunch,
        Started,
        Completed,
        CompletedError,
    }

    public partial class Common
    {
        /// <summary>Named by plugins in "using static"; they use none of its members.</summary>
        public static class WrapInfo
        {
        }
    }
}
