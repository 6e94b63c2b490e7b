namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Root is the platform's own organization; every other one is a Customer.
/// </summary>
[ClaimType("organization_type")]
public enum OrganizationType
{
    [ClaimValue("customer")]
    Customer,
    [ClaimValue("root")]
    Root
}
