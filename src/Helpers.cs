using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Supabase.Obvanor
{
    /// <summary>
    /// PKCE values (RFC 7636).
    /// </summary>
    public static class Helpers
    {
        /// <summary>
        /// A fresh random code verifier: 32 random bytes as 43 base64url characters.
        /// </summary>
        public static string GenerateNonce() => Base64UrlEncoder.Encode(RandomNumberGenerator.GetBytes(32));

        /// <summary>
        /// The S256 code challenge of a verifier: base64url of its SHA-256 hash, without padding.
        /// </summary>
        public static string GeneratePKCENonceVerifier(string codeVerifier) =>
            Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
    }
}
