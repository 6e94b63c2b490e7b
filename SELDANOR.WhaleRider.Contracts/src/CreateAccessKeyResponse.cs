/*
 * Returns the identifier and the value of a newly created access key.
 */
namespace SELDANOR.WhaleRider.Contracts;
public sealed class CreateAccessKeyResponse
{
    public string AccesskeyId { get; set; } = default!;
    public string Accesskey { get; set; } = default!;
}
