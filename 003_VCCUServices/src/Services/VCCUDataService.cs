/*
 * Extends the UDS data service with behavior that needs the VCCU comms layer. Routine and
 * input/output control arguments are mapped to typed parameter values from the routine metadata.
 * Parameter reads first read each distinct DID the parameters belong to, and writes convert values
 * to base units and then refresh cached parameters. Most methods cast CommService to
 * VCCUCommService, and some of them return an empty or false result when that cast fails.
 * GotoExtendedDiagnosticSession instead falls back to the simulator comms service. SignatureBytes
 * starts empty and changes only after EnableSecurity succeeds.
 */
using EltaNia.Services;
using BaseServices.Models;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using SimServices.Services.Comms;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Runtime.CompilerServices;
using VCCUServices.Services.Comms;
using Applications.Core;

namespace VCCUServices.Services
{
    /// <summary>
    /// VCCU Data Service
    /// </summary>
    public class VCCUDataService : UDSDataService, IVCCUDataService
    {
        /// <summary>
        /// Signature bytes
        /// </summary>
        public List<byte> SignatureBytes
        {
            // The constructor sets this to an empty list, and it is replaced only when
            // EnableSecurity succeeds, so readers see an empty list before any successful security
            // access.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="service">Communication service</param>
        /// <param name="metadataService">Metadata service</param>
        /// <param name="unitGroup">Unit group</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VCCUDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
            SignatureBytes = new List<byte>();
        }

        /// <summary>
        /// Initializes parameters IDs and data
        /// </summary>
        /// <param name="subSystemCommServices">Sub-system comms services</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            // Need to set initialized to false to allow for clean up without caching
            IsInitialized = false;
            // If the base call throws, IsInitialized stays false, because the line that sets it
            // back to true is never reached.
            base.Initialize(subSystemCommServices);
            IsInitialized = true;
        }

        /// <summary>
        /// ECU Reset
        /// </summary>
        /// <param name="timeoutMilliSeconds">Timeout in milliseconds</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ECUReset(short timeoutMilliSeconds = 100)
        {
            // The value 1 is passed as the reset type to the inherited two-argument ECUReset. The
            // default timeout here is 100 ms, shorter than the 2000 ms used by the session and
            // security methods.
            const byte ECUHardReset = 1;
            return ECUReset(ECUHardReset, timeoutMilliSeconds);
        }

        /// <summary>
        /// Given a routine's Id and list of arguments, executes the routine and returns the result
        /// </summary>
        /// <param name="id">Routine ID</param>
        /// <param name="args">Routine arguments</param>
        /// <returns>Returns the response received</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            // This map stays empty when the routine has no properties or args is null, and the
            // routine is then executed with no arguments.
            Dictionary<string, ParameterValue> commArgs = new Dictionary<string, ParameterValue>();

            // convert args to parameter value i.e. its Id and type and scaled value
            RoutineProperties routineProperties = (CommService as VCCUCommService).GetRoutineProperties(id);
            if ((routineProperties != null) && (args != null))
            {
                foreach (var key in args.Keys)
                {
                    // Each caller key is matched to an input argument by name, and that argument's
                    // Id and DataType travel with the raw value. For example, args {"Mode": 3}
                    // becomes key "Mode" mapped to a ParameterValue carrying the argument's Id,
                    // its type and 3. No unit conversion is applied here, unlike in Write.
                    RoutineArg arg = routineProperties.InputArgs.Find(e => e.Name == key);
                    ParameterValue commArg = new ParameterValue
                    {
                        Id = arg.Id,
                        Type = arg.Properties.DataType,
                        Value = args[key]
                    };
                    commArgs.Add(key, commArg);
                }
            }

            RoutineResponse routineResponse = CommService.Execute(id, commArgs);
            return routineResponse;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string InputOutputControlById(string id, Dictionary<string, object> args)
        {
            // Builds the argument map the same way as Execute, using the routine metadata for the
            // same id.
            Dictionary<string, ParameterValue> commArgs = new Dictionary<string, ParameterValue>();

            // convert args to parameter value i.e. its Id and type and scaled value
            RoutineProperties routineProperties = (CommService as VCCUCommService).GetRoutineProperties(id);
            if ((routineProperties != null) && (args != null))
            {
                foreach (var key in args.Keys)
                {
                    RoutineArg arg = routineProperties.InputArgs.Find(e => e.Name == key);
                    ParameterValue commArg = new ParameterValue
                    {
                        Id = arg.Id,
                        Type = arg.Properties.DataType,
                        Value = args[key]
                    };
                    commArgs.Add(key, commArg);
                }
            }

            // Returns the comms service's string result directly; nothing is cached or converted
            // on the way back.
            string result = (CommService as VCCUCommService).ExecuteInputOutputControlById(id, commArgs);
            return result;
        }

        /// <summary>
        /// Read VCCU added support for reading DID from metadata.
        /// </summary>
        /// <param name="ids">List of parameter names to read</param>
        /// <param name="failedParameters">Unread parameters</param>
        /// <param name="flags">Read options</param>
        /// <param name="updateCache">Flag to determine if parameters cache should be updated with values read</param>
        /// <param name="cancellationToken">Cancellation token for thread cancellation</param>
        /// <returns>Parameter group containing the parameters read and their values</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            #region Read the DIDs for all parameters passed. When we read a parameter, we read its DID instead of the parameter

            // Collects each distinct DID once, so parameters that share a DID cost a single read:
            // three ids whose properties name DIDs X, X and Y give [X, Y].
            List<string> DIDs = new List<string>();
            foreach (string id in ids)
            {
                ParameterProperties properties = GetProperties(id);
                // Ids without properties add no DID here but are still passed to the second read
                // below.
                if ((properties != null) && !DIDs.Contains(properties.DID))
                {
                    DIDs.Add(properties.DID);
                }
            }

            // Read the DIDs
            base.Read(DIDs, ref failedParameters, flags, updateCache, cancellationToken);
            #endregion

            // Now read all the ids
            IParameterGroup parameters = base.Read(ids, ref failedParameters, flags, updateCache, cancellationToken);
            // Only the group from the second read, for the requested ids, is returned and the DID
            // read's group is discarded. Both reads received the same failedParameters reference,
            // flags, cache setting and token.
            return parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<IParameterReadResult> ReadEx(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, CancellationToken cancellationToken = default(CancellationToken))
        {
            #region Read the DIDs for all parameters passed. When we read a parameter, we read its DID instead of the parameter

            // Follows the same two-step pattern as the list Read: each distinct DID is read once,
            // then the requested ids.
            List<string> DIDs = new List<string>();
            foreach (string id in ids)
            {
                ParameterProperties properties = GetProperties(id);
                if ((properties != null) && !DIDs.Contains(properties.DID))
                {
                    DIDs.Add(properties.DID);
                }
            }

            // Read the DIDs
            base.ReadEx(DIDs, ref failedParameters, flags, cancellationToken);
            #endregion

            // Now read all the ids
            List<IParameterReadResult> parameters = base.ReadEx(ids, ref failedParameters, flags, cancellationToken);
            // Only the results for the requested ids are returned; the DID read's results are
            // dropped, and both calls shared the failedParameters reference.
            return parameters;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            // read parameter DID for non-custom parameters
            if (id.Contains(".") && !flags.HasFlag(ReadWriteFlags.Cal))
            {
                // A DID read comes first only for ids containing a dot that are read without the
                // Cal flag. For example, "X.y" without Cal reads its DID and then X.y, while "X"
                // or a Cal read goes straight to the base read.
                ParameterProperties properties = GetProperties(id);
                if (properties != null)
                {
                    base.Read(properties.DID, flags, true);
                }
            }
            return base.Read(id, flags, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadRawValue(string id, ReadWriteFlags flags)
        {
            // read parameter DID for non-custom parameters
            if (id.Contains(".") && !flags.HasFlag(ReadWriteFlags.Cal))
            {
                ParameterProperties properties = GetProperties(id);
                if (properties != null)
                {
                    // The raw bytes are read for the parameter id itself, not its DID, and always
                    // bypass any cached value; the properties are only checked for existence.
                    return (CommService as VCCUCommService).ReadRawValue(id, useCachedIfAvailable: false);
                }
            }
            // An empty array covers ids without a dot, Cal reads and ids with no properties.
            return new byte[] { };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            VCCUCommService vccuCommService = CommService as VCCUCommService;
            if (vccuCommService == null)
            {
                // Without a VCCU comms service, the request goes to the simulator comms service
                // instead.
                return (CommService as SimCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
            }

            return vccuCommService.GotoExtendedDiagnosticSession(timeoutMilliSeconds);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            try
            {
                // Each value is converted from its parameter's unit mnemonic to the base unit
                // before sending, with a null unit family passed as an empty string.
                Dictionary<string, ParameterValue> commVals = new Dictionary<string, ParameterValue>();
                foreach (string id in values.Keys)
                {
                    ParameterProperties properties = GetProperties(id);
                    string unitFamily = properties.UnitFamily != null ? properties.UnitFamily : string.Empty;
                    object convertedValue;
                    UoMService.ConvertToBase(values[id], properties.UnitMnemonic, unitFamily, out convertedValue);

                    ParameterValue commVal = new ParameterValue
                    {
                        Id = id,
                        Type = properties.DataType,
                        Value = convertedValue
                    };
                    commVals.Add(id, commVal);
                }

                List<string> failedParameters = new List<string>();

                VCCUCommService commService = CommService as VCCUCommService;
                if (commService != null)
                {
                    // The comms service returns the ids that failed, and any id it does not list
                    // is treated as written.
                    failedParameters = commService.Write(commVals);

                    // The parameters that succeeded are refreshed from the values that were sent
                    // (a write where all succeeded included).
                    if (failedParameters != null)
                    {
                        foreach (string key in commVals.Keys)
                        {
                            IParameter Parameter;
                            if (!failedParameters.Contains(key) && ParametersCache.TryGetParameter(key, out Parameter))
                            {
                                // The cached parameter is updated from a temporary parameter built
                                // from the sent base-unit value, so the cache reflects what was
                                // written without a read-back. Ids that are not in the cache are
                                // skipped.
                                Parameter.UpdateSelfFrom(BuildDisposableParameter(GetProperties(key), commVals[key]));
                            }
                        }
                    }
                }
                return failedParameters;
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and every requested id is reported as failed.
                MsgLogger.Instance.Log(ex);
            }

            // Reached only after an exception. If values is null, the loop throws on values.Keys,
            // control lands here and an empty list is returned.
            return values?.Keys.ToList() ?? new List<string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WriteBytes(string id, byte[] bytesToWrite)
        {
            VCCUCommService commService = CommService as VCCUCommService;
            // Sends the bytes unchanged, with no unit conversion and no cache update, and returns
            // the comms service's string result.
            return commService.WriteBytes(id, bytesToWrite);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IParameterOperationResult WriteBytesEx(string id, byte[] bytesToWrite)
        {
            VCCUCommService commService = CommService as VCCUCommService;
            // Same as WriteBytes but returns the comms service's operation result object.
            return commService.WriteBytesEx(id, bytesToWrite);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            VCCUCommService vccuCommService = CommService as VCCUCommService;
            if (vccuCommService != null)
            {
                bool accessSuccess = vccuCommService.EnableSecurity(accessLevel, timeoutMilliSeconds);
                if (accessSuccess)
                {
                    // SignatureBytes is taken from the comms service only on success, so a failed
                    // attempt leaves the previous value in place.
                    SignatureBytes = vccuCommService.SignatureBytes;
                }
                return accessSuccess;
            }

            // Without a VCCU comms service, security access is reported as failed and no comms
            // call is made.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetCertificateSignature(byte[] dataToSign)
        {
            VCCUCommService vccuCommService = CommService as VCCUCommService;
            if (vccuCommService != null)
            {
                return vccuCommService.GetCertificateSignature(dataToSign);
            }

            // An empty array signals that no VCCU comms service was available to sign.
            return new byte[] { };
        }
    }
}
