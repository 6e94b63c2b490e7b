/*
 * Splits an expression string into a flat list of tokens in one left-to-right pass. Each token has
 * a kind, its exact source text and a half-open [StartIndex, EndIndex) range into the input.
 * Tokenize tests character classes in a fixed order: whitespace, parentheses, dot, quotes,
 * comparison and arithmetic operators, digits, then identifier starts; the first match decides the
 * token. The static helpers move the shared index forward by ref for multi-character tokens. Bad
 * input throws nothing: unknown characters are dropped and unterminated strings still become
 * tokens.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Diagnostics;

namespace SELDANOR.WhaleRider.Lang.Core
{
	public sealed class ExpressionTokenizer : IExpressionTokenizer
	{
		private readonly IRSLogger _logger;

		/// <summary>
		/// Ordinal comparison means only the upper-case words become VALUE_OPERATOR tokens; "and"
		/// or "Or" stay IDENTIFIER tokens.
		/// </summary>
		private static readonly HashSet<string> KeywordOperators = new(StringComparer.Ordinal)
		{
			"AND",
			"OR"
		};

		public ExpressionTokenizer(IRSLogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Returns an empty list for null or empty text. The cursorIndex parameter only appears in
		/// the trace log, so the whole text is tokenized no matter where the cursor is. In each
		/// iteration, every branch either consumes at least one character or ends with continue
		/// after a helper has done so, so the loop always ends.
		/// </summary>
		public IReadOnlyList<ExpressionToken> Tokenize(string text, int cursorIndex)
		{
			_logger.Log(RSLogLevel.Trace,
				$"[Tokenizer] START | Length={text?.Length ?? 0} CursorIndex={cursorIndex} Text='{text}'");

			var tokens = new List<ExpressionToken>();

			if (string.IsNullOrEmpty(text))
			{
				_logger.Log(RSLogLevel.Trace,
					"[Tokenizer] Empty expression text. No tokens produced.");
				return tokens;
			}

			var index = 0;

			while (index < text.Length)
			{
				var current = text[index];

				_logger.Log(RSLogLevel.Trace,
					$"[Tokenizer] Scan | Index={index} Char='{current}'");

				if (char.IsWhiteSpace(current))
				{
					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Whitespace skipped @ {index}");

					index++;
					continue;
				}

				if (current == '(' || current == ')')
				{
					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.STRUCTURAL,
						Text = current.ToString(),
						StartIndex = index,
						EndIndex = index + 1
					});

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Structural token | '{current}' @ [{index},{index + 1})");

					index++;
					continue;
				}

				// This check comes before the digit branch, so ".5" gives a DOT token and then the
				// numeric "5", while "1.5" stays one numeric token because the digit loop consumes
				// its dot.
				if (current == '.')
				{
					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.DOT,
						Text = current.ToString(),
						StartIndex = index,
						EndIndex = index + 1
					});

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Dot token | '.' @ [{index},{index + 1})");

					index++;
					continue;
				}

				// Only the same quote character closes the literal, so "it's" in double quotes is
				// one token; the token text keeps both quotes and any backslashes as written.
				if (current == '\'' || current == '"')
				{
					var start = index;
					var quote = current;

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] String literal start | Quote='{quote}' @ {start}");

					index++;

					var terminated = false;

					while (index < text.Length)
					{
						var c = text[index];

						// A backslash skips the next character, so \' does not close a
						// single-quoted literal; a trailing backslash consumes only itself,
						// keeping index at most text.Length.
						if (c == '\\')
						{
							if (index + 1 < text.Length)
							{
								index += 2;
							}
							else
							{
								index++;
							}

							continue;
						}

						if (c == quote)
						{
							index++;
							terminated = true;
							break;
						}

						index++;
					}

					// An unterminated literal runs to the end of the text: in x='ab the token is
					// 'ab with EndIndex equal to the text length.
					var literalText = text.Substring(start, index - start);

					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.STRING_LITERAL,
						Text = literalText,
						StartIndex = start,
						EndIndex = index
					});

					if (!terminated)
					{
						_logger.Log(RSLogLevel.Trace,
							$"[Tokenizer] WARNING Unterminated string literal | '{literalText}'");
					}

					continue;
				}

				// Comparison runs before arithmetic and consumes at most two characters; a lone
				// '!' becomes the operator "!".
				if (IsComparisonOperatorStart(current))
				{
					var start = index;
					var opText = ReadComparisonOperator(text, ref index);

					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.VALUE_OPERATOR,
						Text = opText,
						StartIndex = start,
						EndIndex = index
					});

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Comparison operator | '{opText}' @ [{start},{index})");

					continue;
				}

				// A minus is always its own token, so "-3" becomes "-" followed by the numeric
				// literal "3".
				if (IsArithmeticOperator(current))
				{
					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.VALUE_OPERATOR,
						Text = current.ToString(),
						StartIndex = index,
						EndIndex = index + 1
					});

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Arithmetic operator | '{current}' @ [{index},{index + 1})");

					index++;
					continue;
				}

				// Accepts digits with at most one dot: "1.2.3" gives "1.2", then DOT, then "3",
				// and "1." is a single numeric token.
				if (char.IsDigit(current))
				{
					var start = index;
					var seenDot = false;

					while (index < text.Length)
					{
						var c = text[index];

						if (char.IsDigit(c))
						{
							index++;
							continue;
						}

						if (c == '.' && !seenDot)
						{
							seenDot = true;
							index++;
							continue;
						}

						break;
					}

					var literalText = text.Substring(start, index - start);

					tokens.Add(new ExpressionToken
					{
						Kind = ExpressionTokenKind.NUMERIC_LITERAL,
						Text = literalText,
						StartIndex = start,
						EndIndex = index
					});

					_logger.Log(RSLogLevel.Trace,
						$"[Tokenizer] Numeric literal | '{literalText}' @ [{start},{index})");

					continue;
				}

				// Digits are handled earlier, so an identifier cannot start with one but may
				// contain them, as in "a1_b"; "x.y" gives IDENTIFIER, DOT, IDENTIFIER.
				if (IsIdentifierStart(current))
				{
					var start = index;
					var identifierText = ReadIdentifier(text, ref index);

					if (KeywordOperators.Contains(identifierText))
					{
						tokens.Add(new ExpressionToken
						{
							Kind = ExpressionTokenKind.VALUE_OPERATOR,
							Text = identifierText,
							StartIndex = start,
							EndIndex = index
						});
					}
					else
					{
						tokens.Add(new ExpressionToken
						{
							Kind = ExpressionTokenKind.IDENTIFIER,
							Text = identifierText,
							StartIndex = start,
							EndIndex = index
						});
					}

					continue;
				}

				// Characters such as ',' or '%' produce no token and appear only in the log.
				_logger.Log(RSLogLevel.Trace,
					$"[Tokenizer] Unknown character skipped | '{current}' @ {index}");

				index++;
			}

			_logger.Log(RSLogLevel.Trace,
				$"[Tokenizer] END | TokenCount={tokens.Count}");

			foreach (var token in tokens)
			{
				_logger.Log(RSLogLevel.Trace,
					$"[Tokenizer] Token | Kind={token.Kind} Text='{token.Text}' Range=[{token.StartIndex},{token.EndIndex})");
			}

			return tokens;
		}

		private static bool IsIdentifierStart(char c)
		{
			return char.IsLetter(c) || c == '_';
		}

		private static bool IsIdentifierPart(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_';
		}

		/// <summary>
		/// The caller has already checked the first character, so at least one character is
		/// consumed and the result is never empty.
		/// </summary>
		private static string ReadIdentifier(string text, ref int index)
		{
			var start = index;

			while (index < text.Length && IsIdentifierPart(text[index]))
			{
				index++;
			}

			return text.Substring(start, index - start);
		}

		private static bool IsArithmeticOperator(char c)
		{
			return c == '+' || c == '-' || c == '*' || c == '/';
		}

		private static bool IsComparisonOperatorStart(char c)
		{
			return c == '>' || c == '<' || c == '=' || c == '!';
		}

		/// <summary>
		/// Merges the operator character with one '=' that directly follows it: "&gt;=", "&lt;=",
		/// "==" and "!=" become single tokens, while "=&gt;" gives "=" then "&gt;", and "===" gives
		/// "==" then "=".
		/// </summary>
		private static string ReadComparisonOperator(string text, ref int index)
		{
			var start = index;

			// Always consume the first character.
			index++;

			// Conservative multi-character operator support.
			// We only merge when a second '=' exists immediately.
			if (index < text.Length && text[index] == '=')
			{
				index++;
			}

			return text.Substring(start, index - start);
		}
	}
}
