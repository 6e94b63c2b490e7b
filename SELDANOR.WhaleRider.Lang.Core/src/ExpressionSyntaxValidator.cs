/*
 * Checks one expression string for syntax errors using the ANTLR-generated lexer and parser. Both
 * are wired to fail-fast listeners that record the first error and throw, and the parser uses a
 * bail strategy so the first problem ends the parse. The catch block turns whichever error was
 * recorded into a single column range over the expression. The result is an empty list for valid
 * or blank input, or a list holding one error.
 */
using System.Collections.Generic;
using Antlr4.Runtime;
using Antlr4.Runtime.Misc;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.WhaleRider.Lang.Core
{
    /// <summary>
    /// Internal form of an ANTLR report as stored by the strict listeners, with the line already
    /// converted to zero-based.
    /// </summary>
    internal sealed class AntlrSyntaxError
    {
        public int Line { get; init; }
        public int Column { get; init; }
        public int Length { get; init; }
        public string Message { get; init; }
    }

    /// <summary>
    /// Describes the flagged span as the half-open column range from StartColumn up to EndColumn,
    /// together with the checked text.
    /// </summary>
    public sealed class ExpressionSyntaxError
    {
        public int StartColumn { get; init; }
        public int EndColumn { get; init; }
        public string Expression { get; init; }
    }

    public sealed class ExpressionSyntaxValidator
        : IExpressionSyntaxValidator
    {
        private readonly IRSLogger _logger;

        public ExpressionSyntaxValidator(IRSLogger logger)
        {
            _logger = logger;
        }

        public IReadOnlyList<ExpressionSyntaxError> Validate(string expression)
        {
            List<ExpressionSyntaxError> errors = new List<ExpressionSyntaxError>();
            // Blank or whitespace-only input is treated as valid and never reaches the lexer.
            if (string.IsNullOrWhiteSpace(expression))
            {
                return errors;
            }

            // New listeners on each call keep one validation's recorded error from leaking into
            // the next.
            StrictLexerErrorListener lexerListener = new StrictLexerErrorListener();
            StrictParserErrorListener parserListener = new StrictParserErrorListener();
            try
            {
                AntlrInputStream inputStream = new AntlrInputStream(expression);

                // Lexer with hard-cut error listener
                ExpressionLexer lexer = new ExpressionLexer(inputStream);
                // Removing the default listeners stops ANTLR from writing to the console and
                // leaves only the strict listener to report.
                lexer.RemoveErrorListeners();
                lexer.AddErrorListener(lexerListener);

                CommonTokenStream tokens = new CommonTokenStream(lexer);

                // Parser with hard-cut error listener + bail error strategy
                ExpressionParser parser = new ExpressionParser(tokens);
                parser.RemoveErrorListeners();
                // BailErrorStrategy cancels the parse at the first mismatch instead of trying to
                // recover and continue.
                parser.ErrorHandler = new BailErrorStrategy();
                parser.AddErrorListener(parserListener);

                parser.expression();
            }
            catch (ParseCanceledException)
            {
                // A lexer error is preferred because it describes the raw characters the parser
                // never received correctly.
                AntlrSyntaxError antlrError =
                    lexerListener.Error ?? parserListener.Error;

                if (antlrError != null)
                {
                    int start = antlrError.Column;
                    int end = ClampEnd(start, antlrError.Length, expression);

                    errors.Add(new ExpressionSyntaxError
                    {
                        StartColumn = start,
                        EndColumn = end,
                        Expression = expression
                    });
                }
                else
                {
                    // When the cancellation came without any listener recording an error, the
                    // whole expression from column 0 to its length is flagged.
                    errors.Add(new ExpressionSyntaxError
                    {
                        StartColumn = 0,
                        EndColumn = expression.Length,
                        Expression = expression
                    });
                }
            }

            return errors;
        }

        /// <summary>
        /// Keeps the end column within the text; for example, start 5 and length 3 on a
        /// six-character expression gives 8, which is clamped to 6, and a null expression clamps to
        /// 0.
        /// </summary>
        private static int ClampEnd(
            int start,
            int length,
            string expression)
        {
            int exprLength = expression?.Length ?? 0;
            int end = start + length;
            return end <= exprLength ? end : exprLength;
        }
    }
}
