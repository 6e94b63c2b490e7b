/*
 * Holds one allowed enum value with its description and precedence.
 */
namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class LanguageEnumValue
{
    public string Name { get; init; }

    public string Description { get; init; }

    public int Precedence { get; init; }
}
