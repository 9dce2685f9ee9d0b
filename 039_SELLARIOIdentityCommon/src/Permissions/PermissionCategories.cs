/*
 * Defines the four permission categories as shared instances. The category id is the first number
 * of a permission claim value, for example 3 for sub admin in "3:5", and the converters compare a
 * permission's category with these instances.
 */
namespace SELLARIO.Identity.Common.Permissions
{
    public static class PermissionCategories
    {
        #region Constants

        /// <summary>
        /// Ids must stay distinct, because the claim lookup keys combine the category id with the
        /// permission id.
        /// </summary>
        internal const int SuperAdminCategoryId = 0;
        internal const int PartnerCategoryId = 1;
        internal const int ProviderCategoryId = 2;
        internal const int SubAdminCategoryId = 3;

        internal const string SuperAdminCategoryName = "superadmin";
        internal const string PartnerCategoryName = "partner";
        internal const string ProviderCategoryName = "provider";
        internal const string SubAdminCategoryName = "subadmin";

        #endregion

        #region Fields

        public static readonly PermissionCategory SuperAdmin = new PermissionCategory(SuperAdminCategoryId, SuperAdminCategoryName);

        public static readonly PermissionCategory Partner = new PermissionCategory(PartnerCategoryId, PartnerCategoryName);

        public static readonly PermissionCategory Provider = new PermissionCategory(ProviderCategoryId, ProviderCategoryName);

        public static readonly PermissionCategory SubAdmin = new PermissionCategory(SubAdminCategoryId, SubAdminCategoryName);

        #endregion
    }
}
