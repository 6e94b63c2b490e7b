/*
 * Defines the data carried through a validation run and builds diagnostics from YAML nodes.
 * ValidationDiagnosticFactory looks up the code's description and fills in trimmed parameters. It
 * then copies the line, indent and text from the node into an immutable ValidationDiagnostic.
 * ValidationResult gathers such diagnostics and derives HasErrors from them each time it is read.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types;
using SELDANOR.WhaleRider.Types.Schema;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// ------------------------------------------------------------
/// ValidationContext
/// ------------------------------------------------------------
/// Document, schema and binding state for a validation run.
/// ------------------------------------------------------------
/// </summary>
public sealed class ValidationContext
{
    public YamlNode DocumentRoot { get; init; }

    public SchemaNode SchemaDocumentRoot { get; init; }

    public SchemaBinding SchemaBinding { get; init; }

    public IList<ValidationDiagnostic> Diagnostics { get; init; }
}

/// <summary>
/// ------------------------------------------------------------
/// ValidationResult
/// ------------------------------------------------------------
/// Immutable aggregate result of document validation.
/// ------------------------------------------------------------
/// </summary>
public sealed record ValidationResult
{
    /// <summary>
    /// A result created without setting Diagnostics has an empty list, so HasErrors is false.
    /// </summary>
    public IReadOnlyList<ValidationDiagnostic> Diagnostics { get; init; } =
        Array.Empty<ValidationDiagnostic>();

    /// <summary>
    /// True if any diagnostic has severity ERROR.
    /// </summary>
    public bool HasErrors =>
        Diagnostics.Any(d => d.Severity == ValidationSeverity.ERROR);
}

/// <summary>
/// ------------------------------------------------------------
/// ValidationDiagnostic
/// ------------------------------------------------------------
/// Immutable diagnostic describing a single issue.
/// ------------------------------------------------------------
/// </summary>
public sealed record ValidationDiagnostic
{
    public ValidationSeverity Severity { get; init; }

    public ValidationCode Code { get; init; }

    public string CodeDescription { get; init; }

    public string IssuePath { get; init; }

    public int Line { get; init; }

    public int Indent { get; init; }

    public string RawText { get; init; }

    public Range Range { get; init; }

    public bool Squiggle { get; init; }

    public ValidationDiagnostic() { }
}

public static class ValidationDiagnosticFactory
{
    public static ValidationDiagnostic Create(ValidationSeverity severity,
        ValidationCode code, string[] codeParams, string issuePath,
        YamlNode node, Range range, bool squiggle = true)
    {
        var description = EnumResolver.GetDescription(code);
        // A null params array stays null, each element is trimmed, and null elements stay null.
        var @params = codeParams?.Select(p => p?.Trim()).ToArray();

        // The description is used as a format string only when at least one parameter exists, and
        // string.Format throws if it names more placeholders than parameters. Example: a
        // description containing {0} with params [" port "] gets "port" in place of {0}.
        var codeDescription = @params?.Length > 0
            ? string.Format(description, @params) : description;

        // The node is dereferenced for Line, Indent and RawText, so it must not be null; the range
        // is stored as given and is not derived from the node.
        return new ValidationDiagnostic
        {
            Severity = severity,
            Code = code,
            IssuePath = issuePath,
            CodeDescription = codeDescription,
            Line = node.Line,
            Indent = node.Indent,
            RawText = node.RawText,
            Range = range,
            Squiggle = squiggle
        };
    }
}
