using SecurityServices;

namespace MetadataServices
{
    /// <summary>
    /// Provides a singleton instance of the RegistrableAssembly abstract class for the MetadataServices module
    /// </summary>
    sealed class MetadataRegistrableService : RegistrableAssembly
    {
        /// <summary>
        /// Set from the runtime type name in the constructor and passed to every log message as the
        /// class name.
        /// </summary>
        private string NAME;
        /// <summary>
        /// Only set after registration with the auth gateway succeeds; until then every token is
        /// rejected.
        /// </summary>
        private bool Registered;

        /// <summary>
        /// Provides singleton instance for accessing the MetadataRegistrableService class
        /// </summary>
        public static readonly MetadataRegistrableService Instance = new System.Lazy<MetadataRegistrableService>(() =>
        {
            // Registration happens inside the Lazy factory, so the component is registered exactly
            // once, when Instance is first initialized.
            var instance = new MetadataRegistrableService();
            SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(instance);
            // Set after RegisterComponent returns; if that call throws, Instance fails to
            // initialize.
            instance.Registered = true;

            return instance;
        }).Value;

        private MetadataRegistrableService()
        {
            NAME = this.GetType().Name;
        }

        /// <summary>
        /// Verifies that a valid authorization token exists prior to allowing certain functions to be executed
        /// </summary>
        /// <param name="authToken">the authorization token</param>
        /// <returns>true if token is in a valid state and component is registered; false otherwise</returns>
        internal bool InternalVerifyRequestor(SecurityServices.AuthToken authToken)
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.DEBUG);
            bool ret = false;

            // A null token or an unregistered component always yields false without contacting the
            // gateway.
            if (Registered && authToken != null)
            {
                // Tokens already verified are served from the cache by RefID, so the gateway is
                // asked only on first sight.
                if (ValidatedTokens.ContainsKey(authToken.RefID))
                {
                    ret = true;
                }
                else if (SecurityServicesProvider.Instance.AuthGateway.VerifyToken(authToken))
                {
                    // Add throws if another caller cached the same RefID between the check and
                    // this line.
                    ValidatedTokens.Add(authToken.RefID, authToken);
                    ret = true;
                }
            }

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD(), null, new Common.Models.ReturnValue { Type = "bool", Value = ret }), Applications.Core.LogLevel.DEBUG);

            return ret;
        }

        /// <summary>
        /// Verifies that a valid authorization token exists prior to allowing certain functions to be executed
        /// </summary>
        /// <param name="authToken">the authorization token</param>
        /// <returns>true if token is in a valid state and component is registered; false otherwise</returns>
        protected override bool VerifyRequester(SecurityServices.AuthToken authToken)
        {
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD()), Applications.Core.LogLevel.DEBUG);

            // Delegates so the override and the internal entry point share one check and one token
            // cache.
            bool ret = InternalVerifyRequestor(authToken);

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, Common.Logger.GET_CURRENT_METHOD(), NAME, Common.Logger.GET_CURRENT_METHOD(), null, new Common.Models.ReturnValue { Type = "bool", Value = ret }), Applications.Core.LogLevel.DEBUG);

            return ret;
        }
    }
}
