/*
 * Holds one indicator's settings as schema-annotated properties. Each SchemaField attribute gives
 * the key, structure kind and required flag, and SchemaScope lists the scopes where the field
 * appears. Nullable settings are paired with JsonIgnore'd computed properties that supply
 * defaults, so readers should use EffectiveInterval and EffectiveEvaluationInterval rather than
 * the raw values. Steps never returns null.
 */
using HotChocolate;

using SELDANOR.Framework.Common.Types;

using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Configs;
using SELDANOR.WhaleRider.Types.Schema;

using System.ComponentModel;
using System.Text.Json.Serialization;

public class IndicatorConfig : IIndicatorConfig
{
    /// <summary>
    /// Backing store for Steps; it may hold null or a zero-length array, and the getter normalizes
    /// both cases.
    /// </summary>
    private IndicatorStep[] _steps;

    /// <summary>
    /// Marked required in the schema yet nullable here, so code that reads it should go through
    /// EffectiveInterval rather than assume a value is present.
    /// </summary>
    [SchemaField("INTERVAL", ID = 3, Kind = SchemaStructureKind.SCALAR, IsRequired = true)]
    [SchemaScope("CORE")]
    [Description("Primary period size of the indicator (DAY, HOUR, FIFTEEN_MINUTES, etc.)")]
    [SchemaContinuousOnly]
    public Interval? Interval { get; set; }

    /// <summary>
    /// Falls back to FIFTEEN_MINUTES when Interval is unset, so a null Interval yields
    /// FIFTEEN_MINUTES. JsonIgnore keeps this derived value out of serialized output.
    /// </summary>
    [JsonIgnore]
    public Interval EffectiveInterval => Interval ?? SELDANOR.WhaleRider.Types.Definitions.Interval.FIFTEEN_MINUTES;

    /// <summary>
    /// Unlike most fields here, this one has no ID and is declared through positional schema
    /// arguments. isExpression marks its text as an expression rather than a plain scalar.
    /// </summary>
    [SchemaField("FILTER", SchemaStructureKind.SCALAR, isRequired: false, isExpression: true, IsNullableRequired = true)]
    [Description("Optional filter, e.g. limit by index, sector, or any qualifier")]
    [SchemaScope("CORE", "POSITION")]
    public string Filter { get; set; }

    [SchemaField("EXPLICIT_TICKER", ID = 4, Kind = SchemaStructureKind.SCALAR, IsRequired = false)]
    [Description("Force this indicator to use a specific ticker (e.g., SPY, IWM)")]
    [SchemaScope("CORE")]
    [SchemaInstrumentOnly]
    public string ExplicitTicker { get; set; }

    [SchemaField("NAME", ID = 1, Kind = SchemaStructureKind.SCALAR, IsRequired = true)]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    [Description("Unique name to reference this indicator in expressions and signals")]
    public string Name { get; set; }

    [SchemaField("DOMAIN", ID = 2, Kind = SchemaStructureKind.SCALAR, IsRequired = true)]
    [Description("Data domain (CANDLE, FUNDAMENTAL, EVENT, etc.)")]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    public DataDomain Domain { get; set; }

    [SchemaField("MEASUREMENT", SchemaStructureKind.SCALAR, isRequired: false, isExpression: true, ID = 3, IsNullableRequired = true)]
    [Description("Optional expression for calculating raw value (e.g. Close - Open)")]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    public string Measurement { get; set; }

    /// <summary>
    /// Declared as a SEQUENCE, so the schema treats it as an ordered list of steps rather than a
    /// single value.
    /// </summary>
    [SchemaField("STEPS", ID = 5, Kind = SchemaStructureKind.SEQUENCE)]
    [Description("Transformation steps applied to the incoming data")]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    public IndicatorStep[] Steps
    {
        // Returns the stored array only when it has at least one element. Null or a zero-length
        // array both come back as the shared empty array, so callers can iterate without a null
        // check.
        get => _steps?.Length > 0 ? _steps : Array.Empty<IndicatorStep>();
        // Stores the value as given, null included; normalization happens only on read.
        set => _steps = value;
    }

    /// <summary>
    /// Scoped only to DERIVED, unlike most fields here, and nested as a mapping.
    /// </summary>
    [SchemaField("CROSS_SECTION", ID = 6, Kind = SchemaStructureKind.MAPPING)]
    [Description("Optional cross section aggregation across a universe. Evaluates the measurement for all securities in the universe and returns the aggregation result.")]
    [SchemaScope("DERIVED")]
    public CrossSectionConfig CrossSection { get; set; }

    /// <summary>
    /// Both time bounds are optional offsets back from the present. They are exposed to GraphQL
    /// through DotNetTimeSpanType.
    /// </summary>
    [SchemaField("FROM_TIME_AGO", ID = 7, Kind = SchemaStructureKind.SCALAR)]
    [Description("Optional lower time bound for evaluation (e.g. '5D' means from five days ago)")]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    [GraphQLType<DotNetTimeSpanType>]
    public TimeSpan? FromTimeAgo { get; set; }

    [SchemaField("TO_TIME_AGO", ID = 8, Kind = SchemaStructureKind.SCALAR)]
    [Description("Optional upper time bound for evaluation (e.g. '1D' means until one day ago)")]
    [SchemaScope("CORE", "DERIVED", "POSITION")]
    [GraphQLType<DotNetTimeSpanType>]
    public TimeSpan? ToTimeAgo { get; set; }

    /// <summary>
    /// Leaving this null makes EffectiveEvaluationInterval fall back to the effective interval.
    /// </summary>
    [SchemaField("EVALUATION_INTERVAL", ID = 9, Kind = SchemaStructureKind.SCALAR)]
    [Description("Controls how often the indicator is evaluated. Defaults to the indicator Interval if not specified.")]
    [SchemaScope("CORE", "DERIVED")]
    public Interval? EvaluationInterval { get; set; }

    /// <summary>
    /// Takes the finer of the evaluation interval and the effective interval by their integer
    /// enum values. Interval runs from MONTH = 0 to ONE_MINUTE = 11, so a higher value means a
    /// finer period. When EvaluationInterval is null, the effective interval is used.
    /// </summary>
    [JsonIgnore]
    public Interval EffectiveEvaluationInterval => EvaluationInterval is { } ei
        ? (Interval)Math.Max((int)EffectiveInterval, (int)ei)
        : EffectiveInterval;
}
