/*
 * Yields one ExpressionValueKind for expression text, given its binding and semantic owner node.
 */
namespace  SELDANOR.WhaleRider.Lang.Core;
public interface IExpressionTypeEvaluator
{
    ExpressionValueKind Evaluate(
        string expression,
        SchemaBinding binding,
        YamlNode semanticOwnerNode);
}
