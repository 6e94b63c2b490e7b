/*
 * Checks the enum string helpers on a local Venue enum, the dynamic LINQ configuration that lets
 * parsed text name loaded enums, and the claim-string mapping of RoleType and OrganizationType.
 */
using System.ComponentModel;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.Framework.Common.Types.Tests;

public enum Venue
{
    /// <summary>
    /// Only Nasdaq has an alias and a description, so Nyse shows the fallback to the member name
    /// for both the external string and the description.
    /// </summary>
    [EnumAlias("XNAS"), Description("Nasdaq")]
    Nasdaq,
    Nyse
}

public class EnumTests
{
    [Fact]
    public void ExternalStringsUseAliasesNamesAndDescriptions()
    {
        Assert.Equal("XNAS", Venue.Nasdaq.ToExternalString());
        Assert.Equal("Nyse", Venue.Nyse.ToExternalString());
        // Reading accepts the alias, the member name and a different letter case, while empty text
        // throws ArgumentException.
        Assert.Equal(Venue.Nasdaq, "XNAS".FromExternalString<Venue>());
        Assert.Equal(Venue.Nasdaq, "Nasdaq".FromExternalString<Venue>());
        Assert.Equal(Venue.Nyse, "nyse".FromExternalString<Venue>());
        Assert.Equal("Nasdaq", Venue.Nasdaq.GetDescription());
        Assert.Equal("Nyse", Venue.Nyse.GetDescription());
        Assert.Throws<ArgumentException>(() => "".FromExternalString<Venue>());
    }

    [Fact]
    public void DynamicLinqConfigKnowsLoadedEnums()
    {
        var lambda = System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(
            ExpressionConfig.GetConfig(), false, typeof(Venue), typeof(bool), "it == Venue.Nyse");
        Assert.True((bool)lambda.Compile().DynamicInvoke(Venue.Nyse)!);
    }

    [Fact]
    public void ClaimStringsRoundTripAndUnknownsThrow()
    {
        Assert.Equal("role_type", EnumClaimExtensions.GetClaimType<RoleType>());
        Assert.Equal("super_admin", RoleType.SuperAdmin.ToClaimValue());
        Assert.Equal(OrganizationType.Root, "root".FromClaimValue<OrganizationType>());
        Assert.Throws<ArgumentException>(() => "nobody".FromClaimValue<RoleType>());
        // GetClaimType throws InvalidOperationException for Venue, while RoleType maps to
        // role_type.
        Assert.Throws<InvalidOperationException>(() => EnumClaimExtensions.GetClaimType<Venue>());
    }
}
