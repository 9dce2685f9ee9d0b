using System.Security.Claims;
using SELLARIO.Identity.Common.Permissions;
using SELLARIO.Identity.Common.Permissions.Internal;
using Xunit;

namespace CYRORIO.Libraries.Tests;

public class IdentityCommonTests
{
    [Fact]
    public void PrincipalIsAllowedOnlyWhatItsPermissionClaimsGrant()
    {
        var user = new ClaimsPrincipal(new ClaimsIdentity(new[]
        {
            SubAdminPermissions.OnlineAccess.ToClaim(),
            new Claim("PRM", " 0:8 "),
            new Claim("prm", "9:4"),
            new Claim("role", "sub_admin"),
        }, "test"));

        Assert.True(user.IsAllowed(SubAdminPermissions.OnlineAccess));
        Assert.True(user.IsAllowed(SuperAdminPermissions.PriceManager));
        Assert.True(user.IsAllowed(new Permission(new PermissionCategory(9, "custom"), 4, "custom")));
        Assert.False(user.IsAllowed(SubAdminPermissions.Billing));
        Assert.False(user.IsAllowed(SuperAdminPermissions.AllowedWrite));
        Assert.Equal(3, user.GetUserPermissions().Count);
    }

    [Theory]
    [InlineData("")]
    [InlineData("3")]
    [InlineData("3:x")]
    public void MalformedPermissionClaimIsRefused(string value)
    {
        var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("prm", value) }));
        Assert.Throws<InvalidOperationException>(() => user.IsAllowed(SubAdminPermissions.Users));
    }

    [Fact]
    public void StoredPermissionValuesConvertBothWays()
    {
        var sub = PermissionConvertHelper.FromDBValueToSubAdmin("0101");
        Assert.Equal(new[] { "OnlineAccess", "Package" }, sub.Select(p => p.Name).OrderBy(n => n));
        Assert.StartsWith("0101000", PermissionConvertHelper.FromSubAdminToDBValue(sub));

        var super = PermissionConvertHelper.FromDBValueToSuperAdmin((SuperAdminPermissionFlags)9);
        Assert.True(super.IsAllowed(SuperAdminPermissions.AllowedWrite) && super.IsAllowed(SuperAdminPermissions.PriceManager));
        Assert.False(super.IsAllowed(SuperAdminPermissions.ShareItAcc));
        Assert.Equal((SuperAdminPermissionFlags)9, PermissionConvertHelper.FromSuperAdminToDBValue(super));
        Assert.Empty(PermissionConvertHelper.FromDBValueToSuperAdmin(SuperAdminPermissionFlags.None));
    }
}
