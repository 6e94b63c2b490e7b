/*
 * Returns the new principal's identifier and access key pair, and Ok stays false unless it is set.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class CreatePrincipalResponse
{
    public bool Ok { get; set; }
    public string PrincipalId { get; set; } = default!;
    public string AccesskeyId { get; set; } = default!;
    public string AccessKey { get; set; } = default!;
}
