/*
 * Holds one structural token's text, such as "(" or ")".
 */
using SELDANOR.WhaleRider.Types.Schema;
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class ExpressionStructuralToken
{
    public string Token { get; init; }
}
