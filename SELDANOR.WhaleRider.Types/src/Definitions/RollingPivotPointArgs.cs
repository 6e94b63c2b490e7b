/*
 * Selects a rolling pivot point over a count of periods rather than a calendar window, with an
 * offset that shifts that window back, a Skender pivot calculation type and the level to return.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class RollingPivotPointArgs
    {
        /// <summary>
        /// Unlike PivotPointArgs, the window here is an int count of periods, not an Interval.
        /// </summary>
        [SchemaField("WINDOW_PERIODS", SchemaStructureKind.SCALAR, true, false, false, 2)]
        [Description("Number of periods used to calculate the rolling pivot point window")]
        public int WindowPeriods { get; set; }

        [SchemaField("OFFSET_PERIODS", SchemaStructureKind.SCALAR, true, false, false, 3)]
        [Description("Optional offset applied to the rolling window (e.g. 1 shifts the window back by one period)")]
        public int OffsetPeriods { get; set; }

        [SchemaField("TYPE", SchemaStructureKind.SCALAR, true, false, false, 1)]
        [Description("Type of pivot point calculation to apply")]
        public Skender.Stock.Indicators.PivotPointType Type { get; set; }

        [SchemaField("LEVEL", SchemaStructureKind.SCALAR, true, false, false, 4)]
        [Description("Specific level of the pivot point to return (R3, R2, R1, PP, S1, S2, S3)")]
        public PivotPointLevel Level { get; set; }
    }
}
