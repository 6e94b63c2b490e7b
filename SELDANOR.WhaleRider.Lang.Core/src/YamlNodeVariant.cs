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
    EMPTY,

    // Other names for the same shapes: a "key:" line (also a key still being typed) and a bare
    // value line. NONE is no shape; the parser gives every line one.
    MAPPING_KEY = KEY_COLON,
    MappingKey = KEY_COLON,
    KEY = KEY_COLON,
    Scalar = VALUE,
    NONE = -1
}
