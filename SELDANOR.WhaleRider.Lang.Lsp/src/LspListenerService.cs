/*
 * Builds the language server's listener through the Unity container. LspListenerService.Create
 * returns an LspListenerRegistration named after the transport. Its Register reads the Lsp
 * configuration section, builds one runtime from it and registers a websocket or stdio listener
 * under the registration name as a single container-held instance. It then resolves that listener.
 * On the websocket path a named health check is registered first, and the listener receives it
 * through the container.
 */
using Microsoft.Extensions.Configuration;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Listener.Interface;
using SELDANOR.Framework.Service.Interface;
using SELDANOR.Framework.Service.Utils.DI;
using SELDANOR.Framework.Service.Utils.Service;
using SELDANOR.WhaleRider.Lang.Core;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// The language server as a listener service; the service type name is the transport.
/// </summary>
public sealed class LspListenerService : ListenerServiceBase
{
    public LspListenerService(IUnityContainer container, IConfiguration configuration, IRSLogger logger, string transport, params string[] parameters)
        : base(container, configuration, logger, transport, parameters)
    {
    }

    /// <summary>
    /// serviceTypeName becomes the registration name, which is what picks the transport in
    /// Register; the logger and configuration are the ones this service holds.
    /// </summary>
    public override IDependencyRegistration<IListener> Create(IUnityContainer container, string serviceTypeName)
        => new LspListenerRegistration(serviceTypeName, _logger, container, _configuration);
}

/// <summary>
/// Registers the listener of the transport named by the registration name over the shared LSP
/// runtime: "websocket" gives LspWebSocketListener with a health check, anything else stdio.
/// </summary>
public sealed class LspListenerRegistration : DependencyRegistrationBase<IListener>
{
    public const string WebSocketTransport = "websocket";
    /// <summary>
    /// The health check is registered and resolved under this name, so both calls below must use
    /// the same string.
    /// </summary>
    private const string HealthCheckRegName = "lspHealthCheck";

    public LspListenerRegistration(string transport, IRSLogger logger, IUnityContainer container, IConfiguration config)
        : base(transport, logger, container, config)
    {
    }

    public override IListener Register()
    {
        // Every setting below comes from this section; a missing section reads as empty values
        // rather than throwing.
        var lsp = _config.GetSection("Lsp");
        // A missing IndentUnit reads as 0 because GetValue<int> returns default, while the two
        // budgets are nullable, so a missing key passes null.
        ILspRuntime runtime = LspServices.GetLspRuntime<WhaleRiderSchemaBuilder>(_logger,
                                                                                lsp.GetValue<int>("IndentUnit"),
                                                                                lsp.GetValue<int?>("CompletionInitialBudget"),
                                                                                lsp.GetValue<int?>("CompletionIntentBudget"));

        // The comparison ignores case, so "WebSocket" also picks this branch; any other name, null
        // included, falls through to stdio.
        if (string.Equals(_registrationName, WebSocketTransport, StringComparison.OrdinalIgnoreCase))
        {
            // This must be registered before the Resolve at the end, because the listener's
            // ResolvedParameter looks the health check up by HealthCheckRegName at that point.
            _container.RegisterHealthCheckService(HealthCheckRegName, _logger, lsp["HealthCheckEndpoint"]);
            // A missing Port reads as 0 and a missing Path as null. The container-controlled
            // lifetime makes every resolve under this name return the same instance.
            _container.RegisterType<IListener, LspWebSocketListener>(_registrationName,
                                                                    new ContainerControlledLifetimeManager(),
                                                                    new InjectionConstructor(_logger, new ResolvedParameter<IHealthCheckService>(HealthCheckRegName), runtime, lsp.GetValue<int>("Port"), lsp["Path"]));
        }
        else
        {
            // The stdio listener takes only the logger and runtime, and no health check is
            // registered on this path.
            _container.RegisterType<IListener, LspStdioListener>(_registrationName,
                                                                new ContainerControlledLifetimeManager(),
                                                                new InjectionConstructor(_logger, runtime));
        }

        // Resolves by the same registration name that either RegisterType branch used, so the
        // branch taken decides the listener's type.
        return _container.Resolve<IListener>(_registrationName);
    }
}
