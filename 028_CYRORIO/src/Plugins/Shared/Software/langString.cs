namespace CYRORIO.Plugins.Shared.Software
{
    internal static class langString
    {
        public const string Default_domain = ".";
        public const string Invalid_ = "Invalid ";
        public const string Must_have_password = "Must have password";
    }
}
