/*
 * Identifies the administrator principal to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetAdminRequest
{
    [ContractField("Unique identifier of the administrator (principal) to retrieve", true)]
    public string PrincipalId { get; set; } = default!;
}
