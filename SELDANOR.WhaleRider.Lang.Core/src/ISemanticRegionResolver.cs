/*
 * Lifts a LexicalRegion to a SemanticRegion; the schema node and owner node may be null.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface ISemanticRegionResolver
{
    SemanticRegion Resolve(
        LexicalRegion lexicalRegion, SchemaNode? schemaNode, YamlNode? ownerNode);
}
