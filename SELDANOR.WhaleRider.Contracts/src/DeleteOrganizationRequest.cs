/*
 * Identifies the organization to delete, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeleteOrganizationRequest
{
    [ContractField("Unique identifier of the organization to delete", true)]
    public string OrganizationId { get; set; } = default!;
}
