/*
 * Names the principal for whom a new application access key is requested, and marks that
 * identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class CreateAccessKeyRequest
{
    [ContractField("Unique identifier of the principal for whom the application access key will be created", true)]
    public string PrincipalId { get; set; } = default!;
}
