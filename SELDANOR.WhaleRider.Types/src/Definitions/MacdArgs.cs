/*
 * Configures MACD: which output to return, and the fast, slow and signal EMA periods, which
 * default to the standard 12, 26 and 9.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class MacdArgs
{
    [SchemaField("MACD_METRIC", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Defines which MACD value is returned (MACD or Histogram)")]
    public MacdMetric MacdMetric { get; set; }

    /// <summary>
    /// These properties are non-nullable and have initializers, so an instance whose periods are
    /// never assigned keeps 12, 26 and 9 rather than 0.
    /// </summary>
    [SchemaField("FAST_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of periods used to calculate the fast EMA component of the MACD")]
    public int FastPeriods { get; set; } = 12;

    [SchemaField("SLOW_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of periods used to calculate the slow EMA component of the MACD")]
    public int SlowPeriods { get; set; } = 26;

    [SchemaField("SIGNAL_PERIODS", kind: SchemaStructureKind.SCALAR, isRequired: false)]
    [Description("Number of periods used to calculate the signal line EMA")]
    public int SignalPeriods { get; set; } = 9;
}
