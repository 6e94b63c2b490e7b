namespace SELDANOR.Framework.Common.Types;

/// <summary>
/// A short description of a type for the API documentation.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class OpenApiSummaryAttribute : Attribute
{
    public string Description { get; set; }
}
