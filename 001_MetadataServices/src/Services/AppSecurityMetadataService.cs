/*
 * Guards app-token storage and lookup behind a requestor check. Each public call first asks
 * MetadataRegistrableService to verify the caller's AuthToken, and only then forwards to the
 * AppProfileDBService created in the constructor. A call that fails verification never reaches the
 * database and returns false or null. Entry and return are written to MsgLogger at Debug level.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Models;
using SecurityServices;

namespace MetadataServices.Services
{
    public partial class AppSecurityMetadataService : IAppSecurityMetadataService
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod here resolves to the
        /// constructor, and its DeclaringType gives this class's name for every log line.
        /// </summary>
        readonly string className = MethodBase.GetCurrentMethod().DeclaringType.Name;
        readonly AppProfileDBService appProfileDBSvc;

        /// <summary>
        /// NoInlining keeps GetCurrentMethod reporting this method, which the field initializer
        /// above relies on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppSecurityMetadataService(string workingDir)
        {
            // One database service per instance, bound to the given working directory and the
            // app-profile database.
            appProfileDBSvc = new AppProfileDBService(workingDir, DBConstants.AppProfileDatabase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddOrUpdateAppToken(AuthToken authToken, AppTokenDataOM token)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName), LogLevel.Debug);

            // Starts false so that a rejected requestor reports failure.
            bool success = false;

            if (MetadataRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                success = appProfileDBSvc.AddOrUpdateAppToken(authToken, token);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName,
                                                                 null, new ReturnValue { Type = ReturnType.Bool, Value = success }), LogLevel.Debug);
            return success;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AppTokenDataOM FetchAppToken(AuthToken authToken, string tokenType)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            // The argument list is built only when Debug output would be written, so nothing is
            // allocated otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> argumentsList = new List<Argument>
                {
                    new Argument { Name = "tokenType", Value = tokenType, Type = ArgumentType.String }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName, argumentsList), LogLevel.Debug);
            }

            // Stays null when verification fails.
            AppTokenDataOM appToken = null;

            if (MetadataRegistrableService.Instance.InternalVerifyRequestor(authToken))
            {
                appToken = appProfileDBSvc.FetchAppToken(authToken, tokenType);
            }

            // The return entry logs no value, so token contents stay out of the log.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName), LogLevel.Debug);
            return appToken;
        }
    }
}
