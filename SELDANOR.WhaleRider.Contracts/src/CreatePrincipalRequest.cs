/*
 * Requests a new principal by name, and marks that name required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class CreatePrincipalRequest
{
    [ContractField("Name of the principal to create.", true)]
    public string Name { get; set; } = default!;
}
