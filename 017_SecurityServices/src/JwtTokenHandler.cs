/*
 * Wraps the jose-jwt library to sign claim sets with an RSA key and to check their signatures; the
 * gateway passes the same key to both methods.
 */
using Jose;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SecurityServices
{
    internal static class JwtTokenHandler
    {
        /// <summary>
        /// Signs an RS256 token for the component with the given subject, audience and name.
        /// </summary>
        public static string GenerateToken(RSACryptoServiceProvider rsa, string subject, string audience, string name)
        {
            // The jti claim is a fresh GUID, so two tokens for the same component still differ.
            var payload = new Dictionary<string, object>
            {
                { "sub", subject },
                { "aud", audience },
                { "name", name },
                { "iat", DateTimeOffset.UtcNow.ToUnixTimeSeconds() },
                { "jti", Guid.NewGuid().ToString() }
            };
            return JWT.Encode(payload, rsa, JwsAlgorithm.RS256);
        }

        public static bool VerifyToken(RSACryptoServiceProvider rsa, string token)
        {
            try
            {
                // Decode throws when the signature or format is wrong; any exception becomes
                // false, and the decoded payload is discarded.
                JWT.Decode(token, rsa, JwsAlgorithm.RS256);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
