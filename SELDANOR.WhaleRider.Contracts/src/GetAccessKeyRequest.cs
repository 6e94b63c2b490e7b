/*
 * Identifies the access key to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetAccessKeyRequest
{
    [ContractField("Unique identifier of the access key to retrieve", true)]
    public string AccessKeyId { get; set; } = default!;
}
