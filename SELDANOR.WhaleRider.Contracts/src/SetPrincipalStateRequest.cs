/*
 * Turns a principal on or off by identifier, marks both fields required, and an omitted IsActive
 * reads as false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetPrincipalStateRequest
{
    [ContractField("Unique identifier of the principal whose state will be updated", true)]
    public string PrincipalId { get; set; } = default!;

    [ContractField("Set to true to activate the principal, or false to deactivate it", true)]
    public bool IsActive { get; set; }
}
