/*
 * Handles edits to YAML documents by keeping the latest full text and version in the document
 * store, then running syntax, dependency, validator and dynamic-catalog passes over that text.
 * Registration asks for full sync, so each notification carries the whole document rather than
 * incremental edits. The store is updated before diagnostics are computed and pushed.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models; 
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities;
using SELDANOR.Framework.Common.Types.Interfaces; 
using SELDANOR.WhaleRider.Lang.Core;

namespace SELDANOR.WhaleRider.Lang.Lsp;

//
// TEXT DOCUMENT SYNC — CHANGE → DIAGNOSTICS
//
/// <summary>
/// Refreshes the stored text on each edit and publishes a fresh diagnostics set for the
/// document.
/// </summary>
public sealed class DidChangeHandler : IDidChangeTextDocumentHandler
{
    private readonly IRSLogger _logger;
    private readonly DocumentStore _documents;
    private readonly IDiagnosticsService _diagnostics;
    private readonly ILanguageServerFacade _server;

    public DidChangeHandler(IRSLogger logger, DocumentStore documents,IDiagnosticsService diagnostics,ILanguageServerFacade server)
    {
        _logger = logger;
        _documents = documents; 
        _diagnostics = diagnostics;
        _server = server;
    }

    public async Task<Unit> Handle(DidChangeTextDocumentParams request, CancellationToken cancellationToken)
    {
        var uri = request.TextDocument.Uri;

        // Full sync means one change holding the whole text. A notification with no change returns
        // without touching the store, and more than one change makes SingleOrDefault throw.
        var change = request.ContentChanges.SingleOrDefault();
        if (change == null)
            return Unit.Value;

        // A null text is stored and validated as an empty string, and a missing version is stored
        // as 0.
        var text = change.Text ?? string.Empty;

        // 1. Update document store
        _documents.Set(uri, text, request.TextDocument.Version ?? 0);

        // 2. Run tolerant parsing
        var diags = _diagnostics.GetDiagnostics(uri, text, ValidationPass.Syntax | ValidationPass.Dependency | ValidationPass.Validators
    | ValidationPass.DynamicCatalog);

        // 3. Publish diagnostics
        _server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = uri,
            Diagnostics = new(diags)
        });

        // Publishing the list, even when it is empty, replaces what the client shows for this URI,
        // so fixed problems clear.
        return Unit.Value;
    }

    public TextDocumentChangeRegistrationOptions GetRegistrationOptions(TextSynchronizationCapability capability,ClientCapabilities clientCapabilities)
    {
        return new TextDocumentChangeRegistrationOptions
        {
            DocumentSelector = new TextDocumentSelector(
                new TextDocumentFilter { Language = "yaml" }),
            SyncKind = TextDocumentSyncKind.Full
        };
    }
}
