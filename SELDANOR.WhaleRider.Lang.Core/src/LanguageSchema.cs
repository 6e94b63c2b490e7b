/*
 * Carries a language schema's document type, format and descriptive names, and its field list.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class LanguageSchema
{
    public System.Type DocumentType { get; set; }

    public string Language { get; set; }

    public string DocumentFormat { get; set; }

    public string SchemaFormat { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public List<LanguageField> Fields { get; set; } =
        new();
}
