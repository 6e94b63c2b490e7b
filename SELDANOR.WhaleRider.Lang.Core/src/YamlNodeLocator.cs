/*
 * Finds every node in a tree whose Line equals a given line, visiting parents before children
 * depth-first, so a dash comes before its inline node.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class YamlNodeLocator : IYamlNodeLocator
{
    private readonly IRSLogger _logger;

    public YamlNodeLocator(IRSLogger logger)
    {
        _logger = logger;
    }

    public IReadOnlyList<YamlNode> Locate(
        YamlNode documentRoot,
        int line)
    {
        _logger.Log(
            RSLogLevel.INFO,
            $"YamlNodeLocator.Locate | CursorLine={line}");

        List<YamlNode> results =
            new List<YamlNode>();

        if (documentRoot == null)
            return results;

        CollectByLine(documentRoot, line, results);

        return results;
    }

    private void CollectByLine(
        YamlNode node,
        int targetLine,
        List<YamlNode> results)
    {
        // The whole tree is always walked; each node reached needs a non-null Children list, which
        // parser-built nodes have.
        if (node.Line == targetLine)
        {
            results.Add(node);
        }

        foreach (YamlNode child in node.Children)
        {
            CollectByLine(child, targetLine, results);
        }
    }
}
