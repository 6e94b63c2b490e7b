namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Returns the keys already present under a mapping, including keys still empty while typing.
/// </summary>
public interface IYamlKeyExtractor
{
    // parent, user typed key (e.g. escapes, de facto empty mapping keys of a parent from YamlEmptyMapping)
    IReadOnlyCollection<string> Extract(
        YamlNode owner);
}
