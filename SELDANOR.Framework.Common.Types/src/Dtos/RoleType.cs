/*
 * Maps each role to the value it takes in the role_type claim.
 */
namespace SELDANOR.Framework.Common.Types.Dtos;

[ClaimType("role_type")]
public enum RoleType
{
    [ClaimValue("super_admin")]
    SuperAdmin,
    [ClaimValue("admin")]
    Admin,
    [ClaimValue("user")]
    User
}
