/*
 * Configures the base token provider for one token type: it names the type with a constant and
 * builds an OAuth2 client-credential configuration from application settings. Fetching, caching
 * and expiry checks are left to BaseTokenProvider.
 */
using System.Runtime.CompilerServices;
using Applications.Core;
using BaseServices.Services;
using EltaNia.Services.Security;
using Common;
using Common.Models;
using MetadataServices.Services;

namespace EltaNia.Security
{
    /// <summary>
    /// Torlalor token provider
    /// </summary>
    public sealed class TorlalorTokenProvider : BaseTokenProvider
    {
        #region ITokenProvider Implementations

        /// <inheritdoc />
        public override string TokenType
        {
            // This constant is the metadata key, so changing it means tokens saved under the old
            // value are no longer found.
            [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
            get => AccConstants.TORLALOR_CUSTOM_AUTH_TOKEN_NAME;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TorlalorTokenProvider(IAppSecurityMetadataService metadataService) : base(metadataService)
        {        
        }

        #endregion

        #region Protected Methods

        [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
        protected override IWebServiceConfiguration BuildConfig()
        {
            // Initialize calls this method, and the settings are read at each call, so a later
            // Initialize picks up changed values.
            return new Oauth2ClientCredentialWebServiceConfiguration()
            {
                AuthScope = ApplicationSettingsDataProvider.Instance.GetTorlalorFedratedAuthScope(),
                ClientId = ApplicationSettingsDataProvider.Instance.GetTorlalorFedratedCID(),
                ClientSecret = ApplicationSettingsDataProvider.Instance.GetTorlalorFedratedCS(),
                TokenEndpoint = "",
                TokenGenerationEndpoint = ApplicationSettingsDataProvider.Instance.GetTorlalorFedratedAuthTokenEndpoint()
            };
        }

        #endregion
    }
}
