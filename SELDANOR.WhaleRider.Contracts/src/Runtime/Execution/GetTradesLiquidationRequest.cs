/*
 * Looks up a liquidation by the identifier that a liquidate response returns, and marks that
 * identifier required.
 */
namespace SELDANOR.WhaleRider.Contracts.Runtime.Execution;

public class GetTradesLiquidationRequest
{
    [ContractField("Identifier of the liquidation request", true)]
    public string TradesLiquidationId { get; set; } = default!;
}
