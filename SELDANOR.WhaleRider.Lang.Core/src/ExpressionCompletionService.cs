/*
 * Produces expression completion suggestions for a cursor position through a fixed pipeline. It
 * tokenizes the expression text, resolves the parse state at the cursor, works out the partly
 * typed word before the cursor, and then asks the next-token provider for candidates using the
 * state, context, prefix and tokens. The expression context is required; without it an empty
 * result is returned before any tokenizing. The injected tokenizer, state resolver and provider
 * hold the language knowledge, and this class only orders the calls, derives the prefix and logs
 * each step at debug level.
 */
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class ExpressionCompletionService
        : IExpressionCompletionService
    {
        private readonly IRSLogger _logger;
        private readonly IExpressionTokenizer _tokenizer;
        private readonly IExpressionStateResolver _stateResolver;
        private readonly IExpressionNextTokenProvider _nextTokenProvider;

        /// <summary>
        /// The tokenizer, resolver and provider are checked for null here; the logger is stored as
        /// given.
        /// </summary>
        public ExpressionCompletionService(
            IRSLogger logger,
            IExpressionTokenizer tokenizer,
            IExpressionStateResolver stateResolver,
            IExpressionNextTokenProvider nextTokenProvider)
        {
            _logger = logger;
            _tokenizer = tokenizer ?? throw new ArgumentNullException(nameof(tokenizer));
            _stateResolver = stateResolver ?? throw new ArgumentNullException(nameof(stateResolver));
            _nextTokenProvider = nextTokenProvider ?? throw new ArgumentNullException(nameof(nextTokenProvider));
        }

        public ExpressionNextTokenResult GetCompletions(
            ExpressionNextTokenRequest request)
        {
            // Logs before the null check, using request?. so that a null request is still logged
            // before ThrowIfNull rejects it.
            _logger.Log(
                RSLogLevel.DEBUG,
                $"ExpressionCompletionService.GetCompletions START | CursorIndex={request?.CursorIndex}");

            ArgumentNullException.ThrowIfNull(request);

            var context = request.ExpressionContext;

            if (context == null)
            {
                _logger.Log(
                    RSLogLevel.WARN,
                    "ExpressionContext is NULL. Expression completion skipped.");

                // Context is mandatory. Without it we cannot resolve identifiers.
                return new ExpressionNextTokenResult();
            }

            // A null expression text is treated as empty, so the tokenizer and the backward scan
            // below always get a string.
            var text = request.ExpressionText ?? string.Empty;

            _logger.Log(
                RSLogLevel.DEBUG,
                $"Tokenizing expression | TextLength={text.Length}");

            var tokens = _tokenizer.Tokenize(
                text,
                request.CursorIndex);

            _logger.Log(
                RSLogLevel.DEBUG,
                $"Tokenization complete | TokenCount={tokens?.Count ?? 0}");

            var state = _stateResolver.Resolve(
                tokens,
                context,
                request.CursorIndex);

            _logger.Log(
                RSLogLevel.DEBUG,
                $"Expression state resolved | ValueState={state.ValueState}");

            // Capture the word preceding the cursor so the provider can filter by prefix.
            // Use the token under the cursor if available (most accurate).
            var prefix = string.Empty;
            bool isTypingIdentifier = false;
            // Token ranges are inclusive at both ends, so a cursor just after a token still counts
            // as inside it; when two tokens meet at the cursor, LastOrDefault picks the later one.
            var tokenAtCursor =
                tokens?.LastOrDefault(t =>
                    t.StartIndex <= request.CursorIndex &&
                    request.CursorIndex <= t.EndIndex);

            // Identify if we are typing an identifier
            if (tokenAtCursor != null && tokenAtCursor.Kind == ExpressionTokenKind.IDENTIFIER)
            {
                // The offset is clamped to 0..token length. For example, token "EMA" starting at 4
                // with the cursor at 6 gives offset 2 and prefix "EM".
                var offset = Math.Min(
                    tokenAtCursor.Text.Length,
                    Math.Max(0, request.CursorIndex - tokenAtCursor.StartIndex));

                // A cursor on the token's first character gives offset 0, so nothing counts as
                // typed yet.
                if (offset > 0 && offset <= tokenAtCursor.Text.Length)
                {
                    prefix = tokenAtCursor.Text.Substring(0, offset);
                    isTypingIdentifier = true;
                }
            }
            else
            {
                // No identifier token at the cursor: scan letters backwards from the cursor.
                int wordStart = request.CursorIndex - 1;
                while (wordStart >= 0 && char.IsLetter(text[wordStart])) wordStart--;

                // This branch also runs when the token at the cursor is not an identifier. The
                // scan accepts only letters, so digits, underscores and dots end the word. For
                // example, "A > CL" with the cursor at 6 stops at the space at index 3, which
                // gives length 2 and prefix "CL".
                int wordLen = request.CursorIndex - (wordStart + 1);
                if (wordLen > 0)
                {
                    prefix = text.Substring(wordStart + 1, wordLen);
                    isTypingIdentifier = true;
                }
            }

            _logger.Log(
                RSLogLevel.DEBUG,
                $"Prefix resolved | Prefix='{prefix}' IsTypingIdentifier={isTypingIdentifier}");

            // The provider gets the computed prefix and flag together with the raw token list,
            // unchanged.
            var result = _nextTokenProvider.GetNext(
                state,
                context,
                prefix,
                isTypingIdentifier,
                tokens);

            _logger.Log(
                RSLogLevel.DEBUG,
                $"Expression completion produced | " +
                $"Identifiers={result.Identifiers?.Count ?? 0} | " +
                $"Operators={result.Operators?.Count ?? 0} | " +
                $"StructuralTokens={result.StructuralTokens?.Count ?? 0}");

            _logger.Log(
                RSLogLevel.DEBUG,
                "ExpressionCompletionService.GetCompletions END");

            return result;
        }
    }
}
