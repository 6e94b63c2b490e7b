using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using System;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Resolves the DataDomain for an indicator item based on its DOMAIN child.
/// Pure interpretation of parsed structure — no schema lookups, no parsing.
/// </summary>
public sealed class IndicatorDomainResolver : IIndicatorDomainResolver
{
    private readonly IRSLogger _logger;

    public IndicatorDomainResolver(IRSLogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Returns null for a missing DOMAIN child, a non-scalar value or a name that is not a
    /// DataDomain member; only a wrong binding throws.
    /// </summary>
    public DataDomain? Resolve(SchemaBinding indicatorItemBinding)
    {
        if (indicatorItemBinding == null)
            throw new ArgumentNullException(nameof(indicatorItemBinding));

        if (indicatorItemBinding.SchemaNode == null)
        {
            throw new InvalidOperationException(
                "IndicatorDomainResolver.Resolve called with a binding that has no SchemaNode.");
        }

        if (!string.Equals(indicatorItemBinding.SchemaNode.Name, "INDICATORS_ITEM", StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"IndicatorDomainResolver.Resolve must be called with an indicator item binding. Actual schema: '{indicatorItemBinding.SchemaNode.Name}'.");
        }

        // Find the DOMAIN child (schema-driven, not parser-driven)
        var domainChild = indicatorItemBinding.Children?
            .FirstOrDefault(b =>
                string.Equals(
                    b.SchemaNode?.Name,
                    "DOMAIN",
                    StringComparison.OrdinalIgnoreCase));

        if (domainChild == null)
        {
            _logger.Log(RSLogLevel.Trace,"IndicatorDomainResolver.Resolve | DOMAIN not found → returning null");
            return null;
        }

        if (!YamlNodeSemantics.TryGetScalarValue(domainChild.YamlNode, out var raw))
        {
            _logger.Log(RSLogLevel.Trace,"IndicatorDomainResolver.Resolve | DOMAIN has no scalar value → returning null");
            return null;
        }

        // Parsing is case-sensitive, so a value differing from the enum member only in case yields
        // null. Enum.TryParse also accepts numeric strings and comma-joined names, so a value that
        // matches no single defined member yields null as well.
        if (!Enum.TryParse<DataDomain>(raw, ignoreCase: false, out var parsed) || !Enum.IsDefined(parsed))
        {
            _logger.Log(RSLogLevel.Trace,
                $"Invalid DOMAIN value '{raw}' on indicator item.");
            return null;
        }

        _logger.Log(RSLogLevel.Trace,$"IndicatorDomainResolver.Resolve | Resolved DOMAIN={parsed}");

        return parsed;
    }
}
