// Stand-in for the FastDeepCloner package (not served by the registry): only what SELDANOR.Framework.Common.Utils calls,
// DeepCloner.Clone(object, FieldType), a deep copy of an object graph through its properties.
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FastDeepCloner;

public enum FieldType
{
    PropertyInfo,
    FieldInfo,
    Both
}

public static class DeepCloner
{
    /// <summary>
    /// The fieldType argument is ignored and only properties with both a getter and a setter are
    /// copied, whereas the library with FieldInfo or Both copies fields as well.
    /// </summary>
    public static object Clone(object objectToBeCloned, FieldType fieldType = FieldType.PropertyInfo)
        => Clone(objectToBeCloned, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));

    private static object Clone(object source, Dictionary<object, object> cloned)
    {
        if (source is null || source is string || source is Type || source is Delegate || source.GetType().IsValueType)
            return source;
        if (cloned.TryGetValue(source, out var done))
            return done;

        var type = source.GetType();
        if (source is Array array)
        {
            var copy = Array.CreateInstance(type.GetElementType()!, array.Length);
            cloned[source] = copy;
            for (int i = 0; i < array.Length; i++)
                copy.SetValue(Clone(array.GetValue(i)!, cloned), i);
            return copy;
        }

        var target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is { } ctor
            ? ctor.Invoke(null)
            : RuntimeHelpers.GetUninitializedObject(type);
        cloned[source] = target;

        if (source is IDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
                ((IDictionary)target)[Clone(entry.Key, cloned)] = Clone(entry.Value!, cloned);
            return target;
        }
        if (source is IList list)
        {
            foreach (var item in list)
                ((IList)target).Add(Clone(item, cloned));
            return target;
        }

        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.GetIndexParameters().Length == 0 && property.GetGetMethod(true) is not null && property.GetSetMethod(true) is not null)
                property.SetValue(target, Clone(property.GetValue(source)!, cloned));
        }
        return target;
    }
}
