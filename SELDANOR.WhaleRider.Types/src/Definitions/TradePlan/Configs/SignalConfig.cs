/*
 * Defines a named boolean signal: an expression string, optional streak limits counted in bars of
 * a chosen interval, and a policy for missing indicator data.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.Diagnostics.CodeAnalysis;

namespace SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;

/// <summary>
/// Defines a reusable boolean condition.
/// </summary>
public class SignalConfig
{
    /// <summary>
    /// DisallowNull on the backing field is only a nullable-analysis annotation; it does not check
    /// anything at run time.
    /// </summary>
    [SchemaField("NAME", SchemaStructureKind.SCALAR, required: true, order: 1)]
    [System.ComponentModel.Description("Unique name used to reference this signal in routes and rules")]
    [field: DisallowNull]
    public string Name { get; set; }



    /// <summary>
    /// This carries the same DisallowNull annotation as Name; the expression is stored here as raw
    /// text.
    /// </summary>
    [SchemaField("IS", SchemaStructureKind.SCALAR, required: true, expressionValue: true, order: 2)]
    [System.ComponentModel.Description("Boolean expression using indicators and values, e.g. RSI < 30 AND EMA20 > EMA50")]
    [field: DisallowNull]
    public string Expression { get; set; }

    [SchemaField("STREAK_INTERVAL", SchemaStructureKind.SCALAR, required: false, order: 3)]
    [System.ComponentModel.Description("Bars interval used for streak counting (DAY, HOUR, etc.)")]
    public Interval? StreakBarInterval { get; set; }

    /// <summary>
    /// Example: MIN_STREAK 3 and MAX_STREAK 5 describe a signal that has held for three to five
    /// consecutive bars of StreakBarInterval. Each limit is nullable and set independently.
    /// </summary>
    [SchemaField("MIN_STREAK", SchemaStructureKind.SCALAR, required: false, order: 4)]
    [System.ComponentModel.Description("Minimum number of consecutive bars this signal must be true")]
    public int? MinStreakBars { get; set; }

    [SchemaField("MAX_STREAK", SchemaStructureKind.SCALAR, required: false, order: 5)]
    [System.ComponentModel.Description("Maximum allowed number of consecutive bars for this signal")]
    public int? MaxStreakBars { get; set; }

    /// <summary>
    /// This is a non-nullable enum, so when MISSING_DATA is absent it holds the enum's zero value.
    /// </summary>
    [SchemaField("MISSING_DATA", SchemaStructureKind.SCALAR, required: false, order: 6)]
    [System.ComponentModel.Description("Behavior when one or more indicators required by the signal have no usable value")]
    public MissingDataBehavior MissingData { get; set; }
}
