/*
 * Identifies the principal to remove from its organization, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeletePrincipalRequest
{
    [ContractField("Unique identifier of the principal to delete from the organization", true)]
    public string PrincipalId { get; set; } = default!;
}
