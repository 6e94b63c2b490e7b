/*
 * Extends IYamlParser with a Parse overload that also takes the cursor position.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

public interface ITolerantYamlParser : IYamlParser
{
    ParseResult Parse(string yamlText, Position cursor);
}
