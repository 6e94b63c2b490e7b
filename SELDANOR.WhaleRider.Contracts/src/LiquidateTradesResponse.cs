/*
 * Returns a trades liquidation identifier, which is the same key that the liquidation lookup
 * request takes.
 */
namespace SELDANOR.WhaleRider.Contracts;

public class LiquidateTradesResponse
{
    public string TradesLiquidationId { get; set; } = default!;
}
