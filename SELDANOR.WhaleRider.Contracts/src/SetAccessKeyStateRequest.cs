/*
 * Turns one access key on or off, marks both fields required, and an omitted IsActive reads as
 * false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetAccessKeyStateRequest
{
    [ContractField("Unique identifier of the access key whose state will be updated", true)]
    public string AccessKeyId { get; set; } = default!;

    [ContractField("Set to true to activate the access key, or false to deactivate it", true)]
    public bool IsActive { get; set; }
}
