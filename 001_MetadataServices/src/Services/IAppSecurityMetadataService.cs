/*
 * Saves app token data or fetches it by token type, each call taking an AuthToken.
 */
using MetadataServices.Models;
using SecurityServices;

namespace MetadataServices.Services
{
    public interface IAppSecurityMetadataService
    {
        bool AddOrUpdateAppToken(AuthToken authToken, AppTokenDataOM token);
        AppTokenDataOM FetchAppToken(AuthToken authToken, string tokenType);
    }
}
