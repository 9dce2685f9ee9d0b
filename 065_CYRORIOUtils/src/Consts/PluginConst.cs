namespace CYRORIO.Utils.Consts
{
    public static class PluginConst
    {
        public const string WorkerDelimeter = ", ";
        public const string ProblemPrefix = "error:";
        public const string UnhandledExceptionPrefix = "error_unknown:";
    }
}
