/*
 * Identifies the broker commission configuration to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetBrokerCommissionConfigRequest
{
    [ContractField("Unique identifier of the broker commission configuration to retrieve", true)]
    public string BrokerCommissionId { get; set; } = default!;
}
