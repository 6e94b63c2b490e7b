/*
 * Records which indicator step types have a matching SchemaVariant-attributed property on
 * ArgsRepo; Supports tests membership.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core;

internal static class StepArgRegistry
{
    /// <summary>
    /// Built once on first use. Each attribute Name must parse exactly, case-sensitive, as an
    /// IndicatorStepType, or Enum.Parse throws during type initialization.
    /// </summary>
    private static readonly HashSet<IndicatorStepType> _requiresArgs =
        typeof(ArgsRepo)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(x => x.GetCustomAttribute<SchemaVariantAttribute>())
            .Where(x => x != null)
            .Select(x => System.Enum.Parse<IndicatorStepType>(x.Name))
            .ToHashSet();

    public static bool Supports(IndicatorStepType stepType)
    {
        return _requiresArgs.Contains(stepType);
    }
}
