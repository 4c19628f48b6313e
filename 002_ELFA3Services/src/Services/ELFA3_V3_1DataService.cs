/*
 * Adapts the generic UDS data service to one controller family: it runs routines, reads and writes
 * parameters through the comm service and metadata, reports calibration and boot-state values, and
 * drives block flashing. Grouped reads first read each parameter's owning DID and then the
 * parameters themselves. Flashing follows a fixed order for each memory block: an optional erase
 * per config, RequestDownload, numbered TransferData chunks, RequestTransferExit, and then an
 * optional CRC-32 check sent as a programming-dependency request. The CRC steps share one static
 * lookup table across instances and write the crcVal and minWaitBeforeLastMsg fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using BaseServices.Helpers;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.MemoryModels;
using BaseServices.Services.ECUFlashing.Readers;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Applications.Core;
using DiagnosticFrameworkStateMachine.StateMachines;
using ELFA3Services.Models;
using ELFA3Services.Services.Comms;
using ELFA3Services.Services.ECUFlashing.ECUFlashServices;
using MetadataServices.Metadata;
using MetadataServices.Models;

namespace ELFA3Services.Services
{
    /// <summary>
    /// Overrides several UDSDataService read, write and execute paths and also serves as the
    /// calibration data service for this controller.
    /// </summary>
    internal class ELFA3_V3_1DataService : UDSDataService, IELFA3_V3_1DataService, IEcuCalibrationDataService
    {
        private const string className = "ELFA3_V3_1DataService";
        /// <summary>
        /// Gives the runtime type name for logging. A null value yields null instead of throwing,
        /// so null arguments can still be logged.
        /// </summary>
        private static string GetType(object value) => value?.GetType().Name;
        /// <summary>
        /// Set only by VerifyFlashCrc from its last argument and exposed read-only through
        /// MinWaitBeforeLastMsg.
        /// </summary>
        private uint minWaitBeforeLastMsg;
        /// <summary>
        /// Holds the value last sent by VerifyFlashCrc: the CRC-32 of the flashed bytes XORed with
        /// the config's CRC value.
        /// </summary>
        private uint crcVal;
        /// <summary>
        /// Static, so all instances share it. BuildCrcTable refills all 256 entries before each CRC
        /// computation reads it.
        /// </summary>
        private static uint[] crcTable = new uint[256];
        /// <summary>
        /// Passed to every RequestDownload and set once in the constructor.
        /// </summary>
        private byte addressAndLengthFormatIdentifier;
        /// <summary>
        /// Nothing here assigns it, so RequestDownload always receives 0.
        /// </summary>
        private byte dataFormatIdentifier;

        /*
         * <summary>
         * minimum time to wait before sending last message. 
         * </summary>
         */
        public uint MinWaitBeforeLastMsg
        {
            get { return minWaitBeforeLastMsg; }
            private set { minWaitBeforeLastMsg = value; }
        }

        public ELFA3_V3_1SystemMetadataService SystemMetadataService { get; private set; }

        /// <summary>
        /// The system metadata service is optional and is only stored. It is null when the caller
        /// omits it.
        /// </summary>
        public ELFA3_V3_1DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup,
            ELFA3_V3_1SystemMetadataService systemMetadataService = null) : base(service, metadataService, unitGroup)
        {
            addressAndLengthFormatIdentifier = 0x44;
            SystemMetadataService = systemMetadataService;
        }

        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            string methodName = $"[{className}::Initialize]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, null, null, null));
            }

            // Cleared before the base call so the service reports uninitialized while base setup
            // runs. If base.Initialize throws, the flag stays false.
            IsInitialized = false;
            base.Initialize(subSystemCommServices);


            IsInitialized = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, null, null));
        }

        public override RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            string methodName = $"[{className}::Execute]";

            if (MsgLogger.Instance.CanLogMsg (LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "Id", Value = id, Type = GetType(id) });
                arguments.Add(new Argument() { Name = "Args", Value = args, Type = GetType(args) });
                arguments.Add(new Argument() { Name = "SaveChangesNeeded", Value = SaveChangesNeeded, Type = GetType(SaveChangesNeeded) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            var parameters = new Dictionary<string, ParameterValue>();

            // Only the live comm service holds routine definitions; over the simulator the routine
            // runs with no arguments.
            var routineProps = (CommService as ELFA3_V3_1CommService)?.GetRoutineProperties(id);
            if (routineProps != null)
            {
                if (args != null)
                {
                    foreach (var item in args.Keys)
                    {
                        // Each key must name one of the routine's input args. Find returns null
                        // for an unknown name, the next statement then throws
                        // NullReferenceException, and this method does not catch it.
                        RoutineArg routineArg = routineProps.InputArgs.Find(x => x.Name == item);

                        // The caller's value is passed as given. Only the arg's Id and declared
                        // data type come from the routine definition, and the dictionary stays
                        // keyed by the caller's name.
                        ParameterValue paramVal = new ParameterValue(null)
                        {
                            Id = routineArg.Id,
                            Type = routineArg.Properties.DataType,
                            Value = args[item]
                        };

                        parameters.Add(item, paramVal);
                    }
                }
            }
            // Sent even when parameters is empty, for example when args is null.
            var response = CommService.Execute(id, parameters);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(response), Value = response }, null));

            return response;
        }

        public override List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {
            string methodName = $"[{className}::ReadFFData]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "dTCValue", Value = dTCValue, Type = GetType(dTCValue) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            // Returns a new empty list on every call without contacting the controller. The logged
            // empty list is a separate instance.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(new List<DTCFreezeFrameRecord>()), Value = new List<DTCFreezeFrameRecord>() }, null));
            return new List<DTCFreezeFrameRecord>();
        }

        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            string methodName = $"[{className}::Read]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "ids", Value = ids, Type = GetType(ids) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }


            // Collects the distinct DIDs of the requested ids in first-seen order. Ids without
            // properties are left out here but are still read by the second call. Example: ids A
            // and B on DID X and C on DID Y give dids [X, Y].
            var dids = new List<string>();
            foreach (var param in ids)
            {
                var support = GetProperties(param);

                if (support != null)
                {
                    if (!dids.Contains(support.DID))
                    {
                        dids.Add(support.DID);
                    }
                }
            }
            // The DIDs are read before the individual ids, and the return value of this call is
            // discarded. The same failedParameters list is passed by ref to both calls.
            base.Read(dids, ref failedParameters, flags, updateCache, cancellationToken);

            // The returned group comes only from this second read of the requested ids.
            var ret = base.Read(ids, ref failedParameters, flags, updateCache, cancellationToken);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(ret), Value = ret }, null));

            return ret;
        }

        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            string methodName = $"[{className}::Read]";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "id", Value = id, Type = GetType(id) });
                arguments.Add(new Argument() { Name = "flags", Value = flags, Type = GetType(flags) });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            // The owning DID is read first only for ids whose text contains Calibration, and only
            // when the cache is not accepted. Every other id goes straight to the single read
            // below.
            if (id.Contains("Calibration") && !flags.HasFlag(ReadWriteFlags.ACCEPT_CACHE))
            {
                var support = GetProperties(id);
                if (support != null)
                {
                    base.Read(support.DID, flags, true);
                }
            }

            // Both reads pass true for updateCache, so the caller's updateCache argument has no
            // effect here.
            var ret = base.Read(id, flags, true);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(ret), Value = ret }, null));
            return ret;
        }

        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            string methodName = $"[{className}::Write]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "values", Value = values, Type = GetType(values) });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            try
            {
                var updates = new Dictionary<string, ParameterValue>();

                // A null values dictionary throws here and lands in the catch, which then returns
                // an empty list. If GetProperties gives null for an id, reading UnitFamily throws,
                // and every key is reported as failed.
                foreach (var id in values.Keys)
                {
                    var properties = GetProperties(id);
                    string groupName = properties.UnitFamily != null ? properties.UnitFamily : string.Empty;

                    object val = null;
                    // Converts the caller's value from its display unit into the base unit named
                    // by the metadata. The converted value is what goes both to the controller and
                    // into the cache.
                    UoMService.ConvertToBase(values[id], properties.UnitMnemonic, groupName, out val);
                    var newVal = new ParameterValue(null)
                    {
                        Id = id,
                        Type = properties.DataType,
                        Value = val
                    };
                    updates.Add(id, newVal);
                }

                var ret = new List<string>();
                // If the comm service is not an IUDSCommService, nothing is written and an empty
                // failure list is returned.
                IUDSCommService commService = CommService as IUDSCommService;
                if (commService != null)
                {
                    ret = commService.Write(updates);

                    // The returned list holds the ids that failed. The cache is updated only for
                    // the ids not in that list.
                    if (ret != null)
                    {
                        IParameter param = null;

                        foreach (var item in updates.Keys)
                        {
                            // Ids that are absent from the cache are not added. Only parameters
                            // that are already cached are refreshed from the written value.
                            if (!ret.Contains(item))
                            {
                                if (ParametersCache.TryGetParameter(item, out param))
                                {
                                    param.UpdateSelfFrom(BuildDisposableParameter(GetProperties(item), updates[item]));
                                }
                            }
                        }
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(ret), Value = ret }, null));

                return ret;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Exception:", className, methodName, null, null, ex));
            }
            // Reached only after an exception. Every requested key is returned as failed, or an
            // empty list is returned when values is null.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(new List<string>()), Value = new List<string>() }, null));
            return values?.Keys.ToList() ?? new List<string>();
        }

        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            string methodName = $"[{className}::GoToBootloaderState]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, null, null, null));
            }

            // The session request runs in a task from Task.Factory.StartNew, so
            // statusMonitorCallback may run on another thread. No retry happens here; retryCount
            // is only handed back to the callback unchanged.
            await Task.Factory.StartNew(() =>
            {
                // Only an extended diagnostic session is requested. The callback receives true
                // exactly when SetSession succeeds.
                if (SetSession(SessionType.EXTENDED_DIAGNOSTIC_SESSION, 5000, 0, 1000))
                {
                    statusMonitorCallback(true, retryCount);
                }
                else
                {
                    statusMonitorCallback(false, retryCount);
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, null, null));
        }
        /// <summary>
        /// Transfer particular segments from the Flash package to ECU. Only segments oof this controller
        /// which are flashable and has any modification will be transferred.
        /// </summary>
        /// <param name="elfa3FlashPackageData">FlashPackageData containing list of configurations applicable to this controller</param>
        /// <param name="statusMonitorCallback">Action delegate to report flashing status to SBR</param>
        /// <param name="timeoutMilliSeconds">timeoutMilliSeconds.</param>
        /// <returns>the result of the last transfer step</returns>
        public async Task<bool> TransferSegments(ELFA3_V3_1FlashPackageData elfa3FlashPackageData, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            string methodName = $"[{className}::TransferSegments]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>()
                 {
                    new Argument() { Name = "elfa3FlashPackageData", Value = elfa3FlashPackageData, Type = GetType(elfa3FlashPackageData) },
                    new Argument() { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = GetType(timeoutMilliSeconds) },
                    new Argument() { Name = "statusMonitorCallback", Value = statusMonitorCallback, Type = GetType(statusMonitorCallback) }
                 };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }
            // Becomes the method's result. Each step overwrites it before reporting, so it holds
            // the outcome of the last step that ran.
            var transferSegResult = false;
            // Running count of data bytes sent across all configs and blocks. It is reported with
            // each status update against EffectiveReflashSize.
            double numberBytesTransffered = 0;
            // With a null package, or an empty config or block list, nothing runs, no Exit log is
            // written, and false is returned.
            if (elfa3FlashPackageData != null && elfa3FlashPackageData.ApplicableConfigsForFlashing != null && elfa3FlashPackageData.ApplicableConfigsForFlashing.Count > 0 && elfa3FlashPackageData.ApplicableBlocksWithFlashFiles != null && elfa3FlashPackageData.ApplicableBlocksWithFlashFiles.Count > 0)
            {
                await Task.Factory.StartNew(() =>
                {
                    // Configs are visited by index in the collection's order. A return anywhere
                    // inside the task ends the whole transfer, so any failure skips all later
                    // configs and blocks.
                    for (int iConfigIndex = 0; iConfigIndex < elfa3FlashPackageData.ApplicableConfigsForFlashing.Count; iConfigIndex++)
                    {
                        ConfigurationFile configurationFile = elfa3FlashPackageData.ApplicableConfigsForFlashing.ElementAt(iConfigIndex).Value;
                        ELFA3_V3_1ConfigFlashData flashData;
                        // A config with no flash data entry is skipped silently and leaves
                        // transferSegResult as it was.
                        if (elfa3FlashPackageData.ConfigurationsFlashData.TryGetValue(configurationFile, out flashData))
                        {
                            bool eraseResult = true;
                            if (flashData.IsEraseApplicable)
                            {
                                // Erase runs once per config, before any of its blocks are
                                // downloaded. A failed erase is reported under the Transferring
                                // step.
                                eraseResult = EraseMemory(flashData.EraseStartAddress,
                                    flashData.EraseLength, -1);
                            }
                            if (eraseResult == false)
                            {
                                transferSegResult = false;
                                statusMonitorCallback(
                                    new TransferSegmentsResultDataOM(
                                        TransferSegmentsSteps.Transferring, transferSegResult,
                                        elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));

                                return;
                            }

                            foreach (MemoryBlock memoryBlock in flashData.ApplicableBlocksForTransfer)
                            {
                                transferSegResult = false;
                                // The download length is the block's size, or EffectiveFlashSize
                                // for every block of the config when ResizeRequired is set.
                                ulong effectiveResizeLength = (ulong)memoryBlock.Size;
                                if (flashData.ResizeRequired)
                                {
                                    effectiveResizeLength = flashData.EffectiveFlashSize;
                                }
                                ulong maxNumOfBytesPerBLock = RequestDownload(dataFormatIdentifier, addressAndLengthFormatIdentifier,
                                    memoryBlock.StartAddress, effectiveResizeLength, timeoutMilliSeconds);
                                // The return value is unsigned, so this test only matches 0. That
                                // case is reported under the Downloading step before any data is
                                // sent.
                                if (maxNumOfBytesPerBLock <= 0)
                                {
                                    statusMonitorCallback(
                                        new TransferSegmentsResultDataOM(
                                            TransferSegmentsSteps.Downloading, transferSegResult,
                                            elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));
                                    return;
                                }
                                maxNumOfBytesPerBLock = maxNumOfBytesPerBLock - 2; // 2 = 1 for Modifier Command (0x36) + 1 for Block Sequence Count.
                                byte[] sendData = memoryBlock.ToArray();
                                // When the download length exceeds the block's data, the array is
                                // padded with zero bytes up to that length, and the padding is
                                // sent and CRC-checked too. A shorter length never truncates the
                                // array.
                                if (effectiveResizeLength > (ulong)sendData.Length)
                                {
                                    Array.Resize(ref sendData, (int)effectiveResizeLength);
                                }
                                // Example: a reply of 258 leaves 256 data bytes per chunk. 1000
                                // bytes then give 3 full chunks and 232 left over, so there are 4
                                // transfers and the last one is 232 bytes long.
                                ulong numOfTransfers = (ulong)sendData.Count() / maxNumOfBytesPerBLock;
                                ulong numOfRemainingBytes = (ulong)sendData.Count() % maxNumOfBytesPerBLock;
                                if (numOfRemainingBytes > 0)
                                {
                                    numOfTransfers = numOfTransfers + 1;
                                }
                                int currentBlockIndex = 0;

                                // Sequence numbers restart at 1 for each block and wrap from 0xFF
                                // to 0x00. The 255th chunk carries 0xFF and the 256th carries
                                // 0x00.
                                byte blockSequenceCount = 0x01;
                                // Full chunk size. Only the last chunk shrinks to the remainder,
                                // and only when the remainder is nonzero.
                                int dataLength = (int)maxNumOfBytesPerBLock;
                                bool transferBlockResult = false;
                                for (ulong iBlocks = 0; iBlocks < numOfTransfers; iBlocks++)
                                {
                                    if (iBlocks == numOfTransfers - 1)
                                    {
                                        if (numOfRemainingBytes > 0)
                                        {
                                            dataLength = (int)numOfRemainingBytes;
                                        }
                                    }

                                    // Copies the chunk out of sendData at currentBlockIndex, which
                                    // advances by the full chunk size after each successful
                                    // transfer.
                                    byte[] data = new byte[dataLength];
                                    for (int j = 0; j < dataLength; j++)
                                    {
                                        data[j] = sendData[j + currentBlockIndex];
                                    }
                                    if (
                                        TransferData(
                                            blockSequenceCount, data, timeoutMilliSeconds)
                                            == false)
                                    {
                                        transferSegResult = false;
                                        statusMonitorCallback(
                                            new TransferSegmentsResultDataOM(
                                                TransferSegmentsSteps.DataTransfer,
                                                transferSegResult,
                                                elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));
                                        // This flag marks a failed chunk, not success; it stops
                                        // the transfer without sending RequestTransferExit.
                                        transferBlockResult = true;
                                        break;
                                    }
                                    else
                                    {
                                        if (blockSequenceCount == 0xFF)
                                        {
                                            blockSequenceCount = 0x00;
                                        }
                                        else
                                        {
                                            blockSequenceCount++;
                                        }
                                        currentBlockIndex = currentBlockIndex + (int)maxNumOfBytesPerBLock;
                                        // Counts the bytes actually sent, so the shorter last
                                        // chunk adds only its own length.
                                        numberBytesTransffered = numberBytesTransffered + dataLength;
                                        transferSegResult = true;
                                        // A success update follows every chunk, which gives the
                                        // callback progress chunk by chunk.
                                        statusMonitorCallback(
                                            new TransferSegmentsResultDataOM(
                                                TransferSegmentsSteps.DataTransfer,
                                                transferSegResult,
                                                elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));
                                    }

                                }
                                if (transferBlockResult == true)
                                {
                                    return;
                                }
                                else
                                {
                                    // RequestTransferExit is sent only after all chunks of the
                                    // block succeeded. The next block then starts with a fresh
                                    // RequestDownload.
                                    if (RequestTransferExit(timeoutMilliSeconds) == false)
                                    {
                                        transferSegResult = false;
                                        statusMonitorCallback(
                                            new TransferSegmentsResultDataOM(
                                                TransferSegmentsSteps.TransferExit, transferSegResult,
                                                elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));
                                        return;
                                    }

                                    else
                                    {
                                        //Only if the ELFA3 config file and controller platform overrides CRC calculation required should we do the CRC check.
                                        if (flashData.IsCRCCheckRequired && VerifyFlashCrc(
                                                elfa3FlashPackageData,
                                                sendData, 0, sendData.Length,
                                                2000, 50) == false)
                                        {
                                            // The CRC covers the whole padded sendData, not just
                                            // the block's original bytes. A rejected CRC is
                                            // reported under the TransferExit step with a false
                                            // result.
                                            transferSegResult = false;
                                            statusMonitorCallback(
                                                new TransferSegmentsResultDataOM(
                                                    TransferSegmentsSteps.TransferExit, transferSegResult,
                                                    elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));
                                            return;
                                        }
                                    }

                                    // On success this report carries the true left by the last
                                    // chunk, and the loop moves on to the next block.
                                    statusMonitorCallback(
                                        new TransferSegmentsResultDataOM(
                                            TransferSegmentsSteps.TransferExit, transferSegResult,
                                            elfa3FlashPackageData.EffectiveReflashSize, numberBytesTransffered));

                                }
                            }
                        }

                    }
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(transferSegResult), Value = transferSegResult }, null));
            }
            return transferSegResult;
        }

        public bool ECUReset(short timeoutMilliSeconds = 100)
        {
            string methodName = $"[{className}::ECUReset]";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>() { new Argument() { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = GetType(timeoutMilliSeconds) } };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            // Calls the base reset with a fixed first argument of 1 and the given timeout, and
            // passes its result through unchanged.
            bool returnValue = base.ECUReset(1, timeoutMilliSeconds);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(returnValue), Value = returnValue }, null));
            return returnValue;

        }

        /// <summary>
        /// Finds the first contiguous memory block, in the segment's files, that holds startAddress
        /// and has room for length bytes from there. It returns those bytes joined from whole
        /// aligned records. Each FlashFile in the list is cast to IntelHexFile by the foreach, so a
        /// file of another type throws InvalidCastException.
        /// </summary>
        private byte[] GetSegmentData(KeyValuePair<string, List<FlashFile>> segment, ulong startAddress, ulong length)
        {
            //Validate the inputs
            if (segment.Value == null || segment.Value.Count == 0)
                return new byte[] { };

            // length is unsigned, so this only catches zero.
            if (length <= 0)
                return new byte[] { };

            //Find the configfile for this segment
            foreach(IntelHexFile iHexFile in segment.Value)
            {
                if(iHexFile?.Memory?.ContiguousMemoryBlocks == null)
                {
                    continue;
                }

                foreach(var memItem in iHexFile?.Memory?.ContiguousMemoryBlocks)
                {
                    if(memItem.Value == null)
                    {
                        continue;
                    }
                    
                    //Check if the start address falls between the start and end address of the mem block  
                    if(startAddress >= memItem.Value.StartAddress && startAddress <= memItem.Value.EndAddress)
                    {
                        //Calculate the index using the offset of startaddress from start address
                        long startIndex = (long)(startAddress - memItem.Value.StartAddress);

                        //Also ensure the length would not exceed the size of the mem block
                        if(startIndex + (long)length > (long)memItem.Value.Size)
                            continue;

                        // Records default to 32 bytes when the block sets no alignment size.
                        uint alignmentSize = memItem.Value.MemoryAlignmentSize > 0 ? memItem.Value.MemoryAlignmentSize : 32;

                        //Create the data array using the aligned entries count
                        long startRecord = startIndex / (long)alignmentSize;

                        var record = memItem.Value.AlignedEntries.ElementAt((int)startRecord);

                        // Example: a startIndex of 64 and a length of 96 with 32-byte records give
                        // startRecord 2 and endRecord 5, so records 2, 3 and 4, which are bytes 64
                        // to 159. The record count is length divided by the record size, rounded
                        // down.
                        long endRecord = startRecord + ((long)length / (long)alignmentSize);

                        return memItem.Value.AlignedEntries.Skip((int)startRecord).Take((int)(endRecord - startRecord))
                                .SelectMany(e => e.Data).ToArray();
                    }
                }
            }
            // Reached when no block holds the whole range.
            return new byte[] { };
        }
          
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            // Reports compatible, with ErrorCode 0, for any input. The parameters are not
            // examined.
            return new CalibrationCompatibilityCheckResultOM { ErrorCode = 0 };
        }

        public async Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags)
        {
            string methodName = $"[{className}::ReadECUCalibrationParameters]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>() { new Argument() { Name = "flags", Value = flags, Type = GetType(flags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }
            var result = new Dictionary<string, string>();
            // Both helpers fill the same dictionary inside one task. The boot or application state
            // goes in first, then each calibration id that read successfully.
            await Task.Run(() =>
            {
                GetECUStateParameters(ref result);
                GetECUCalibrationParameters(ref result, flags);
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(result), Value = result }, null));

            return result;
        }

        private void GetECUCalibrationParameters(ref Dictionary<string, string> result, ReadWriteFlags flags)
        {
            string methodName = $"[{className}::GetECUCalibrationParameters]";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, null, null, null));

            // Only the instance and CVN calibration ids are requested.
            List<string> ids = new List<string>() { MetaDataConstants.ECUInstanceCalibrationId, MetaDataConstants.CVNCalibrationId };

            var ecuCalibrationParameters = Read(ids, flags, true);

            // On a null result the error is logged, and result keeps only the state entry added
            // earlier.
            if (ecuCalibrationParameters == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Failed to Read the calibration Details - CVN and INSTANCE", className, methodName, null, null, null));
                return;
            }

            foreach (var param in ecuCalibrationParameters)
            {
                // Failed reads are left out, so a caller sees a missing key rather than an error
                // value.
                if (param.ReadStatus.Status == (Common.Status)ReturnStatus.SUCCESS)
                {
                    string value = param.DisplayValue;
                    // Integer parameters are stored as their raw integer text instead of their
                    // display text.
                    if (param.DataType == ValueDataType.DATA_TYPE_INT)
                        value = param.RawValueAs<int>().ToString();
                    // Add throws if the id is already present in result.
                    result.Add(param.ID, value);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, null, null));
        }

        private void GetECUStateParameters(ref Dictionary<string, string> result)
        {
            string methodName = $"[{className}::GetECUStateParameters]";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "result", Value = result, Type = GetType(result) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, arguments, null, null));
            }

            try
            {
                // Any exception while checking the boot state falls back to Application, so the
                // key is still added.
                var value = IsControllerInBootState() ? "Bootloader" : "Application";
                result.Add(MetaDataConstants.ControllerSwStatusParameterId, value);
            }
            catch (Exception e)
            {
                result.Add(MetaDataConstants.ControllerSwStatusParameterId, "Application");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, $"Failed to Read the state of the ECU: ", className, methodName, null, null, e));

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, null, null));
        }

        public override bool IsControllerInBootState()
        {
            string methodName = $"[{className}::IsControllerInBootState]";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Enter", className, methodName, null, null, null));

            bool value = false;

            // Reads the software status parameter through this class's Read(string), with default
            // flags and updateCache set to true.
            IParameter result = Read(MetaDataConstants.ControllerSwStatusParameterId, default(ReadWriteFlags), true);

            // True means only that the read status is SUCCESS. The value that was read is not
            // compared with anything.
            if (result != null && result.ReadStatus.Status == (Common.Status)ReturnStatus.SUCCESS)
            {
                value = true;
            }
            else if (result != null)
                MsgLogger.Instance.LogMeassage($"Unable to read boot controller state parameter: {result.ReadStatus.Status}", LogLevel.INFO);
            else
                MsgLogger.Instance.LogMeassage("Unable to read boot controller state parameter: Param is null", LogLevel.INFO);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, "Exit", className, methodName, null, new ReturnValue() { Type = GetType(value), Value = value }, null));

            return value;
        }

        public bool CheckProgrammingDependencies(short timeoutMilliSeconds = 500)
        {
            // Sends the fixed two-byte record FF 01 with the given timeout and returns the base
            // result.
            return base.CheckProgrammingDependencies(new byte[] { 0xFF, 0x01 }, timeoutMilliSeconds);
        }

        /// <summary>
        /// Sends a CRC of the flashed bytes to the controller and returns whatever the base
        /// CheckProgrammingDependencies call returns for that message.
        /// </summary>
        private bool VerifyFlashCrc(ELFA3_V3_1FlashPackageData elfa3FlashPackageData, byte[] cal, int offset, int size, short timeoutMilliSeconds = 500, uint minWaitBeforeLastMsg = 0)
        {
            // Stores the wait value in the field behind MinWaitBeforeLastMsg. TransferSegments
            // passes 50 here.
            this.minWaitBeforeLastMsg = minWaitBeforeLastMsg;
            byte[] newCal = new byte[size];
            // When cal is shorter than size, all of cal is copied and the rest of newCal stays
            // zero, yet the CRC still runs over size bytes. TransferSegments passes its whole
            // array with offset 0, so it takes the other branch.
            if (cal.Length < size)
                Array.Copy(cal, offset, newCal, 0, cal.Length);
            else
            {
                Array.Copy(cal, offset, newCal, 0, size);
            }
            // The config value is hex text such as 0x1A. ParseHex drops the X, and the int result
            // is reinterpreted here as unsigned.
            uint CRCfromFile = (uint)ParseHex(elfa3FlashPackageData.ConfigXmlData.ConfigurationTable.CRC.Xor);
            // The reflected polynomial 0xEDB88320, the initial value 0xFFFFFFFF and the final
            // inversion in ComputeCrc32 make the standard CRC-32. For the ASCII bytes of 123456789
            // it yields 0xCBF43926.
            crcVal = ComputeCrc32(0xedb88320, newCal, (uint)size, uint.MaxValue);
            // Example: a CRC of 0xCBF43926 XOR a config value of 0x000000FF gives 0xCBF439D9.
            crcVal ^= CRCfromFile;

            byte[] msg = ToBigEndianBytes(crcVal);

            // The message holds two fixed leading bytes, 0x02 and 0x02, followed by the four CRC
            // bytes big-endian, six bytes in all.
            byte[] message = new byte[2 + msg.Length];
            message[0] = 0x02;
            message[1] = 0x02;

            for (int i = 0; i < msg.Length; i++)
            {
                message[2 + i] = msg[i];
            }

            return base.CheckProgrammingDependencies(message, timeoutMilliSeconds);
        }

        private byte[] ToBigEndianBytes(uint i)
        {
            byte[] result = new byte[4];

            // The most significant byte comes first: 0x12345678 becomes the bytes 12 34 56 78.
            result[0] = (byte)((i >> 24) & 0xFF);
            result[1] = (byte)((i >> 16) & 0xFF);
            result[2] = (byte)((i >> 8) & 0xFF);
            result[3] = (byte)((i >> 0) & 0xFF);

            return result;
        }

        private uint ComputeCrc32(uint key, byte[] inData, uint length, uint initVal)
        {
            uint tmp;
            // The shared table is rebuilt from key on every call, before the loop reads it.
            BuildCrcTable(key);
            uint regData = initVal;
            for (int i = 0; i < length; i++)
            {
                // Table-driven reflected CRC: the low byte of the register XOR the input byte
                // picks the entry, and the register shifts right by 8. Only the first length bytes
                // of inData are read, so length must not exceed inData.Length.
                tmp = ((uint)(inData[i]) ^ regData) & 0x000000FF;
                regData = (regData >> 8) ^ crcTable[tmp];
            }
            // Final inversion. With an initVal of 0xFFFFFFFF and no data, the result is 0.
            return ~regData;
        }

        private void BuildCrcTable(uint n)
        {
            for (uint i = 0; i < 256; i++)
            {
                // Each entry is its index shifted right eight times, with the polynomial XORed in
                // whenever a 1 bit drops out. With 0xEDB88320, entry 1 becomes 0x77073096.
                uint j = i;
                for (uint k = 0; k < 8; k++)
                {
                    if ((j & 1) == 1)
                    {
                        j >>= 1;
                        j ^= n;
                    }
                    else
                        j >>= 1;
                }
                crcTable[i] = j;
            }
        }

        private int ParseHex(string val)
        {
            // Uppercasing turns a 0x prefix into 0X, which Replace removes, so 0x1A becomes 01A
            // and parses to 26. Eight hex digits with the top bit set, such as FFFFFFFF, parse to
            // a negative int (-1), and the caller's uint cast turns that back into 0xFFFFFFFF. A
            // value beyond 32 bits throws OverflowException.
            return Int32.Parse(val.ToUpper().Replace("X", ""), System.Globalization.NumberStyles.HexNumber);
        }
    }
}
