/*
 * Fetches an issuer's JSON Web Key Set over HTTP, parses it into signing keys and caches them per
 * issuer in the supplied memory cache so token validation can reuse them. GetSigningKeysAsync
 * reads the cache first and fetches only on a miss. Fetches are serialised through one static
 * semaphore, and the cache is checked again once the semaphore is held, so callers queued behind a
 * fetch get the freshly stored keys instead of fetching again. GetCachedKeys reads the same entry
 * without fetching, and both methods name the entry through CurrentKey.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.IdentityModel.Tokens;

namespace SELDANOR.Framework.Service.Utils.Service
{
    public sealed class CognitoJwksSigningKeyProvider : IJwtSigningKeyProvider
    {
        private readonly HttpClient _httpClient;
        private readonly IMemoryCache _cache;
        /// <summary>
        /// How long the cached keys may go unread before the entry expires; the absolute expiration
        /// still ends the entry at its fixed time even if it keeps being read.
        /// </summary>
        private readonly TimeSpan _slidingExpiration;
        private readonly TimeSpan _absoluteExpiration;

        // single shared lock for all fetches across all instances
        private static readonly SemaphoreSlim _fetchLock = new SemaphoreSlim(1, 1);

        public CognitoJwksSigningKeyProvider(
            HttpClient httpClient,
            IMemoryCache cache,
            TimeSpan slidingExpiration,
            TimeSpan absoluteExpiration)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _cache = cache ?? throw new ArgumentNullException(nameof(cache));
            _slidingExpiration = slidingExpiration;
            _absoluteExpiration = absoluteExpiration;
            // The five-second limit is set on the supplied client instance itself, so it also
            // governs any other request made through that same instance.
            _httpClient.Timeout = TimeSpan.FromSeconds(5);
        }

        public async Task<IReadOnlyCollection<SecurityKey>> GetSigningKeysAsync(string issuer)
        {
            if (string.IsNullOrWhiteSpace(issuer))
                throw new ArgumentException("Issuer is required", nameof(issuer));

            if (_cache.TryGetValue(CurrentKey(issuer), out IReadOnlyCollection<SecurityKey> cachedKeys))
                return cachedKeys;

            // Prevent stampede (multiple concurrent fetches)
            await _fetchLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // Double-check after acquiring the lock
                if (_cache.TryGetValue(CurrentKey(issuer), out cachedKeys))
                    return cachedKeys;

                // The issuer is used verbatim as the base, so for an issuer X the request goes to
                // X/.well-known/jwks.json with nothing trimmed or normalised.
                var jwksUrl = $"{issuer}/.well-known/jwks.json";
                // A non-success status or a timeout throws here, before anything is cached, so the
                // next call tries the fetch again.
                var json = await _httpClient.GetStringAsync(jwksUrl).ConfigureAwait(false);

                var jwks = new JsonWebKeySet(json);
                var keys = jwks.GetSigningKeys();

                var options = new MemoryCacheEntryOptions
                {
                    SlidingExpiration = _slidingExpiration,
                    AbsoluteExpirationRelativeToNow = _absoluteExpiration
                };

                // Copying into a list fixes the key set that is stored in the cache and handed
                // back to every caller reading this entry until it expires.
                var snapshot = new List<SecurityKey>(keys);
                _cache.Set(CurrentKey(issuer), snapshot, options);

                return snapshot;
            }
            catch
            {
                // Fail clearly: validation must not proceed without keys
                throw;
            }
            finally
            {
                _fetchLock.Release();
            }
        }

        /// <summary>
        /// Synchronous and never fetches; returns null until GetSigningKeysAsync has filled the cache
        /// for this issuer.
        /// </summary>
        public IReadOnlyCollection<SecurityKey> GetCachedKeys(string issuer)
        {
            if (_cache.TryGetValue(CurrentKey(issuer), out IReadOnlyCollection<SecurityKey> keys))
                return keys;

            return null;
        }

        private static string CurrentKey(string issuer) => $"jwks::{issuer}::current";
    }
}
