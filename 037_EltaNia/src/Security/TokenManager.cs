/*
 * Keeps one token provider for each token type and runs the same operation across all of them.
 * Register initializes a provider and files it under its TokenType, and it returns the manager so
 * that calls can be chained. FetchAll and RefreshAll await each stored provider in turn.
 * GetProvider looks up one provider by its type. GetEarliestTokenExpiry reduces every provider's
 * token data to the soonest expiry. Every method logs its arguments when trace logging is enabled,
 * and it writes a trace entry on return.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;

using EltaNia.Services;
using Common;
using Common.Models;
using MetadataServices.Models;
using SecurityServices;

namespace EltaNia.Security
{
    public class TokenManager
    {
        /// <summary>
        /// Cached once so that every log message names this class without recomputing the type
        /// name.
        /// </summary>
        private readonly string _className;
        /// <summary>
        /// Keyed by each provider's TokenType with the default string comparer, so lookups are
        /// ordinal and case-sensitive, and a type can hold only one provider.
        /// </summary>
        private readonly Dictionary<string, ITokenProvider> _providers;

        public TokenManager()
        {
            _className = typeof(TokenManager).Name;
            _providers = new Dictionary<string, ITokenProvider>();
        }

        /// <summary>
        /// Register a token provider and initialize it
        /// </summary>
        public TokenManager Register(ITokenProvider provider, AuthToken? authToken)
        {
            var methodName = nameof(Register);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argLst = new List<Argument>()
                {
                    new Argument() { Name = nameof(provider), Value = provider, Type = nameof(ITokenProvider) },
                    new Argument() { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) }
                };
                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                    methodName, argLst), LogLevel.Trace);
            }

            // Initialization runs before the provider is stored. If Initialize throws, this
            // provider is not added and any earlier provider of the same type stays registered.
            provider.Initialize(authToken);
            // The indexer replaces an existing entry with the same TokenType instead of throwing
            // as Add would, so the last registration for a type wins.
            _providers[provider.TokenType] = provider;

            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                methodName, null, null, new Common.Models.ReturnValue() { Type = nameof(TokenManager) , Value = this}), LogLevel.Trace);

            // Returning the manager itself allows chains such as new TokenManager().Register(a,
            // t).Register(b, t).
            return this;
        }

        /// <summary>
        /// Fetch (and, if needed, refresh) all registered tokens
        /// </summary>
        public async Task<bool> FetchAll(AuthToken? authToken, RequestType requestType)
        {
            var methodName = nameof(FetchAll);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argLst = new List<Argument>()
                {
                     new Argument() { Name = nameof(requestType), Value = requestType, Type = nameof(RequestType) },
                     new Argument() { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) }
                };
                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                    methodName, argLst), LogLevel.Trace);
            }

            // Providers are awaited one after another in dictionary enumeration order, never in
            // parallel. With no providers registered, the loop is skipped and the method returns
            // true.
            foreach (var provider in _providers.Values)
            {
                if (!await provider.FetchToken(authToken, requestType))
                {
                    MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                         methodName, null, null, new Common.Models.ReturnValue() { Type = typeof(bool).Name, Value = false }), LogLevel.Trace);

                    // Providers after the failing one are not asked to fetch, while providers
                    // before it keep whatever they already fetched.
                    return false; // Fail fast if any token can't be fetched
                }
            }

            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                methodName, null, null, new Common.Models.ReturnValue() { Type = typeof(bool).Name, Value = true }), LogLevel.Trace);

            return true;
        }

        /// <summary>
        /// Refresh all registered tokens that are about to expire
        /// </summary>
        public async Task RefreshAll(AuthToken? authToken)
        {
            var methodName = nameof(RefreshAll);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argLst = new List<Argument>
                { new Argument() { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) } };

                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                    methodName, argLst), LogLevel.Trace);
            }

            // Each refresh completes before the next one starts. An exception from one provider
            // ends the loop and propagates, so the remaining providers are not refreshed.
            foreach (var provider in _providers.Values)
            {
                await provider.RefreshToken(authToken);
            }

            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                methodName, null, null) , LogLevel.Trace);
        }

        /// <summary>
        /// Get a specific token provider by type
        /// </summary>
        public ITokenProvider GetProvider(string tokenType)
        {
            var methodName = nameof(GetProvider);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argList = new List<Argument>() { new Argument() { Name = nameof(tokenType), Value = tokenType, Type = typeof(string).Name } };

                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                    methodName, argList), LogLevel.Trace);
            }

            // This check gives a message that names the missing type. A null tokenType makes
            // ContainsKey throw ArgumentNullException before this message is reached.
            if (!_providers.ContainsKey(tokenType))
            {
                throw new KeyNotFoundException($"No provider registered for token type: {tokenType}");
            }

            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                methodName, null, null, new Common.Models.ReturnValue() { Type = nameof(ITokenProvider), Value = _providers[tokenType] }), LogLevel.Trace);

            return _providers[tokenType];
        }

        /// <summary>
        /// Gets the earliest token expiration time among all registered providers
        /// </summary>
        internal DateTime? GetEarliestTokenExpiry(AuthToken? authToken)
        {
            var methodName = nameof(GetEarliestTokenExpiry);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var argLst = new List<Argument>
                { new Argument() { Name = nameof(authToken), Value = authToken, Type = nameof(AuthToken) } };

                MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                    methodName, argLst), LogLevel.Trace);
            }

            // Stays null when no providers are registered or when every provider returns no token
            // data.
            DateTime? earliestTokenExpiry = null;

            foreach (var provider in _providers.Values)
            {
                AppTokenDataOM? token = provider.GetTokenData(authToken);

                if (token != null)
                {
                    // The "o" round-trip pattern must match exactly, so a malformed ExpirationTime
                    // throws FormatException out of this method. DateTime comparison uses ticks
                    // only and ignores Kind.
                    var tokenExpirationTime = DateTime.ParseExact(token.ExpirationTime, "o", null);

                    // The first token found seeds the result, and later tokens replace it only
                    // when they expire sooner. For example, expiries of 10:05, 09:50 and 10:20
                    // leave 09:50.
                    if (earliestTokenExpiry == null || tokenExpirationTime < earliestTokenExpiry)
                    {
                        earliestTokenExpiry = tokenExpirationTime;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(MsgLogger.Instance.BuildLogMsg(LogLevel.Trace, _className,
                methodName, null, null, new Common.Models.ReturnValue() { Type = typeof(DateTime).Name + "?", Value = earliestTokenExpiry }), LogLevel.Trace);

            return earliestTokenExpiry;
        }
    }
}
