using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Describes one allowed key in a schema: its value type, structure kind, constraints and any
/// nested or variant schemas.
/// </summary>
public sealed class LanguageField
{
    public string Name { get; set; }

    public string Description { get; set; }

    public LanguageDataType ValueType { get; set; }

    public SELDANOR.WhaleRider.Types.Schema.SchemaStructureKind Kind { get; set; }

    public bool IsRequired { get; set; }

    /// <summary>
    /// True when the attribute value is an expression to be validated
    /// by the Expression Framework, rather than a literal value.
    /// </summary>
    public bool IsExpression { get; set; }

    public bool IsIdentifier { get; set; }

    public int Precedence { get; set; }

    /// <summary>
    /// Names the field whose value chooses among Variants.
    /// </summary>
    public string Discriminator { get; set; }

    public List<string> Scopes { get; set; }

    public List<DataDomain> AllowedDomains { get; set; }

    public List<LanguageEnumValue> EnumValues { get; set; }

    // ---------------------------
    // Composite (SCOPE) — Direct
    // ---------------------------

    public LanguageSchema Schema { get; set; }

    // ---------------------------
    // Composite (VARIANTS) — Selective
    // ---------------------------

    public List<LanguageVariant> Variants { get; set; }
}
