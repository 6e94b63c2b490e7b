/*
 * Builds LSP completion items for the value of the schema node bound at the cursor, taking one
 * branch by the node's ValueKind. Expression values go to the shared expression completion service
 * and its mapper. Identifiers come from the identifier resolver, enum values from the schema's
 * enum definition, and booleans are the fixed words true and false. The scalar branches take the
 * partly typed word before the cursor, keep candidates that start with it ignoring case, and drop
 * values already used by sibling items of the enclosing scalar sequence. Each item is a TextEdit
 * over the owner's value range when there is one, otherwise plain insert text.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Diagnostics;
using System.Linq;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace SELDANOR.WhaleRider.Lang.Core
{
	/// <summary>
	/// Provides schema-driven value completions for expression, enum, and boolean nodes.
	/// </summary>
	public sealed class ValueCompletionProvider : ICompletionProvider
	{
		private readonly IRSLogger _logger;
		/// <summary>
		/// The resolver serves two branches: the EXPRESSION branch turns its results into a
		/// name-keyed dictionary, and the IDENTIFIER branch lists them directly.
		/// </summary>
		private readonly IExpressionIdentifierResolver _identifierResolver;
		private readonly IExpressionCompletionService _expressionCompletionService;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValueCompletionProvider"/> class.
		/// </summary>
		/// <param name="logger">Injected framework logger.</param>
		/// <param name="identifierResolver">Expression identifier resolver.</param>
		/// <param name="expressionCompletionService">Shared expression completion service.</param>
		public ValueCompletionProvider(
			IRSLogger logger,
			IExpressionIdentifierResolver identifierResolver,
			IExpressionCompletionService expressionCompletionService)
		{
			_logger = logger;
			_identifierResolver = identifierResolver;
			_expressionCompletionService = expressionCompletionService;
		}

		/// <summary>
		/// Emits value completions for the active schema node.
		/// </summary>
		/// <param name="context">Shared completion request context.</param>
		/// <returns>Zero or more LSP completion items.</returns>
		public IEnumerable<CompletionItem> Provide(CompletionRequestContext context)
		{
			// Provide is an iterator, so this logging and all later work only run when the caller
			// enumerates the result.
			var schemaNode = context.Binding?.SchemaNode;
			_logger.Log(RSLogLevel.Trace, $"[ValueCompletionProvider] START | SchemaNode={schemaNode?.Name ?? "<null>"}");

			if (schemaNode == null)
			{
				yield break;
			}

			var ownerNode = context.SemanticOwnerNode;
			// The replace range comes from the semantic owner node, but the typed prefix is later
			// read from CurrentNode; an item replaces the owner's whole value, not just the
			// prefix.
			Range? valueReplaceRange = ownerNode?.GetValueRange();
			HashSet<string>? alreadyUsedSiblingScalars = null;

			// A DASH owner reaches the candidate sequence one level up; any other owner reaches it
			// two levels up, through its parent.
			YamlNode? scalarSequenceNode = ownerNode?.Variant == YamlNodeVariant.DASH
				? ownerNode
				: ownerNode?.Parent;
			scalarSequenceNode = scalarSequenceNode?.Parent;

			if (scalarSequenceNode != null &&
				scalarSequenceNode.TryGetScalarSequenceItems(out var scalarSequenceItems))
			{
				// Items without a scalar value map to null and are dropped along with blank ones;
				// the set is ordinal, so a used "Foo" does not hide "foo".
				alreadyUsedSiblingScalars = scalarSequenceItems
					.Select(item => YamlNodeSemantics.TryGetScalarValue(item, out var value) ? value : null!)
					.Where(v => !string.IsNullOrWhiteSpace(v))
					.ToHashSet(StringComparer.Ordinal);
			}

			if (schemaNode.ValueKind == SchemaValueKind.EXPRESSION)
			{
				var expressionText = ownerNode != null
					? ownerNode.GetRawValueTextAfterColon()
					: string.Empty;

				// CursorIndex is the text length, so expression completion assumes the cursor is
				// at the end of the raw value text, wherever the editor cursor is. ToDictionary
				// throws if the resolver returns two identifiers with the same name.
				var request = new ExpressionNextTokenRequest
				{
					ExpressionText = expressionText,
					CursorIndex = expressionText.Length,
					CompletionRequestContext = context,
					ExpressionContext = new ExpressionCompletionContext
					{
						PermittedOperatorGroups = GetAllowedOperatorGroups(schemaNode),
						Identifiers = _identifierResolver
							.Resolve(context.Binding!, ownerNode!)
							.ToDictionary(x => x.Name, x => x)
					}
				};

				// Expression items skip both the sibling filter and valueReplaceRange; how they
				// edit the document is left to the mapper.
				foreach (var item in ExpressionCompletionMapper.Map(_expressionCompletionService.GetCompletions(request)))
				{
					yield return item;
				}

				yield break;
			}

			if (schemaNode.ValueKind == SchemaValueKind.IDENTIFIER)
			{
				var typedPrefix = string.Empty;

				if (context.CurrentNode != null)
				{
					YamlNodeSemantics.TryGetScalarValue(context.CurrentNode, out var rawScalarText);
					var rawReplaceRange = YamlNodeSemantics.GetValueRange(context.CurrentNode);

					typedPrefix = ResolveTypedScalarPrefix(
						rawScalarText,
						context.Cursor,
						rawReplaceRange);
				}

				var identifiers = _identifierResolver.Resolve(context.Binding!, ownerNode!);

				// Candidates are listed in ordinal name order, so upper-case names sort before
				// lower-case ones.
				foreach (var identifier in identifiers.OrderBy(x => x.Name, StringComparer.Ordinal))
				{
					if (!IsScalarMatch(identifier.Name, typedPrefix))
					{
						continue;
					}

					if (alreadyUsedSiblingScalars != null &&
						alreadyUsedSiblingScalars.Contains(identifier.Name))
					{
						continue;
					}

					yield return CreateScalarReplaceItem(
						label: identifier.Name,
						kind: CompletionItemKind.Reference,
						detail: identifier.Description,
						newText: identifier.Name,
						replaceRange: valueReplaceRange);
				}

				yield break;
			}

			if (schemaNode.ValueKind == SchemaValueKind.ENUM &&
				schemaNode.EnumDefinition?.Values != null)
			{
				var typedPrefix = string.Empty;

				if (context.CurrentNode != null)
				{
					YamlNodeSemantics.TryGetScalarValue(context.CurrentNode, out var rawScalarText);
					var rawReplaceRange = YamlNodeSemantics.GetValueRange(context.CurrentNode);

					typedPrefix = ResolveTypedScalarPrefix(
						rawScalarText,
						context.Cursor,
						rawReplaceRange);
				}

				// Lower Precedence values come first, and ties are broken by ordinal name.
				var enumValues = schemaNode.EnumDefinition.Values
					.OrderBy(v => v.Precedence)
					.ThenBy(v => v.Name, StringComparer.Ordinal);

				foreach (var value in enumValues)
				{
					if (!IsScalarMatch(value.Name, typedPrefix))
					{
						continue;
					}

					if (alreadyUsedSiblingScalars != null &&
						alreadyUsedSiblingScalars.Contains(value.Name))
					{
						continue;
					}

					yield return CreateScalarReplaceItem(
						label: value.Name,
						kind: CompletionItemKind.Value,
						detail: value.Description,
						newText: value.Name,
						replaceRange: valueReplaceRange);
				}

				yield break;
			}

			if (schemaNode.ValueKind == SchemaValueKind.BOOLEAN)
			{
				var typedPrefix = string.Empty;

				if (context.CurrentNode != null)
				{
					YamlNodeSemantics.TryGetScalarValue(context.CurrentNode, out var rawScalarText);
					var rawReplaceRange = YamlNodeSemantics.GetValueRange(context.CurrentNode);

					typedPrefix = ResolveTypedScalarPrefix(
						rawScalarText,
						context.Cursor,
						rawReplaceRange);
				}

				// Matching ignores case, so a typed "T" offers only true; an empty prefix offers
				// both words.
				if (IsScalarMatch("true", typedPrefix))
				{
					yield return CreateScalarReplaceItem(
						label: "true",
						kind: CompletionItemKind.Keyword,
						detail: null,
						newText: "true",
						replaceRange: valueReplaceRange);
				}

				if (IsScalarMatch("false", typedPrefix))
				{
					yield return CreateScalarReplaceItem(
						label: "false",
						kind: CompletionItemKind.Keyword,
						detail: null,
						newText: "false",
						replaceRange: valueReplaceRange);
				}
			}
		}

		/// <summary>
		/// Returns empty when there is no value text or range, when the cursor is on another line,
		/// or when it sits at or before the start of the value; otherwise it returns the run of
		/// letters, digits and underscores just before the cursor.
		/// </summary>
		private static string ResolveTypedScalarPrefix(
			string? valueText,
			Position cursor,
			Range? valueRange)
		{
			if (valueText == null || valueRange == null)
			{
				return string.Empty;
			}

			// The typed completion token must come from the cursor and rendered scalar only.
			// Grammar-owned replace ranges must never feed returned completion payloads.
			if (cursor.Line != valueRange.Start.Line)
			{
				return string.Empty;
			}

			// Example: value "foo.ba" starting at column 10 with the cursor at column 16 gives
			// offset 6; the backward walk stops at the dot and returns "ba".
			var cursorOffsetWithinValue = cursor.Character - valueRange.Start.Character;

			if (cursorOffsetWithinValue <= 0)
			{
				return string.Empty;
			}

			// A cursor past the value's end, such as column 20 in the example above, is clamped to
			// the last character, which still gives "ba".
			if (cursorOffsetWithinValue > valueText.Length)
			{
				cursorOffsetWithinValue = valueText.Length;
			}

			var valuePrefixBeforeCursor = valueText[..cursorOffsetWithinValue];
			var tokenStart = valuePrefixBeforeCursor.Length;

			while (tokenStart > 0 && IsIdentifierChar(valuePrefixBeforeCursor[tokenStart - 1]))
			{
				tokenStart--;
			}

			return valuePrefixBeforeCursor[tokenStart..];
		}

		private static bool IsIdentifierChar(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// An empty prefix matches every candidate; otherwise "FI" matches "filter" because the
		/// comparison is ordinal and ignores case.
		/// </summary>
		private static bool IsScalarMatch(string candidate, string prefix)
		{
			if (string.IsNullOrEmpty(prefix))
			{
				return true;
			}

			return candidate.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// With a range, the client replaces the whole current value with newText; without one, the
		/// item carries plain insert text and leaves placement to the client.
		/// </summary>
		private static CompletionItem CreateScalarReplaceItem(
			string label,
			CompletionItemKind kind,
			string? detail,
			string newText,
			Range? replaceRange)
		{
			if (replaceRange != null)
			{
				return new CompletionItem
				{
					Label = label,
					Kind = kind,
					Detail = detail,
					TextEdit = new TextEdit
					{
						NewText = newText,
						Range = replaceRange
					}
				};
			}

			return new CompletionItem
			{
				Label = label,
				Kind = kind,
				Detail = detail,
				InsertText = newText,
				InsertTextFormat = InsertTextFormat.PlainText
			};
		}

		/// <summary>
		/// Matches the exact, case-sensitive schema node name: FILTER and IS allow all five groups,
		/// IF allows logical operators and parentheses, MEASUREMENT allows arithmetic and
		/// parentheses, and any other name allows none.
		/// </summary>
		private static ExpressionOperatorGroup GetAllowedOperatorGroups(SchemaNode schemaNode)
		{
			if (schemaNode == null)
			{
				return ExpressionOperatorGroup.NONE;
			}

			return schemaNode.Name switch
			{
				"FILTER" =>
					ExpressionOperatorGroup.ARITHMETIC |
					ExpressionOperatorGroup.RELATIONAL |
					ExpressionOperatorGroup.EQUALITY |
					ExpressionOperatorGroup.LOGICAL |
					ExpressionOperatorGroup.PARENTHESIS,

				"IS" =>
					ExpressionOperatorGroup.ARITHMETIC |
					ExpressionOperatorGroup.RELATIONAL |
					ExpressionOperatorGroup.EQUALITY |
					ExpressionOperatorGroup.LOGICAL |
					ExpressionOperatorGroup.PARENTHESIS,

				"IF" =>
					ExpressionOperatorGroup.LOGICAL |
					ExpressionOperatorGroup.PARENTHESIS,

				"MEASUREMENT" =>
					ExpressionOperatorGroup.ARITHMETIC |
					ExpressionOperatorGroup.PARENTHESIS,

				_ =>
					ExpressionOperatorGroup.NONE
			};
		}
	}
}
