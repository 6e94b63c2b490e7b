/*
 * Configures Kaufman's adaptive moving average: which metric to return, plus the fast, slow and
 * efficiency-ratio periods.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class KamaArgs
{
    [SchemaField("KAMA_METRIC", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Defines which MACD value is returned (MACD or Histogram)")]
    public KamaMetric KamaMetric { get; set; }

    /// <summary>
    /// The initializers give 2, 30 and 10 when nothing overwrites them, so an object built with
    /// only KamaMetric set already meets the stated limits 0 &lt; 2 &lt; 30.
    /// </summary>
    [SchemaField("FAST_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of Fast EMA periods. Must be greater than 0. Default is 2")]
    public int FastPeriods { get; set; } = 2;

    [SchemaField("SLOW_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of Slow EMA periods. Must be greater than fastPeriods. Default is 30")]
    public int SlowPeriods { get; set; } = 30;

    [SchemaField("ER_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of Efficiency Ratio (volatility) periods (E). Must be greater than 0. Default is 10")]
    public int ErPeriods { get; set; } = 10;
}
