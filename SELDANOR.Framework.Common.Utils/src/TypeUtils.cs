using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using FastMember;
using SELDANOR.Framework.Common.Types;

namespace SELDANOR.Framework.Common.Utils;

public static class TypeUtils
{
    /// <summary>
    /// Converts a value to the given type, e.g. the string "30" to int; text is read in the
    /// invariant culture.
    /// </summary>
    public static object To(object value, Type type)
    {
        var targetType = Nullable.GetUnderlyingType(type) ?? type;
        if (value is null || targetType.IsInstanceOfType(value))
            return value;

        return value is string text
            ? TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(text)
            : Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Copies each entity into a new R through the properties both types have by name.
    /// </summary>
    public static R[] DownCast<T, R>(this T[] entities) where R : new()
    {
        var sourceAccessor = TypeAccessor.Create(typeof(T));
        var targetAccessor = TypeAccessor.Create(typeof(R));
        var writable = targetAccessor.GetMembers().Where(m => m.CanWrite).Select(m => m.Name).ToHashSet();
        var names = sourceAccessor.GetMembers().Where(m => m.CanRead && writable.Contains(m.Name)).Select(m => m.Name).ToArray();

        return entities.Select(entity =>
        {
            var result = new R();
            foreach (var name in names)
                targetAccessor[result, name] = sourceAccessor[entity, name];
            return result;
        }).ToArray();
    }

    /// <summary>
    /// The SQL comparison text of a leaf operator, as SqlVisitor writes it.
    /// </summary>
    public static string ToMathOperatorString(this BooleanOperator @operator)
    {
        return SqlVisitor.GetSqlOperator(Enum.Parse<ExpressionType>(@operator.ToString(), ignoreCase: true));
    }
}
