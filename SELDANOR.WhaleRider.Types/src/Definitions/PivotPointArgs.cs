/*
 * Selects a pivot point over a calendar window: the window, the calculation type from the Skender
 * indicator library, and which support, resistance or pivot level to return.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public class PivotPointArgs
    {
        /// <summary>
        /// Its schema order number is 2, while TYPE, declared below it, has 1.
        /// </summary>
        [SchemaField("WINDOW_SIZE", SchemaStructureKind.SCALAR, true, false, false, 2)]
        [Description("Time window used to calculate the pivot point (e.g. DAY, WEEK, MONTH)")]
        public Interval WindowSize { get; set; }

        [SchemaField("TYPE", SchemaStructureKind.SCALAR, true, false, false, 1)]
        [Description("Type of pivot point calculation to apply")]
        public Skender.Stock.Indicators.PivotPointType Type { get; set; }

        [SchemaField("LEVEL", SchemaStructureKind.SCALAR, true, false, false, 3)]
        [Description("Specific level of the pivot point to return (R3, R2, R1, PP, S1, S2, S3)")]
        public PivotPointLevel Level { get; set; }
    }
}
