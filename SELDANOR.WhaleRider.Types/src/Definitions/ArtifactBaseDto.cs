/*
 * Abstract base for named artifacts owned by a principal, adding a name, owner id and timestamps
 * on top of the organization base; strategies, risk policies, simulations and broker executions
 * inherit these fields.
 */
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.WhaleRider.Types.Schema;
using System;
using System.ComponentModel;

namespace SELDANOR.WhaleRider.Types.Definitions;

public abstract class ArtifactBaseDto : OrganizationBaseDto, IContextBase
{
    [UniqueKey]
    [SchemaField("NAME", SchemaStructureKind.SCALAR, true, false, false, 1)]
    [Description("Unique name used to identify this artifact.")]
    public string Name { get; set; } = default!;
    [UniqueKey] public string PrincipalId { get; set; } = default!;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; } 
}
