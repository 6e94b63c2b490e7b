/*
 * Configures ASP.NET Core JWT bearer authentication whose signing keys come from an
 * IJwtSigningKeyProvider, chosen by each token's issuer. Build registers the provider as a
 * singleton and turns on issuer, audience, lifetime and signature validation against the
 * configured lists. For each request, OnMessageReceived pulls the token from the Authorization
 * header and, when the issuer is a configured one, loads that issuer's keys asynchronously. The
 * synchronous key resolver later reads those keys from the provider's cache. After a token passes
 * validation, AddClaims copies three custom claims into claims of type "claim".
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using SELDANOR.Framework.Common.Types;
using SELDANOR.Framework.Common.Types.Dtos;
using SELDANOR.Framework.Service.Interface;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace SELDANOR.Framework.Service.Utils.Service;

public sealed class JwtKeyEndpointAuthBuilder : IAuthBuilder
{
	private readonly IJwtSigningKeyProvider _jwksProvider;
	private readonly IEnumerable<string> _validIssuers;
	private readonly IEnumerable<string> _validAudiences;

	public JwtKeyEndpointAuthBuilder(IJwtSigningKeyProvider jwksProvider, IEnumerable<string> validIssuers, IEnumerable<string> validAudiences)
	{
		_jwksProvider = jwksProvider;
		_validIssuers = validIssuers;
		_validAudiences = validAudiences;
	}

	public void Build(IServiceCollection services)
	{
		services.AddSingleton(_jwksProvider);
		services.AddAuthentication("Bearer").AddJwtBearer(delegate (JwtBearerOptions options)
		{
			options.TokenValidationParameters = new TokenValidationParameters
			{
				ValidateIssuer = true,
				ValidateAudience = true,
				ValidateLifetime = true,
				ValidateIssuerSigningKey = true,
				ClockSkew = TimeSpan.FromMinutes(1.0),
				ValidIssuers = _validIssuers,
				ValidAudiences = _validAudiences,
				IssuerSigningKeyResolver = (string token, SecurityToken securityToken, string kid, TokenValidationParameters parameters) =>
				{
					if (string.IsNullOrWhiteSpace(token))
					{
						throw new SecurityTokenException("Token is missing");
					}
					JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
					if (!jwtSecurityTokenHandler.CanReadToken(token))
					{
						throw new SecurityTokenException("Cannot read JWT");
					}
					// The issuer is read from the not-yet-verified token only to choose which
					// cached key set to try; the signature check then uses those keys.
					string issuer = jwtSecurityTokenHandler.ReadJwtToken(token).Issuer;
					if (string.IsNullOrWhiteSpace(issuer))
					{
						throw new SecurityTokenInvalidIssuerException("Issuer missing from token");
					}
					return _jwksProvider.GetCachedKeys(issuer);
				}
			};
			options.Events = new JwtBearerEvents
			{
				OnMessageReceived = async delegate (MessageReceivedContext context)
				{
					// Every space and every case of "Bearer" is stripped, so "Bearer abc.def.ghi"
					// becomes "abc.def.ghi".
					string rawToken = context.Request.Headers["Authorization"].ToString().Replace("Bearer", string.Empty, StringComparison.OrdinalIgnoreCase).Replace(" ", string.Empty, StringComparison.OrdinalIgnoreCase)
						.Trim();
					if (!string.IsNullOrEmpty(rawToken))
					{
						JwtSecurityTokenHandler jwtSecurityTokenHandler = new JwtSecurityTokenHandler();
						if (jwtSecurityTokenHandler.CanReadToken(rawToken))
						{
							JwtSecurityToken token = jwtSecurityTokenHandler.ReadJwtToken(rawToken);
							context.HttpContext.Items["jwt_issuer"] = token.Issuer;
							// Keys are fetched only from the issuers the service is configured with.
							if (_validIssuers.Contains(token.Issuer))
							{
								await _jwksProvider.GetSigningKeysAsync(token.Issuer);
							}
							// When the header is empty or unreadable, context.Token stays unset
							// and the JwtBearer handler falls back to its own parsing of the
							// Authorization header.
							context.Token = rawToken;
						}
					}
				},
				OnTokenValidated = delegate (TokenValidatedContext context)
				{
					AddClaims(context);
					return Task.CompletedTask;
				}
			};
		});
	}

	private void AddClaims(TokenValidatedContext context)
	{
		IEnumerable<Claim> claims = context.Principal.Claims;
		string organizationTypeField = EnumClaimExtensions.GetClaimType<OrganizationType>();
		string roleTypeField = EnumClaimExtensions.GetClaimType<RoleType>();
		string principalTypeField = EnumClaimExtensions.GetClaimType<PrincipalType>();
		string organizationTypeClaim = claims.FirstOrDefault((Claim x) => x.Type == "custom:" + organizationTypeField)?.Value;
		string roleTypeClaim = claims.FirstOrDefault((Claim x) => x.Type == "custom:" + roleTypeField)?.Value;
		string principalTypeClaim = claims.FirstOrDefault((Claim x) => x.Type == "custom:" + principalTypeField)?.Value;
		ClaimsIdentity identity = (ClaimsIdentity)context.Principal.Identity;
		// A missing custom claim leaves its value null, which the Claim constructor rejects with
		// ArgumentNullException, so all three must be present in the token.
		identity.AddClaim(new Claim("claim", organizationTypeClaim));
		identity.AddClaim(new Claim("claim", roleTypeClaim));
		identity.AddClaim(new Claim("claim", principalTypeClaim));
	}
}
