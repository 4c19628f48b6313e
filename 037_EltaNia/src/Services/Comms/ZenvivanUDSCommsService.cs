/*
 * Adapts the inherited UDS communication service so that routine definitions come from system
 * metadata and security keys come from a separate crypto service. Execute looks up a routine's
 * properties by id through GetRoutineProperties, which runs a parameterized query and deserializes
 * the JSON text, then hands the result to the base ExecuteRoutine. CalculateKey turns a seed into
 * a key by passing it, the access level and inherited tool fields to the crypto wrapper. Each
 * method writes entry and exit trace records tagged with _definitionID and its own method name,
 * and the request to enter an extended session always fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using MetadataServices.Metadata;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Applications.Core;
using Diagnostics.Services;
using Common.Exceptions;
using MetadataServices.Models;
using Newtonsoft.Json;
using MetadataServices.Services;

namespace EltaNia.Services.Comms
{
    public class ZenvivanUDSCommsService : UDSCommService, IZenvivanUDSCommsService
    {
        /// <summary>
        /// Tag written into every log record of this class, alongside each method's own name.
        /// </summary>
        private string _definitionID = PrivacyClass.PublicClass.Identifier(30314);

        public ZenvivanUDSCommsService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
        }

        /// <summary>
        /// Derives the key for a seed and access level. The list starts empty and is filled only
        /// through the crypto wrapper, so when DiagnosticsServiceManager is not initialized a
        /// zero-length array is returned.
        /// </summary>
        protected override byte[] CalculateKey(int accessLevel, string publicKey, byte[] seed)
        {
            string sMethod = PrivacyClass.PublicClass.Identifier(30364);
            // Arguments, including the raw seed, are gathered and logged only when method-sampling
            // trace is on, while the exit record below is sent without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new List<Argument>()
                {
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(30392), Value = accessLevel, Type = PrivacyClass.PublicClass.Identifier(6104)},
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(30418), Value = publicKey, Type = PrivacyClass.PublicClass.Identifier(634)},
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(30440), Value = seed, Type = PrivacyClass.PublicClass.Identifier(30452)}};
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null), LogLevel.TRACE_METHOD_SAMPLING);
            }
            var calculatedKey = new List<byte>();

            // Calculate the key through the diagnostics crypto service
            if (DiagnosticsServiceManager.IsInitialized)
            {
                var diagnosticsCryptoServiceWrapper = new Diagnostics.Services.DiagnosticsCryptoServiceWrapper();
                // _toolID, _toolAppVersion and _toolInstance are inherited fields, and
                // calculatedKey is handed in to receive the key bytes, since the result is read
                // only from that list afterwards.
                diagnosticsCryptoServiceWrapper.Encrypt(publicKey, accessLevel, _toolID, _toolAppVersion, _toolInstance, seed, calculatedKey);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(238), _definitionID, sMethod, null,
                    new ReturnValue { Type = PrivacyClass.PublicClass.Identifier(30452), Value = calculatedKey.ToArray() }, null), LogLevel.TRACE_METHOD_SAMPLING);
            // ToArray returns a new array, so callers can't change calculatedKey through it.
            return calculatedKey.ToArray();
        }

        protected override string GetPublicKey()
        {
            return "";
        }

        /// <summary>
        /// Returns a routine's properties, or null when the query yields blank text or any step
        /// throws. Errors are logged and not rethrown, so Execute sees a failed lookup the same way
        /// as an unknown id.
        /// </summary>
        public virtual RoutineProperties GetRoutineProperties(string id)
        {
            var sMethod = PrivacyClass.PublicClass.Identifier(30468);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new List<Argument>()
                {
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(974), Value = id, Type = PrivacyClass.PublicClass.Identifier(634)
                }};
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null), LogLevel.TRACE_METHOD_SAMPLING);
            }

            RoutineProperties strtpp = null;

            try
            {
                // The id is bound as a parameter of the query, so any text in it stays a value.
                string strt = MetadataService.SystemMetadata.ExecuteQuery(DBConstants.RoutinePropertiesQuery, new SQLiteParameter("@" + RoutineEntity.Id, id));

                if (!string.IsNullOrWhiteSpace(strt))
                {
                    // Null JSON values are skipped, so those properties keep their constructor
                    // defaults instead of being set to null.
                    var settw = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    strtpp = JsonConvert.DeserializeObject<RoutineProperties>(strt, settw);

                    // Input arguments are put in ascending BytePosition order, so positions 4, 0,
                    // 2 become 0, 2, 4. OrderBy is stable, so entries that share a position keep
                    // their stored order, and lists of zero or one entry are left untouched.
                    if (strtpp.InputArgs != null && strtpp.InputArgs.Count > 1)
                    {
                        var inputArgs = strtpp.InputArgs.OrderBy(e => e.BytePosition).ToList();
                        strtpp.InputArgs = inputArgs;
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, PrivacyClass.PublicClass.Identifier(1794), _definitionID, sMethod, null, null, ex), LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(238), _definitionID, sMethod, null,
                    new ReturnValue { Type = PrivacyClass.PublicClass.Identifier(30512), Value = strtpp }, null), LogLevel.TRACE_METHOD_SAMPLING);

            return strtpp;
        }

        /// <summary>
        /// Runs a routine by id only after its properties are found. Otherwise it logs and throws a
        /// DiagnosticException with RoutineNotExists whose message embeds the id, and this happens
        /// both for an id with no metadata and for a lookup that failed.
        /// </summary>
        public override RoutineResponse Execute(string id, Dictionary<string, ParameterValue> args)
        {
            string sMethod = PrivacyClass.PublicClass.Identifier(30550);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new List<Argument>()
                {
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(974), Value = id, Type = PrivacyClass.PublicClass.Identifier(634)},
                    new Argument { Name = PrivacyClass.PublicClass.Identifier(27906), Value = args, Type =  PrivacyClass.PublicClass.Identifier(30568)}
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null),
                    LogLevel.TRACE_METHOD_SAMPLING);
            }
            var strtpp = GetRoutineProperties(id);
            if (strtpp != null)
            {
                var resow = base.ExecuteRoutine(strtpp, args);

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(238), _definitionID, sMethod, null,
                        new ReturnValue { Type = PrivacyClass.PublicClass.Identifier(30640), Value = resow }, null), LogLevel.TRACE_METHOD_SAMPLING);

                return resow;
            }

            DiagnosticException ex = new DiagnosticException()
            {
                ErrorCode = (int)DiagnosticErrorCodes.RoutineNotExists,
                ErrorDesc = PrivacyClass.PublicClass.Identifier(30674) + id + PrivacyClass.PublicClass.Identifier(30716)
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, PrivacyClass.PublicClass.Identifier(1568), _definitionID, sMethod, null, null, ex), LogLevel.ERROR);

            throw ex;
        }

        /// <summary>
        /// Never changes session: whatever the timeout, it logs and throws a DiagnosticException
        /// with WriteNotAllowed, so callers must handle the exception and can't rely on the bool
        /// result.
        /// </summary>
        public virtual bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            var sMethod = PrivacyClass.PublicClass.Identifier(30736);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE_METHOD_SAMPLING))
            {
                var listr = new List<Argument>()
                {
                new Argument { Name = PrivacyClass.PublicClass.Identifier(2592), Value = timeoutMilliSeconds, Type = PrivacyClass.PublicClass.Identifier(2634)}
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE_METHOD_SAMPLING, PrivacyClass.PublicClass.Identifier(218), _definitionID, sMethod, listr, null, null),
                    LogLevel.TRACE_METHOD_SAMPLING);
            }
            var exex = new DiagnosticException(DiagnosticErrorCodes.WriteNotAllowed, PrivacyClass.PublicClass.Identifier(11768));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, PrivacyClass.PublicClass.Identifier(1568), _definitionID, sMethod, null, null, exex), LogLevel.ERROR);

            throw exex;
        }
    }
}
