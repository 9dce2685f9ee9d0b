namespace CYRORIO.Agent
{
    public static class ErrorConstants
    {
        public const string ERROR_GETTER_URL_EMPTY = "Error getter URL empty";
        public const string EXIT_CODE_ACCESS_DENIED = "Exit code access denied";
    }
}
