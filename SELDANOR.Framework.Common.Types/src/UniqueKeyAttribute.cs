/*
 * Marks a property as part of a unique key; when no precedence is given, Precedence defaults to
 * NoPrecedence, which is int.MaxValue.
 */
namespace SELDANOR.Framework.Common.Types;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
public sealed class UniqueKeyAttribute(int precedence = UniqueKeyAttribute.NoPrecedence) : Attribute
{
    public const int NoPrecedence = int.MaxValue;
    public int Precedence { get; } = precedence;
}
