/*
 * Maps a YAML node and a cursor position to one LexicalRegion value, NONE included.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

public interface ILexicalRegionDetector
{
    LexicalRegion Detect(YamlNode node, Position cursor);
}
