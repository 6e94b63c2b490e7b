namespace SELDANOR.Framework.Common.Types.Dtos;

/// <summary>
/// Base of entities owned by one organization.
/// </summary>
public class OrganizationBaseDto : IdentityDto
{
    public string OrganizationId { get; set; }
}
