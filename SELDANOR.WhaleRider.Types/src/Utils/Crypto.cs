/*
 * Provides hashing and signing helpers: SHA-256 as lowercase hex, HMAC-SHA256 as Base64, and a
 * constant-time comparison suited to checking a computed signature against a received one. Strings
 * are UTF-8 encoded before hashing or comparison.
 */
using System.Security.Cryptography;
using System.Text;

namespace SELDANOR.WhaleRider.Types.Utils;

public static class Crypto
{
    public static string Sha256Hex(byte[] bytes)
    {
        if (bytes == null) throw new ArgumentException(nameof(bytes));
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(bytes);
        // A 32-byte digest becomes 64 lowercase hex characters.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string Sha256Hex(string text)
    {
        if (text == null) throw new ArgumentException(nameof(text));
        // An empty string is accepted and hashes zero bytes.
        return Sha256Hex(Encoding.UTF8.GetBytes(text));
    }

    // Base64(HMAC-SHA256(secret, message))
    public static string HmacSha256Base64(string message, string secret)
    {
        // Empty strings are rejected as well as null, unlike the SHA-256 overloads.
        if (string.IsNullOrEmpty(message)) throw new ArgumentException("message is required", nameof(message));
        if (string.IsNullOrEmpty(secret)) throw new ArgumentException("secret is required", nameof(secret));

        var key = Encoding.UTF8.GetBytes(secret);
        var msg = Encoding.UTF8.GetBytes(message);
        using var hmac = new HMACSHA256(key);
        var hash = hmac.ComputeHash(msg);
        return Convert.ToBase64String(hash);
    }

    // Constant-time string equality to avoid leaking signature bytes via timing.
    // Returns false on unequal lengths or nulls.
    public static bool ConstantTimeEquals(string a, string b)
    {
        if (a is null || b is null) return false;
        var ab = Encoding.UTF8.GetBytes(a);
        var bb = Encoding.UTF8.GetBytes(b);
        // Compares UTF-8 bytes rather than characters, so strings of equal length can still differ
        // in byte length.
        return CryptographicOperations.FixedTimeEquals(ab, bb);
    }
}
