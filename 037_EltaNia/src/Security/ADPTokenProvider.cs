/*
 * Supplies a token provider configured for OAuth2 client credentials. It passes the metadata
 * service to its base class, reports a fixed token type, and overrides BuildConfig to combine
 * settings-derived credentials with a fixed token path.
 */
using EltaNia;
using EltaNia.Services.Security;
using BaseServices.Services;
using MetadataServices.Services;
using System.Runtime.CompilerServices;

namespace EltaNia.Security;

public sealed class ADPTokenProvider : BaseTokenProvider
{
    /// <summary>
    /// Returned unchanged by TokenType.
    /// </summary>
    private const string TokenTypeName = "TOKEN_TYPE_PLACEHOLDER";

    public override string TokenType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => TokenTypeName;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ADPTokenProvider(IAppSecurityMetadataService metadataService) : base(metadataService) { }

    /// <summary>
    /// Builds a new configuration on each call, so the client ID, secret and generation endpoint
    /// reflect the settings singleton at that moment; only the token endpoint path is constant.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IWebServiceConfiguration BuildConfig() => new Oauth2ClientCredentialWebServiceConfiguration
    {
        ClientId = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformCID(),
        ClientSecret = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformCS(),
        TokenEndpoint = "/planningservices-pmp-platform/utils/oauth2/adp/token",
        TokenGenerationEndpoint = ApplicationSettingsDataProvider.Instance.GetEvsaNiaPlatformAuthTokenEndpoint()
    };
}
