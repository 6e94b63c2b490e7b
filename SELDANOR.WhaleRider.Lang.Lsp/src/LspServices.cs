/*
 * Hands out one lazily built LSP runtime and one diagnostics service per process. Each is
 * assembled from Lang.Core services and registered in a shared Unity container with a
 * container-controlled lifetime. GetLspRuntime obtains its diagnostics service through
 * GetDiagnosticsService and adds the document store and completion service. Once a Lazy is stored,
 * later calls return its value and ignore their own arguments, including a different T.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using SELDANOR.WhaleRider.Lang.Core;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Service.Utils.Utils;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// Implemented by LspRuntime, which GetLspRuntime registers and resolves.
/// </summary>
public interface ILspRuntime
{
    Task RunAsync(ILspChannel channel, CancellationToken cancellationToken);
}

public static class LspServices
{
    private static readonly IUnityContainer _container = LazyContainer.Container;
    private static Lazy<IDiagnosticsService>? _diagnosticsService;
    private static Lazy<ILspRuntime>? _lspRuntime;

    public static ILspRuntime GetLspRuntime<T>(
        IRSLogger logger,
        int indentUnit,
        int? completionInitialBudget,
        int? completionIntentBudget)
        where T : ISchemaBuilder
    {
        if (_lspRuntime != null)
        {
            return _lspRuntime.Value;
        }

        // ExecutionAndPublication runs this factory at most once for this Lazy and gives every
        // reader of it the same runtime.
        _lspRuntime = new Lazy<ILspRuntime>(() =>
        {
            DocumentStore documents = LangCoreServices.GetDocumentStore();
            // This reuses the cached diagnostics service, so if GetDiagnosticsService was called
            // first, the runtime gets the service built with that earlier call's logger and indent
            // unit.
            IDiagnosticsService diagnostics = LspServices.GetDiagnosticsService<T>(logger, indentUnit);
            ICompletionService completionService = LangCoreServices.GetCompletionService<T>(logger, indentUnit, completionInitialBudget, completionIntentBudget);

            // InjectionConstructor passes exactly these objects, in this order, so LspRuntime must
            // have a constructor with a matching parameter list or resolution fails.
            _container.RegisterType<ILspRuntime, LspRuntime>(new ContainerControlledLifetimeManager(),
                new InjectionConstructor(
                    logger,
                    completionService,
                    diagnostics,
                    documents));

            // With ContainerControlledLifetimeManager, the container keeps this resolved instance
            // and returns it on later resolves of ILspRuntime.
            return _container.Resolve<ILspRuntime>();
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        return _lspRuntime.Value;
    }

    public static IDiagnosticsService GetDiagnosticsService<T>(
        IRSLogger logger,
        int indentUnit)
        where T : ISchemaBuilder
    {
        if (_diagnosticsService != null)
        {
            return _diagnosticsService.Value;
        }

        _diagnosticsService = new Lazy<IDiagnosticsService>(() =>
        {
            ITolerantYamlParser parser = LangCoreServices.GetTolerantYamlParser(logger, indentUnit);
            ISchemaBinder schemaBinder = LangCoreServices.GetSchemaBinder(logger);
            IDocumentValidator validator = LangCoreServices.GetDocumentValidator(logger);
            ISchemaRootProvider schemaRootProvider = LangCoreServices.GetSchemaRootProvider<T>(logger);

            // The four Lang.Core collaborators built above are passed in this order to a
            // DiagnosticsService constructor, which must match it.
            _container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager(), new InjectionConstructor(
                logger,
                parser,
                schemaBinder,
                validator,
                schemaRootProvider));

            return _container.Resolve<IDiagnosticsService>();
        }, System.Threading.LazyThreadSafetyMode.ExecutionAndPublication);

        return _diagnosticsService.Value;
    }
}
