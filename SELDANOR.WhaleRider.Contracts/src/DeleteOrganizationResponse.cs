/*
 * Echoes the deleted organization's identifier with an Ok flag that defaults to false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeleteOrganizationResponse
{
    public bool Ok { get; set; }
    public string OrganizationId { get; set; } = default!;
}
