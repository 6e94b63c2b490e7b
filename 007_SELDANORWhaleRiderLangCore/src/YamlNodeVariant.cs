namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Line shape as seen by the classifier; EMPTY is for a blank line.
/// </summary>
public enum YamlNodeVariant
{
    KEY_COLON,
    KEY_COLON_VALUE,
    DASH,
    VALUE,
    COMMENT,
    EMPTY
}
