/*
 * Identifies the broker account configuration to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetBrokerAccountConfigRequest
{
    [ContractField("Unique identifier of the broker account configuration to retrieve", true)]
    public string BrokerAccountId { get; set; } = default!;
}
