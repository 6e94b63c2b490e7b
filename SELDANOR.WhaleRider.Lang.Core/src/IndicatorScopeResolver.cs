/*
 * Decides whether one indicator field may appear, given the item's resolved domain. The field must
 * carry a scope matching that domain, and when it lists allowed domains, the domain must be one of
 * them.
 */
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.WhaleRider.Contracts;
using SELDANOR.WhaleRider.Types.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELDANOR.WhaleRider.Lang.Core;

/// <summary>
/// Determines whether a schema node is allowed inside an indicator item,
/// based on the item's resolved domain and the node's declared scopes.
/// Pure and deterministic.
/// </summary>
public sealed class IndicatorScopeResolver : IIndicatorScopeResolver
{
    private readonly IRSLogger _logger;

    public IndicatorScopeResolver(IRSLogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public bool IsAllowed(SchemaNode indicatorItemFieldSchema,DataDomain? domain)
    {
        if (indicatorItemFieldSchema == null)
            return false;

        var scopes = indicatorItemFieldSchema.Scopes;
        var allowedDomains = indicatorItemFieldSchema.AllowedDomains;

        // --- Trace: resolver evaluation ---
        _logger.Log(
            RSLogLevel.Trace,
            "IndicatorScopeResolver.IsAllowed | " +
            $"Field={indicatorItemFieldSchema.Name} | " +
            $"Domain={domain?.ToString() ?? "NONE"} | " +
            $"Scopes=[{Format(scopes)}] | " +
            $"AllowedDomains=[{FormatDomains(allowedDomains)}]");

        // No scopes → not allowed
        if (scopes == null || scopes.Count == 0)
            return false;

        var contains_core = scopes.Contains("CORE");
        var contains_derived = scopes.Contains("DERIVED");
        var contains_position = scopes.Contains("POSITION");

        // Scope gating by domain
        bool scopeOk;
        // With no domain, a field needs both the CORE and DERIVED scopes. For example, Scopes
        // {CORE} with a null domain is rejected, while {CORE, DERIVED} passes.
        if (domain == null)
        {
            scopeOk = contains_core && contains_derived;
        }
        else if (domain == DataDomain.DERIVED)
        {
            scopeOk = contains_derived;
        }
        else if (domain == DataDomain.POSITION)
        {
            scopeOk = contains_position;
        }
        else // any other domain
        {
            // Every domain other than DERIVED and POSITION is gated by the CORE scope.
            scopeOk = contains_core;
        }

        if (!scopeOk)
            return false;

        // Domain gating (if declared)
        if (allowedDomains != null && allowedDomains.Count > 0)
        {
            // A null domain always fails here, so a field that declares AllowedDomains is rejected
            // whenever the item has no resolved domain, even if its scopes would pass.
            if (domain == null || !allowedDomains.Contains(domain.Value))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Formatting helpers for the trace line only; null and empty sets both print as empty
    /// brackets.
    /// </summary>
    private static string Format(IReadOnlySet<string> scopes)
    {
        if (scopes == null || scopes.Count == 0)
            return string.Empty;

        return string.Join(", ", scopes);
    }

    private static string FormatDomains(IReadOnlySet<DataDomain> domains)
    {
        if (domains == null || domains.Count == 0)
            return string.Empty;

        return string.Join(", ", domains);
    }
}
