/*
 * Describes one indicator step: its action type, how many periods it looks back, and arguments
 * whose shape the SchemaDiscriminator on ARGS ties to the TYPE field.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class IndicatorStep
    {
        [SchemaField("TYPE", SchemaStructureKind.SCALAR, true, false, false, 1)]
        [Description("The indicator action to apply in this step (EMA, RSI, SWING, BOS, etc.)")]
        public IndicatorStepType Type { get; set; }

        [SchemaField("LOOKBACK", SchemaStructureKind.SCALAR, true, false, false, 2)]
        [Description("Number of periods to look back when calculating this step")]
        public int LookbackPeriods { get; set; }

        [SchemaField("ARGS", SchemaStructureKind.NONE, false, false, false, 3)]
        [SchemaDiscriminator("TYPE")]
        [Description("Arguments relevant to step type")]
        public ArgsRepo Args { get; set; }
    }
}
