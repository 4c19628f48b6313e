/*
 * Extends the UDS data service for this unit by sending session changes, security access and
 * writes through a CCU1CommService, which the comm service is expected to be. A successful
 * EnableSecurity copies the comm service's signature bytes into SignatureBytes. Reads of DTSF ids
 * first read the underlying DID. Write converts each value to base units, sends the batch, then
 * refreshes the cached parameters that did not fail.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Models;
using CCU1Services.Services.Comms;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Models;

namespace CCU1Services.Services
{
    public class CCU1DataService : UDSDataService
    {
        private string _className = nameof(CCU1DataService);

        /// <summary>
        /// Empty after construction. It is replaced with the comm service's SignatureBytes only
        /// when EnableSecurity succeeds, and is left as it was on any failure.
        /// </summary>
        public List<byte> SignatureBytes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CCU1DataService(ICommService service, MetadataServices.Metadata.IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
            SignatureBytes = new List<byte>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            const string funcName = nameof(GotoExtendedDiagnosticSession);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Attempting to goto Extended Diagnostic Session", _className, funcName, null, null, null), LogLevel.DBG);

            // Requires CommService to be a CCU1CommService; for any other type the as-cast gives
            // null and this call throws a NullReferenceException.
            return (CommService as CCU1CommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            const string funcName = nameof(EnableSecurity);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                List<Argument> arguments = new List<Argument>();

                arguments.Add(new Argument { Name = "accessLevel", Value = accessLevel, Type = "SecurityAccessLevel" });
                arguments.Add(new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Attempting to enable or disable security", _className, funcName, arguments, null, null), LogLevel.DBG);
            }

            // A comm service of another type skips straight to the failure log and returns false,
            // leaving SignatureBytes untouched.
            CCU1CommService service = CommService as CCU1CommService;

            if (service != null)
            {
                bool returnVal = service.EnableSecurity(accessLevel, timeoutMilliSeconds);

                if(returnVal)
                {
                    this.SignatureBytes = service.SignatureBytes;
                } 

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Successfully enabled or disabled security", _className, funcName, null, new ReturnValue() { Type = "Boolean", Value = returnVal }, null), LogLevel.DBG);

                return returnVal;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Failed to enable or disable security", _className, funcName, null, new ReturnValue() { Type = "Boolean", Value = false }, null), LogLevel.DBG);

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            // Any id containing "DTSF_" (case-sensitive) triggers a read of its DID first, unless
            // FailIfNoMatchingEnvProfile is set. An id with no properties skips this step.
            if (id.Contains("DTSF_") && !flags.HasFlag(ReadWriteFlags.FailIfNoMatchingEnvProfile))
            {
                ParameterProperties param = GetProperties(id);

                if (param != null)
                {
                    // The DID read's result is discarded; only what base.Read does as a side
                    // effect happens before the id itself is read.
                    base.Read(param.DID, flags);
                }
            }

            // Every id, DTSF or not, is finally read through the base with the caller's flags.
            return base.Read(id, flags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            // The full signature serves as the function name in the error log.
            const string funcName = "Write(Dictionary<string, object> values, ReadWriteFlags flags)";
            
            try
            {
                Dictionary<string, ParameterValue> pvalues = new Dictionary<string, ParameterValue>();

                foreach (string id in values.Keys)
                {
                    // An unknown id leaves metadata null, which throws; the catch below then logs
                    // it and lists every requested id as failed, and nothing is sent.
                    var metadata = GetProperties(id);
                    // A missing unit family becomes an empty string before conversion.
                    var unitFamily = (metadata.UnitFamily != null) ? metadata.UnitFamily : string.Empty;

                    object outVal = null;
                    // The converter's return value is ignored. Whatever it leaves in outVal, null
                    // included, is the value that gets sent.
                    UoMService.ConvertToBase(values[id], metadata.UnitMnemonic, unitFamily, out outVal);

                    var pvalue = new ParameterValue();
                    pvalue.Id = id;
                    pvalue.Type = metadata.DataType;
                    pvalue.Value = outVal;

                    // Keys come from a dictionary, so Add never meets a duplicate id here.
                    pvalues.Add(id, pvalue);
                }

                List<string> failedParams = new List<string>();

                CCU1CommService service = CommService as CCU1CommService;

                if (service != null)
                {
                    failedParams = service.Write(pvalues);

                    // Each id that did not fail gets its cache entry updated from the value that
                    // was sent (a write where all succeeded included).
                    if(failedParams != null)
                    {
                        foreach (string paramId in pvalues.Keys)
                        {
                            IParameter writeParam;

                            // Only ids already in the cache are refreshed; an id that was written
                            // but never cached stays uncached. For example, writing A and B when
                            // the service returns ["B"] updates A's cache entry and returns ["B"].
                            if (!failedParams.Contains(paramId) && ParametersCache.TryGetParameter(paramId, out writeParam))
                            {
                                // The refreshed value is the base-unit value that was sent,
                                // wrapped in a throwaway parameter built from the id's properties.
                                writeParam.UpdateSelfFrom(BuildDisposableParameter(GetProperties(paramId), pvalues[paramId]));
                            }
                        }
                    }
                }

                return failedParams;
            }
            catch (System.Exception ex)
            {
                // Any exception in conversion, sending or cache update ends here, logged at error
                // level with the exception attached.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERR, "Failed to write parameters", _className, funcName, null, null, ex), LogLevel.ERR);
            }

            // Reached only after an exception: every requested id is reported as failed.
            return values?.Keys.ToList() ?? new List<string>();
        }
    }
}
