/*
 * Keeps a single TokenValidator, created and registered with the security gateway the first time
 * the type is used. Tokens are checked against that instance: a token whose RefID is already in
 * the inherited ValidatedTokens cache passes at once. Otherwise the gateway verifies it, and a
 * token that passes is cached.
 */
using System;
using SecurityServices;

namespace TokenAuthorization
{
    internal sealed class TokenValidator : RegistrableAssembly
    {
        public static TokenValidator GetInstance()
        {
            return TokenValidator.instance;
        }

        private static void SetInstance(TokenValidator value)
        {
            TokenValidator.instance = value;
        }

        internal bool ValidateToken(AuthToken token)
        {
            bool result = false;
            // The result stays false for a null token, and for every token until the static
            // constructor sets isRegistered.
            if (this.isRegistered && token != null)
            {
                // A cache hit by RefID skips the gateway call, and this check keeps the Add below
                // from meeting a duplicate key.
                if (base.ValidatedTokens.ContainsKey(token.RefID))
                {
                    result = true;
                }
                else if (SecurityServicesProvider.Instance.AuthGateway.VerifyToken(token))
                {
                    base.ValidatedTokens.Add(token.RefID, token);
                    result = true;
                }
            }
            return result;
        }

        protected override bool VerifyRequester(AuthToken token)
        {
            // Requesters are accepted by the same rule, so a requester's token is cached once it
            // passes.
            return this.ValidateToken(token);
        }

        private TokenValidator()
        {
        }

        static TokenValidator()
        {
            TokenValidator.instance = new Lazy<TokenValidator>(() => new TokenValidator()).Value;
            // Registration runs before isRegistered is set, so any validation reached during
            // RegisterComponent returns false.
            SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(TokenValidator.GetInstance());
            TokenValidator.GetInstance().isRegistered = true;
        }

        private bool isRegistered;

        private static TokenValidator instance;
    }
}
