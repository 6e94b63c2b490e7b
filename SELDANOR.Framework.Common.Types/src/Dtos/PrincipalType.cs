namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Whether the caller is a person or a service using an access key.
/// </summary>
[ClaimType("principal_type")]
public enum PrincipalType
{
    [ClaimValue("human")]
    Human,
    [ClaimValue("service")]
    Service
}
