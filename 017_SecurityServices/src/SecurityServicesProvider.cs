/*
 * Holds one process-wide provider whose constructor builds the auth gateway, so callers of
 * Instance.AuthGateway share one gateway and its registrations.
 */
using System;
using System.Security.Cryptography;

namespace SecurityServices
{
    public class SecurityServicesProvider
    {
        /// <summary>
        /// Built during static initialization; the setter is private and nothing here reassigns it.
        /// </summary>
        public static SecurityServicesProvider Instance { get; private set; } = new Lazy<SecurityServicesProvider>(() => new SecurityServicesProvider()).Value;

        private IAuthGateway authGateway;

        private SecurityServicesProvider()
        {
            Init();
        }

        public IAuthGateway AuthGateway
        {
            get
            {
                return authGateway;
            }
        }

        private void Init()
        {
            authGateway = new AuthGateway();
        }
    }
}
