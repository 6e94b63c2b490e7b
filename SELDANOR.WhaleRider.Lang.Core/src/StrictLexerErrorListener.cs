/*
 * Provides the two fail-fast listeners used for syntax validation, one for the lexer and one for
 * the parser. Each stores the first reported error as an AntlrSyntaxError and then throws
 * ParseCanceledException, so the error is stored before the exception unwinds to the validator's
 * catch block.
 */
using System.IO;
using Antlr4.Runtime.Misc;
using Antlr4.Runtime;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Fail-fast error listener for lexer (used by ExpressionSyntaxValidator)
    /// </summary>
    internal sealed class StrictLexerErrorListener
        : IAntlrErrorListener<int>
    {
        public AntlrSyntaxError Error { get; private set; }

        public void SyntaxError(
            TextWriter output,
            IRecognizer recognizer,
            int offendingSymbol,
            int line,
            int charPositionInLine,
            string msg,
            RecognitionException e)
        {
            // ANTLR's line number starts at one and is stored here zero-based. The lexer reports a
            // raw character code rather than a token, so the span is always one character wide.
            Error = new AntlrSyntaxError
            {
                Line = line - 1,
                Column = charPositionInLine,
                Length = 1,
                Message = msg
            };

            // Throwing here stops lexing at the first bad character instead of letting the lexer
            // skip it.
            throw new ParseCanceledException(msg);
        }
    }

    internal sealed class StrictParserErrorListener
        : BaseErrorListener
    {
        public AntlrSyntaxError Error { get; private set; }

        public override void SyntaxError(
            TextWriter output,
            IRecognizer recognizer,
            IToken offendingSymbol,
            int line,
            int charPositionInLine,
            string msg,
            RecognitionException e)
        {
            // The span uses the offending token's text length, and falls back to one character
            // when that token or its text is null or empty.
            Error = new AntlrSyntaxError
            {
                Line = line - 1,
                Column = charPositionInLine,
                Length = offendingSymbol?.Text?.Length > 0
                    ? offendingSymbol.Text.Length
                    : 1,
                Message = msg
            };

            // Throwing from the listener stops parsing at the first error, which the validator
            // catches as ParseCanceledException.
            throw new ParseCanceledException(msg);
        }
    }
}
