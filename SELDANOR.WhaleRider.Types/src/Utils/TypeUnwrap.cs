namespace SELDANOR.WhaleRider.Types.Utils;

public static class TypeUnwrap
{
    /// <summary>
    /// Nullable&lt;T&gt; unwraps to T, so every check below treats int? the same as int. Other
    /// types pass through unchanged.
    /// </summary>
    public static Type Effective(this Type type) =>
        Nullable.GetUnderlyingType(type) ?? type;

    public static bool IsEnum(this Type type) =>
        Effective(type).IsEnum;

    public static bool IsBoolean(this Type type) =>
        Effective(type) == typeof(bool);

    /// <summary>
    /// Covers only the eight signed and unsigned integral type codes. Char and enums are excluded;
    /// an enum's type code is its underlying type, so enums are ruled out first.
    /// </summary>
    public static bool IsInteger(this Type type) =>
        !Effective(type).IsEnum && Type.GetTypeCode(Effective(type)) is
            TypeCode.SByte or TypeCode.Byte or
            TypeCode.Int16 or TypeCode.UInt16 or
            TypeCode.Int32 or TypeCode.UInt32 or
            TypeCode.Int64 or TypeCode.UInt64;

    /// <summary>
    /// Decimal is counted as a float alongside Single and Double.
    /// </summary>
    public static bool IsFloat(this Type type) =>
        Type.GetTypeCode(Effective(type)) is
            TypeCode.Single or TypeCode.Double or TypeCode.Decimal;

    public static bool IsDuration(this Type type) =>
        Effective(type) == typeof(TimeSpan);

    public static bool IsTime(this Type type) =>
        Effective(type) is Type t &&
            (t == typeof(DateTime) || t == typeof(DateTimeOffset));
}
