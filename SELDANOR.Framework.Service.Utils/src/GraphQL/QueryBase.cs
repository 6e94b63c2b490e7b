/*
 * A base for GraphQL query types that limits entity queries to the caller's organization. The
 * caller's identity comes from the bearer token of the current HTTP request. GetSecurityToken
 * parses the Authorization header, ValidateSecurityToken checks signature, issuer, audience and
 * lifetime against the service's JwtBearer settings and keys from IJwtSigningKeyProvider, and
 * ActorContext maps the custom claims. QueryEntitiesAsync refuses to run without that context,
 * caps paging and ANDs an organization filter onto the caller's filter before querying the data
 * store repository.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using HotChocolate;
using SELDANOR.Framework.Common.Types.Interfaces;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.DataBase.Interface;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Common.Utils;
using System.Linq.Expressions;
using Microsoft.IdentityModel.Tokens;
using SELDANOR.Framework.Service.Utils.Service;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Options;

namespace SELDANOR.Framework.Service.Utils.GraphQL
{
    public abstract class QueryBase
    {
        #region Protected Fields
        protected readonly IHttpContextAccessor _httpContextAccessor;
        protected readonly IRSLogger _logger;
        protected readonly IRepositoryFactory _adminRepositoryFactory;
        protected readonly IRepositoryFactory _dataStoreRepositoryFactory;
        /// <summary>
        /// Upper bound on rows per query; it is the default page size and also the cap on a
        /// caller's limit.
        /// </summary>
        protected readonly int _maxResultsLimit;
        #endregion

        #region Constructor

        public QueryBase([Service] IHttpContextAccessor httpContextAccessor, IRSLogger logger, IRepositoryFactory adminRepositoryFactory, IRepositoryFactory dataStoreRepositoryFactory, int maxResultsLimit)
        {
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _adminRepositoryFactory = adminRepositoryFactory;
            _dataStoreRepositoryFactory = dataStoreRepositoryFactory;
            _maxResultsLimit = maxResultsLimit;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Computed on every access, so the header is parsed and validated again each time. It is
        /// null when the token is missing, malformed or fails validation.
        /// </summary>
        protected ActorContext ActorContext
        {
            get
            {
                JwtSecurityToken securityToken = ValidateSecurityToken(GetSecurityToken(_httpContextAccessor.HttpContext.Request.Headers.Authorization));

                if (securityToken != null)
                {
                    // Map the claims to the ActorContext object
                    var organizationType = EnumClaimExtensions.GetClaimType<OrganizationType>();
                    var principalType = EnumClaimExtensions.GetClaimType<PrincipalType>();
                    var roleType = EnumClaimExtensions.GetClaimType<RoleType>();

                    var claims = securityToken.Payload.Claims;
                    var organizationId = claims.FirstOrDefault(x => x.Type == "custom:organization_id")?.Value;
                    var principalId = claims.FirstOrDefault(x => x.Type == "custom:principal_id")?.Value;
                    // The three enum-valued fields use claim names of custom: plus the name
                    // GetClaimType returns for that enum, while the two ids use fixed claim names.
                    var organizationTypeString = claims.FirstOrDefault(x => x.Type == ("custom:" + organizationType))?.Value;
                    var principalTypeString = claims.FirstOrDefault(x => x.Type == ("custom:" + principalType))?.Value;
                    var roleTypeString = claims.FirstOrDefault(x => x.Type == ("custom:" + roleType))?.Value;

                    return new ActorContext
                    {
                        OrganizationId = organizationId,
                        OrganizationType = organizationTypeString.FromClaimValue<OrganizationType>(),
                        PrincipalId = principalId,
                        PrincipalType = principalTypeString.FromClaimValue<PrincipalType>(),
                        RoleType = roleTypeString.FromClaimValue<RoleType>(),
                    };
                }

                return null;
            }
        }
        #endregion

        #region Protected Methods
        protected async Task<T[]> QueryEntitiesAsync<T>(Filter filter, Sort sort, Paginate paginate) where T: OrganizationBaseDto, new()
        {
            if (ActorContext == null)
            {
                throw new Exception($"can't query entities without a valid token");
            }

            // With _maxResultsLimit 100, null paging becomes skip 0 limit 100. A request for skip
            // 20 limit 500 becomes skip 20 limit 100, and a limit of 50 is kept.
            if (paginate == null)
            {
                paginate = new Paginate(0, _maxResultsLimit);
            }

            if (paginate.Limit > _maxResultsLimit)
            {
                paginate = new Paginate(paginate.Skip, _maxResultsLimit);
            }

            // Builds x => x.OrganizationId == this.ActorContext.OrganizationId. The right side
            // reads the ActorContext property of this instance, not a copied value, so the id
            // comes from the token whenever the expression is evaluated.
            var parameter = Expression.Parameter(typeof(T), "x");
            var constantOrganizationFilter = Expression.Equal(
                Expression.Property(parameter, nameof(OrganizationBaseDto.OrganizationId)),
                Expression.Property(Expression.Property(Expression.Constant(this, typeof(QueryBase)), "ActorContext"), nameof(ActorContext.OrganizationId)));

            var organizationFilter = Filter.Build(Expression.Lambda<Func<T, bool>>(constantOrganizationFilter, parameter));

            // Joining with And means the caller's filter can only narrow results within the
            // actor's organization.
            filter = filter.Join(organizationFilter, BooleanOperator.And);

            return await _dataStoreRepositoryFactory.Get<T>()
                                                    .FindAsync(filter, sort, paginate)
                                                    .ToArrayAsync();
        }

        /// <summary>
        /// Runs the same organization-scoped query on T and converts the rows to R through
        /// DownCast.
        /// </summary>
        protected async Task<R[]> QueryEntities<T, R>(Filter filter, Sort sort, Paginate paginate) where T : OrganizationBaseDto, new()
                                                                                                   where R : OrganizationBaseDto, new()
        {
            return (await QueryEntitiesAsync<T>(filter, sort, paginate)).DownCast<T, R>();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Every failure path, including any exception thrown during validation, yields null, which
        /// ActorContext then returns as null.
        /// </summary>
        private JwtSecurityToken ValidateSecurityToken(JwtSecurityToken securityToken)
        {
            try
            {
                if (securityToken == null || string.IsNullOrEmpty(securityToken.Issuer))
                {
                    return null;
                }

                // The key provider and the bearer options come from the request's service
                // provider; without a key provider the token counts as invalid.
                var keyProvider = _httpContextAccessor.HttpContext?.RequestServices?.GetService(typeof(IJwtSigningKeyProvider)) as IJwtSigningKeyProvider;
                if (keyProvider == null)
                {
                    return null;
                }

                // Only the issuers and audiences that the service's bearer authentication is configured with are trusted.
                var bearerParameters = (_httpContextAccessor.HttpContext?.RequestServices?.GetService(typeof(IOptionsMonitor<JwtBearerOptions>)) as IOptionsMonitor<JwtBearerOptions>)?.Get(JwtBearerDefaults.AuthenticationScheme).TokenValidationParameters;
                var issuer = securityToken.Issuer;
                // Checking the issuer before fetching keys means keys are only requested for
                // issuers listed in the default scheme's JwtBearer options.
                if (bearerParameters?.ValidIssuers == null || !bearerParameters.ValidIssuers.Contains(issuer))
                {
                    return null;
                }

                // Cached keys are used when present; otherwise they are fetched, and the calling
                // thread blocks until the fetch completes.
                var keys = keyProvider.GetCachedKeys(issuer);
                if (keys == null || keys.Count == 0)
                {
                    keys = keyProvider.GetSigningKeysAsync(issuer).GetAwaiter().GetResult();
                }

                if (keys == null || keys.Count == 0)
                {
                    return null;
                }

                // ValidateToken checks issuer, audience, lifetime and signature on the raw token
                // text and throws on any failure, which the catch turns into null.
                var validationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidIssuers = bearerParameters.ValidIssuers,
                    ValidateAudience = true,
                    ValidAudiences = bearerParameters.ValidAudiences,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    RequireSignedTokens = true,
                    IssuerSigningKeys = keys
                };

                var handler = new JwtSecurityTokenHandler();
                handler.ValidateToken(securityToken.RawData, validationParameters, out SecurityToken validatedToken);

                return validatedToken as JwtSecurityToken;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Turns an Authorization header value into a parsed token, or null when it is empty, has
        /// the wrong shape or cannot be read.
        /// </summary>
        private static JwtSecurityToken GetSecurityToken(string jwtToken)
        {
            try
            {
                if (string.IsNullOrEmpty(jwtToken))
                {
                    return null;
                }

                // A Bearer prefix stays in the first segment, so Bearer aaa.bbb.ccc still splits
                // into three parts; any other count is rejected before parsing.
                var parts = jwtToken.Split('.');
                if (parts.Length != 3)
                {
                    return null;
                }

                if(jwtToken.StartsWith("Bearer", StringComparison.OrdinalIgnoreCase))
                {
                    // Removes every occurrence of Bearer and every space, so Bearer aaa.bbb.ccc
                    // becomes aaa.bbb.ccc.
                    jwtToken = jwtToken.Replace("Bearer", string.Empty).Replace(" ", string.Empty);
                }

                var handler = new JwtSecurityTokenHandler();
                // ReadJwtToken throws on a malformed token, and the catch below turns that into
                // null.
                var securityToken = handler.ReadJwtToken(jwtToken);

                if (!handler.CanReadToken(jwtToken))
                {
                    return null;
                }

                return securityToken;
            }
            catch
            {
                return null;
            }
        }
        #endregion

    }
}
