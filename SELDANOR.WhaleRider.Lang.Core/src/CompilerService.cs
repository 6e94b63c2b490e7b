/*
 * Compiles a YAML document into canonical JSON plus a hashed manifest, or returns diagnostics
 * explaining why it could not. The text goes through the tolerant parser and is then bound against
 * the schema subtree for the requested document kind. It is validated in all passes, materialized
 * into that schema's CLR type, serialized, and finally hashed by the manifest builder. The schema
 * tree is built once in the constructor and shared by every Compile call. Any parse error, or any
 * validation error or warning, stops the pipeline before materialization.
 */
using Newtonsoft.Json;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class CompilerService: ICompilerService
{
    private readonly IRSLogger _logger;
    private readonly ITolerantYamlParser _parser;
    private readonly ISchemaBinder _schemaBinder;
    private readonly IDocumentValidator _validator;
    private readonly ISchemaBindingMaterializer _materializer;
    private readonly IManifestBuilder _manifestBuilder;
    private readonly SchemaNode _root;

    public CompilerService(
        IRSLogger logger, 
        ITolerantYamlParser parser,
        ISchemaBinder schemaBinder,
        IDocumentValidator validator,
        ISchemaBindingMaterializer materializer,
        IManifestBuilder manifestBuilder,
        ISchemaBuilder schemaBuilder
    )
    {
        _logger = logger;
        _parser = parser;
        _schemaBinder = schemaBinder;
        _validator = validator;
        _materializer = materializer;
        _manifestBuilder = manifestBuilder;

        // Built once here; Compile only reads its Children, so schema construction is not repeated
        // per request.
        _root = schemaBuilder.Build();
    }

    public CompilationResponse Compile(CompilationRequest compilationRequest)
    {
        var yamlText = compilationRequest.YamlText;
        var documentKind = compilationRequest.DocumentKind;

        // Null text throws instead of producing a diagnostic.
        if(yamlText == null) throw new ArgumentNullException(nameof(yamlText));

        _logger.Log(RSLogLevel.Debug, $"[Compiler] START | Kind={documentKind}", false);

        var parserResult = _parser.Parse(yamlText);
        var yamlRoot = parserResult?.Root;
        // A null parser result leaves the root null and the diagnostic list empty, so the run
        // continues and passes a null root into binding.
        var parseDiagnostics = parserResult?.Diagnostics
            ?? Array.Empty<ValidationDiagnostic>();

        // Only parse errors stop here. Parse warnings and info never reach the response, because
        // later paths return validator diagnostics only.
        if (parseDiagnostics.Any(d => d.Severity == ValidationSeverity.ERROR))
        {
            var syntaxDiagnostics = parseDiagnostics
                .Select(d => CompilationDiagnosticMapper.Map(d))
                .ToList();

            _logger.Log(RSLogLevel.Debug, "[Compiler] FAILED WITH SYNTAX ERRROR", false);

            return CompilationResponse.Failure(syntaxDiagnostics);
        }

        var schemaKey = documentKind.ToSchemaKey();

        // A document kind with no matching schema child raises an exception instead of returning a
        // Failure.
        if (!_root.Children.TryGetValue(schemaKey, out var schema))
        {
            throw new InvalidOperationException(
                $"Schema root '{schemaKey}' not found for document kind '{documentKind}'."
            );
        }
        
        var binderResult = _schemaBinder.Bind(yamlRoot, schema);

        // A failed bind yields a Failure that carries no diagnostics at all.
        if (binderResult?.Root == null)
        {
            return CompilationResponse.Failure(Array.Empty<CompilationDiagnostic>());
        }

        var flags = ValidationPass.STRUCTURAL
                    | ValidationPass.SCHEMA
                    | ValidationPass.VALUE
                    | ValidationPass.SEMANTIC
                    | ValidationPass.COMPLETENESS;
        
        var validation = _validator.Validate(binderResult, flags);

        var compilerDiagnostics = validation.Diagnostics
            .Select(d => CompilationDiagnosticMapper.Map(d))
            .ToList();

        // Warnings fail compilation just like errors, so a Success only ever carries Information
        // diagnostics, the one remaining mapped severity.
        if (compilerDiagnostics.Any(d =>
                d.Severity == DiagnosticSeverity.Error ||
                d.Severity == DiagnosticSeverity.Warning))
        {
            _logger.Log(RSLogLevel.Debug, $"[Compiler] FAILED | Diagnostics={compilerDiagnostics.Count}", false);
            return CompilationResponse.Failure(compilerDiagnostics);
        }

        var dto = _materializer.Materialize(
            binderResult.Root,
            schema.ClrType);

        // Null properties and properties at their default value (0, false, null) are left out, so
        // they never appear in the JSON and never affect the hash computed from it.
        var canonicalJson = JsonConvert.SerializeObject(
            dto,
            Formatting.Indented,
            new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                DefaultValueHandling = DefaultValueHandling.Ignore
            }
        );
        
        var manifest = _manifestBuilder.Build(
            documentKind, 
            canonicalJson);

        _logger.Log(RSLogLevel.Debug, "[Compiler] SUCCESS", false);
        
        return CompilationResponse.Success(
            compilerDiagnostics,
            new CompilationArtifacts
            {
                CanonicalJson = canonicalJson,
                Manifest = manifest
            });
    }
}
