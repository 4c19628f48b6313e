using Jose;
using System.Security.Cryptography;

namespace SecurityServices
{
    internal static class JwtTokenHandler
    {
        /// <summary>
        /// Returns true only if the token's RS256 signature checks against this key; any decode
        /// failure, null input included, returns false.
        /// </summary>
        public static bool VerifyToken(RSACryptoServiceProvider rsa, string token)
        {
            try
            {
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
