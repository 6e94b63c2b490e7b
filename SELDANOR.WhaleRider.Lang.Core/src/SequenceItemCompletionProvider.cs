using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Types.Utils;
using System.Diagnostics;

namespace SELDANOR.WhaleRider.Lang.Core
{
	/// <summary>
	/// Provides sequence item scaffold completions for schema-owned indexed child nodes.
	/// </summary>
	public sealed class SequenceItemCompletionProvider : ICompletionProvider
	{
		private readonly IRSLogger _logger;

		public SequenceItemCompletionProvider(IRSLogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Emits sequence item dash scaffold completions when the cursor is inside a sequence item region.
		/// </summary>
		public IEnumerable<CompletionItem> Provide(CompletionRequestContext context)
		{
			// Every other semantic region gets no items, so this provider stays silent outside
			// list items.
			if (context.SemanticRegion != SemanticRegion.SEQUENCE_ITEM)
			{
				return Array.Empty<CompletionItem>();
			}

			_logger.Log(RSLogLevel.Trace, "SequenceItemCompletionProvider | Providing dash scaffold");

			var itemSchema = context.Binding?.SchemaNode?.ItemSchema;
			var insertText = $"{YamlTokens.Dash} $1";

			// A mapping item needs its keys on the next line, indented two spaces under the dash;
			// scalar items keep the placeholder on the dash line.
			if (itemSchema?.StructureKind == SELDANOR.WhaleRider.Types.Schema.SchemaStructureKind.MAPPING)
			{
				insertText = $"{YamlTokens.Dash}{YamlTokens.NewLine}  $1";
			}

			return
			[
				new CompletionItem
				{
					Label = YamlTokens.Dash.ToString(),
					Kind = CompletionItemKind.Snippet,
					InsertText = insertText,
					InsertTextFormat = InsertTextFormat.Snippet,
					Command = new Command
					{
						Name = "editor.action.triggerSuggest",
						Title = "Trigger Suggest"
					}
				}
			];
		}
	}
}
