/*
 * Defines a pluggable source of authentication tokens, named by its TokenType string. A provider
 * initializes from an AuthToken, fetches in online or offline mode, refreshes, and reads the token
 * data; TokenTypes holds two such names.
 */
using EltaNia.Services;
using MetadataServices.Models;
using SecurityServices;
using System.Threading.Tasks;

namespace EltaNia.Security
{
    public interface ITokenProvider
    {
        string TokenType { get; }
        void Initialize(AuthToken authToken);
        Task<bool> FetchToken(AuthToken authToken, RequestType requestType);
        Task<bool> RefreshToken(AuthToken authToken);
        AppTokenDataOM GetTokenData(AuthToken authToken);
    }
    public static class TokenTypes
    {
        public const string Torlalor = "torlalor_iam";
        public const string ADP = "adp_iam";
    }
}
