/*
 * Parses a YAML string into a ParseResult; ITolerantYamlParser adds a cursor-aware overload.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IYamlParser
{
    ParseResult Parse(string yaml);
}
