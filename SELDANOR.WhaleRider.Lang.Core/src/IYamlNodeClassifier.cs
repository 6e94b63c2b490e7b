/*
 * Assigns one YamlNodeVariant to a single YAML node.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public interface IYamlNodeClassifier
{
    YamlNodeVariant Classify(
        YamlNode node);
}
