/*
 * Keeps one application token per provider type in the app security metadata and fetches a new one
 * from the IAM client-credential endpoint when needed. Initialize must run first: it builds the
 * web service wrapper from the configuration a subclass supplies, and FetchTokenFromServer throws
 * if that has not happened. FetchToken and GetTokenData read the stored token keyed by the auth
 * token and TokenType. FetchToken and RefreshToken reach the server through FetchTokenFromServer,
 * which writes the new access token and its computed expiry back to metadata. Expiry times are
 * written and read in the same round-trip format, so IsTokenExpired can parse what
 * FetchTokenFromServer stored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EltaNia.Services;
using BaseServices.Services;
using Common;
using Common.Models;
using Applications.Core;
using MetadataServices.Models;
using MetadataServices.Services;
using SecurityServices;

namespace EltaNia.Security
{
    /// <summary>
    /// Class that serves as a base for the IAM token providers
    /// Contains all, or most of the, common logic.
    /// </summary>
    public abstract class BaseTokenProvider : ITokenProvider
    {
        #region Private Members

        /// <summary>
        /// Class name
        /// </summary>
        private readonly string _className = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Metadata service
        /// </summary>
        protected readonly IAppSecurityMetadataService _metadataService;

        /// <summary>
        /// Format that we want to use to parse the expiration datetime
        /// from the metadata.
        /// </summary>
        protected readonly string _tokenDateTimeFormat = "O";

        #endregion

        #region Public Members

        /// <summary>
        /// The actual IAM Webservices wrapper
        /// </summary>
        internal IAMWebservicesWrapper _wrapper;

        #endregion

        #region ITokenProvider Implementations

        /// <summary>
        /// Subclasses return the name that keys this provider's token: it is passed to every
        /// metadata lookup, stamped into each AppTokenDataOM built from a server response, and
        /// shown in the uninitialized-provider error.
        /// </summary>
        public abstract string TokenType { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BaseTokenProvider(IAppSecurityMetadataService metadataService)
        {
            // Constructors have no useful method name to log, so the class name stands in.
            // _className is initialized inside this base constructor, so its value is
            // BaseTokenProvider for every subclass as well.
            string methodName = _className;

            // The argument list is only built when method-level logging is on; the exit log below
            // runs regardless.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.METADATA_SERVICE, Value = metadataService, Type = ParameterTypeNames.IAPPSECURITYMETADATASERVICE } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            _metadataService = metadataService;

            MsgLogger.Instance.WriteLine(_className, methodName);
        }

        /// <summary>
        /// Initialize the provider
        /// </summary>
        /// <param name="authToken">Auth token object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(AuthToken authToken)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.AUTH_TOKEN, Value = authToken, Type = ParameterTypeNames.AUTH_TOKEN } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            // BuildConfig is the subclass hook, and authToken is only logged here, not used.
            // Calling Initialize again replaces the wrapper with one built from a new BuildConfig
            // call.
            _wrapper = new IAMWebservicesWrapper(BuildConfig());

            MsgLogger.Instance.WriteLine(_className, methodName);
        }

        #endregion

        #region ITokenProvider Implementations

        /// <summary>
        /// Fetch the token from an appropriate source
        /// </summary>
        /// <param name="authToken">Auth token object</param>
        /// <param name="requestType">Request type</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> FetchToken(AuthToken authToken, RequestType requestType)
        {
            string methodName = nameof(FetchToken);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.AUTH_TOKEN, Value = authToken, Type = ParameterTypeNames.AUTH_TOKEN },
                new Argument() { Name = ParameterNames.REQUEST_TYPE, Value = requestType, Type = ParameterTypeNames.REQUEST_TYPE } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            //Fetch app token from metadata
            AppTokenDataOM appToken = _metadataService.FetchAppToken(authToken, TokenType);

            // Online requests may reach the server; any other request type only reports whether a
            // stored token exists.
            if (requestType == RequestType.Online)
            {
                // The order matters: IsTokenExpired dereferences the token, so the null check must
                // come first.
                if (
                    appToken == null ||
                    IsTokenExpired(appToken))
                {
                    // The token is missing or expired, so get a new one and report whether it was
                    // stored.
                    var boolVal = await FetchTokenFromServer(authToken);
                    MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = boolVal });
                    return boolVal;
                }
                else
                {
                    // A cached token that has not expired exists, so no network call is made.
                    MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = true });
                    return true;
                }
            }
            else
            {
                // Offline callers get true for any stored token, even an expired one, because
                // expiry is not checked on this path.
                bool boolVal = appToken != null;
                MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = boolVal });
                return boolVal;
            }

        }

        /// <summary>
        /// Refresh the authroization token
        /// </summary>
        /// <param name="authToken">Auth token object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> RefreshToken(AuthToken authToken)
        {
            string methodName = nameof(RefreshToken);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.AUTH_TOKEN, Value = authToken, Type = ParameterTypeNames.AUTH_TOKEN } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            // Refresh always goes to the server, ignoring whatever is cached and when it expires.
            var boolVal = await FetchTokenFromServer(authToken);
            MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = true });
            return boolVal;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Build the config object
        /// </summary>
        protected abstract IWebServiceConfiguration BuildConfig();

        /// <summary>
        /// Check if the token is expired
        /// </summary>
        /// <param name="token">Token object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsTokenExpired(AppTokenDataOM token)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.TOKEN, Value = token, Type = ParameterTypeNames.APPTOKENDATAOM } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            // The expiry string is expected in the round-trip "O" format written by
            // FetchTokenFromServer; a string in any other format makes ParseExact throw
            // FormatException.
            DateTime tokenExpiration = DateTime.ParseExact(token.ExpirationTime, _tokenDateTimeFormat, null);
            // A current time equal to the expiry counts as expired. Example: with a stored expiry
            // of 11:00:00, a current time of 11:00:00 gives true and 10:59:59 gives false.
            var boolVal = DateTime.Now >= tokenExpiration;
            MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = boolVal });
            return boolVal;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetch the client credential auth token from the server
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected async Task<bool> FetchTokenFromServer(AuthToken authToken)
        {
            string methodName = nameof(FetchTokenFromServer);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.AUTH_TOKEN, Value = authToken, Type = ParameterTypeNames.AUTH_TOKEN } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            // This guards against FetchToken or RefreshToken being called before Initialize has
            // created the wrapper.
            if (_wrapper == null) throw new InvalidOperationException($"Please initialize the provider first - {TokenType}.");
            var response = await _wrapper.RequestClientCredAuthorizationToken();
            // A null response means no token was obtained, so metadata is left unchanged and false
            // is returned.
            if (response == null)
            {
                MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = false });
                return false;
            }

            // expires_in is a lifetime in seconds, turned into an absolute local time. Example:
            // "3600" received at 10:00:00 gives an expiry of 11:00:00. A value that is not an
            // integer makes Int32.Parse throw.
            DateTime tokenExpiration = DateTime.Now.AddSeconds(Int32.Parse(response["expires_in"]));
            // The current time and the computed expiry are both written in the "O" format that
            // IsTokenExpired parses back.
            AppTokenDataOM appToken = new AppTokenDataOM(
                TokenType,
                response["access_token"],
                DateTime.Now.ToString(_tokenDateTimeFormat),
                tokenExpiration.ToString(_tokenDateTimeFormat));

            // Add or update existing app security token in the metadata
            var boolVal = _metadataService.AddOrUpdateAppToken(authToken, appToken);
            // The result reflects whether the metadata write succeeded, not only whether the
            // server responded.
            MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.BOOLEAN, Value = boolVal });
            return boolVal;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the stored token data for this provider
        /// </summary>
        /// <param name="authToken">Auth token object</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppTokenDataOM GetTokenData(AuthToken authToken)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.METHODINFO))
            {
                //Prepare argument list
                List<Argument> argumentList = new List<Argument>{
                new Argument() { Name = ParameterNames.AUTH_TOKEN, Value = authToken, Type = ParameterTypeNames.AUTH_TOKEN } };

                //Log the method invocation
                MsgLogger.Instance.WriteLine(_className, methodName, argumentList);
            }

            // This returns whatever metadata holds for this TokenType, without checking expiry or
            // contacting the server.
            AppTokenDataOM appToken = _metadataService.FetchAppToken(authToken, TokenType);
            MsgLogger.Instance.WriteLine(_className, methodName, new ReturnValue() { Type = ParameterTypeNames.APPTOKENDATAOM, Value = appToken });
            return appToken;
        }

        #endregion
    }
}
