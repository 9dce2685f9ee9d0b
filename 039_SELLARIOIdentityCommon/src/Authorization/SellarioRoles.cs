namespace SELLARIO.Identity.Common.Authorization
{
    /// <summary>
    /// Role names are plain strings. SellarioProvider is "provider", without the prefix its name
    /// suggests.
    /// </summary>
    public static class SellarioRoles
    {
        public const string SuperAdmin = "super_admin";
        public const string SellarioProvider = "provider";
        public const string SellarioSubAdmin = "sub_admin";
        public const string SellarioPartner = "partner";
        public const string ApplicationUser = "application_user";
        public const string SellarioService = "sellario_service";
    }
}
