/*
 * Tests the WhaleRider language service through one shared instance. It covers compiling each
 * document kind, validation codes and their ranges, quoted scalars and tabs in YAML, schema export
 * and completion. Bad documents come from Sample, which asserts that the text to replace is
 * present in the sample before replacing it. A change to the sample therefore fails at that
 * assertion and not at a confusing later check. Ranges are written line:character-line:character,
 * zero-based with an exclusive end. A few tests build the parser, binder, materializer, exporter,
 * expression resolver or completion coordinator directly, using the same logger and TradePlanRoot.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Utils;
using SELDANOR.Framework.Service.Utils.Utils;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Utils;
using Unity;

namespace SELDANOR.WhaleRider.Lang.Core.Tests;

/// <summary>
/// The language service as the example program builds it: one process-wide service over
/// RSLog4NetLogger, indent unit 2. Bad documents are the example's sample with one line changed.
/// </summary>
public class LanguageServiceTests
{
    private static readonly RSLog4NetLogger Logger = new(100, 1000, "log4net.config", 1000);
    /// <summary>
    /// Static, so it is built once when the class is first used and every test compiles through the
    /// same service.
    /// </summary>
    private static readonly ILanguageService Lang =
        LangCoreServices.GetLanguageService<WhaleRiderSchemaBuilder>(Logger, 2);

    /// <summary>
    /// Converting CRLF to LF keeps the ranges, and the "\n" inside Replace patterns, the same
    /// however the sample file was checked out.
    /// </summary>
    private static readonly string TradePlan = File.ReadAllText("sample.trade-plan.yaml").Replace("\r\n", "\n");
    /// <summary>
    /// The root for a .trade-plan.yaml document, used by tests that call the binder or coordinator
    /// directly.
    /// </summary>
    private static readonly SchemaNode TradePlanRoot =
        LangCoreServices.GetSchemaRootProvider<WhaleRiderSchemaBuilder>(Logger).GetDocumentRoot(DocumentUri.From("file:///a.trade-plan.yaml"));

    private static string Sample(string find, string replace)
    {
        Assert.Contains(find, TradePlan);
        // Replace changes every occurrence of find, not only the first one.
        return TradePlan.Replace(find, replace);
    }

    /// <summary>Two derived indicators; d2 measures d1, d1 measures what is given.</summary>
    private static string WithDerived(string d1Measurement) => Sample("SIGNALS:", $"""
          - NAME: d1
            DOMAIN: DERIVED
            CROSS_SECTION:
              AGGREGATION: AVG
            MEASUREMENT: {d1Measurement}
            FROM_TIME_AGO: 10D
            TO_TIME_AGO: 0D
            EVALUATION_INTERVAL: DAY
            STEPS:
              - TYPE: RAW
                LOOKBACK: 1
          - NAME: d2
            DOMAIN: DERIVED
            CROSS_SECTION:
              AGGREGATION: AVG
            MEASUREMENT: d1 * 2
            FROM_TIME_AGO: 10D
            TO_TIME_AGO: 0D
            EVALUATION_INTERVAL: DAY
            STEPS:
              - TYPE: RAW
                LOOKBACK: 1
        SIGNALS:
        """);

    /// <summary>
    /// Compiles a trade plan and requires a failed status with exactly one diagnostic, whose code
    /// and range are compared together.
    /// </summary>
    private static void AssertSingleError(string yaml, ValidationCode code, string? range)
    {
        var response = Lang.Compile(DocumentKind.TRADE_PLAN, yaml);
        Assert.Equal(CompilationStatus.FAILED, response.Status);
        var diagnostic = Assert.Single(response.Diagnostics);
        Assert.Equal((code, range), (diagnostic.Code, diagnostic.Range));
    }

    private static string[] Labels(IEnumerable<OmniSharp.Extensions.LanguageServer.Protocol.Models.CompletionItem> items) =>
        items.Select(i => i.Label).ToArray();

    /// <summary>
    /// One minimal valid document per kind listed here. The trade plan is the full sample.
    /// </summary>
    public static TheoryData<DocumentKind, string> ValidDocuments => new()
    {
        { DocumentKind.TRADE_PLAN, TradePlan },
        { DocumentKind.RISK_POLICY, "NAME: rp1\nMAX_POSITION_RISK_PCT: 0.1\n" },
        { DocumentKind.STRATEGY, "NAME: s1\nTRADE_PLAN_ID: tp1\nRISK_POLICY_ID: rp1\n" },
        { DocumentKind.SIMULATION, "NAME: sim1\nSTRATEGIES:\n  - STRATEGY_ID: s1\nINITIAL_CASH: 10000\nFROM: 2024-01-01\nTO: 2024-06-30\n" },
        { DocumentKind.BROKER_EXECUTION, "NAME: be1\nACCOUNT_ID: acc1\nSTRATEGIES:\n  - STRATEGY_ID: s1\n" },
    };

    [Theory, MemberData(nameof(ValidDocuments))]
    public void EachKindCompilesToAManifestHashedOverItsCanonicalJson(DocumentKind kind, string yaml)
    {
        var response = Lang.Compile(kind, yaml);

        Assert.Equal(CompilationStatus.SUCCESS, response.Status);
        Assert.Empty(response.Diagnostics);
        var artifacts = response.Artifacts;
        Assert.Equal(kind, artifacts.Manifest.DocumentKind);
        Assert.StartsWith("wr-lang/", artifacts.Manifest.LanguageVersion);
        // The manifest's hash is the SHA-256 hex of the canonical JSON. The JSON uses C# property
        // names such as "Name", not the YAML keys.
        Assert.Equal(Crypto.Sha256Hex(artifacts.CanonicalJson), artifacts.Manifest.ArtifactHash);
        Assert.Contains("\"Name\":", artifacts.CanonicalJson);
    }

    /// <summary>
    /// Ranges are traced from the edited text. "5W" sits after two spaces of indent plus
    /// "HOLDING_MAX_PERIOD: " (20 characters), so it spans 3:22-3:24. The second "up" follows "  -
    /// NAME: " (10 characters), so it spans 21:10-21:12. "  FOO: 1" nested under the scalar SIDE is
    /// reported on the whole "SIDE: LONG" line, 1:0-1:10.
    /// </summary>
    [Theory]
    [InlineData("SIDE: LONG\n", "SIDE: LONG\nFOO: 1\n", ValidationCode.UNKNOWN_KEY, "2:0-2:3")]
    [InlineData("    IF: up", "    FOR: 1D", ValidationCode.MISSING_REQUIRED_FIELD, "22:2-22:7")]
    [InlineData("HOLDING_MAX_PERIOD: 5D", "HOLDING_MAX_PERIOD: 5W", ValidationCode.INVALID_SCALAR_TYPE, "3:22-3:24")]
    [InlineData("IS: close_px > 10\n", "IS: close_px > 10\n  - NAME: up\n    IS: close_px < 5\n", ValidationCode.DUPLICATE_NAME, "21:10-21:12")]
    [InlineData("SIDE: LONG\n", "SIDE: LONG\n  FOO: 1\n", ValidationCode.INVALID_STRUCTURE, "1:0-1:10")]
    [InlineData("5D", "5D\n  - x", ValidationCode.INVALID_SEQUENCE_USAGE, "4:2-4:3")]
    public void ABadDocumentFailsWithItsCodeAndRange(string find, string replace, ValidationCode code, string range) =>
        AssertSingleError(Sample(find, replace), code, range);

    /// <summary>
    /// Each document quotes some scalars in double or single quotes. The test strips all quote
    /// characters and compares the two hashes. Artifacts? on the quoted side turns a failed compile
    /// into a null hash, so the test gets a mismatch rather than an exception.
    /// </summary>
    public static TheoryData<DocumentKind, string> QuotedDocuments => new()
    {
        { DocumentKind.TRADE_PLAN, Sample("5D", "\"5D\"").Replace("tp1", "\"tp1\"").Replace("LONG", "'LONG'") },
        { DocumentKind.RISK_POLICY, "NAME: rp1\nMAX_POSITION_RISK_PCT: \"0.02\"\n" },
        { DocumentKind.SIMULATION, "NAME: sim1\nSTRATEGIES:\n  - STRATEGY_ID: s1\nINITIAL_CASH: 10000\nFROM: '2023-07-01'\nTO: 2024-06-30\n" },
    };

    // A quoted scalar compiles as the same value unquoted.
    [Theory, MemberData(nameof(QuotedDocuments))]
    public void AQuotedScalarCompilesAsTheSameValueUnquoted(DocumentKind kind, string yaml) =>
        Assert.Equal(Lang.Compile(kind, yaml.Replace("\"", "").Replace("'", "")).Artifacts.Manifest.ArtifactHash,
            Lang.Compile(kind, yaml).Artifacts?.Manifest.ArtifactHash);

    // A tab indents as one indent unit of spaces would, and the text after it is kept whole.
    [Theory]
    [InlineData("  HOLDING_MAX_PERIOD: 5D", "\tHOLDING_MAX_PERIOD: 5D")]
    [InlineData("    - AAPL", "    -\t")]
    public void ATabReadsAsOneIndentUnitOfSpaces(string find, string tabbed)
    {
        // Replacing each tab with two spaces, the indent unit the service was built with, gives
        // the document the tabbed one must match.
        var spaced = Lang.Compile(DocumentKind.TRADE_PLAN, Sample(find, tabbed.Replace("\t", "  ")));
        var withTab = Lang.Compile(DocumentKind.TRADE_PLAN, Sample(find, tabbed));
        // Status and hash are compared through ?. because either compile may fail. The diagnostics
        // are then compared code by code and range by range.
        Assert.Equal((spaced.Status, spaced.Artifacts?.Manifest.ArtifactHash), (withTab.Status, withTab.Artifacts?.Manifest.ArtifactHash));
        Assert.Equal(spaced.Diagnostics.Select(d => (d.Code, d.Range)), withTab.Diagnostics.Select(d => (d.Code, d.Range)));
    }

    // Materializing skips keys the schema does not know, at the top and nested.
    [Fact]
    public void MaterializingSkipsKeysTheSchemaDoesNotKnow()
    {
        // The document is parsed, bound to the trade plan root, then materialized. FOO at the top
        // and under RISK are dropped, and 5D becomes five days.
        var yaml = LangCoreServices.GetTolerantYamlParser(Logger, 2).Parse("NAME: tp1\nFOO: 1\nRISK:\n  FOO: 1\n  HOLDING_MAX_PERIOD: 5D\n").Root;
        var binding = LangCoreServices.GetSchemaBinder(Logger).Bind(yaml, TradePlanRoot).Root;
        var plan = (TradePlanDto)new SchemaBindingMaterializer().Materialize(binding, typeof(TradePlanDto));
        Assert.Equal(("tp1", TimeSpan.FromDays(5)), (plan.Name, plan.Risk.HoldingMaxPeriod));
    }

    [Theory]
    [InlineData("close_px >", ValidationCode.INVALID_EXPRESSION_SYNTAX, "20:18-20:18")]
    [InlineData("close_px + 1", ValidationCode.INVALID_EXPRESSION_TYPE, "20:8-20:20")]
    [InlineData("nope > 1", ValidationCode.INVALID_REFERENCE, "20:8-20:12")]
    public void ExpressionFaultsAreReported(string expression, ValidationCode code, string range) =>
        AssertSingleError(Sample("IS: close_px > 10", "IS: " + expression), code, range);

    // MEASUREMENT and FILTER are expressions as IS is: checked and completed.
    [Fact]
    public void MeasurementAndFilterAreCheckedAndCompletedAsExpressions()
    {
        // "Close - (Open" starts at 17 and is 13 characters long, giving 11:17-11:30. In the next
        // case "nosuch" starts 8 characters later at 25 and ends at 31.
        AssertSingleError(Sample("Close", "Close - (Open"), ValidationCode.INVALID_EXPRESSION_SYNTAX, "11:17-11:30");
        AssertSingleError(Sample("Close", "Close - nosuch"), ValidationCode.INVALID_REFERENCE, "11:25-11:31");
        AssertSingleError(Sample("Close", "Close\n    FILTER: Volume >"), ValidationCode.INVALID_EXPRESSION_SYNTAX, "12:20-12:20");
        // The text is cut just before "Close", so completion runs at the start of the MEASUREMENT
        // expression.
        Assert.Contains("Open", Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, TradePlan[..TradePlan.IndexOf("Close")])));
    }

    // Derived indicators measure other indicators; a loop among them is a cycle.
    [Fact]
    public void DerivedIndicatorsCompileUnlessTheyReferToEachOtherInACycle()
    {
        // d1 measures close_px, which breaks the loop, so both derived indicators compile.
        Assert.Equal(CompilationStatus.SUCCESS, Lang.Compile(DocumentKind.TRADE_PLAN, WithDerived("close_px + 1")).Status);

        // d1 now measures d2 while d2 measures d1, and the pair is reported as exactly one
        // CIRCULAR_REFERENCE.
        var response = Lang.Compile(DocumentKind.TRADE_PLAN, WithDerived("d2 + 1"));
        Assert.Equal(ValidationCode.CIRCULAR_REFERENCE, Assert.Single(response.Diagnostics).Code);
    }

    [Fact]
    public void SchemaExportListsTheKindsAndEachKindsFields()
    {
        var kinds = Lang.GetDocumentKinds();
        // The kinds export in enum order, as names only, with no nested schema.
        Assert.Equal(Enum.GetNames<DocumentKind>(), kinds.Fields.Select(f => f.Name));
        Assert.All(kinds.Fields, f => Assert.Null(f.Schema));

        var schema = Lang.GetDocumentSchema(DocumentKind.TRADE_PLAN);
        Assert.Equal(typeof(TradePlanDto), schema.DocumentType);
        var fields = schema.Fields.ToDictionary(f => f.Name);
        Assert.Equal(["LONG", "SHORT"], fields["SIDE"].EnumValues.Select(v => v.Name));
        Assert.Contains(fields["RISK"].Schema.Fields, f => f.Name == "HOLDING_MAX_PERIOD");

        var indicator = fields["INDICATORS"].Schema.Fields.ToDictionary(f => f.Name);
        // The domain values are DataDomain's own names, with no second name for the same domain.
        Assert.Equal(Enum.GetNames<DataDomain>(), indicator["DOMAIN"].EnumValues.Select(v => v.Name));
        // ARGS is one field with TYPE as its discriminator, and MACD is one of its variants.
        var args = indicator["STEPS"].Schema.Fields.Single(f => f.Name == "ARGS");
        Assert.Equal("TYPE", args.Discriminator);
        Assert.Contains(args.Variants, v => v.Name == "MACD");
    }

    // A type with no schema fields exports an empty field list.
    [Fact]
    public void ATypeWithNoSchemaFieldsExportsAnEmptyFieldList() =>
        Assert.Empty(new LanguageSchemaExporter().Export(typeof(object)).Fields);

    [Fact]
    public void CompletionOffersKeysValuesSequenceItemsAndExpressionTokens()
    {
        // Missing keys, sequences included, as snippets; the typed prefix narrows them.
        var keys = Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, "NAME: tp1\n").ToDictionary(i => i.Label);
        // The keys come in schema order, with NAME left out because the document already has it.
        Assert.Equal(["SIDE", "RISK", "UNIVERSE", "INDICATORS", "SIGNALS", "CRITERIA"], keys.Keys);
        // The snippet puts a tab stop on the next line, indented by the two-space unit.
        Assert.Equal("INDICATORS:\n  $1", keys["INDICATORS"].InsertText);
        Assert.Equal(["SIDE", "SIGNALS"], Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, "NAME: tp1\nSI")));
        Assert.Contains("STEPS", Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, "INDICATORS:\n  - NAME: x\n    ")));

        Assert.Equal(["LONG", "SHORT"], Labels(Lang.GetCompletionsAt(DocumentKind.TRADE_PLAN, "NAME: tp1\nSIDE: \n", 1, 6)));
        // At the first position of an empty sequence, only the item dash is offered.
        Assert.Equal(["-"], Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, "NAME: tp1\nINDICATORS:\n  ")));

        // Inside IS: the indicators and "(", then operators after an operand.
        var signal = TradePlan[..TradePlan.IndexOf("  - NAME: up")] + "  - NAME: up\n    IS: ";
        // The signal text is cut right after "IS: ", so the expression is still empty.
        Assert.Equal(["(", "close_px"], Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, signal)));
        Assert.Contains(">", Labels(Lang.GetNextCompletions(DocumentKind.TRADE_PLAN, signal + "close_px ")));
    }

    // An identifier still being typed at the start expects a value, as an empty expression does.
    [Fact]
    public void AnIdentifierBeingTypedAtTheStartExpectsAValueAsAnEmptyExpressionDoes()
    {
        var resolver = new ExpressionStateResolver(Logger, new ExpressionOperatorRegistry());
        // The tokens and the state are both computed at the same cursor, so a cursor inside "clo"
        // sees a partly typed identifier.
        ExpressionState Resolve(string text, int cursor) =>
            resolver.Resolve(new ExpressionTokenizer(Logger).Tokenize(text, cursor), ExpressionCompletionContext.Default, cursor);
        // Assert.Equivalent compares the two states field by field, not by reference.
        Assert.Equivalent(Resolve("", 0), Resolve("clo", 2));
    }

    // The completion anchor is the column where the typed word begins, its line's indent included.
    [Fact]
    public void TheCompletionAnchorIsWhereTheTypedWordBegins()
    {
        var recorder = new AnchorRecorder();
        // The recorder is passed as all three providers, so the anchor it keeps is whatever the
        // coordinator hands them.
        var coordinator = new CompletionCoordinator(Logger, LazyContainer.Container.Resolve<ISemanticCursorContextResolver>(), recorder, recorder, recorder);
        var cursor = new Position(2, 6);
        var yaml = LangCoreServices.GetTolerantYamlParser(Logger, 2).Parse("NAME: tp1\nRISK:\n  HOLD", cursor).Root;
        coordinator.Complete(LangCoreServices.GetSchemaBinder(Logger).Bind(yaml, TradePlanRoot), cursor);
        Assert.Equal((2, 2), (recorder.Anchor!.Line, recorder.Anchor.Character));
    }

    /// <summary>
    /// Keeps the anchor from the last request and offers no items, so only the anchor is observed.
    /// </summary>
    private sealed class AnchorRecorder : ICompletionProvider
    {
        public Position? Anchor;

        public IEnumerable<CompletionItem> Provide(CompletionRequestContext context)
        {
            Anchor = context.CompletionAnchor;
            return [];
        }
    }

    // The ARGS of a step is chosen by its TYPE and keeps its own name.
    [Theory]
    [InlineData("- TYPE: RAW", "- TYPE: MACD\n        ARGS:\n          MACD_METRIC: HISTOGRAM", null, null)]
    [InlineData("- TYPE: RAW", "- TYPE: MACD", ValidationCode.MISSING_REQUIRED_FIELD, "16:6-16:7")]
    [InlineData("LOOKBACK: 1", "LOOKBACK: 1\n        ARGS:\n          MACD_METRIC: HISTOGRAM", ValidationCode.MISSING_VARIANT_SELECTION, "18:8-18:12")]
    public void StepArgsFollowTheStepType(string find, string replace, ValidationCode? code, string? range)
    {
        // With MACD and ARGS, the compile succeeds. With MACD and no ARGS, the error falls on the
        // "-" of the step, at 16:6-16:7. ARGS under a RAW step is flagged on its four-letter key
        // at indent 8, at 18:8-18:12.
        var yaml = Sample(find, replace);
        if (code is null)
            Assert.Contains("\"MacdMetric\": 1", Lang.Compile(DocumentKind.TRADE_PLAN, yaml).Artifacts.CanonicalJson);
        else
            AssertSingleError(yaml, code.Value, range);
    }

    // Fields outside the derived scope are refused in a derived indicator.
    [Fact]
    public void ADerivedIndicatorRefusesCoreOnlyFields() =>
        AssertSingleError(WithDerived("close_px + 1").Replace("DOMAIN: DERIVED\n", "DOMAIN: DERIVED\n    INTERVAL: DAY\n"),
            ValidationCode.FORBIDDEN_FIELD, "20:4-20:12");

    // A file name with no known suffix has no schema root, so the editor clears its diagnostics.
    [Fact]
    public void OnlyKnownFileSuffixesHaveASchemaRoot()
    {
        var roots = LangCoreServices.GetSchemaRootProvider<WhaleRiderSchemaBuilder>(Logger);
        // The suffix match ignores case and accepts .yml as well as .yaml.
        Assert.Equal("TRADE_PLAN", roots.GetDocumentRoot(DocumentUri.From("file:///plans/a.Trade-Plan.yml")).Name);
        // A plain .yaml name matches no kind, so no root is returned.
        Assert.Null(roots.GetDocumentRoot(DocumentUri.From("file:///plans/a.yaml")));
    }
}
