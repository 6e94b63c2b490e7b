/*
 * Maps an ExpressionNextTokenRequest to an ExpressionNextTokenResult in a single call.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IExpressionCompletionService
{
    ExpressionNextTokenResult GetCompletions(ExpressionNextTokenRequest request);
}
