using System;
using System.Collections.Generic;
using System.Linq;
using CommServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using BaseServices.Models;
using MetadataServices.Models;
using SimServices.Models;

namespace SimServices.Services.Comms
{
    /// <summary>
    /// UDS SIM communication service that answers diagnostic requests from simulated metadata
    /// </summary>
    public class UDSSimCommService : SimCommService, IUDSCommService
    {
        private readonly List<DTCValue> _monitoredDTCs;
        private readonly Dictionary<long, List<DTCFreezeFrameRecord>> _freezeFrameDataByDTC;
        private readonly Dictionary<long, List<DTCExtendedDataRecord>> _extendedInformationByDTC;

        public UDSSimCommService(string workingDir, List<ICommsConfiguration> commsConfigurations) : base(workingDir,
            commsConfigurations, null)
        {
            _monitoredDTCs = [];
            _freezeFrameDataByDTC = [];
            _extendedInformationByDTC = [];
        }

        /// <summary>
        /// Checks whether all required routine dependencies are satisfied for the specified routine ID.
        /// </summary>
        /// <param name="requestID">The identifier of the routine to check dependencies for.</param>
        /// <param name="timeoutMilliSeconds">The maximum time, in milliseconds, to wait for the dependency check to complete.</param>
        /// <returns>Always true for the simulated ECU.</returns>
        public bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500)
        {
            return true;
        }

        /// <summary>
        /// Clears all active Diagnostic Trouble Codes (DTCs) from the ECU.
        /// </summary>
        /// <returns>True if DTCs were successfully cleared, false otherwise.</returns>
        public bool ClearDTCs()
        {
            _monitoredDTCs.Clear();
            return true;
        }

        /// <summary>
        /// Resets the Electronic Control Unit (ECU) using the specified reset mode.
        /// </summary>
        /// <param name="resetMode">The reset mode to use.</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for ECU reset in milliseconds.</param>
        /// <returns>True if reset was successful, false otherwise.</returns>
        public bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100)
        {
            return true;
        }

        /// <summary>
        /// Enables security access at the specified security level.
        /// </summary>
        /// <param name="accessLevel">The security access level to enable.</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for security access in milliseconds.</param>
        /// <returns>True if security was successfully enabled, false otherwise.</returns>
        public bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            return true;
        }

        /// <summary>
        /// Erases in memory.
        /// </summary>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for erase operation in milliseconds.</param>
        /// <returns>True if memory erase was successful, false otherwise.</returns>
        public bool EraseMemory(short timeoutMilliSeconds = 500)
        {
            return true;
        }

        /// <summary>
        /// Erases in memory.
        /// </summary>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for erase operation in milliseconds.</param>
        /// <returns>True if memory erase was successful, false otherwise.</returns>
        public bool EraseMemory(ulong memoryAddress, ulong memorySize, short timeoutMilliSeconds = 500)
        {
            return true;
        }

        /// <summary>
        /// Executes a communication control command on the ECU.
        /// </summary>
        /// <param name="txState">The transmission state control value for CAN/communication channels.</param>
        /// <param name="rxState">The reception state control value for CAN/communication channels.</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for the communication control operation in milliseconds.</param>
        /// <returns>True if communication control was successfully executed, false otherwise.</returns>
        public bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000)
        {
            return true;
        }

        /// <summary>
        /// Executes a control DTC settings command on the ECU.
        /// </summary>
        /// <param name="settingValue">The DTC setting value.</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for the control DTC settings operation in milliseconds.</param>
        /// <returns>True if control DTC settings was successfully executed, false otherwise.</returns>
        public bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000)
        {
            return true;
        }

        /// <summary>
        /// Executes special routine for BMS flashing.
        /// </summary>
        /// <param name="timeoutMilliSeconds">Timeout in milliseconds for the special routine command.</param>
        /// <returns>True if special routine execution was successful, false otherwise.</returns>
        public bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000)
        {
            return true;
        }

        /// <summary>
        /// Gets the number of occurrences for a specific active DTC.
        /// </summary>
        /// <param name="dTCValue">The numeric value of the DTC.</param>
        /// <returns>Number of occurrences if DTC is active, 0 if DTC is not present.</returns>
        public long ReadDTCCount(DTCValue dTCValue)
        {
            // Only the first extended record is read; ExtractDTCExtendedDateRecords always stores
            // a one-element list, so a DTC with no extended data in the metadata reports 0.
            if (_extendedInformationByDTC.TryGetValue(dTCValue.Code, out var records) && records?.Count > 0)
            {
                return records[0].DTCCount;
            }

            return 0;
        }

        /// <summary>
        /// Reads freeze frame data for a specific DTC.
        /// </summary>
        /// <param name="dTCValue">The numeric value of the DTC.</param>
        /// <param name="occurenceCounter">Defines which occurence's freeze frame is required.</param>
        /// <returns>A dictionary where the key represents the Freeze Frame (FF) record number  and the value is a list of parameter values captured in that FF.</returns>
        public Dictionary<int, List<ParameterValue>> ReadFreezeFrameData(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            var result = new Dictionary<int, List<ParameterValue>>();
            // As a controller answers the record number asked: 0xFF returns every freeze-frame
            // record for the DTC, another number only that record. Records sharing a RecordId
            // overwrite each other, and the last one wins.
            if (_freezeFrameDataByDTC.TryGetValue(dTCValue.Code, out var records))
            {
                foreach (var record in records.Where(r => occurenceCounter == 0xFF || r.RecordId == occurenceCounter))
                {
                    // Only the raw value of each data item is kept; the parameter IDs are dropped,
                    // so order within the list is the only link back to the metadata.
                    var parameters = record.DataItems.Select(o => o.RawValue).ToList();
                    result[record.RecordId] = parameters;
                }
            }

            return result;
        }

        /// <summary>
        /// Requests the download of data from tool to the vehicle.
        /// </summary>
        /// <param name="dataFormatIdentifier">Specify what compression and encryption algorithm is used to compress and/or encrypt the file.</param>
        /// <param name="addressAndLengthFormatID">Specifies the number of bytes of the memory address
        /// and memory size parameter</param>
        /// <param name="memoryAddress">The starting memory address to download to</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for the request in milliseconds</param>
        /// <returns>Maximum number of data bytes to be sent in each subsequent UDS message, 0 if request fails</returns>
        public ulong RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, ulong memoryAddress,
            ulong memorySize, short timeoutMilliSeconds = 100)
        {
            // Returns 0, which the contract treats as a failed request, unlike the other
            // programming commands that report success.
            return 0;
        }

        /// <summary>
        /// Requests transfer exit, which ends the download process.
        /// </summary>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for the transfer exit in milliseconds</param>
        /// <returns>True if transfer exit was successful, false otherwise</returns>
        public bool RequestTransferExit(short timeoutMilliSeconds = 100)
        {
            return true;
        }

        /// <summary>
        /// Sets the ECU session type for communication.
        /// </summary>
        /// <param name="sessionType">The session type to set.</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for session setting in milliseconds.</param>
        /// <param name="retryAttemptsCountOnFailure">
        /// Number of retry attempts if the session change fails.
        /// Default value: 0 (no retries).
        /// </param>
        /// <param name="retryDelayTimeMilliSeconds">
        /// Delay in milliseconds between retry attempts.
        /// Default value: 1000 ms (1 second).
        /// </param>
        /// <returns>True if session was successfully set, false otherwise.</returns>
        public bool SetSession(SessionType sessionType, short timeoutMilliSeconds = 2000,
            uint retryAttemptsCountOnFailure = 0, short retryDelayTimeMilliSeconds = 1000)
        {
            return true;
        }

        /// <summary>
        /// Sets the tool details, like Instance, ID, AppVersion.
        /// </summary>
        /// <param name="toolInstance">The instance of the tool, 0 - 255.</param>
        /// <param name="toolID">The ID of the tool, any ASCII character.</param>
        /// <param name="toolAppVersion">The tool app version in ASCII characters, MAJOR.MINOR.VERSION.COUNTER, example: 0.0.1.9.</param>
        public void SetToolDetails(byte[] toolInstance, byte[] toolID, byte[] toolAppVersion)
        { }

        /// <summary>
        /// Transfers a single chunk of data to the ECU during the ECU programming process.
        /// </summary>
        /// <param name="sequenceCounter">Sequence counter to track the current block being transferred</param>
        /// <param name="data">Data block to transfer to the ECU</param>
        /// <param name="timeoutMilliSeconds">Maximum time to wait for the transfer acknowledgment in milliseconds</param>
        /// <returns>True if data transfer was successful, false otherwise</returns>
        public bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds = 100)
        {
            return true;
        }

        /// <summary>
        /// Fills the three lookups from metadata. They are emptied first, so a service opened again
        /// (the factory keeps a subsystem's) serves the faults of the file it read, once.
        /// </summary>
        protected override void ExtractDTCDataFromMetadata(SimMetadata metadata)
        {
            _monitoredDTCs.Clear();
            _freezeFrameDataByDTC.Clear();
            _extendedInformationByDTC.Clear();
            ExtractDTCs(metadata);
            ExtractDTCFreezeFrames(metadata);
            ExtractDTCExtendedDateRecords(metadata);
        }

        private void ExtractDTCs(SimMetadata metadata)
        {
            if (metadata.DTCGroup?.DTCs is null)
            {
                return;
            }

            foreach (var dtc in metadata.DTCGroup.DTCs)
            {
                _monitoredDTCs.Add(new DTCValue
                {
                    Code = Convert.ToInt64(dtc.Code, 16),
                    Status = int.Parse(dtc.Status),
                    SPN = uint.Parse(dtc.SPN),
                    FMI = byte.Parse(dtc.FMI)
                });
            }
        }

        private void ExtractDTCFreezeFrames(SimMetadata metadata)
        {
            if (metadata.DTCFFGroup?.DTCFFs is null)
            {
                return;
            }

            foreach (var dtc in metadata.DTCFFGroup.DTCFFs)
            {
                // Codes are parsed as hexadecimal, so "1A2B" becomes 6699. The same parse is used
                // in all three extractors, which keeps the dictionary keys matching DTCValue.Code.
                long dtcCode = Convert.ToInt64(dtc.Code, 16);
                List<DTCFreezeFrameRecord> records = [];

                // Records from all DTCFFRs groups of one DTC are merged into one flat list. A DTC
                // with no DTCFFRs group throws here, because the list is null rather than empty.
                foreach (var group in dtc.DTCFFRecordGroups)
                {
                    records.AddRange(group.Records.Select(record =>
                    {
                        DTCFreezeFrameRecord ff = new DTCFreezeFrameRecord()
                        {
                            RecordId = int.Parse(record.RecordID),
                            DataItems = record.Parameters.Select(ConvertToIParameter).ToList()
                        };
                        return ff;
                    }));
                }

                // A later DTCFF with the same code replaces the earlier one's records rather than
                // merging with them.
                _freezeFrameDataByDTC[dtcCode] = records;
            }
        }

        private void ExtractDTCExtendedDateRecords(SimMetadata metadata)
        {
            if (metadata.DTCEDRGroup?.DTCEDRs is null)
            {
                return;
            }

            foreach (var dtc in metadata.DTCEDRGroup.DTCEDRs)
            {
                long dtcCode = Convert.ToInt64(dtc.Code, 16);
                var record = new DTCExtendedDataRecord();
                // Parameters are matched by exact, case-sensitive ID. If an ID repeats, the last
                // value wins; a missing ID leaves that field at its default.
                foreach (var parameter in dtc.Parameters)
                {
                    switch (parameter.ID)
                    {
                        case "WarningIndicatorLampColor": case "DTC Lamp Color":
                            // The lamp color name must match a LampColor member exactly, case
                            // included, or Enum.Parse throws.
                            record.LampColor = (LampColor)Enum.Parse(typeof(LampColor), parameter.Value);
                            break;
                        case "WarningIndicatorLampStatus": case "DTC Lamp Status":
                            record.LampStatus = long.Parse(parameter.Value);
                            break;
                        case "OccurenceCounter": case "DTC Count":
                            record.DTCCount = long.Parse(parameter.Value);
                            break;
                        default:
                            // Ignore unknown parameters
                            break;
                    }
                }

                // Stored as a one-element list, which is why the readers only ever look at index
                // 0.
                _extendedInformationByDTC[dtcCode] = [record];
            }
        }

        private IParameter ConvertToIParameter(SimParameter pv)
        {
            // Only the ID is carried into the parameter properties; DID and type take part only
            // through ConvertToParameterValue.
            Parameter parameter = new Parameter(new ParameterProperties { Id = pv.ID });
            parameter.RawValue = ConvertToParameterValue(pv);
            return parameter;
        }

        /// <summary>
        /// Reads active Diagnostic Trouble Codes (DTCs) from the ECU.
        /// </summary>
        /// <returns>List of active DTC values, empty list if no DTCs are present.</returns>
        public List<DTCValue> ReadDTCs(byte statusMask)
        {
            // The status mask is not applied: every DTC loaded from metadata is returned, and the
            // caller receives the live internal list, so changes to it alter later reads.
            return _monitoredDTCs;
        }

        /// <summary>
        /// Functional read: the simulated system answers alone, keyed by its response CAN id.
        /// </summary>
        public Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask)
        {
            return new Dictionary<uint, List<DTCValue>> { { this.Controller?.ResponseCANID ?? 0, this.ReadDTCs(statusMask) } };
        }

        /// <summary>
        /// Reads the DTC extended data record for a specific DTC.
        /// </summary>
        /// <param name="dTCValue">The numeric value of the DTC for which to read the extended data record.</param>
        /// <returns>Extended data records</returns>
        public DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            // Returns the single record built from metadata; an unknown DTC gets a new default
            // record instead of null, so callers cannot tell "absent" from "all defaults".
            if (_extendedInformationByDTC.TryGetValue(dTCValue.Code, out var records) && records?.Count > 0)
            {
                return records[0];
            }

            return new();
        }

        /// <summary>
        /// Sends a tester present message to maintain diagnostic session.
        /// </summary>
        /// <param name="suppressResponse">True to suppress ECU response, false to request response.</param>
        /// <param name="timeoutMilliseconds">Maximum time to wait for response in milliseconds.</param>
        /// <returns>True if tester present was successful, false otherwise.</returns>
        public bool SendTesterPresent(bool suppressResponse, int timeoutMilliseconds = 1000)
        {
            return true;
        }
    }
}
