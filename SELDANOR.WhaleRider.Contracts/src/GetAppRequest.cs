/*
 * Identifies the application principal to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetAppRequest
{
    [ContractField("Unique identifier of the application (principal) to retrieve", true)]
    public string PrincipalId { get; set; } = default!;
}
