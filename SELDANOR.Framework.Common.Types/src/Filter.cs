using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SELDANOR.Framework.Common.Types.Interfaces;

namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// Tree of filter terms. A leaf holds Property, Operator and Value; a compound node holds Operator
/// and child Fields.
/// </summary>
public class Filter
{
    public Filter()
    { }

    public Filter(string property, BooleanOperator @operator, object constant)
    {
        this.Property = property;
        this.Operator = @operator;
        this.Value = constant;
    }

    /// <summary>
    /// Creates an equality filter for one property and matches it against any provided value.
    /// When one constant is supplied, the filter compares with <see cref="BooleanOperator.EQUAL"/>.
    /// When more than one constant is supplied, the generated filter uses <see cref="BooleanOperator.OR_ELSE"/>
    /// and adds one child equality filter for each constant.
    /// </summary>
    /// <param name="property">The property name to compare.</param>
    /// <param name="constants">The values to match against the property.</param>
    public Filter(string property, IEnumerable<object> constants)
    {
        this.Property = property;
        // The input is materialised once, so a lazy sequence is enumerated a single time.
        object[] constantsArray = constants.ToArray();
        int constantsCount = constantsArray.Count();

        if (constantsCount > 0)
        {
            if (constantsCount == 1)
            {
                Operator = BooleanOperator.EQUAL;
                Value = constantsArray[0];
                Fields = null;
            }
            else
            {
                // With several constants the property stays on the parent, and each child compares
                // it to one value, e.g. ("Id", [1,2]) gives Id == 1 OR Id == 2.
                Operator = BooleanOperator.OR_ELSE;
                Fields = new Filter[constantsCount];

                for (int i = 0; i < constantsCount; i++)
                {
                    Fields[i] = new Filter(property, BooleanOperator.EQUAL, constantsArray[i]);
                }
            }
        }
        else
        {
            // An empty list throws, because there is no value to compare against.
            throw new Exception("Can't initilizae filters without constants to compare to");
        }
    }

    public Filter(BooleanOperator @operator, IEnumerable<Filter> fields)
    {
        this.Operator = @operator;
        Fields = fields.ToArray();
        int fieldsCount = Fields.Length;
        if (fieldsCount == 0) throw new Exception("Can't initilizae compound filter without filters");
        else if (fieldsCount == 1)
        {
            // A single child is folded into this node, so wrapping one filter gives back an
            // equivalent flat filter rather than a nested one.
            Filter singleFilter = Fields[0];
            this.Property = singleFilter.Property;
            this.Operator = singleFilter.Operator;
            this.Value = singleFilter.Value;
            this.Fields = singleFilter.Fields;
        }
    }

    public string Property { get; set; }

    [JsonConverter(typeof(StringEnumConverter))]
    public BooleanOperator Operator { get; set; }

    public object Value { get; set; }

    public Filter[] Fields { get; set; }

    /// <summary>
    /// Build filters from predicate lambda, epxression should be checked first for validity 
    /// by using <see cref="Build(Type, string)"/> method
    /// </summary>
    /// <typeparam name="T">
    /// The type of host/this object of the expression
    /// </typeparam>
    /// <param name="func">
    /// Predicate e.g. x => x.Property.Equals(value)
    /// </param>
    public static Filter Build<T>(Expression<Func<T, bool>> func)
    {
        return Build(func as LambdaExpression);
    }

    /// <summary>
    /// Key cache (entityType, lambdaBody)
    /// </summary>
    private static readonly ConcurrentDictionary<(Type entityType, string lambdaBody), Filter> _expressionCache 
    = new();
    
    /// <summary>
    /// Compiles lambda of the specified type from its string representation
    /// </summary>
    /// <param name="entityType">
    /// Host type of the lambda
    /// </param>
    /// <param name="lambdaBody">
    /// String representation of the lambda body
    /// </param>
    public static Filter Build(Type entityType, string lambdaBody)
    {
        if (String.IsNullOrEmpty(lambdaBody))
            return null;

        // The cache is keyed on the exact text, so expressions that differ only in spacing are
        // parsed separately. A failing parse or validation throws and caches nothing.
        return _expressionCache.GetOrAdd((entityType, lambdaBody), _ =>
        {
            // The parameter takes the entity's type name, so the text refers to members with or
            // without that name as a prefix.
            var parameter = Expression.Parameter(entityType, entityType.Name);

            // Only property-based expressions like "x => x.Name.Equals("I6A")" 
            // or "x => x.Uid.StartsWith("Req")"
            var parseResult = DynamicExpressionParser.ParseLambda(
                ExpressionConfig.GetConfig(),
                new[] { parameter },
                null, 
                lambdaBody);
            
            if (!ValidateMemberExpressions(parseResult.Body, entityType))
                throw new ArgumentException("Invalid lambda expression for the given type.");

            return Build(parseResult);
        });
    }

    public static Filter Build(LambdaExpression lambda)
    {
        ArgumentNullException.ThrowIfNull(lambda);

        return BuildHelper(lambda.Body);
    }

    public static Filter Build<T>(IEnumerable<T> entities) where T : IDto
    {
        if (entities is null || !entities.Any()) return null;

        IList<Filter> predicatesList = new List<Filter>();
        foreach (T ent in entities)
        {
            predicatesList.Add(ent.ToFilter());
        }

        // Each entity turns into one term and the terms are ORed; a single entity is folded by the
        // compound constructor.
        return new Filter(BooleanOperator.OR_ELSE, predicatesList);
    }
    /// <summary>
    /// Build helper
    /// </summary>
    /// <param name="expression"></param>
    private static Filter BuildHelper(Expression expression)
    {
        // Binary nodes produce Property, Value and Operator. Nested binary operands become child
        // Fields, so a && b gives AndAlso with two children.
        Filter filter = new Filter();
        IList<Filter> fields = new List<Filter>();
        var expressionType = GetExpressionType(expression);

        if (expressionType == ExpressionTypeEnum.MEMBER)
        {
            filter.Property = GetMemberExpression(expression).Member.Name;
        }

        if (expressionType == ExpressionTypeEnum.BINARY)
        {
            BinaryExpression be = (BinaryExpression)expression;

            if (GetExpressionType(be.Left) == ExpressionTypeEnum.BINARY)
            {
                fields.Add(BuildHelper(be.Left));
            }
            else
            {
                MemberExpression? me = GetMemberExpression(be.Left);
                if (me is not null)
                {
                    filter.Property = me.Member.Name;
                }
            }

            if (GetExpressionType(be.Right) == ExpressionTypeEnum.BINARY)
            {
                fields.Add(BuildHelper(be.Right));
            }
            else
            {
                // filter.Value can be either constant, captured variable or enum
                if ((be.Right is UnaryExpression { Operand: ConstantExpression } convert ? convert.Operand : be.Right) is ConstantExpression constExpr)
                {
                    filter.Value = constExpr.Value;
                }
                else
                {
                    var memberExpression = GetMemberExpression(be.Right);

                    // A right side that reads a member of the lambda parameter stores the member's
                    // name, meaning a comparison with another property rather than a value.
                    if (memberExpression.Expression is ParameterExpression)
                    {
                        filter.Value = memberExpression.Member.Name;
                    }
                    else
                    {
                        // Any other member access (a captured variable or an enum constant) is
                        // evaluated now, so the filter keeps its current value.
                        filter.Value = GetMemberExpressionValue(memberExpression);
                    }
                    
                }
            }

             // The node type name, such as "Equal" or "AndAlso", is matched to a BooleanOperator
             // member by name or alias.
             filter.Operator = EnumResolver.FromExternalString<BooleanOperator>(expression.NodeType.ToString());
        }

        if (fields.Count > 0)
        {
            filter.Fields = fields.ToArray();
        }

        return filter;
    }

    /// <summary>
    /// Get expression from member type expression
    /// </summary>
    /// <param name="expression"></param>
    static MemberExpression GetMemberExpression(Expression expression)
    {
        var me = expression as MemberExpression;

        if (expression is not MemberExpression)
        {
            // Unwraps a conversion node, such as an enum comparison lifted to int, to reach the
            // member inside.
            if (expression is UnaryExpression ue)
            { me = ue.Operand as MemberExpression; }
        }

        return me;
    }
    /// <summary>
    /// Get value of member expression
    /// actually used only when accessing enum values
    /// </summary>
    /// <param name="member"></param>
    static object GetMemberExpressionValue(MemberExpression member)
    {
        var objectMember = Expression.Convert(member, typeof(object));
        var getterLambda = Expression.Lambda<Func<object>>(objectMember);
        // The getter is compiled again on every call, which is expensive when used often.
        var getter = getterLambda.Compile();

        return getter();
    }

    /// <summary>
    /// Get expression type 
    /// </summary>
    /// <param name="expression"></param>
    static ExpressionTypeEnum GetExpressionType(Expression expression)
    {
        if (expression is BinaryExpression)
        { return ExpressionTypeEnum.BINARY; }
        else if (expression is MemberExpression)
        { return ExpressionTypeEnum.MEMBER; }
        else if (expression is UnaryExpression)
        { return ExpressionTypeEnum.UNARY; }
        else if (expression is ConstantExpression)
        { return ExpressionTypeEnum.CONSTANT; }
        return ExpressionTypeEnum.UNKNOWN;
    }

    /// <summary>
    /// Simple type safety check
    /// getting item type from the parts of a lambda expression and comparing it to target type
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="targetType"></param>
    private static bool ValidateMemberExpressions(Expression expression, Type targetType)
    {
        // A member counts as valid only when the target type declares a property or field of the
        // same name; the declaring type is not compared.
        if (expression is MemberExpression mExpr)
        {
            var member = mExpr.Member;
            if (member.MemberType == MemberTypes.Property)
            {
                var propInfo = (PropertyInfo)member;
                return targetType.GetProperty(propInfo.Name) != null;
            }
            if (member.MemberType == MemberTypes.Field)
            {
                var fieldInfo = (FieldInfo)member;
                return targetType.GetField(fieldInfo.Name) != null;
            }
            return false;
        }

        if (expression is BinaryExpression binExpr)
        {
            // Types of operands must match
            var leftType = binExpr.Left.Type;
            var rightType = binExpr.Right.Type;
            // Operand types have to match exactly, so int compared with int? fails here; a null
            // constant compared with a reference type is typed object and passes.
            if (leftType != rightType && (leftType.IsValueType || binExpr.Right is not ConstantExpression { Value: null })) return false;

            // Disallow null constants unless type is a reference or nullable type
            if (leftType.IsValueType && Nullable.GetUnderlyingType(leftType) == null && binExpr.Right is ConstantExpression cExpr)
            {
                if (cExpr.Value == null)
                    return false;
            }

            return ValidateMemberExpressions(binExpr.Left, targetType)
                && ValidateMemberExpressions(binExpr.Right, targetType);
        }

        if (expression is UnaryExpression unaryExpr)
        {
            return ValidateMemberExpressions(unaryExpr.Operand, targetType);
        }

        // Constants are accepted. Any other node kind, such as a method call, fails the check.
        if (expression is ConstantExpression) return true;

        return false;
    }


}
