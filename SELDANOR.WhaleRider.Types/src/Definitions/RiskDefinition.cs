/*
 * Holds a trade plan's risk rules: a maximum holding period, typed for GraphQL as a TimeSpan, the
 * capital replacement mode, and optional ATR settings.
 */
using HotChocolate;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class RiskDefinition
{
    /// <summary>
    /// Being a non-nullable TimeSpan, an unset period holds TimeSpan.Zero rather than null.
    /// </summary>
    [SchemaField("HOLDING_MAX_PERIOD", SchemaStructureKind.SCALAR, required: false, order: 1)]
    [Description("Maximum time a position can be held. Use D for days, H for hours, or M for minutes (e.g., 5D, 2H, 30M).")]
    [GraphQLType<DotNetTimeSpanType>]
    public TimeSpan HoldingMaxPeriod { get; set; }

    /// <summary>
    /// This is a non-nullable enum, so when it is not set it holds the enum's zero value.
    /// </summary>
    [SchemaField("REPLACEMENT_MODE", SchemaStructureKind.SCALAR, required: false, order: 2)]
    [Description("Capital allocation behavior when a new entry signal occurs and insufficient capital is available")]
    public PositionReplacementMode ReplacementMode { get; set; }

    /// <summary>
    /// A reference type, so when the ATR mapping is not set it stays null.
    /// </summary>
    [SchemaField("ATR", SchemaStructureKind.MAPPING, required: false, order: 3)]
    [Description("ATR calculation settings and distances for stop loss, take profit, and maximum slippage")]
    public AtrDefinition Atr { get; set; }
}
