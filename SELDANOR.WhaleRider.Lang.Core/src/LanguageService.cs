/*
 * Exposes schema discovery, cursor completion and compilation through one service. Schema queries
 * go through the schema exporter for CLR DTO types. Completion calls are turned into positions and
 * forwarded to the completion service, and compile calls are wrapped in a CompilationRequest for
 * the compiler service. The class keeps no state beyond its injected collaborators.
 */
using System.Collections;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Definitions.Context;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public class LanguageService : ILanguageService
    {
        private readonly IRSLogger _logger;
        private readonly ILanguageSchemaExporter _languageSchemaExporter;
        private readonly ICompletionService _completionService;
        private readonly ICompilerService _compilerService;
        
        public LanguageService(
            IRSLogger logger, 
            ILanguageSchemaExporter languageSchemaExporter,
            ICompletionService completionService,
            ICompilerService compilerService
            )
        {
            _logger = logger;
            _languageSchemaExporter = languageSchemaExporter;
            _completionService = completionService;
            _compilerService = compilerService;
        }
        
        #region Language Service
        
        public LanguageSchema GetDocumentKinds()
        {
            var rootSchema = _languageSchemaExporter.Export(
                typeof(WhaleRiderRoot)
            );

            // Nested field schemas are cleared, so the result lists each top-level field of
            // WhaleRiderRoot without the tree below it.
            rootSchema.Fields.ForEach(f => f.Schema = null);
        
            return rootSchema;
        }

        public LanguageSchema GetDocumentSchema(DocumentKind documentKind)
        {
            // Each supported kind maps to its DTO type; any other value throws
            // ArgumentOutOfRangeException instead of returning a schema.
            var clr = documentKind switch
            {
                DocumentKind.TRADE_PLAN        => typeof(TradePlanDto),
                DocumentKind.STRATEGY          => typeof(StrategyDto),
                DocumentKind.RISK_POLICY       => typeof(RiskPolicyDto),
                DocumentKind.SIMULATION        => typeof(SimulationDto),
                DocumentKind.BROKER_EXECUTION  => typeof(BrokerExecutionDto),
                _ => throw new ArgumentOutOfRangeException(nameof(documentKind), documentKind, "Unsupported document kind.")
            };

            var rootSchema = _languageSchemaExporter.Export(clr);
            // The exported schema also records the DTO type it was built from.
            rootSchema.DocumentType = clr;

            return rootSchema;
        }
        #endregion Language Service

        #region LSP
        
        public IEnumerable<CompletionItem> GetCompletionsAt(DocumentKind documentKind, string document, int line, int character)
            => _completionService.GetCompletions(documentKind, document, new Position(line, character));

        public IEnumerable<CompletionItem> GetNextCompletions(DocumentKind documentKind, string document)
        {
            // Completes as if the cursor sat after the last character of the document.
            var endOfDocument = GetEndOfDocumentPosition(document);

            return _completionService.GetCompletions(
                documentKind,
                document, 
                endOfDocument
            );
        }
        #endregion LSP
        
        #region Compiler
        
        public CompilationResponse Compile(DocumentKind documentKind, string document)
        {
            // A null document reaches CompilerService.Compile, which throws ArgumentNullException.
            var request = new CompilationRequest
            {
                DocumentKind = documentKind,
                YamlText     = document
            };

            return _compilerService.Compile(request);
        }
        #endregion Compiler
        
        #region Internals
        
        /// <summary>
        /// Lines are counted after turning CRLF into LF. "a: 1\nb: " gives (1, 3). A trailing
        /// newline, as in "a: 1\n", gives (1, 0), the start of an empty last line. Empty or null
        /// text gives (0, 0).
        /// </summary>
        private static Position GetEndOfDocumentPosition(string document)
        {
            if (string.IsNullOrEmpty(document))
                return new Position(0, 0);

            // Normalize line endings
            var lines = document
                .Replace("\r\n", "\n")
                .Split('\n');

            var lastLineIndex = lines.Length - 1;
            var lastLine = lines[lastLineIndex];

            return new Position(lastLineIndex, lastLine.Length);
        }
        #endregion Internals
    }
}
