/*
 * Returns a read-only collection of expression identifiers for a binding and its semantic owner
 * YAML node.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IExpressionIdentifierResolver
{
    IReadOnlyCollection<ExpressionIdentifier> Resolve(SchemaBinding binding, YamlNode semanticOwnerNode);
}
