/*
 * Requests a new organization together with its root principal, and marks both the organization
 * name and the principal name required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class CreateOrganizationRequest
{
    [ContractField("Unique name of the organization to create within the platform", true)]
    public string OrganizationName { get; set; } = default!;

    [ContractField("Name of the root principal (initial administrator) for this organization", true)]
    public string PrincipalName { get; set; } = default!;
}
