namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Flags so several passes can be requested together, such as SCHEMA together with VALUE.
/// </summary>
[Flags]
public enum ValidationPass
{
    NONE = 0,
    // indentation is defined at the lexer/tokenization 
    STRUCTURAL = 1 << 0,
    SCHEMA = 1 << 1,
    VALUE = 1 << 2,
    SEMANTIC = 1 << 3,
    COMPLETENESS = 1 << 4,

    // The editor's names: opening asks for Full, an edit for all four groups, so both run every
    // pass.
    Syntax = STRUCTURAL,
    Validators = SCHEMA | VALUE,
    Dependency = SEMANTIC,
    DynamicCatalog = COMPLETENESS,
    Full = STRUCTURAL | SCHEMA | VALUE | SEMANTIC | COMPLETENESS
}
