using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan;

/// <summary>
/// StopLoss, TakeProfit and MaxSlippage are multiples of the ATR value. For example, ATR 2.0 with
/// STOP_LOSS 1.5 gives a distance of 3.0.
/// </summary>
public class AtrDefinition
{
    /// <summary>
    /// Number of periods used in ATR calculation
    /// </summary>
    [SchemaField("LOOKBACK", SchemaStructureKind.SCALAR, required: true, order: 1)]
    [System.ComponentModel.Description("Number of periods used in ATR calculation")]
    public int Lookback { get; set; }

    /// <summary>
    /// Timeframe used for ATR calculation
    /// </summary>
    [SchemaField("INTERVAL", SchemaStructureKind.SCALAR, required: true, order: 2)]
    [System.ComponentModel.Description("Timeframe used for ATR calculation")]
    public Interval Interval { get; set; }

    /// <summary>
    /// Stop-loss distance in ATR multiples
    /// </summary>
    [SchemaField("STOP_LOSS", SchemaStructureKind.SCALAR, required: true, order: 3)]
    [System.ComponentModel.Description("Stop-loss distance in ATR multiples")]
    public double? StopLoss { get; set; }

    /// <summary>
    /// Take-profit distance in ATR multiples
    /// </summary>
    [SchemaField("TAKE_PROFIT", SchemaStructureKind.SCALAR, required: false, order: 4)]
    [System.ComponentModel.Description("Take-profit distance in ATR multiples")]
    public double? TakeProfit { get; set; } // optional ⇒ enables take‑profit

    /// <summary>
    /// Maximum allowed slippage in ATR multiples
    /// </summary>
    [SchemaField("MAX_SLIPPAGE", SchemaStructureKind.SCALAR, required: false, order: 6)]
    [System.ComponentModel.Description("Maximum allowed slippage in ATR multiples")]
    public double MaxSlippage { get; set; }
}
