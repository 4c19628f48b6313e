/*
 * Registers this assembly with the security gateway once, during type initialization, and then
 * checks auth tokens against that gateway, caching tokens that pass under their RefID.
 */
using System;
using SecurityServices;

namespace EvsaNia
{
    internal sealed class EvsaNiaRegistrableAssembly : RegistrableAssembly
    {
        /// <summary>
        /// Static field initializers run before this body, so Instance already exists when it is
        /// registered. The flag is set only after registration.
        /// </summary>
        static EvsaNiaRegistrableAssembly()
        {
            SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(Instance);
            Instance._isInitialized = true;
        }

        public static EvsaNiaRegistrableAssembly Instance { get; private set; } = new Lazy<EvsaNiaRegistrableAssembly>(() => new EvsaNiaRegistrableAssembly()).Value;
        
        private bool _isInitialized;
        
        private EvsaNiaRegistrableAssembly()
        {
        }

        /// <summary>
        /// Returns false before initialization or for a null token. A RefID that is already cached
        /// is accepted without asking the gateway again.
        /// </summary>
        internal bool InternalVerifyRequestor(AuthToken authToken)
        {
            var retVal = false;
            if (_isInitialized && authToken != null)
            {
                if (ValidatedTokens.ContainsKey(authToken.RefID))
                {
                    retVal = true;
                }
                else if (SecurityServicesProvider.Instance.AuthGateway.VerifyToken(authToken))
                {
                    ValidatedTokens.Add(authToken.RefID, authToken);
                    retVal = true;
                }
            }

            return retVal;
        }

        protected override bool VerifyRequester(AuthToken authToken)
        {
            return InternalVerifyRequestor(authToken);
        }
    }
}
