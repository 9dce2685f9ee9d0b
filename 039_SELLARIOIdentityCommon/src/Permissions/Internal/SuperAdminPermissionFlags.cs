/*
 * Bit flags for what a super admin may do. Each member is its own power of two, so several combine
 * into one int. For example, IsAllowedReadWrite | IsPriceManager gives 1 + 8 = 9. Test a single
 * right with & or HasFlag.
 */
using System;

namespace SELLARIO.Identity.Common.Permissions.Internal
{
    [Flags]
    public enum SuperAdminPermissionFlags
    {
        /// <summary>
        /// HasFlag(None) is always true, so test for no rights by comparing equal to None.
        /// </summary>
        None = 0,
        IsAllowedReadWrite = 1,
        IsSuperadminsEditor = 2,
        IsShareItAcc = 4,
        IsPriceManager = 8,
        IsDeletePermissionAllowed = 16,
        IsAllowedSELLARIOLogIn = 32,
        IsAllowedPartnersPageLogIn = 64,
        SingupDomainSettings = 128,
        IsAllowedEditPartners = 256,
        IsAllowedAssignPartnersProviders = 512,
        IsAllowedManageLicenses = 1024,
        IsAllowedActionApproval = 2048,
        IsAllowedCreditRefund = 4096,
        IsAllowedAddNewProviderOrReseller = 8192,
        IsAllowedCashRefund = 16384,
        IsAllowedChangeMSPStatus = 32768,
        IsAllowedChangeMSPMultiplier = 65536,
    }
}
