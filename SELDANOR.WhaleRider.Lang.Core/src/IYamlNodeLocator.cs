/*
 * Returns the YAML nodes found on one line under a document root, possibly several.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

using OmniSharp.Extensions.LanguageServer.Protocol.Models;

public interface IYamlNodeLocator {
    IReadOnlyList<YamlNode> Locate(
        YamlNode documentRoot, int line);
}
