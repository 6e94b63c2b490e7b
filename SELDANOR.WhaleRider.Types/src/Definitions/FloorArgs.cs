/*
 * Holds the factor applied before flooring; for example, a factor of 10 turns 0.37 into floor(3.7)
 * = 3.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class FloorArgs
{    
    [SchemaField("FACTOR", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Optional multiplier applied before flooring. Useful for discretization (e.g., 10 for 10 buckets).")]
    public double Factor { get; set; } = 1.0;
}
