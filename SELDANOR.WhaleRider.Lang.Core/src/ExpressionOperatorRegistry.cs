/*
 * Holds one fixed table of typed binary operators and one of structural tokens, both static and
 * shared by every instance. ResolveBinaryResult scans the operator table for the first row whose
 * token and both operand kinds match and returns that row's result kind. GetValueOperators filters
 * the table by treating the group as a bit mask. GetStructuralTokens hands back the parenthesis
 * table as it is. No state changes after type initialization, so calls may come in any order.
 */
using System.Collections.Generic;
using System.Linq;
using SELDANOR.Framework.Common.Types.Interfaces;


namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class ExpressionOperatorRegistry
        : IExpressionOperatorRegistry
    {
        /// <summary>
        /// Rows are keyed by token plus both operand kinds, so "==" and "!=" each appear twice,
        /// once for NUMERIC and once for STRING operands, and each yields BOOLEAN; table order sets
        /// which row wins a lookup.
        /// </summary>
        private static readonly IReadOnlyCollection<ExpressionValueOperator> _valueOperators =
            new[]
            {
                new ExpressionValueOperator { Token="+",  Group = ExpressionOperatorGroup.ARITHMETIC, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.NUMERIC },
                new ExpressionValueOperator { Token="-",  Group = ExpressionOperatorGroup.ARITHMETIC, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.NUMERIC },
                new ExpressionValueOperator { Token="*",  Group = ExpressionOperatorGroup.ARITHMETIC, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.NUMERIC },
                new ExpressionValueOperator { Token="/",  Group = ExpressionOperatorGroup.ARITHMETIC, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.NUMERIC },
                new ExpressionValueOperator { Token=">",  Group = ExpressionOperatorGroup.RELATIONAL, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="<",  Group = ExpressionOperatorGroup.RELATIONAL, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token=">=",  Group = ExpressionOperatorGroup.RELATIONAL, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="<=",  Group = ExpressionOperatorGroup.RELATIONAL, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="==",  Group = ExpressionOperatorGroup.EQUALITY, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="!=",  Group = ExpressionOperatorGroup.EQUALITY, LeftOperand= ExpressionValueKind.NUMERIC, RightOperand=ExpressionValueKind.NUMERIC, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="==",  Group = ExpressionOperatorGroup.EQUALITY, LeftOperand= ExpressionValueKind.STRING, RightOperand=ExpressionValueKind.STRING, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="!=",  Group = ExpressionOperatorGroup.EQUALITY, LeftOperand= ExpressionValueKind.STRING, RightOperand=ExpressionValueKind.STRING, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="AND",  Group = ExpressionOperatorGroup.LOGICAL, LeftOperand= ExpressionValueKind.BOOLEAN, RightOperand=ExpressionValueKind.BOOLEAN, Result= ExpressionValueKind.BOOLEAN },
                new ExpressionValueOperator { Token="OR",  Group = ExpressionOperatorGroup.LOGICAL, LeftOperand= ExpressionValueKind.BOOLEAN, RightOperand=ExpressionValueKind.BOOLEAN, Result= ExpressionValueKind.BOOLEAN },
            };

        /// <summary>
        /// Only the opening and closing parenthesis are listed; they carry no operand or result
        /// kinds and so are kept apart from the value operators.
        /// </summary>
        private static readonly IReadOnlyCollection<ExpressionStructuralToken> _structuralTokens =
             new[]
             {
                new ExpressionStructuralToken {Token = "(" },
                new ExpressionStructuralToken {Token = ")" },
             };


        /// <summary>
        /// Requires an exact match on all three inputs; for example ("==", STRING, STRING) finds
        /// the STRING row and returns BOOLEAN, while ("+", STRING, NUMERIC) finds no row and falls
        /// through to UNKNOWN.
        /// </summary>
        public ExpressionValueKind ResolveBinaryResult(string token, ExpressionValueKind left, ExpressionValueKind right)
        {
            foreach (ExpressionValueOperator op in _valueOperators)
            {
                // Comparing a nullable operand kind with a non-nullable argument is false when the
                // row's operand is null, so such a row could never match here.
                if (op.Token == token && op.LeftOperand == left && op.RightOperand == right)
                {
                    return op.Result;
                }
            }
            // UNKNOWN marks a token and operand-kind combination that has no row in the table.
            return ExpressionValueKind.UNKNOWN;
        }

        /// <summary>
        /// A row is kept when its group shares any bit with the mask. For example, ARITHMETIC
        /// combined with LOGICAL returns the four arithmetic rows and the AND and OR rows, and a
        /// zero mask returns an empty list.
        /// </summary>
        public IReadOnlyCollection<ExpressionValueOperator> GetValueOperators(ExpressionOperatorGroup allowedGroups)
        {
            return _valueOperators
                .Where(op => (op.Group & allowedGroups) != 0)
                .ToList();
        }

        /// <summary>
        /// Returns the same static collection on every call rather than a filtered copy.
        /// </summary>
        public IReadOnlyCollection<ExpressionStructuralToken> GetStructuralTokens()
        {
            return _structuralTokens;
        }

    }
}
