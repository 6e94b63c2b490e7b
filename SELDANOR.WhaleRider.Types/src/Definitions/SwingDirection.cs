/*
 * Marks whether a swing point in the price structure is a high or a low; HIGH, value 0, is the
 * default.
 */
using System.ComponentModel;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions
{
    public enum SwingDirection
    {
        [Description("Identifies a swing high point in the price structure")]
        [FieldPrecedence(1)]
        HIGH,

        [Description("Identifies a swing low point in the price structure")]
        [FieldPrecedence(2)]
        LOW
    }
}
