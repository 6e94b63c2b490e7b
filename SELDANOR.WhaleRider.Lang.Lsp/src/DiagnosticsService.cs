/*
 * Turns a document's text into LSP diagnostics through a fixed pipeline: find the schema root for
 * the URI, parse tolerantly, bind the tree to that root, then validate the binding with the
 * requested passes. Each stage can end the pipeline early. The core diagnostics it collects are
 * mapped one by one into protocol diagnostics with a severity, code, range and message.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Lsp;

public sealed class DiagnosticsService : IDiagnosticsService
{
    private readonly IRSLogger _logger;
    private readonly ITolerantYamlParser _parser;
    private readonly ISchemaBinder _schemaBinder;
    private readonly IDocumentValidator _validator;
    private readonly ISchemaRootProvider _schemaRootProvider;

    public DiagnosticsService(
        IRSLogger logger,
        ITolerantYamlParser parser,
        ISchemaBinder schemaBinder,
        IDocumentValidator validator,
        ISchemaRootProvider schemaRootProvider)
    {
        _logger = logger;
        _parser = parser;
        _schemaBinder = schemaBinder;
        _validator = validator;
        _schemaRootProvider = schemaRootProvider;
    }

    public IReadOnlyList<Diagnostic> GetDiagnostics(
        DocumentUri documentUri,
        string text,
        ValidationPass passes)
    {
        if (string.IsNullOrWhiteSpace(text))
            return Array.Empty<Diagnostic>();

        // 1) Schema context
        var dslRoot = _schemaRootProvider.GetDocumentRoot(documentUri);
        if (dslRoot == null)
            return Array.Empty<Diagnostic>();

        // 2) Parse
        ParseResult? parseResult = _parser.Parse(text);
        var ast = parseResult?.Root;

        // 3) Parse diagnostics (syntax)
        var parseDiags = parseResult?.Diagnostics ?? Array.Empty<ValidationDiagnostic>();

        // Any parse error stops the pipeline here, so only parse diagnostics are returned and
        // binding and validation never run on a broken tree.
        if (parseDiags.Any(d => d.Severity == ValidationSeverity.Error))
            return parseDiags.Select(ToLspDiagnostic).ToList();

        // 4) Bind
        var binding = _schemaBinder.Bind(ast, dslRoot);
        // A binding without a root yields an empty list, which also drops any non-error parse
        // diagnostics found above.
        if (binding?.Root == null)
            return Array.Empty<Diagnostic>();

        // 5) Validate
        ValidationResult validation = _validator.Validate(binding, passes);

        // Parse diagnostics reach this point only when none is an error, and they are listed
        // before the validation diagnostics.
        var validationDiags =
            Enumerable.Empty<ValidationDiagnostic>()
            .Concat(parseResult.Diagnostics ?? Enumerable.Empty<ValidationDiagnostic>())
            .Concat(validation.Diagnostics ?? Enumerable.Empty<ValidationDiagnostic>());

        return validationDiags.Select(ToLspDiagnostic).ToList();
    }

    // ----------------------------
    // Mapping to OmniSharp LSP
    // ----------------------------

    private static Diagnostic ToLspDiagnostic(ValidationDiagnostic d)
    {
        // A missing description becomes ">", so the message is never null.
        var message = d.CodeDescription ?? ">";
        return new Diagnostic
        {
            Severity = MapSeverity(d.Severity, d.Squiggle),
            Code = d.Code.ToString(),
            Range = d.Range ?? ToFallbackRange(d.Line, d.Indent),
            Message = message
        };
    }

    /// <summary>
    /// Squiggle is checked first: when it is false, every severity, even Error, becomes Hint. When
    /// it is true, Warning and Error map straight across and any other severity becomes
    /// Information.
    /// </summary>
    private static DiagnosticSeverity MapSeverity(ValidationSeverity severity, bool squiggle)
    {
        if (!squiggle)
            return DiagnosticSeverity.Hint; // non-squiggly info channel
        return severity switch
        {
            ValidationSeverity.Warning => DiagnosticSeverity.Warning,
            ValidationSeverity.Error => DiagnosticSeverity.Error,
            _ => DiagnosticSeverity.Information
        };
    }

    /// <summary>
    /// Used when a diagnostic has no range: it builds a one-character span at the given line and
    /// indent, with negatives clamped to zero, so line -1 and indent 4 give (0,4) to (0,5).
    /// </summary>
    private static OmniSharp.Extensions.LanguageServer.Protocol.Models.Range ToFallbackRange(int line, int indent)
    {
        line = Math.Max(line, 0);
        var start = Math.Max(indent, 0);
        return new OmniSharp.Extensions.LanguageServer.Protocol.Models.Range(
            new Position(line, start),
            new Position(line, start + 1)
        );
    }
}
