/*
 * Reads and writes product and diagnostic-session OTA metadata in the database named by
 * DBConstants.ZenvivanDatabase, using connection handling inherited from DBService. Each public
 * method opens the connection, calls one base-class query or update, and closes it again, logging
 * entry and return at Debug level. The category and OTA-parameter reads log any exception and
 * return null instead of throwing. GetSupportedProducts has no handler, so its exceptions reach
 * the caller directly. The OTA update logs, closes and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using SecurityServices;

namespace MetadataServices.Services
{
    /// <summary>
    /// Internal, so only code in this assembly can open this database directly.
    /// </summary>
    internal class ZenvivanDBService : DBService
    {
        /// <summary>
        /// Resolved once per instance by reflection and used as the class name in every log
        /// message.
        /// </summary>
        readonly string className = MethodBase.GetCurrentMethod().DeclaringType.Name;

        /// <summary>
        /// Passes the fixed database name to the base class; only the working directory varies
        /// between instances.
        /// </summary>
        public ZenvivanDBService(string workingDir) : base(workingDir, DBConstants.ZenvivanDatabase) { }

        /// <summary>
        /// NoInlining keeps GetCurrentMethod returning this method's name for the log entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetSupportedProductCategories()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName, null, null, null), LogLevel.Debug);

            // Remains null if the query throws, so callers can tell a failed lookup (null) from an
            // empty result.
            List<string> categories = null;
            try
            {
                OpenConnection();

                categories = GetProductCategories();

                // Reached only when the query succeeds; the catch block closes the connection on
                // the failure path instead.
                CloseConnection();
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, ExceptionTranseampId, className, methodName, null, null, exception), LogLevel.Error);
                // Closes here because the exception skipped the CloseConnection call inside the
                // try.
                CloseConnection();
            }

            // The return type name is derived from the list itself, which may still be null at
            // this point.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName, null,
                                                                 new ReturnValue { Type = Conversions.GetListTypeNameFromStringList(categories), Value = categories }), LogLevel.Debug);
            return categories;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<SupportedProductProperties> GetSupportedProducts()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName, null, null, null), LogLevel.Debug);

            // No try block here, so an exception from opening or querying skips the close and the
            // return log entry.
            OpenConnection();

            List<SupportedProductProperties> supportedProductProperties = GetSupportedProductProperties();

            CloseConnection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName, null,
                                                                 new ReturnValue { Type = "List<SupportedProductProperties>", Value = supportedProductProperties }), LogLevel.Debug);
            return supportedProductProperties;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetDiagSessionOTAParameters()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName, null, null, null), LogLevel.Debug);

            // Null on failure, mirroring GetSupportedProductCategories.
            List<string> lst = null;
            try
            {
                OpenConnection();

                lst = GetSupportedDaigSessionOTAParameterslist();

                CloseConnection();
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, ExceptionTranseampId, className, methodName, null, null, exception), LogLevel.Error);
                // Runs before the method falls through to the return log, so the connection is
                // closed on both paths.
                CloseConnection();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName, null,
                                                                 new ReturnValue { Type = Conversions.GetListTypeNameFromStringList(lst), Value = lst }), LogLevel.Debug);
            return lst;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateDiagSessionOTAParameters(List<string> parameters)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EnterTranseampId, className, methodName, null, null, null), LogLevel.Debug);
            
            // Any exception from the update is logged, the connection is closed, and the exception
            // is rethrown so the caller knows the parameters were not stored.
            try
            {
                OpenConnection();

                // Connection is opened immediately before the update and closed immediately after
                // it, so no connection stays open between calls.
                UpdateDaigSessionOTAParametersList(parameters);

                CloseConnection();
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, ExceptionTranseampId, className, methodName, null, null, exception), LogLevel.Error);
                CloseConnection();
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            
            // Reached only when the update completed without an exception.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, ReturnTranseampId, className, methodName, null, null), LogLevel.Debug);
        }
    }
}
