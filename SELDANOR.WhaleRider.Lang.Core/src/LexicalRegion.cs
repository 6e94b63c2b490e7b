namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Cursor position relative to YAML syntax; NONE is the default.
/// </summary>
public enum LexicalRegion
{
    NONE,
    // Empty space while the target node is recognized as a mapping node
    LINE_START,
    KEY_TOKEN,
    // Immediately after ':' if the owner mapping is valid 
    AFTER_COLON,
    AFTER_VALUE,
    DASH,
    EMPTY_LINE,
}
