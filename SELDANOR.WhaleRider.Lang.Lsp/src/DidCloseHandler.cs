/*
 * Reacts to a client closing a document by dropping that document's stored text from the shared
 * document store. It then publishes an empty diagnostics list for the same URI, which replaces
 * whatever problems the client was still showing for it.
 */
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// Handles file closes: removes saved text for this file and clears its diagnostics,
/// because the working copy is gone.
/// </summary>
public sealed class DidCloseHandler : IDidCloseTextDocumentHandler
{
    private readonly IRSLogger _logger;
    private readonly DocumentStore _documents;
    private readonly ILanguageServerFacade _server;

    public DidCloseHandler(
        IRSLogger logger,
        DocumentStore documents,
        ILanguageServerFacade server)
    {
        _logger = logger;
        _documents = documents;
        _server = server;
    }

    public Task<Unit> Handle(DidCloseTextDocumentParams request, CancellationToken cancellationToken)
    {
        // The store's Remove is given a System.Uri, so the protocol's DocumentUri is converted
        // first. The diagnostics publish below still uses the original protocol value.
        Uri uri = request.TextDocument.Uri.ToUri();
        _documents.Remove(uri);

        // Publishing an empty container, rather than publishing nothing, is what clears the
        // client's markers; without it, problems from the last validation stay visible after
        // close.
        _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = request.TextDocument.Uri,
            Diagnostics = new Container<Diagnostic>()
        });

        // Nothing here is awaited, so an already completed task carrying MediatR's Unit is
        // returned.
        return Task.FromResult(Unit.Value);
    }

    public TextDocumentCloseRegistrationOptions GetRegistrationOptions(
        TextSynchronizationCapability capability,
        ClientCapabilities clientCapabilities)
        => new()
        {
            DocumentSelector = new TextDocumentSelector(new TextDocumentFilter
            {
                Language = "yaml"
            })
        };
}
