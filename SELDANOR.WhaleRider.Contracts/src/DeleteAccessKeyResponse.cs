/*
 * Echoes the deleted access key's identifier with an Ok flag that defaults to false.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeleteAccessKeyResponse
{
    public bool Ok { get; set; }
    public string AccessKeyId { get; set; } = default!;
}
