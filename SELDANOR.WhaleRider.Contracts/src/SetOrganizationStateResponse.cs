/*
 * Echoes the organization's identifier together with its resulting active state.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetOrganizationStateResponse
{
    public string OrganizationId { get; set; } = default!;
    public bool IsActive { get; set; }
}
