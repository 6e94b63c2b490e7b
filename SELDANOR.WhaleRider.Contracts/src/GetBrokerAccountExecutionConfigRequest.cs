/*
 * Identifies the broker account whose execution configuration is retrieved, and marks that
 * identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetBrokerAccountExecutionConfigRequest
{
    [ContractField("Unique identifier of the broker account whose configuration will be retrieved", true)]
    public string BrokerAccountId { get; set; } = default!;
}
