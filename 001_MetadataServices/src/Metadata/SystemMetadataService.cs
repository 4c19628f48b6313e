/*
 * Serves metadata (rules, features, parameters, system entries, units of measure and their
 * conversions) from a SQLite-backed DBService. Every public member forwards to one shared
 * _dbService instance, which one constructor creates from a working directory and database name
 * and the other receives ready-made. Rule and system metadata lookups write developer-level entry
 * and exit log messages, and connection open and close write info-level ones. ExecuteQuery logs an
 * error only when the result is null or empty. The remaining getters pass straight through without
 * logging. The class does not itself track whether a connection is open.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using Common.Models.Utility;
using MetadataServices.Models;
using Newtonsoft.Json;

#endregion

namespace MetadataServices.Metadata
{
    
    public sealed class SystemMetadataService : ISystemMetadataService
    {
        /// <summary>
        /// The one store all members delegate to; it is never replaced after construction.
        /// </summary>
        private readonly DBService _dbService;
        /// <summary>
        /// Class name stamped into every log message this class writes; both constructors set it.
        /// </summary>
        private readonly string ClassName;

        /// <summary>
        /// Builds its own DBService from the directory and database name; no connection is opened
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SystemMetadataService(string workingDir, string dbName) 
        {
            ClassName = Enums.ModuleClassNames.SystemMetadataServiceClrName;
            _dbService = new DBService(workingDir, dbName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]        
        public RuleMetadata GetRuleMetadata(string id)
        {
            // The name returned here labels both the entry and the exit message, so the two can be
            // paired in the log.
            var MethodName = Conversions.RecordMethodEntry();

            // The argument list is built only when developer logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEVELOPER))
            {
                var argumentsList = new List<Argument>
                {
                    new Argument()
                    {
                        Name = ArgumentNames.ID,
                        Value = id,
                        Type = ArgumentTypes.STRING
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEVELOPER, MsgIdConstants.METHOD_ENTRY, ClassName, MethodName, argumentsList, null, null), LogLevel.DEVELOPER);
            }
            var metadata = _dbService.GetRuleMetadata(id);
            // The exit message carries the fetched metadata as its return value, tagged with the
            // rule metadata type.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEVELOPER, MsgIdConstants.METHOD_EXIT, ClassName, MethodName, null, new ReturnValue()
            {
                Type = ReturnValueTypes.RULEMETADATA,
                Value = metadata
            }, null), LogLevel.DEVELOPER);
            return metadata;
        }

        /// <summary>
        /// Uses the given DBService as is; the reference is shared with the caller, not copied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SystemMetadataService(DBService dBService)
        {
            ClassName = Enums.ModuleClassNames.SystemMetadataServiceClrName;
            _dbService = dBService;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OpenConnection()
        {
            // Here the method label is a fixed message id rather than a recorded method name.
            var MethodName = MsgIdConstants.MDS_SYSTEM_METADATA_OPENCONN_ENTRY;

            // If the store's OpenConnection throws, the exit message below is never written.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, MsgIdConstants.METHOD_ENTRY, ClassName, MethodName, null, null, null), LogLevel.INFO);
            _dbService.OpenConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, MsgIdConstants.METHOD_EXIT, ClassName, MethodName, null, null, null), LogLevel.INFO);
        }

        /// <summary>
        /// Runs the query text as given, with the values bound to its parameters; a null or empty
        /// result is logged as an error but still returned, never thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ExecuteQuery(string query, params SQLiteParameter[] parameters)
        {
            var MethodName = MsgIdConstants.MDS_SYSTEM_METADATA_EXECQUERY_ENTRY;

            var rows = _dbService.ExecuteQuery(query, parameters);
            // Null and "" both count as failure, so an empty result and a missing one log the same
            // error.
            if (String.IsNullOrEmpty(rows))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MsgIdConstants.MDS_SYSTEM_METADATA_EXECQUERY_EXCEPTION, ClassName, MethodName, null, null, null), LogLevel.ERROR);
            }

            return rows;
        }

        /// <summary>
        /// Runs the query with an empty parameter array, so no values are bound.
        /// </summary>
        public string ExecuteQuery(string query) => ExecuteQuery(query, new SQLiteParameter[0]);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CloseConnection()
        {
            var MethodName = MsgIdConstants.MDS_SYSTEM_METADATA_CLOSECONN_ENTRY;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, MsgIdConstants.METHOD_ENTRY, ClassName, MethodName, null, null, null), LogLevel.INFO);
            // As with opening, an exception from the store skips the exit message.
            _dbService.CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, MsgIdConstants.METHOD_EXIT, ClassName, MethodName, null, null, null), LogLevel.INFO);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetParameterProperties<T>(string id)
        {
            // Passes straight through with no logging; the caller chooses T, and the store decides
            // how the record maps onto it.
            return _dbService.GetParameterProperties<T>(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetFeatureMetadata<T>(string id)
        {
            return _dbService.GetFeatureMetadata<T>(id);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T GetSystemMetadata<T>(string id)
        {
            // The entry message with the id is written only at developer level, as in
            // GetRuleMetadata.
            var MethodName = Conversions.RecordMethodEntry();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEVELOPER))
            {
                var argumentsList = new List<Argument>
                {
                    new Argument()
                    {
                        Name = ArgumentNames.ID,
                        Value = id,
                        Type = ArgumentTypes.STRING
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEVELOPER, MsgIdConstants.METHOD_ENTRY, ClassName, MethodName, argumentsList, null, null), LogLevel.DEVELOPER);
            }
            var obj = _dbService.GetSystemMetadata<T>(id);
            // Unlike GetRuleMetadata, this exit message carries no return value.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEVELOPER, MsgIdConstants.METHOD_EXIT, ClassName, MethodName, null, null, null), LogLevel.DEVELOPER);
            return obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetAllParameterIds()
        {
            // Returned exactly as the store gives it, with no logging or filtering.
            return _dbService.GetAllParameterIds();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public  List<string> GetAllOptionalSnRParameters()
        {
            return _dbService.GetAllOptionalSnRParameters();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetAllMandatorySnRParameters()
        {
            return _dbService.GetAllMandatorySnRParameters();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, UOMFamily> GetUOMFamily()
        {
            // Keyed by string, as supplied by the store.
            return _dbService.GetUOMFamily();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, Unit> GetUnitsMetadata()
        {
            // Forwards to the store's GetUnits; only the name differs.
            return _dbService.GetUnits();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, UOMConversion> GetUOMConversion()
        {
            return _dbService.GetUOMConversion();
        }
    }
}
