namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

/// <summary>
/// Maps a cursor position onto the YAML node it most likely refers to.
/// </summary>
public interface ICursorSyntaxResolver
{
    /// <summary>
    /// Resolves a yaml node from a node by finding a node that probably matches cursor from provided document root
    /// </summary>
    /// <remarks>
    /// The tricky part is that it is tolerant against a node pointing a child node which doesn't exist on yaml yet
    /// For example, passing a document root with blank document yet hasn't start typing will still return match
    /// </remarks>
    /// <param name="documentRoot">Document root</param>
    /// <param name="cursor">Cursor input</param>
    /// <returns></returns>
    YamlNode Resolve(YamlNode documentRoot, Position cursor);
}
