/*
 * Answers completion requests for YAML documents by asking the completion service for items at the
 * cursor, giving each a sort key from its position, and returning them as a complete list. The
 * registration options tie the handler to the yaml language, name space and newline as triggers
 * and turn off item resolve, so each item must be complete when it is returned.
 */
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Lang.Core;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SELDANOR.WhaleRider.Lang.Lsp;

public sealed class CompletionHandler : ICompletionHandler
{
    private readonly IRSLogger _logger;
    private readonly ICompletionService _completionService;

    public CompletionHandler( IRSLogger logger,ICompletionService completionService)
    {
        _logger = logger;
        _completionService = completionService;
    }

    public Task<CompletionList> Handle(CompletionParams request, CancellationToken cancellationToken)
    {
        var uri = request.TextDocument.Uri.ToUri();
        var position = request.Position;

        // The sort text is the zero-padded index, so 7 becomes "0007". This keeps string order
        // equal to the service's order for indices 0 to 9999.
        var items = _completionService.GetCompletions(uri,position)
            .Select((item, i) => LspCompletionItemUtils.WithSortText(item, i.ToString("D4")))
            .ToList();

        if (!items.Any())
        {
            // With no items, the response still holds one placeholder with an empty label and
            // U+FFFF, the highest code unit, as both sort and filter text.
            return Task.FromResult(new CompletionList(new[]
            {
                new CompletionItem
                {
                    Label = "",
                    SortText = "\uFFFF",
                    FilterText = "\uFFFF"
                }
            }, false));
        }

        return Task.FromResult(new CompletionList(items, false));
    }

    public CompletionRegistrationOptions GetRegistrationOptions(CompletionCapability capability,ClientCapabilities clientCapabilities)
    {
        return new CompletionRegistrationOptions

        {
            ResolveProvider = false,             // no completionItem/resolve
            TriggerCharacters = LspTriggers.CompletionTriggers,
            DocumentSelector= new TextDocumentSelector(
                new TextDocumentFilter
                {
                    Language = "yaml"
                })
        }; 
        
    }
}
