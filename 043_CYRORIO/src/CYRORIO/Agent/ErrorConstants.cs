namespace CYRORIO.Agent
{
    public static class ErrorConstants
    {
        public const string ERROR_GETTER_URL_EMPTY = "The setup URL is empty";
        public const string EXIT_CODE_ACCESS_DENIED = "Access denied (exit code 5)";
    }
}
