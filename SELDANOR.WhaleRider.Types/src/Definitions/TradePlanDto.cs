/*
 * Describes a trade plan that extends ArtifactBaseDto: its side, risk rules, universe filter,
 * indicator and signal lists, and entry and exit criteria. Each is marked as a required schema
 * field.
 */
using SELDANOR.WhaleRider.Types.Definitions.TradePlan;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class TradePlanDto : ArtifactBaseDto
{

    [SchemaField("SIDE", SchemaStructureKind.SCALAR, required: true, order: 2)]
    [Description("Trade direction: LONG or SHORT")]
    public TradeSide TradeSide { get; set; }

    [SchemaField("RISK", SchemaStructureKind.MAPPING, required: true, order: 4)]
    [Description("Risk management rules: stop loss, take profit, holding limits")]
    public RiskDefinition Risk { get; set; }

    [SchemaField("UNIVERSE", SchemaStructureKind.MAPPING, required: true, order: 5)]
    [Description("Market universe definition (exchanges, tickers, sectors, etc.)")]
    public UniverseDefinition Universe { get; set; }

    /// <summary>
    /// The indicator and signal arrays have no initializer, so an unset list stays null rather than
    /// empty.
    /// </summary>
    [SchemaField("INDICATORS", SchemaStructureKind.SEQUENCE, required: true, order: 6)]
    [Description("All indicator definitions (core and derived)")]
    public IndicatorConfig[] Indicators { get; set; }

    /// <summary>
    /// CriteriaTreeMachine.Step receives signal values keyed by string, each paired with its
    /// SignalConfig.
    /// </summary>
    [SchemaField("SIGNALS", SchemaStructureKind.SEQUENCE, required: true, order: 7)]
    [Description("Boolean conditions derived from indicators")]

    public SignalConfig[] Signals { get; set; }

    /// <summary>
    /// Criteria is a single mapping, unlike the two sequences before it.
    /// </summary>
    [SchemaField("CRITERIA", SchemaStructureKind.MAPPING, required: true, order: 8)]
    [Description("Entry and exit decision trees")]
    public CriteriaDefinition Criteria { get; set; }
}
