/*
 * Reports a new organization with its root principal and that principal's access key pair, and Ok
 * defaults to false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class CreateOrganizationResponse
{
    public bool Ok { get; set; }
    public string OrganizationId { get; set; } = default!;
    public string PrincipalId { get; set; } = default!;
    public string AccesskeyId { get; set; } = default!;
    public string Accesskey { get; set; } = default!;
}
