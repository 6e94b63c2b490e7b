namespace SELDANOR.WhaleRider.Lang.Core;

public static class VariantUtils
{
    /// <summary>
    /// Lines that declare actual YAML structure and should participate in:
    /// - cursor ownership
    /// - diagnostics
    /// - indentation grouping
    /// </summary>
    public static bool IsSemanticLine(this YamlNode node)
    {
        // Null, EMPTY and COMMENT are excluded. IsNonSemanticLine must stay its exact negation.
        return node != null &&
               node.Variant != YamlNodeVariant.EMPTY &&
               node.Variant != YamlNodeVariant.COMMENT;
    }

    /// <summary>
    /// Lines that should NOT declare indentation rules or be hard anchors.
    /// </summary>
    public static bool IsNonSemanticLine(this YamlNode node)
    {
        // This is the exact complement of IsSemanticLine, including that null counts as
        // non-semantic.
        return node == null ||
               node.Variant == YamlNodeVariant.EMPTY ||
               node.Variant == YamlNodeVariant.COMMENT;
    }

    /// <summary>True when the node starts a sequence item (e.g. "- ").</summary>
    public static bool IsSequenceItem(this YamlNode node)
    {
        return node != null &&
               node.Variant == YamlNodeVariant.DASH;
    }

    /// <summary>True when the node is a mapping key (KEY_COLON or KEY_COLON_VALUE).</summary>
    public static bool IsMapping(this YamlNode node)
    {
        return node != null && (
               node.Variant == YamlNodeVariant.KEY_COLON ||
               node.Variant == YamlNodeVariant.KEY_COLON_VALUE);
    }

    /// <summary>True when the node carries a plain scalar value.</summary>
    public static bool IsScalar(this YamlNode node)
    {
        return node != null &&
               node.Variant == YamlNodeVariant.VALUE;
    }

    /// <summary>True when the line is completely empty.</summary>
    public static bool IsEmpty(this YamlNode node)
    {
        // Null counts as empty here. IsComment, by contrast, returns false for null.
        return node == null ||
               node.Variant == YamlNodeVariant.EMPTY;
    }

    /// <summary>True when the line is a comment.</summary>
    public static bool IsComment(this YamlNode node)
    {
        return node != null &&
               node.Variant == YamlNodeVariant.COMMENT;
    }

    /// <summary>True when the node has an addressable range (Line >= 0, semantic).</summary>
    public static bool IsBindable(this YamlNode node)
    {
        // The parser root has Line -1, so it is never bindable even though its variant is
        // KEY_COLON.
        return node != null &&
               node.Line >= 0 &&
               node.IsSemanticLine();
    }
}
