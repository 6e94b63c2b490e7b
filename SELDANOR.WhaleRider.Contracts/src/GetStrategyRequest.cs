/*
 * Identifies the strategy to retrieve, and marks that identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts;

public sealed class GetStrategyRequest
{
    [ContractField("Unique identifier of the strategy to retrieve", true)]
    public string StrategyId { get; set; } = default!;
}
