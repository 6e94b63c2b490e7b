/*
 * Turns a LINQ expression tree into SQL condition text. Members of the lambda parameter become
 * bare column names, while captured variables, static members and evaluable method calls are
 * compiled, run and inlined as literals by WriteConstant. Every binary node gets its own
 * parentheses, and any unsupported node type throws NotSupportedException.
 */
using System.Linq.Expressions;
using System.Text;

namespace SELDANOR.Framework.Common.Utils;

public sealed class SqlVisitor : ExpressionVisitor
{
    /// <summary>
    /// Collects the output of one whole visit; Generate creates a fresh visitor on each call, so
    /// text from separate calls never mixes.
    /// </summary>
    private readonly StringBuilder _sql = new();

    private SqlVisitor()
    {
    }

    /// <summary>
    /// For example, x =&gt; x.Age &gt; 3 &amp;&amp; x.Name == "O'Neil" produces ((Age &gt; 3) AND
    /// (Name = 'O''Neil')).
    /// </summary>
    public static string Generate(Expression expression)
    {
        ArgumentNullException.ThrowIfNull(expression, nameof(expression));
        var visitor = new SqlVisitor();
        visitor.Visit(expression);
        return visitor._sql.ToString();
    }

    protected override Expression VisitBinary(BinaryExpression node)
    {
        // Wrapping each binary node in parentheses keeps the tree's grouping without any
        // operator-precedence rules.
        _sql.Append('(');
        // A comparison with null is written IS NULL / IS NOT NULL, since = NULL is never true; a
        // null on the left is written after the column, e.g. null == Note gives (Note IS NULL).
        var (left, right) = node.NodeType is ExpressionType.Equal or ExpressionType.NotEqual && IsNull(node.Left) ? (node.Right, node.Left) : (node.Left, node.Right);
        var isNullTest = node.NodeType is ExpressionType.Equal or ExpressionType.NotEqual && IsNull(right);
        Visit(left);
        // Operators other than null comparisons come from GetSqlOperator, which throws for any
        // operator it does not map.
        _sql.Append(isNullTest
            ? (node.NodeType == ExpressionType.Equal ? " IS " : " IS NOT ")
            : GetSqlOperator(node.NodeType));
        Visit(right);
        _sql.Append(')');
        return node;
    }

    protected override Expression VisitUnary(UnaryExpression node)
    {
        switch (node.NodeType)
        {
            case ExpressionType.Not:
                _sql.Append("NOT (");
                Visit(node.Operand);
                _sql.Append(')');
                break;
            // Casts are dropped and only their operand is written, so conversions added for
            // nullable or enum comparisons leave no trace in the SQL.
            case ExpressionType.Convert:
            case ExpressionType.ConvertChecked:
                Visit(node.Operand);
                break;
            default:
                throw new NotSupportedException($"Unary operator '{node.NodeType}' is not supported.");
        }

        return node;
    }

    protected override Expression VisitMember(MemberExpression node)
    {
        // A member read from the parameter, or from a unary node such as a cast, is written as a
        // bare column name with no table prefix.
        if (node.Expression is ParameterExpression or UnaryExpression)
        {
            _sql.Append(node.Member.Name);
            return node;
        }

        // Any other member, such as a captured local, is evaluated now and inlined as a literal
        // value.
        var value = Evaluate(node);
        WriteConstant(value);
        return node;
    }

    protected override Expression VisitConstant(ConstantExpression node)
    {
        WriteConstant(node.Value);
        return node;
    }

    protected override Expression VisitMethodCall(MethodCallExpression node)
    {
        // Convert.* calls write only their first argument, so Convert.ToInt32(x.Age) becomes Age.
        if (node.Method.DeclaringType == typeof(Convert))
        {
            Visit(node.Arguments[0]);
            return node;
        }

        // Static calls and calls on a constant or member target are compiled, evaluated and
        // written as a constant.
        if (node.Object is null || node.Object is ConstantExpression or MemberExpression)
        {
            var value = Evaluate(node);
            WriteConstant(value);
            return node;
        }

        throw new NotSupportedException(
            $"Method '{node.Method.DeclaringType?.FullName}.{node.Method.Name}' is not supported.");
    }

    private void WriteConstant(object? value)
    {
        switch (value)
        {
            case null:
                _sql.Append("NULL");
                break;
            case string s:
                // Single quotes are doubled, so O'Neil is written as 'O''Neil'.
                _sql.Append('\'').Append(s.Replace("'", "''")).Append('\'');
                break;
            case bool b:
                _sql.Append(b ? "true" : "false");
                break;
            case DateTime dt:
                // The value is converted to UTC before formatting; ToUniversalTime treats a Kind
                // of Unspecified as local time.
                _sql.Append('\'').Append(dt.ToUniversalTime()
                    .ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture)).Append('\'');
                break;
            case DateTimeOffset dto:
                WriteConstant(dto.UtcDateTime);
                break;
            // These types are written as quoted invariant strings.
            case Guid or TimeSpan or char:
                WriteConstant(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                break;
            // Enums are written as their quoted name, not their number.
            case Enum e:
                WriteConstant(e.ToString());
                break;
            default:
                // Numbers use the invariant culture, so 1.5 is always written with a dot.
                _sql.Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                break;
        }
    }

    /// <summary>
    /// A null constant, or a captured member whose value is null.
    /// </summary>
    private static bool IsNull(Expression expression) => expression is ConstantExpression { Value: null }
        || expression is MemberExpression { Expression: not (ParameterExpression or UnaryExpression) } member && Evaluate(member) == null;

    /// <summary>
    /// Wraps the expression in a parameterless lambda, compiles it and invokes it, building a new
    /// delegate on every call.
    /// </summary>
    private static object? Evaluate(Expression expression)
    {
        var lambda = Expression.Lambda(expression, [])!;
        return lambda.Compile().DynamicInvoke([]);
    }

    /// <summary>
    /// AndAlso and OrElse map to AND and OR, while bitwise And and Or are not in the table and
    /// throw.
    /// </summary>
    internal static string GetSqlOperator(ExpressionType type)
    {
        return type switch
        {
            ExpressionType.Equal => " = ",
            ExpressionType.NotEqual => " != ",
            ExpressionType.GreaterThan => " > ",
            ExpressionType.GreaterThanOrEqual => " >= ",
            ExpressionType.LessThan => " < ",
            ExpressionType.LessThanOrEqual => " <= ",
            ExpressionType.AndAlso => " AND ",
            ExpressionType.OrElse => " OR ",
            ExpressionType.Add => " + ",
            ExpressionType.Subtract => " - ",
            ExpressionType.Multiply => " * ",
            ExpressionType.Divide => " / ",
            ExpressionType.Modulo => " % ",
            _ => throw new NotSupportedException($"Operator '{type}' is not supported.")
        };
    }
}
