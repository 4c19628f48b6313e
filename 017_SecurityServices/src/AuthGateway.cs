/*
 * Issues one RS256-signed JWT per component assembly file and verifies tokens against the same
 * key. RegisterComponent keys each token by the instance's assembly location, stores it and sets
 * it on the instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;

namespace SecurityServices
{
    internal class AuthGateway : IAuthGateway
    {
        private readonly Dictionary<string, AuthToken> generatedJWTTokens = new Dictionary<string, AuthToken>();
        /// <summary>
        /// Created once and shared by every gateway, so both signing and verifying use this one
        /// key.
        /// </summary>
        private static readonly RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(4096);

        public void RegisterComponent(RegistrableAssembly registrableInstance)
        {
            if (registrableInstance == null)
                throw new InvalidOperationException();

            var registrableType = registrableInstance.GetType();
            string componentLocation = registrableType.Assembly.Location;

            // A second instance whose type lives in an already registered assembly file throws,
            // whatever its type.
            if (generatedJWTTokens.ContainsKey(componentLocation))
                throw new InvalidOperationException();

            string subject = "issuer.example";
            string audiance = componentLocation;
            AuthToken authToken = new AuthToken(JwtTokenHandler.GenerateToken(rsaCsp, subject, audiance, registrableType.FullName), audiance,  registrableInstance);
            generatedJWTTokens.Add(componentLocation, authToken);
            // Set last, so a duplicate registration leaves Token unchanged.
            registrableInstance.Token = authToken;
        }

        public bool VerifyToken(AuthToken authToken)
        {
            return JwtTokenHandler.VerifyToken(rsaCsp, authToken.JWT);
        }
    }
}
