/*
 * Supplies JWT signing keys per issuer; QueryBase reads cached keys first and fetches only when
 * none are cached.
 */
using Microsoft.IdentityModel.Tokens;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SELDANOR.Framework.Service.Utils.Service
{
    public interface IJwtSigningKeyProvider
    {
        Task<IReadOnlyCollection<SecurityKey>> GetSigningKeysAsync(string issuer);

        IReadOnlyCollection<SecurityKey> GetCachedKeys(string issuer);
    }
}
