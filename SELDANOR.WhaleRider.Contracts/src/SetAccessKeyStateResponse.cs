/*
 * Echoes the access key's identifier together with its resulting active state.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class SetAccessKeyStateResponse
{
    public string AccessKeyId { get; set; } = default!;
    public bool IsActive { get; set; }
}
