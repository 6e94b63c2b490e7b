/*
 * Describe an enum for the schema: its name and its values, each with an optional description and
 * a precedence.
 */
using System.Collections.Generic;

namespace SELDANOR.WhaleRider.Lang.Core
{
    public sealed class EnumDefinition
    {
        public string Name { get; init; } = default!;
        public IReadOnlyList<EnumValueDefinition> Values { get; init; } = default!;
    }

    public sealed class EnumValueDefinition
    {
        public string Name { get; init; } = default!;
        public string? Description { get; init; }
        /// <summary>
        /// Stays int.MaxValue when the builder finds no precedence attribute on the enum field.
        /// </summary>
        public int Precedence { get; init; } = int.MaxValue;
    }
}
