using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using OmniSharp.Extensions.LanguageServer.Server;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// Builds one OmniSharp language server per channel and keeps it running until the client
/// disconnects or the token is cancelled, then disposes it.
/// </summary>
public sealed class LspRuntime : ILspRuntime
{
    private readonly IRSLogger _logger;
    private readonly ICompletionService _completionService;
    private readonly IDiagnosticsService _diagnosticsService;
    private readonly DocumentStore _documentStore;

    public LspRuntime(IRSLogger logger, ICompletionService completionService, IDiagnosticsService diagnosticsService, DocumentStore documentStore )
    {
        _logger = logger;
        _completionService = completionService;
        _diagnosticsService = diagnosticsService;
        _documentStore = documentStore;
    }

    /// <summary>
    /// Completes only after the server exits, so callers hold the connection open for as long as
    /// this task runs.
    /// </summary>
    public async Task RunAsync(ILspChannel channel, CancellationToken cancellationToken)
    {
        if (channel == null)
            throw new ArgumentNullException(nameof(channel));

        using var server = await LanguageServer.From(options =>
        {
            options
                .WithInput(channel.Input)
                .WithOutput(channel.Output)
                .WithServices(services =>
                {
                    // inject logger + services
                    services.AddSingleton(_logger);
                    services.AddSingleton(_completionService);
                    services.AddSingleton(_diagnosticsService);
                    services.AddSingleton(_documentStore);
                })
                .WithHandler<CompletionHandler>()
                .WithHandler<DidOpenHandler>()
                .WithHandler<DidChangeHandler>()
                .WithHandler<DidCloseHandler>();


        }, cancellationToken);
        _logger.Log(RSLogLevel.Info, $"LSP SERVER CREATED");

        // Waits for the client's shutdown and exit handshake or for the token to be cancelled;
        // returning earlier would end the session.
        await server.WaitForExit.WaitAsync(cancellationToken);
    }


}
