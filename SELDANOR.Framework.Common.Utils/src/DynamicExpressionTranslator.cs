/*
 * Turns one dynamic-LINQ filter string into two forms of the same condition: an SQL clause built
 * from the parsed expression body, and a compiled predicate over IDto. Parse parses the string
 * once against the concrete type. It then reuses that one body for both outputs, rewriting its
 * parameter so the delegate can accept IDto values and cast them to the concrete type.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Interfaces;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;

namespace SELDANOR.Framework.Common.Utils;

public static class DynamicExpressionTranslator
{
    public static ParsedDynamicExpression Parse(Type type, string expression, params object[] values)
    {
        ArgumentNullException.ThrowIfNull(type, nameof(type));
        ArgumentException.ThrowIfNullOrWhiteSpace(expression, nameof(expression));

        // Filter strings refer to the lambda parameter as "x", and the extra values are bound in
        // the order given.
        var param = Expression.Parameter(type, "x");

        var lambda = DynamicExpressionParser.ParseLambda(ExpressionConfig.GetConfig(), new[] { param }, typeof(bool), expression, values);

        // SQL clause for DB backend
        var sql = SqlVisitor.Generate(lambda.Body);

        // IDto predicate for GraphQL backend
        var dtoParam = Expression.Parameter(typeof(IDto), "x");
        // Every call of the predicate casts its IDto argument to type, so a DTO of another runtime
        // type fails with an invalid cast.
        var convert = Expression.Convert(dtoParam, type);
        var rewrittenBody = new ReplaceExpressionVisitor(param, convert).Visit(lambda.Body);
        var predicate = Expression.Lambda<Func<IDto, bool>>(rewrittenBody, dtoParam)?.Compile();

        return new ParsedDynamicExpression
        {
            Predicate = predicate,
            SqlClause = sql
        };
    }

    private sealed class ReplaceExpressionVisitor : ExpressionVisitor
    {
        private readonly Expression _from;
        private readonly Expression _to;

        public ReplaceExpressionVisitor(Expression from, Expression to)
        {
            _from = from;
            _to = to;
        }

        /// <summary>
        /// Nodes are matched by reference, so only the exact parameter instance created in Parse is
        /// swapped and every other node goes to the base visitor.
        /// </summary>
        public override Expression? Visit(Expression? node)
        {
            if (node == _from)
            {
                return _to;
            }
            return base.Visit(node);
        }
    }

    public sealed class ParsedDynamicExpression
    {
        public required Func<IDto, bool> Predicate { get; init; }
        public required string SqlClause { get; init; }
    }
}
