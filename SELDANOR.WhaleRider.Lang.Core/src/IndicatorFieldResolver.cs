/*
 * Splits the fields that an indicator item's schema declares into allowed and forbidden lists.
 * Resolve first checks that the binding is an INDICATORS_ITEM. It asks the domain resolver for the
 * item's DataDomain only when a DOMAIN child exists, then walks every child of the schema node. A
 * field that names a discriminator must first match a known variant, using the sibling value in
 * the binding, or it is forbidden outright. The scope resolver then sorts the remaining fields
 * using the single resolved domain, and the outcome is returned as an IndicatorFieldSet.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed class IndicatorFieldResolver : IIndicatorFieldResolver
{
    private readonly IRSLogger _logger;
    private readonly IIndicatorDomainResolver _domainResolver;
    private readonly IIndicatorScopeResolver _scopeResolver;

    public IndicatorFieldResolver(
        IRSLogger logger,
        IIndicatorDomainResolver domainResolver,
        IIndicatorScopeResolver scopeResolver)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _domainResolver = domainResolver ?? throw new ArgumentNullException(nameof(domainResolver));
        _scopeResolver = scopeResolver ?? throw new ArgumentNullException(nameof(scopeResolver));
    }

    public IndicatorFieldSet Resolve(SchemaBinding indicatorItemBinding)
    {
        if (indicatorItemBinding == null)
            throw new ArgumentNullException(nameof(indicatorItemBinding));

        if (indicatorItemBinding.SchemaNode == null)
        {
            throw new InvalidOperationException(
                "IndicatorFieldResolver.Resolve called with a binding that has no SchemaNode.");
        }

        if (!string.Equals(indicatorItemBinding.SchemaNode.Name, "INDICATORS_ITEM", StringComparison.Ordinal))
        {
            throw new InvalidOperationException(
                $"IndicatorFieldResolver.Resolve must be called with an indicator item binding. Actual schema: '{indicatorItemBinding.SchemaNode.Name}'.");
        }

        // Resolve domain once
        var hasDomainChild = indicatorItemBinding.Children != null &&
                             indicatorItemBinding.Children.Any(b =>
                                 string.Equals(b.SchemaNode?.Name, "DOMAIN", StringComparison.OrdinalIgnoreCase));

        // Stays null both when DOMAIN is absent and when the domain resolver rejects its value.
        // The scope resolver treats both cases the same, so only the START log line tells them
        // apart, showing SKIPPED versus NONE.
        DataDomain? domain = null;

        if (hasDomainChild)
        {
            domain = _domainResolver.Resolve(indicatorItemBinding);
        }

        _logger.Log(
            RSLogLevel.Trace,
            "[IndicatorFieldResolver] Resolve START | " +
            $"Schema={indicatorItemBinding.SchemaNode.Name} | " +
            $"Domain={(hasDomainChild ? (domain?.ToString() ?? "NONE") : "SKIPPED")}");

        var allowed = new List<SchemaNode>();
        var forbidden = new List<SchemaNode>();

        // Iterates the schema's declared fields, not the binding's children, so a field that never
        // appears in the YAML still lands in one of the two lists, and each field lands in exactly
        // one.
        foreach (var child in indicatorItemBinding.SchemaNode.Children.Values)
        {
            // --- Discriminator gating (polymorphic descriptors) ---
            // If this field declares a discriminator, the parser must select exactly one variant.
            // If it cannot be resolved, the field is forbidden.
            if (!string.IsNullOrWhiteSpace(child.DiscriminatorFieldName))
            {
                // A failed discriminator skips the scope check entirely. A successful one only
                // lets the field go on to that check, which still decides its list.
                if (!TryResolveDiscriminatorVariant(indicatorItemBinding, child, out var resolvedVariant))
                {
                    _logger.Log(
                        RSLogLevel.Trace,
                        $"[IndicatorFieldResolver] FORBID '{child.Name}' | Reason=DiscriminatorUnresolved");

                    forbidden.Add(child);
                    continue;
                }

                _logger.Log(
                    RSLogLevel.Trace,
                    $"[IndicatorFieldResolver] Discriminator resolved | " +
                    $"Field='{child.Name}' Variant='{resolvedVariant}'");
            }

            if (_scopeResolver.IsAllowed(child, domain))
            {
                allowed.Add(child);
            }
            else
            {
                forbidden.Add(child);
            }
        }

        _logger.Log(
            RSLogLevel.Trace,
            "[IndicatorFieldResolver] Resolve END | " +
            $"Allowed=[{string.Join(", ", allowed.Select(f => f.Name))}] | " +
            $"Forbidden=[{string.Join(", ", forbidden.Select(f => f.Name))}]");

        // The returned set wraps these same List instances rather than copies.
        return new IndicatorFieldSet(allowed, forbidden);
    }

    /// <summary>
    /// Succeeds only when three things hold: the binding has a child whose schema name matches the
    /// field's DiscriminatorFieldName (case-insensitive, first match wins), that child holds a
    /// scalar, and the scalar is a key of Variants. For example, DiscriminatorFieldName kind with
    /// YAML kind: CORE and Variants containing CORE yields true and CORE. A missing kind, a
    /// non-scalar value or an empty Variants yields false with null.
    /// </summary>
    private static bool TryResolveDiscriminatorVariant(
        SchemaBinding indicatorItemBinding,
        SchemaNode polymorphicChildSchema,
        out string resolvedVariant)
    {
        resolvedVariant = null;

        if (indicatorItemBinding?.Children == null ||
            polymorphicChildSchema == null ||
            string.IsNullOrWhiteSpace(polymorphicChildSchema.DiscriminatorFieldName))
        {
            return false;
        }

        // Find the discriminator scalar child (e.g. kind: CORE)
        var discriminatorBinding = indicatorItemBinding.Children
            .FirstOrDefault(b =>
                string.Equals(b.SchemaNode?.Name,
                              polymorphicChildSchema.DiscriminatorFieldName,
                              StringComparison.OrdinalIgnoreCase));

        if (discriminatorBinding == null)
        {
            return false;
        }

        if (!YamlNodeSemantics.TryGetScalarValue(discriminatorBinding.YamlNode, out var raw))
        {
            return false;
        }

        // OPEN-GRAMMAR RULE:
        // The parser is not defining variants, only selecting one.
        // If the value matches a known variant, it is resolved.
        // If the value does not match, the parser gates it as forbidden.
        if (polymorphicChildSchema.Variants == null ||
            polymorphicChildSchema.Variants.Count == 0)
        {
            return false;
        }

        // Whether key matching ignores case depends on the comparer of the Variants dictionary.
        if (!polymorphicChildSchema.Variants.ContainsKey(raw))
        {
            // Unknown variant → unresolved.
            return false;
        }

        resolvedVariant = raw;
        return true;
    }
}

/// <summary>
/// Result of IndicatorFieldResolver.Resolve; stores the given lists by reference without checking
/// them.
/// </summary>
public sealed class IndicatorFieldSet
{
    public IReadOnlyList<SchemaNode> Allowed { get; }
    public IReadOnlyList<SchemaNode> Forbidden { get; }

    public IndicatorFieldSet(
        IReadOnlyList<SchemaNode> allowed,
        IReadOnlyList<SchemaNode> forbidden)
    {
        Allowed = allowed;
        Forbidden = forbidden;
    }
}
