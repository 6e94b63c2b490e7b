/*
 * Requests liquidation of one strategy's positions in one broker account, with an optional ticker
 * that narrows it to a single position.
 */
namespace SELDANOR.WhaleRider.Contracts.Runtime.Execution;

public class LiquidateTradesRequest
{
    [ContractField("Identifier of the broker account where positions will be liquidated", true)]
    public string BrokerAccountId { get; set; } = default!;

    [ContractField("Identifier of the strategy whose positions should be liquidated", true)]
    public string StrategyId { get; set; } = default!;

    /// <summary>
    /// This field is optional, and its null-forgiving default still leaves it null, so when it is
    /// omitted the whole strategy is targeted.
    /// </summary>
    [ContractField("Optional ticker symbol. If provided, only this ticker position will be liquidated, otherwise all positions for the strategy will be liquidated", false)]
    public string? Ticker { get; set; } = default!;
}
