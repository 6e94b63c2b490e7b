/*
 * Pairs a parsed YAML root with a schema document root, yielding a SchemaBindingContext.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface ISchemaBinder
{
    SchemaBindingContext Bind(YamlNode yamlRoot, SchemaNode schemaDocumentRoot);
}
