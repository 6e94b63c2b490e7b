/*
 * Offers two structure methods, break of structure and change of character, each with a
 * description and a field precedence.
 */
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Types.Definitions;

public enum BosChochMethod
{
    [System.ComponentModel.Description("Break of Structure — continuation in the prevailing trend direction")]
    [FieldPrecedence(1)]
    BOS,

    [System.ComponentModel.Description("Change of Character — potential trend reversal signal")]
    [FieldPrecedence(2)]
    CHOCH
}
