/*
 * Builds the language core's service objects on first request and caches each one in a static Lazy
 * field, so a getter returns the same instance on every later call. On first use a getter creates
 * a Lazy whose factory registers the needed types as container-controlled singletons in one shared
 * Unity container, then resolves the requested interface. Higher-level getters get their
 * dependencies by calling the lower ones first: GetLanguageService pulls in the completion and
 * compiler services, which pull in the parser, schema binder, schema builder, validator and
 * completion coordinator. The logger, indent unit, schema builder type and budgets are captured by
 * whichever call builds an object first, and later arguments have no effect on that object.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Utils;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SELDANOR.WhaleRider.Lang.Core;

public static class LangCoreServices
{
    /// <summary>
    /// Every registration below is written into this one container object, so a mapping made by one
    /// getter is visible when another getter resolves types from it.
    /// </summary>
    private static readonly IUnityContainer _container = SELDANOR.Framework.Service.Utils.Utils.LazyContainer.Container;
    /// <summary>
    /// The store is created without the container and needs no arguments; the true flag makes Lazy
    /// run the factory once even when several threads read Value at the same time.
    /// </summary>
    private static readonly Lazy<DocumentStore> _documentStore = new( () => {
        return new DocumentStore();
    }, true);

    /// <summary>
    /// Every caller gets the same store, including the completion service, which receives it as a
    /// constructor argument.
    /// </summary>
    public static DocumentStore GetDocumentStore()
    {
        return _documentStore.Value;
    }

    /// <summary>
    /// Stays null until the first GetTolerantYamlParser call, which is how the getter tells a first
    /// call from a repeat.
    /// </summary>
    private static Lazy<ITolerantYamlParser>? _tolerantYamlParser;
    /// <summary>
    /// The logger and indentUnit of the first call are baked into the parser; a later call with
    /// indentUnit 4 after a first call with 2 still gets the parser built with 2.
    /// </summary>
    public static ITolerantYamlParser GetTolerantYamlParser( IRSLogger logger, int indentUnit )
    {
        // A non-null field means a Lazy already exists; if its factory has not run yet, reading
        // Value runs it.
        if(_tolerantYamlParser is not null)
            return _tolerantYamlParser.Value;

        _tolerantYamlParser = new Lazy<ITolerantYamlParser>(() =>
        {
            // Both registrations must exist before Resolve runs, because the parser's third
            // constructor argument is taken from the container as the classifier singleton
            // registered here.
            _container.RegisterType<IYamlNodeClassifier, YamlNodeClassifier>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<ITolerantYamlParser, TolerantYamlParser>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger , indentUnit , new ResolvedParameter<IYamlNodeClassifier>() ) );
            
            // With the container-controlled lifetime the container keeps the parser, so resolving
            // the interface from it again returns the same object.
            return _container.Resolve<ITolerantYamlParser>();
        }, true);

        return _tolerantYamlParser.Value;
    }

    private static Lazy<ISchemaBuilder>? _schemaBuilder;
    /// <summary>
    /// T picks the concrete builder mapped to ISchemaBuilder, and only the first call's T counts:
    /// GetSchemaBuilder&lt;A&gt; followed by GetSchemaBuilder&lt;B&gt; returns the A builder both
    /// times.
    /// </summary>
    public static ISchemaBuilder GetSchemaBuilder<T>(IRSLogger logger)
        where T : ISchemaBuilder
    {
        if(_schemaBuilder is not null)
            return _schemaBuilder.Value;

        _schemaBuilder = new Lazy<ISchemaBuilder>(() =>
        {
            // The logger is fixed as the only constructor argument, so T needs a constructor that
            // accepts the logger for Resolve to succeed.
            _container.RegisterType<ISchemaBuilder, T>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            
            return _container.Resolve<ISchemaBuilder>();
        }, true);

        return _schemaBuilder.Value;
    }

    private static Lazy<ISchemaRootProvider>? _schemaRootProvider;
    /// <summary>
    /// If GetSchemaBuilder already ran with another type, that cached builder is the one this
    /// provider receives, whatever T is here.
    /// </summary>
    public static ISchemaRootProvider GetSchemaRootProvider<T>( IRSLogger logger )
       where T : ISchemaBuilder
    {
        if(_schemaRootProvider is not null)
            return _schemaRootProvider.Value;

        _schemaRootProvider = new Lazy<ISchemaRootProvider>(() =>
        {
            // Going through the getter instead of registering the builder here keeps one builder
            // instance shared with GetCompilerService.
            var schemaBuilder = GetSchemaBuilder<T>( logger );
            // The builder is passed as an object rather than a ResolvedParameter, so the provider
            // gets exactly the instance the getter cached.
            _container.RegisterType<ISchemaRootProvider, SchemaRootProvider>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, schemaBuilder )  );
            
            return _container.Resolve<ISchemaRootProvider>();

        }, true);

        return _schemaRootProvider.Value;
    }

    private static Lazy<ISchemaBinder>? _schemaBinder;
    public static ISchemaBinder GetSchemaBinder( IRSLogger logger )
    {
        if(_schemaBinder is not null)
            return _schemaBinder.Value;

        _schemaBinder = new Lazy<ISchemaBinder>(() =>
        {
            _container.RegisterType<ISchemaBinder, SchemaBinder>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            
            return _container.Resolve<ISchemaBinder>();
        }, true);

        return _schemaBinder.Value;
    }

    private static Lazy<IDocumentValidator>? _documentValidator;
    /// <summary>
    /// Builds the validation pipeline: the indicator resolvers, the expression helpers and one
    /// named IValidationRule per check, then a DocumentValidator that receives all rules and the
    /// pass sequence.
    /// </summary>
    public static IDocumentValidator GetDocumentValidator( IRSLogger logger )
    {
        if(_documentValidator is not null)
            return _documentValidator.Value;

        _documentValidator = new Lazy<IDocumentValidator>(() =>
        {
            // GetCompletionCoordinator registers these resolvers with the same settings, so each
            // graph can be built without the other.
            _container.RegisterType<IIndicatorDomainResolver, IndicatorDomainResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IIndicatorScopeResolver, IndicatorScopeResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            // The domain and scope resolvers registered just above are taken from the container
            // when the field resolver is resolved.
            _container.RegisterType<IIndicatorFieldResolver, IndicatorFieldResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger , new ResolvedParameter<IIndicatorDomainResolver>(), new ResolvedParameter<IIndicatorScopeResolver>() )  );

            // Each rule needs a distinct name because resolving IValidationRule[] in Unity
            // collects named registrations; two rules under one name would leave only the later
            // one, and an unnamed rule would not reach the validator.
            _container.RegisterType<IValidationRule, StructuralValidationRule>( ValidationPass.STRUCTURAL.ToString(), new ContainerControlledLifetimeManager(), new InjectionConstructor( logger ) );
            // Names embed the ValidationPass value as text through interpolation; inside this
            // method they serve only as distinct registration keys.
            _container.RegisterType<IValidationRule, FieldLegalityValidationRule>( $"FieldLegality:{ValidationPass.SCHEMA}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IIndicatorFieldResolver>() )  );
            _container.RegisterType<IValidationRule, SchemaStructureValidationRule>( $"SchemaStructure:{ValidationPass.SCHEMA}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IValidationRule, ScalarValidationRule>( $"Scalar:{ValidationPass.VALUE}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IValidationRule, DuplicateScalarSequenceValidationRule>( $"Sequence:DuplicateScalar:{ValidationPass.VALUE}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            
            // The syntax validator is supplied from the container to the syntax rule registered on
            // the next line.
            _container.RegisterType<IExpressionSyntaxValidator, ExpressionSyntaxValidator>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IValidationRule, ExpressionSyntaxValidationRule>( $"Expression:Syntax:{ValidationPass.VALUE}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionSyntaxValidator>())  );
            // The identifier resolver is shared by the type evaluator here and by the identifier
            // rule in the semantic group, both resolving the same singleton.
            _container.RegisterType<IExpressionIdentifierResolver, ExpressionIdentifierResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IIndicatorDomainResolver>() ) );
            // No InjectionConstructor is given, so Unity picks the registry's constructor itself.
            _container.RegisterType<IExpressionOperatorRegistry, ExpressionOperatorRegistry>( new ContainerControlledLifetimeManager() );
            _container.RegisterType<IExpressionTypeEvaluator, ExpressionTypeEvaluator>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionIdentifierResolver>(), new ResolvedParameter<IExpressionOperatorRegistry>() ) );
            _container.RegisterType<IValidationRule, ExpressionTypeValidationRule>( $"Expression:Type:{ValidationPass.VALUE}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionTypeEvaluator>()) );
            
            _container.RegisterType<IValidationRule, IdentifierValidationRule>( $"Identifier:{ValidationPass.SEMANTIC}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionIdentifierResolver>() ) );
            _container.RegisterType<IValidationRule, CycleValidationRule>( $"Cycle:{ValidationPass.SEMANTIC}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger ) );
            _container.RegisterType<IValidationRule, DuplicateNameValidationRule>( $"Duplicate:{ValidationPass.SEMANTIC}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger ) );
            _container.RegisterType<IValidationRule, CompletenessValidationRule>( $"General:{ValidationPass.COMPLETENESS}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IIndicatorFieldResolver>(), false ) );
            _container.RegisterType<IValidationRule, ContextualFieldRequirementsRule>( $"ContextFieldRequirements:{ValidationPass.COMPLETENESS}", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, false ) );

            // The pass sequence is handed to the validator as a fixed array with SEMANTIC before
            // VALUE, independent of the order in which the rules are registered above.
            var validationPasses = new [] { ValidationPass.STRUCTURAL, ValidationPass.SCHEMA, ValidationPass.SEMANTIC, ValidationPass.VALUE, ValidationPass.COMPLETENESS };
            // ResolvedParameter<IValidationRule[]> makes the container build every named rule when
            // the validator is resolved, which also builds the resolvers and expression helpers
            // they depend on.
            _container.RegisterType<IDocumentValidator, DocumentValidator>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IValidationRule[]>(), validationPasses )  );
            return _container.Resolve<IDocumentValidator>();

        }, true);

        return _documentValidator.Value;
    }

    private static Lazy<ICompilerService>? _compilerService;
    /// <summary>
    /// Composes the compile path from the cached parser, binder, validator and schema builder, so
    /// these objects are shared with the completion side whenever both are built in one process.
    /// </summary>
    public static ICompilerService GetCompilerService<T>(IRSLogger logger, int indentUnit)
        where T : ISchemaBuilder
    {
        if(_compilerService is not null)
            return _compilerService.Value;

        _compilerService = new Lazy<ICompilerService>(() =>
        {
            // Any of these getters may already have run through another entry point; then their
            // cached objects are reused and the logger and indentUnit given here are not applied
            // to them.
            var tolerantYamlParser = GetTolerantYamlParser( logger, indentUnit );
            var schemaBinder = GetSchemaBinder( logger) ;
            var documentValidator = GetDocumentValidator( logger );
            var schemaBuilder = GetSchemaBuilder<T>( logger );
            
            // The materializer and manifest builder are registered without constructor arguments
            // and come from the container when the compiler service is resolved.
            _container.RegisterType<ISchemaBindingMaterializer, SchemaBindingMaterializer>( new ContainerControlledLifetimeManager() );
            _container.RegisterType<IManifestBuilder, ManifestBuilder>( new ContainerControlledLifetimeManager() );

            // Objects obtained from the getters go in as fixed values while the two new helpers go
            // in as ResolvedParameter, so the compiler shares the getters' singletons.
            _container.RegisterType<ICompilerService, CompilerService>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, tolerantYamlParser, schemaBinder, documentValidator, new ResolvedParameter<ISchemaBindingMaterializer>(), new ResolvedParameter<IManifestBuilder>(), schemaBuilder  )  );
            return _container.Resolve<ICompilerService>();

        }, true);

        return _compilerService.Value;
    }
    
    private static Lazy<ICompletionCoordinator>? _completionCoordinator;
    /// <summary>
    /// Builds the cursor-context pipeline and three named completion providers, then a coordinator
    /// that receives each provider by name.
    /// </summary>
    public static ICompletionCoordinator GetCompletionCoordinator( IRSLogger logger, int indentUnit)
    {
        if(_completionCoordinator is not null)
            return _completionCoordinator.Value;

        _completionCoordinator = new Lazy<ICompletionCoordinator>(() =>
        {
            // The returned parser is discarded; the call only ensures the parser and its
            // classifier are registered and built in the shared container before this graph is
            // registered.
            GetTolerantYamlParser( logger, indentUnit );

            _container.RegisterType<IYamlNodeLocator, YamlNodeLocator>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger ) );
            _container.RegisterType<ICursorSyntaxResolver, CursorSyntaxResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IYamlNodeLocator>() )  );
            _container.RegisterType<ILexicalRegionDetector, LexicalRegionDetector>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<ISemanticRegionResolver, SemanticRegionResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<ISchemaBindingRefiner, SchemaBindingRefiner>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            // indentUnit goes in as a plain value, so if the parser was first built with 2 and
            // this getter first runs with 4, the parser keeps 2 while this resolver gets 4.
            _container.RegisterType<ISemanticCursorContextResolver, SemanticCursorContextResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, indentUnit, new ResolvedParameter<ICursorSyntaxResolver>(), new ResolvedParameter<ILexicalRegionDetector>(), new ResolvedParameter<ISemanticRegionResolver>(), new ResolvedParameter<ISchemaBindingRefiner>() )  );

            _container.RegisterType<IYamlKeyExtractor, YamlKeyExtractor>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger  ) );

            // Repeats the resolver registrations from GetDocumentValidator so the field resolver
            // needed by the key insertion provider exists even when no validator was built.
            _container.RegisterType<IIndicatorDomainResolver, IndicatorDomainResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IIndicatorScopeResolver, IndicatorScopeResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )  );
            _container.RegisterType<IIndicatorFieldResolver, IndicatorFieldResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger , new ResolvedParameter<IIndicatorDomainResolver>(), new ResolvedParameter<IIndicatorScopeResolver>() )  );
            
            // All providers share one interface, so each is registered under its own name and the
            // coordinator asks for them by that exact string; renaming one side without the other
            // makes resolution fail.
            _container.RegisterType<ICompletionProvider, MappingKeyInsertionProvider>( "MappingKeyInsertionProvider", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IYamlKeyExtractor>(), new ResolvedParameter<IIndicatorFieldResolver>() ) );

            _container.RegisterType<IExpressionTokenizer, ExpressionTokenizer>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger )   );
            // Registered here too so the state resolver and next-token provider can be resolved
            // without the validator graph.
            _container.RegisterType<IExpressionOperatorRegistry, ExpressionOperatorRegistry>( new ContainerControlledLifetimeManager() );
            _container.RegisterType<IExpressionStateResolver, ExpressionStateResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionOperatorRegistry>() ) );
            _container.RegisterType<IExpressionIdentifierResolver, ExpressionIdentifierResolver>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IIndicatorDomainResolver>() ) );
            _container.RegisterType<IExpressionNextTokenProvider, ExpressionNextTokenProvider>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionOperatorRegistry>() ) );           
            _container.RegisterType<IExpressionCompletionService, ExpressionCompletionService>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionTokenizer>(), new ResolvedParameter<IExpressionStateResolver>(), new ResolvedParameter<IExpressionNextTokenProvider>() ) );           
            
            _container.RegisterType<ICompletionProvider, ValueCompletionProvider>( "ValueCompletionProvider", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<IExpressionIdentifierResolver>(), new ResolvedParameter<IExpressionCompletionService>() ) );

            _container.RegisterType<ICompletionProvider, SequenceItemCompletionProvider>( "SequenceItemCompletionProvider", new ContainerControlledLifetimeManager(), new InjectionConstructor( logger ) );

            // The providers are passed in this order, key insertion, value, then sequence item,
            // and are matched to the coordinator's constructor parameters by position.
            _container.RegisterType<ICompletionCoordinator, CompletionCoordinator>( new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, new ResolvedParameter<ISemanticCursorContextResolver>(), new ResolvedParameter<ICompletionProvider>( "MappingKeyInsertionProvider" ), new ResolvedParameter<ICompletionProvider>( "ValueCompletionProvider" ), new ResolvedParameter<ICompletionProvider>( "SequenceItemCompletionProvider" )  )  );

            return _container.Resolve<ICompletionCoordinator>();

        }, true);

        return _completionCoordinator.Value;
    }

    
    private static Lazy<ICompletionService>? _completionService;
    /// <summary>
    /// The budgets are fixed by whichever call builds the service first. GetLanguageService passes
    /// null for both, so if it runs first, any budgets given later are ignored.
    /// </summary>
    public static  ICompletionService GetCompletionService<T>(
        IRSLogger logger, 
        int indentUnit, 
        int? completionInitialBudget,
        int? completionIntentBudget
    )
        where T : ISchemaBuilder
    {
        if(_completionService is not null)
            return _completionService.Value;

        _completionService = new Lazy<ICompletionService>(() =>
        {
            // Every dependency comes from the other getters so the completion service shares their
            // cached instances; the schema root provider in turn pulls in the schema builder for
            // T.
            DocumentStore documentStore = GetDocumentStore();
            ITolerantYamlParser tolerantYamlParser = GetTolerantYamlParser( logger, indentUnit );
            ISchemaRootProvider schemaRootProvider = GetSchemaRootProvider<T>( logger );
            ISchemaBinder schemaBinder = GetSchemaBinder( logger );
            ICompletionCoordinator completionCoordinator = GetCompletionCoordinator( logger, indentUnit );

            // The budgets go into the constructor unchanged, so a call from GetLanguageService
            // hands null for both.
            _container.RegisterType<ICompletionService, CompletionService>(  new ContainerControlledLifetimeManager(), new InjectionConstructor( logger, documentStore, schemaRootProvider, tolerantYamlParser, schemaBinder, completionCoordinator, completionInitialBudget, completionIntentBudget )  );
            return _container.Resolve<ICompletionService>();

        }, true);

        return _completionService.Value;
    }
    
    private static Lazy<ILanguageService>? _languageService;
    /// <summary>
    /// Building this first also fixes the completion service with null budgets and builds the
    /// compiler service, both with the same T, logger and indentUnit.
    /// </summary>
    public static ILanguageService GetLanguageService<T>(IRSLogger logger, int indentUnit)
        where T : ISchemaBuilder
    {
        if(_languageService is not null)
            return _languageService.Value;

        _languageService = new Lazy<ILanguageService>(() =>
        {
            // Created with new rather than through the container, so the shared container holds no
            // registration for the exporter.
            ILanguageSchemaExporter schemaExporter = new LanguageSchemaExporter();
            // Completion is built before compilation, so when neither existed the shared parser,
            // binder and schema builder are first created along the completion path.
            var completionService = GetCompletionService<T>( logger, indentUnit, null, null );
            var compilerService = GetCompilerService<T>( logger, indentUnit );

            _container.RegisterType<ILanguageService, LanguageService>( 
                new ContainerControlledLifetimeManager(),
                new InjectionConstructor( 
                    logger,
                    schemaExporter, 
                    completionService,
                    compilerService
                )  
            );

            return _container.Resolve<ILanguageService>();

        }, true);

        return _languageService.Value;
    }
}
