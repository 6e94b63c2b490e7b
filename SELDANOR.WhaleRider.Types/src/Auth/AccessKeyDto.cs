/*
 * Holds one access key of an organization: the key's hash, its owning principal, its kind, when
 * and by whom it was created, and whether it is active.
 */
using HotChocolate;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using System;

namespace SELDANOR.WhaleRider.Types.Auth;

public class AccessKeyDto : OrganizationBaseDto
{
    /// <summary>
    /// GraphQLIgnore leaves the stored hash out of the HotChocolate GraphQL schema.
    /// </summary>
    [GraphQLIgnore]
    public string KeyHash { get; set; }

    [UniqueKey(int.MaxValue)]
    public string PrincipalId { get; set; }

    public AccessKeyKind Kind { get; set; }

    [UniqueKey(int.MaxValue)]
    public DateTime CreatedAt { get; set; }

    public string CreatedByPrincipalId { get; set; }

    public bool IsActive { get; set; }
}
