/*
 * Checks auth tokens for the diagnostics data store through one shared instance, which registers
 * itself with the security provider's auth gateway when it is created. VerifyRequester, the
 * base-class override, hands off to InternalVerifyRequestor. That method answers from
 * ValidatedTokens by RefID, or else asks the gateway and stores the token when the gateway accepts
 * it. Both methods log entry and exit, with the boolean result, at DEBUG level.
 */
using System;
using SecurityServices;
using Common;
using Common.Models;
using Applications.Core;

namespace DiagnosticsDataStore
{
    internal sealed class DDSRegistrableService : RegistrableAssembly
    {

        #region Globals

        private readonly string componentName;
        private const string MethodEnterMsg = "Enter";
        private const string MethodLeaveMsg = "Leave";
        private const string BooleanDataType = "bool";
        /// <summary>
        /// Set only after the gateway registration call returns; while it is false, every
        /// verification returns false.
        /// </summary>
        private bool isRegistered;
        /// <summary>
        /// Reading Value inside the initializer builds and registers the instance as soon as this
        /// field is initialized, not on first use.
        /// </summary>
        public static readonly DDSRegistrableService Instance = new Lazy<DDSRegistrableService>(() =>
        {
            var instance = new DDSRegistrableService();
            SecurityServicesProvider.Instance.AuthGateway.RegisterComponent(instance);
            instance.isRegistered = true;
            return instance;
        }).Value;

        #endregion

        #region Constructors

        private DDSRegistrableService() : base()
        {
            this.componentName = GetType().Name;
        }

        #endregion

        #region Methods
        internal bool InternalVerifyRequestor(AuthToken authToken)
        {
            string methodName = nameof(InternalVerifyRequestor);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG,
                MethodEnterMsg,
                this.componentName,
                methodName,
                null,
                null,
                null
                ), LogLevel.DEBUG);
            Boolean rv = false;
            // A null token or an unregistered instance skips both checks and leaves rv false.
            if (this.isRegistered && !(authToken is null))
            {
                // A RefID already cached is accepted without asking the gateway again, so a token
                // accepted once stays accepted here.
                if (ValidatedTokens.ContainsKey(authToken.RefID))
                {
                    rv = true;
                }
                else if (SecurityServicesProvider.Instance.AuthGateway.VerifyToken(authToken))
                {
                    // Reached only when the RefID was absent, so this Add does not meet a
                    // duplicate key within the call.
                    ValidatedTokens.Add(authToken.RefID, authToken);
                    rv = true;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG,
                MethodLeaveMsg,
                this.componentName,
                methodName,
                null,
                new ReturnValue
                {
                    Type = BooleanDataType,
                    Value = rv,
                },
                null
                ), LogLevel.DEBUG);
            return rv;
        }

        protected override bool VerifyRequester(AuthToken authToken)
        {
            string methodName = nameof(VerifyRequester);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG,
                MethodEnterMsg,
                this.componentName,
                methodName,
                null,
                null,
                null
                ), LogLevel.DEBUG);
            // The override wraps the internal check with its own enter and leave log lines.
            Boolean rv = InternalVerifyRequestor(authToken);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.DEBUG,
                MethodLeaveMsg,
                this.componentName,
                methodName,
                null,
                new ReturnValue
                {
                    Type = BooleanDataType,
                    Value = rv,
                },
                null
                ), LogLevel.DEBUG);
            return rv;
        }

        #endregion
    }
}
