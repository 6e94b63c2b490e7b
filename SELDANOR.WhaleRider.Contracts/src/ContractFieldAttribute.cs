/*
 * Attaches a description and a required flag to a property, where fields default to required.
 */
namespace SELDANOR.WhaleRider.Contracts;

[AttributeUsage(AttributeTargets.Property)]
public sealed class ContractFieldAttribute(string description, bool required = true) : Attribute
{
    public string Description { get; } = description;
    public bool Required { get; } = required;
}
