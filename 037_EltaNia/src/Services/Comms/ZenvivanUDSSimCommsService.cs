/*
 * Stands in for a UDS comms service when no controller is attached, taking its setup from
 * SimCommService. Most operations ignore their arguments and return fixed success values, empty
 * collections or a canned DTC record, so callers running a diagnostic or flashing sequence carry
 * on without bus traffic. GetRoutineProperties looks up a routine's metadata in the system
 * metadata database, deserializes the JSON result and orders its input arguments by byte position.
 * ReadDTCsFunctional builds its result from the virtual masked ReadDTCs overload.
 */
using Common;
using Common.Models;
using CommServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using MetadataServices.Metadata;
using System.Runtime.CompilerServices;
using EltaNia.Models;
using SimServices.Services.Comms;
using CommServices.Services;
using Newtonsoft.Json;
using MetadataServices.Models;

namespace EltaNia.Services.Comms
{
    /// <summary>
    /// Simulated UDS comms service
    /// </summary>
    public class ZenvivanUDSSimCommsService : SimCommService, IZenvivanUDSCommsService
    {
        ///<summary>
        /// Constructor
        ///</summary>
        ///<param name="workingDir"> Working directory</param>
        ///<param name="commsConfigurations"> Config objects for comms service</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZenvivanUDSSimCommsService(string workingDir,
            List<ICommsConfiguration> commsConfigurations) : base(workingDir,
            commsConfigurations)
        {
        }

        /// <summary>
        /// Reports programming dependencies as satisfied for any request id and timeout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ClearDTCs()
        {
            return true;
        }


        /// <summary>
        /// Returns 0 for every routine type, id and argument list; no routine runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ExecuteDTSFRoutine(DTSFRoutineType routineType, string routineId, List<ParameterValue> additionalArgs)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EnableSecurity(SecurityAccessLevel accessLevel,
            short timeoutMilliSeconds = 2000)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EnableSecurity(byte accessLevel)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EraseMemory(short timeoutMilliSeconds = 500)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EraseMemory(ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 500)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000)
        {
            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000)
        {
            return true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RoutineProperties GetRoutineProperties(string id)
        {
            RoutineProperties routineProp = null;

            try
            {
                // The routine id is bound as an SQLite parameter whose name is @ followed by
                // RoutineEntity.Id, and the result is handled as a single JSON string.
                var queryResult = MetadataService.SystemMetadata.ExecuteQuery(DBConstants.RoutinePropertiesQuery, new SQLiteParameter("@" + RoutineEntity.Id, id));
                // A null, empty or whitespace result skips deserialization, and the method returns
                // null.
                if (!string.IsNullOrWhiteSpace(queryResult))
                {
                    // Ignoring nulls leaves any property whose JSON value is null at its
                    // RoutineProperties default.
                    var serializerSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    };
                    routineProp = JsonConvert.DeserializeObject<RoutineProperties>(queryResult, serializerSettings);

                    // Zero or one argument needs no sort. OrderBy is stable, so arguments with the
                    // same byte position keep their stored order; for example, positions 4, 0, 2
                    // become 0, 2, 4.
                    if (routineProp.InputArgs != null && routineProp.InputArgs.Count > 1)
                    {
                        //order the input args by byte positions
                        var sortedList = routineProp.InputArgs.OrderBy(e => e.BytePosition).ToList();
                        routineProp.InputArgs = sortedList;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are logged, not thrown, and routineProp is returned as it was when the
                // exception occurred: null if the query or deserialization failed.
                MsgLogger.Instance.Log(e, Applications.Core.LogLevel.ERROR);
            }

            return routineProp;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long ReadDTCCount(DTCValue dTCValue)
        {
            return 0x1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            // Canned record returned for any DTC: count 2, amber lamp, lamp status 1; the method
            // is virtual, so a derived simulator can supply other data.
            return new DTCExtendedDataRecord()
            { DTCCount = 0x2, LampColor = LampColor.Amber, LampStatus = 0x1};
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<DTCValue> ReadDTCs(byte statusMask)
        {
            // The status mask is ignored here; an override of this virtual method also changes
            // what ReadDTCsFunctional returns.
            return new List<DTCValue>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DTCValue> ReadDTCs()
        {
            // Unlike the masked overload, this one is not virtual and stays empty.
            return new List<DTCValue>();
        }

        /// <summary>
        /// With no Controller the key falls back to 0, so the result here holds a single entry, for
        /// example 0 mapped to an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask)
        {
            // The simulated system answers alone, keyed by its response CAN id.
            return new Dictionary<uint, List<DTCValue>> { { this.Controller?.ResponseCANID ?? 0, this.ReadDTCs(statusMask) } };
        }

        /// <summary>
        /// The DTC and occurrence counter are ignored; the result is empty unless a derived class
        /// overrides this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual Dictionary<int, List<ParameterValue>> ReadFreezeFrameData(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            return new Dictionary<int, List<ParameterValue>>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 100)
        {
            // No controller to download to: 0 is the contract's failed request.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RequestTransferExit(short timeoutMilliSeconds = 100)
        {
            return true;
        }

        /// <summary>
        /// Succeeds at once, so the retry count and retry delay are never used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetSession(SessionType sessionType, short timeoutMilliSeconds = 2000, uint retryAttemptsCountOnFailure = 0, short retryDelayTimeMilliSeconds = 1000)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolDetails(byte[] toolInstance, byte[] toolID, byte[] toolAppVersion)
        {
            // No use case for simulation comms service.
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetToolDetails(string ToolInstance, byte[] ToolID, byte[] ToolAppVersion, SecurityKeyType SecurityKeyType)
        {
            // No use case for simulation comms service.
        }

        /// <summary>
        /// Accepts every block without checking the sequence counter or keeping the data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds = 100)
        {
            return true;
        }

        /// <summary>
        /// Returns success whether or not a response is suppressed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendTesterPresent(bool suppressResponse, int timeoutMilliseconds = 1000)
        {
            return true;
        }
    }
}
