/*
 * Turns an organization on or off by identifier, marks both fields required, and an omitted
 * IsActive defaults to false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetOrganizationStateRequest
{
    [ContractField("Unique identifier of the organization whose state will be updated.", true)]
    public string OrganizationId { get; set; } = default!;

    [ContractField("Indicates whether the organization should be active (true) or inactive (false).", true)]
    public bool IsActive { get; set; }
}
