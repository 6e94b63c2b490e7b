/*
 * Identifies the access key to delete, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class DeleteAccessKeyRequest
{
    [ContractField("Identifier of the access key to delete.", true)]
    public string AccessKeyId { get; set; } = default!;
}
