/*
 * Reacts to a client opening a document by recording its text and version in the shared document
 * store. It then runs a full validation of that same text through the diagnostics service and
 * publishes the result for the document's URI. The store is written before validation, and
 * publishing happens last.
 */
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core;

namespace SELDANOR.WhaleRider.Lang.Lsp;

/// <summary>
/// Handles file opens: stores the received text and publishes its diagnostics.
/// </summary>
public sealed class DidOpenHandler : IDidOpenTextDocumentHandler
{
    private readonly IRSLogger _logger;
    private readonly DocumentStore _documents;
    private readonly IDiagnosticsService _diagnostics;
    private readonly ILanguageServerFacade _server;

    public DidOpenHandler(
        IRSLogger logger, 
        DocumentStore documents, 
        IDiagnosticsService diagnostics,
        ILanguageServerFacade server)
    {
        _logger = logger;
        _documents = documents;
        _diagnostics = diagnostics;
        _server = server;
    }

    public Task<Unit> Handle(DidOpenTextDocumentParams request, CancellationToken cancellationToken)
    {
        DocumentUri uri = request.TextDocument.Uri;
        // A document sent without text is treated as empty, so the diagnostics service always
        // receives a non-null string.
        string text = request.TextDocument.Text ?? string.Empty;
        // A missing version is stored as 0.
        int version = request.TextDocument.Version ?? 0;

        _documents.Set(uri, text, version);
        // ValidationPass.Full is requested on open; whatever list comes back, including an empty
        // one, becomes the complete diagnostics set for this URI.
        IReadOnlyList<Diagnostic> diagnostics = _diagnostics.GetDiagnostics(uri, text, ValidationPass.Full);
        
        // Each publish replaces the client's previous diagnostics for the URI rather than adding
        // to them.
        _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = uri,
            Diagnostics = new Container<Diagnostic>(diagnostics)
        });

        return Task.FromResult(Unit.Value);
    }

    /// <summary>
    /// Only documents the client reports with language id yaml are routed to this handler; others
    /// are never stored or validated by it.
    /// </summary>
    public TextDocumentOpenRegistrationOptions GetRegistrationOptions(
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
