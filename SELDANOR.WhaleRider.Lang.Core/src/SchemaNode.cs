/*
 * Immutable description of one schema element, set through init properties, covering its value
 * shape, expression traits, polymorphic variants and indicator gating rules.
 */
using System;
using System.Collections.Generic;
using HotChocolate;
using SELDANOR.WhaleRider.Types;
using SELDANOR.WhaleRider.Types.Definitions;
using SELDANOR.WhaleRider.Types.Schema;

namespace SELDANOR.WhaleRider.Lang.Core;

public sealed record SchemaNode
{
    public string Name { get; init; }

    public Type ClrType { get; init; }

    public SchemaStructureKind StructureKind { get; init; }

    public SchemaValueKind ValueKind { get; init; }

    public bool IsRequired { get; init; }

    /// <summary>
    /// For expression nodes, indicates the operator precedence.
    /// Higher numbers bind stronger.
    /// </summary>
    public int Precedence { get; init; } = int.MaxValue;

    public bool IsExpression { get; init; }

    public bool IsIdentifier { get; init; }

    /// <summary>
    /// Name of the sibling field whose scalar value picks an entry in Variants; when blank, the
    /// field resolver skips discriminator gating.
    /// </summary>
    public string DiscriminatorFieldName { get; init; }

    /// <summary>
    /// Variant key (e.g. "CORE") → schema.
    /// </summary>
    public IReadOnlyDictionary<string, SchemaNode> Variants { get; init; }

    /// <summary>
    /// Scopes and AllowedDomains are matched by IndicatorScopeResolver against an indicator item's
    /// domain.
    /// </summary>
    public IReadOnlySet<string> Scopes { get; init; }

    public IReadOnlySet<DataDomain> AllowedDomains { get; init; }

    public string Description { get; init; }

    /// <summary>
    /// Excluded from the HotChocolate GraphQL type.
    /// </summary>
    [GraphQLIgnore]
    public SchemaNode? Parent { get; init; }

    public IReadOnlyDictionary<string, SchemaNode> Children { get; init; }

    public SchemaNode? ItemSchema { get; init; }

    public EnumDefinition EnumDefinition { get; init; }
}
