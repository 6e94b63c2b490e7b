/*
 * Bounds a value to the range from Min to Max; for example, with Min 0 and Max 100, an input of
 * 120 becomes 100 and an input of -5 becomes 0.
 */
using SELDANOR.WhaleRider.Types.Schema;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public class ClampArgs
{
    [SchemaField("MIN", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Lower bound for the value. If the input is below this value, it will be clamped to MIN.")]
    public double Min { get; set; }

    [SchemaField("MAX", kind: SchemaStructureKind.SCALAR, isRequired: true)]
    [Description("Upper bound for the value. If the input is above this value, it will be clamped to MAX.")]
    public double Max { get; set; }
}
