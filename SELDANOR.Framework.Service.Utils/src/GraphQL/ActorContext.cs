/*
 * Carries the caller's organization, principal and role as init-only values, so each one is fixed
 * once the object is constructed.
 */
using SELDANOR.Framework.Common.Types.Dtos;

namespace SELDANOR.Framework.Service.Utils.GraphQL
{
    public sealed class ActorContext
    {
        public string OrganizationId { get; init; }
        public OrganizationType OrganizationType { get; init; }
        public string PrincipalId { get; init; }
        public PrincipalType PrincipalType { get; init; }
        public RoleType RoleType { get; init; }
    }
}
