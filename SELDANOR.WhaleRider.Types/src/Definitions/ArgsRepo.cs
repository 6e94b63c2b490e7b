/*
 * Gathers nineteen argument variants into one container, one nullable property per variant, each
 * tagged with the key that names it in the schema. Since every property is nullable and has no
 * initializer, a fresh instance carries no arguments, so code reading it must check for null on
 * whichever variant it expects. This class only declares variant names and their argument types;
 * it does not link variants to one another.
 */
using SELDANOR.WhaleRider.Types.Definitions.TradePlan.Args;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class ArgsRepo
{
    /// <summary>
    /// Keys are plain strings on the attribute, so renaming a property leaves its schema key
    /// unchanged, while editing a key string changes the name it is published under.
    /// </summary>
    [SchemaVariant("CHANNEL")]
    public ChannelArgs? Channel { get; set; }

    [SchemaVariant("PATTERN")]
    public PatternArgs? Pattern { get; set; }

    [SchemaVariant("MACD")]
    public MacdArgs? Macd { get; set; }

    [SchemaVariant("KAMA")]
    public KamaArgs? Kama { get; set; }

    [SchemaVariant("PIVOT")]
    public PivotPointArgs? PivotPoint { get; set; }

    [SchemaVariant("ROLLING_PIVOT")]
    public RollingPivotPointArgs? RollingPivotPoint { get; set; }

    [SchemaVariant("SAR")]
    public SARArgs? Sar { get; set; }

    [SchemaVariant("SLOPE")]
    public SlopeArgs? Slope { get; set; }

    [SchemaVariant("AGGREGATION")]
    public AggregationArgs? Aggregation { get; set; }
    
    [SchemaVariant("BUCKET")]
    public BucketArgs? Bucket { get; set; }

    [SchemaVariant("SWING")]
    public SwingPointArgs? SwingPoint { get; set; }

    [SchemaVariant("LINE")]
    public LineArgs? Line { get; set; }

    [SchemaVariant("BOS_CHOCH")]
    public BosChochArgs? BosChoch { get; set; }

    [SchemaVariant("FIBONACCI")]
    public FibonacciArgs? Fibonacci { get; set; }

    [SchemaVariant("ORDER_BLOCK")]
    public OrderBlockArgs? OrderBlock { get; set; }

    [SchemaVariant("CLAMP")]
    public ClampArgs? Clamp { get; set; }

    [SchemaVariant("FLOOR")]
    public FloorArgs? Floor { get; set; }

    [SchemaVariant("THRESHOLD")]
    public ThresholdArgs? Threshold { get; set; }

    [SchemaVariant("VOLUME_PROFILE")]
    public VolumeProfileArgs? VolumeProfile { get; set; }
}
