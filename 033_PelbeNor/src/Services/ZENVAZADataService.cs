/*
 * Drives one ECU through the inherited UDSDataService. It can switch the ECU into the programming
 * session and poll until it reports bootloader state, download flash blocks segment by segment,
 * and read or check calibration identifiers. Boot detection is the shared primitive: both
 * bootloader-entry methods and the ECU state report call IsControllerInBootState, which reads the
 * APPVerInfo parameter. TransferSegments does not change the session itself, so any session switch
 * must come from an earlier call such as GoToBootloaderState. Long work runs on thread-pool tasks,
 * so the status callbacks fire off the caller's thread.
 */
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using CommServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EltaNia.Services;
using DiagnosticFrameworkStateMachine;
using Applications.Core;
using DiagnosticFrameworkStateMachine.StateMachine.Tasks.UDS;
using DiagnosticFrameworkStateMachine.StateMachine.Tasks.UDS.Request;
using DiagnosticFrameworkStateMachine.StateMachine.Tasks.UDS.Response;
using EltaNia.Services.ECUCalibration;

namespace PelbeNor.Services
{
    /// <summary>
    /// Only the constructor sets state. Every other member works through inherited calls such as
    /// SetSession, Read, RequestDownload, TransferData and RequestTransferExit, plus the two byte
    /// fields below, which are passed into RequestDownload.
    /// </summary>
    public class ZENVAZADataService : UDSDataService, IPDDIDataService, IUDSReflashDataService, IEcuCalibrationDataService
    {
        /// <summary>
        /// Filled in the constructor from the runtime type, so a derived class logs under its own
        /// name rather than this one.
        /// </summary>
        private string ClassName = "";
        /// <summary>
        /// Nothing in this class assigns it, so it keeps the byte default of zero when
        /// TransferSegments hands it to RequestDownload.
        /// </summary>
        private readonly byte IsNegativeResponseMask;
        private readonly byte ServiceNotSupportedErrorId = 68;

        /// <summary>
        /// Passes the comm, metadata and unit-group services straight to UDSDataService; only the
        /// name and error-id fields are set here.
        /// </summary>
        public ZENVAZADataService(CommServices.Services.Comms.ICommService service, MetadataServices.Metadata.IMetadataService metadataService, BaseServices.Models.UnitGroup unitGroup) : base(service, metadataService, unitGroup)
        {
            
            
            // 0x44 is the same value as the initializer's 68, so the field holds 68 either way
            // after construction.
            ServiceNotSupportedErrorId = 0x44;
            ClassName = this.GetType().Name;
        }

        /// <example>
        /// var retCode = GoToBootloaderState(3);
        /// </example>
        public bool GoToBootloaderState(int retryCount)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            // The argument list is built only when DEBUG logging is on, so it is not allocated
            // otherwise; the exit message below is passed to WriteLine at DEBUG level without that
            // check.
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = "retryCount", Value = retryCount, Type = "Int32" });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            bool retVal = false;

            // Boot state is only checked after the programming session is accepted; a refused
            // session returns false with no polling.
            if (SetSession(SessionType.ECU_PROGRAMMING_SESSION) == true)
            {
                // Fixed two-second wait before the first check. With retryCount 3 and an ECU that
                // never reports boot state, the method sleeps about 2000 + 3 × 200 = 2600 ms, plus
                // the time of four reads.
                Thread.Sleep(2000);
                if (IsControllerInBootState() == false)
                {
                    // Polls up to retryCount more times after the first check; zero or a negative
                    // count means the first check alone decides the result.
                    for (var iSubTry = 0; iSubTry < retryCount; iSubTry++)
                    {
                        if (IsControllerInBootState() == true)
                        {
                            retVal = true;
                            break;
                        }
                        Thread.Sleep(200);
                    }
                }
                else
                {
                    retVal = true;
                }
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName, null, new ReturnValue { Type = "Bool", Value = retVal }), LogLevel.DEBUG);

            return retVal;
        }

        /// <example>
        /// var retCode = GoToBootloaderStateAsync(3, delegate { });
        /// </example>
        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(retryCount), Value = retryCount, Type = nameof(Int32) });
                inputArgs.Add(new Argument { Name = nameof(statusMonitorCallback), Value = statusMonitorCallback, Type = nameof(Action) });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            // Runs the same session switch and polling as GoToBootloaderState on a pool thread,
            // reporting through the callback instead of a return value. An exception thrown by the
            // callback faults this task and surfaces at the await.
            await Task.Factory.StartNew(()=>
            {

                if (SetSession(SessionType.ECU_PROGRAMMING_SESSION) == true)
                {
                    Thread.Sleep(2000); //Added to make sure ECU is ready to accept multiple read command    
                    if (IsControllerInBootState() == false)
                    {
                        // Callback arguments are (in boot state, attempt number): 0 marks the
                        // failed first check, and 1 to retryCount mark the polls that follow.
                        statusMonitorCallback(false, 0);
                        for (var iSubTry = 1; iSubTry <= retryCount; iSubTry++)
                        {
                            if (IsControllerInBootState() == true)
                            {
                                // Success on poll i reports (true, i) and leaves at once; if every
                                // poll fails, the last report is (false, retryCount).
                                statusMonitorCallback(true, iSubTry);
                                return;
                            }
                            Thread.Sleep(200);
                            statusMonitorCallback(false, iSubTry);
                        }
                    }
                    else
                    {
                        // Being in boot state already at the first check reports the attempt as
                        // retryCount, not 0.
                        statusMonitorCallback(true, retryCount);
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName), LogLevel.DEBUG);
                        return;
                    }
                }
                else
                {
                    // A refused session also reports retryCount as the attempt, with false, so by
                    // the numbers alone it looks the same as exhausted polling.
                    statusMonitorCallback(false, retryCount);
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName), LogLevel.DEBUG);
                    return;
                }
            });
        }

        public override bool IsControllerInBootState()
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName), LogLevel.DEBUG);

            bool retVal = false;

            // The decision rests only on APPVerInfo. Boot state means the read succeeded and its
            // raw value as a double is below 1000, so 999 gives true, while 1000 or a failed read
            // gives false.
            var straProdDate = Read("APPVerInfo", ReadWriteFlags.None);
            if (straProdDate != null && straProdDate.ReadStatus.Status == Status.OK && straProdDate.RawValueAs<double>() < 1000)
            {
                retVal = true;
            }
            else if (straProdDate != null)
            {
                // Failed or null reads are logged and fall through to false rather than throwing.
                Common.MsgLogger.Instance.LogMeassage($"IsControllerInBootState - Exception: ReadStatus.Status {straProdDate.ReadStatus.Status}", LogLevel.ERROR);
            }
            else
            {
                Common.MsgLogger.Instance.LogMeassage($"param is null", LogLevel.ERROR);
            }


            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName, null, new ReturnValue { Type = "Bool", Value = retVal }), LogLevel.DEBUG);
            return retVal;
        }

        public bool CheckProgrammingDependencies(short timeoutMilliSeconds = 500)
        {
            // Forwards the fixed two-byte payload 0xFF, 0x01 to the inherited overload, so callers
            // choose only the timeout.
            return base.CheckProgrammingDependencies(new byte[] { 0xFF, 0x01 }, timeoutMilliSeconds);
        }

        public bool ECUReset(short timeoutMilliSeconds = 100)
        {
            // Forwards the fixed value 0x01 to the inherited reset overload with the caller's
            // timeout.
            return base.ECUReset(0x01, timeoutMilliSeconds);
        }

        /// <example>
        /// var retCode = TransferSegments(flashFileReader, 500, delegate { });
        /// </example>
        public async Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(flashFileReader), Value = flashFileReader, Type = nameof(Int32) });
                inputArgs.Add(new Argument { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = nameof(Int16) });
                inputArgs.Add(new Argument { Name = nameof(statusMonitorCallback), Value = statusMonitorCallback, Type = nameof(Action) });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            bool retVal = false;


            // An empty BlockData skips all work and every callback, and the method returns false.
            if (flashFileReader.BlockData.Count > 0)
            {
                await Task.Run(() =>
                {
                    // The byte total is kept across blocks, so callbacks report bytes sent from
                    // the whole file against TotalDataSize.
                    double iTotalBytesTransferred = 0;

                    for (var iBlockHeader = 0; iBlockHeader < flashFileReader.BlockData.Count; iBlockHeader++)
                    {
                        // Address and length come from SegmentInfo at the same position as the
                        // block, so the reader must be a ZENVAZAIntelHexFlashFileReader whose
                        // SegmentInfo enumerates in BlockData order. For any other reader type the
                        // as-cast yields null and this line throws, faulting the task.
                        var blockdatalength = RequestDownload(IsNegativeResponseMask, ServiceNotSupportedErrorId, Convert.ToUInt64((flashFileReader as ZENVAZAIntelHexFlashFileReader).SegmentInfo.ElementAt(iBlockHeader).Key), Convert.ToUInt64((flashFileReader as ZENVAZAIntelHexFlashFileReader).SegmentInfo.ElementAt(iBlockHeader).Value), timeoutMilliSeconds);

                        // A non-positive length from RequestDownload stops the whole transfer; on
                        // any block but the last, retVal is false at this point, so the report
                        // carries false.
                        if (blockdatalength <= 0)
                        {
                            statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataBlockRequestFailed, retVal, flashFileReader.TotalDataSize, iTotalBytesTransferred));
                            break;
                        }
                        else
                        {
                            blockdatalength = blockdatalength - 2; //To send the frame with 4094, the length should by 4096. so we have to reduce 2 bytes
                            byte[] dataBlock = flashFileReader.BlockData[iBlockHeader].Data.ToArray();

                            // Ceiling division. A 10000-byte block with a returned length of 4096
                            // gives chunks of 4094, so 10000 / 4094 = 2 remainder 1812, and three
                            // transfers of 4094, 4094 and 1812 bytes.
                            ulong noOfDataTransfer = (ulong)dataBlock.Count() / blockdatalength;
                            var remaining = (ulong)dataBlock.Count() % blockdatalength;
                            if (remaining > 0)
                            {
                                noOfDataTransfer++;
                            }

                            
                            var index = 0;
                            // Declared inside the block loop, so each block's transfers restart
                            // numbering at 1.
                            byte sequenceCounter = 1;
                            var dataLength = (int)blockdatalength;
                            bool breakLoop = false;
                            for (ulong blockIterator = 0; blockIterator < noOfDataTransfer; blockIterator++)
                            {

                                // Only the final chunk shrinks to the remainder; when the block
                                // divides evenly, every chunk is full length.
                                if ((blockIterator == noOfDataTransfer - 1) && remaining > 0)
                                {
                                    dataLength = (int)remaining;
                                }
                                var dataBlockTemp = new byte[dataLength];
                                // Copies the chunk from the current offset; index always advances
                                // by the full chunk length, which matches because only the last
                                // chunk is short.
                                for (int temp = 0; temp < dataLength; temp++)
                                {
                                    dataBlockTemp[temp] = dataBlock[(temp + index)];
                                }

                                // A failed TransferData reports the in-progress step with false,
                                // sets breakLoop so the block loop also stops, and skips
                                // RequestTransferExit for this block.
                                if (TransferData(sequenceCounter, dataBlockTemp, timeoutMilliSeconds) == false)
                                {
                                    retVal = false;
                                    statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataInProgress, retVal, flashFileReader.TotalDataSize, iTotalBytesTransferred));
                                    breakLoop = true;
                                    break;
                                }
                                else
                                {
                                    //increment the sequence counter up to 0xff then reset back to 0 incase of 255
                                    if (sequenceCounter == 0xff)
                                    {
                                        // Wraps to 0, not 1: transfer 255 of a block uses 0xFF,
                                        // transfer 256 uses 0x00, then 1, 2 and so on.
                                        sequenceCounter = 0;
                                    }
                                    else
                                    {
                                        sequenceCounter++;
                                    }

                                    
                                }
                                index = index + (int)blockdatalength;
                                iTotalBytesTransferred += dataLength;
                                // retVal turns true after each accepted chunk, so progress reports
                                // during a block carry true even before its exit request.
                                retVal = true;

                                statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataInProgress, retVal, flashFileReader.TotalDataSize, iTotalBytesTransferred));
                            }

                            if (breakLoop)
                            {
                                break;
                            }

                            // Each block ends with its own transfer-exit request once all its
                            // chunks are accepted; failure reports transferExitRequestFailed and
                            // stops before later blocks.
                            if (RequestTransferExit(timeoutMilliSeconds) == false)
                            {
                                retVal = false;
                                statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferExitRequestFailed, retVal, flashFileReader.TotalDataSize, iTotalBytesTransferred));
                                break;
                            }
                            else
                            {
                                statusMonitorCallback(new TransferSegmentsResultDataOM(TransferSegmentsSteps.transferDataInProgress, retVal, flashFileReader.TotalDataSize, iTotalBytesTransferred));
                            }

                            // Only the last block leaves retVal true, so the method returns true
                            // only when every block's download, data and exit steps succeeded; any
                            // earlier stop leaves it false.
                            retVal = iBlockHeader == flashFileReader.BlockData.Count - 1;

                        }
                    } // ending for loop for iBlockHeader


                });
            }



            // retVal is the local captured and updated by the task lambda; it is read here only
            // after the await completes.
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName, null, new ReturnValue { Type = "Bool", Value = retVal }), LogLevel.DEBUG);

            return retVal;
        }

        /// <example>
        /// await ReadECUCalibrationParameters(ReadWriteFlags.G_FRESH_READ | ReadWriteFlags.F_READ_FROM_ECU);
        /// </example>
        public async Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            var result = new Dictionary<string, string>();

            // Both reads run in order on one pool thread, so ECUState is added before the
            // calibration identifiers.
            await Task.Run(() =>
            {
                GetECUStateParameters(ref result);
                GetECUCalibrationParameters(ref result, flags);
            });

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName, null, new ReturnValue { Type = "Dictionary", Value = result }), LogLevel.DEBUG);

            return result;
        }

        private void GetECUStateParameters(ref Dictionary<string, string> result)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(result), Value = result, Type = "Dictionary" });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            try
            {
                // A failed read already yields false and thus "Application"; the catch makes
                // exceptions fall back to "Application" too, with a warning.
                var bootloaderMode = this.IsControllerInBootState() ? "Bootloader" : "Application";
                // Add throws on a repeated key, so the dictionary handed in must not already hold
                // ECUState.
                result.Add("ECUState", bootloaderMode);
            }
            catch (Exception ex)
            {
                result.Add("ECUState", "Application");
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, ArrowMsgConstants.GENERAL_EXCEPTION_OCCURRED, ClassName, strMethodName, null, null, ex), LogLevel.WARN);
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName), LogLevel.DEBUG);
        }

        private void GetECUCalibrationParameters(ref Dictionary<string, string> result, ReadWriteFlags flags)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(result), Value = result, Type = "Dictionary" });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            // Only APPID and Custom are requested, using the caller's flags, unlike the boot
            // check, which reads with none.
            var parameterList = new List<string>() { "APPID", "Custom" };
            var paramGroup = this.Read(parameterList, flags);
            // A null group adds nothing and is logged at DEBUG, so the caller gets a dictionary
            // holding ECUState alone.
            if (paramGroup == null)
            {
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Failed to read ECU Calibration parameters.", ClassName, strMethodName), LogLevel.DEBUG);
                return;
            }

            foreach (var param in paramGroup)
            {
                // Parameters whose read failed are left out rather than added with an empty value.
                if (param.ReadStatus.Status == Status.OK)
                {
                    var value = param.DisplayValue;
                    if (param.DataType == Common.ValueDataType.bit)
                    {
                        // Bit parameters are stored as their raw integer text, for example "1",
                        // instead of their display value.
                        value = param.RawValueAs<int>().ToString();
                    }

                    // Keyed by parameter ID; Add throws if an ID repeats or equals ECUState.
                    result.Add(param.ID, value);
                }
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName), LogLevel.DEBUG);
        }

        /// <example>
        /// ICalibrationCompatibilityCheckResultOM = CheckCalibrationCompatibility(param);
        /// </example>
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string strMethodName = MethodInfo.GetCurrentMethod().Name;

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = nameof(compatibilityCheckParameters), Value = compatibilityCheckParameters, Type = "Dictionary" });
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.ENTERING, ClassName, strMethodName, inputArgs), LogLevel.DEBUG);
            }

            CalibrationCompatibilityCheckResultOM result = null;

            var paramToRead = "APPID";

            // Result codes: 0 for a match, 0x02011103 for a mismatch, 0x02011109 when the ECU read
            // fails, and 0x0201110B when the dictionary is null or lacks APPID.
            if (compatibilityCheckParameters != null)
            {
                // The ECU read happens before the key check, so a dictionary without APPID still
                // costs a read, and a failed read then reports 0x02011109 rather than 0x0201110B.
                var pram = this.Read("APPID", ReadWriteFlags.None);
                if (pram != null && pram.ReadStatus.Status == Status.OK)
                {
                    if (compatibilityCheckParameters.ContainsKey(paramToRead))
                    {
                        // The comparison is case-insensitive and culture-invariant on the display
                        // value, so "ab12" matches "AB12".
                        if (pram.DisplayValue.Equals(compatibilityCheckParameters[paramToRead], StringComparison.InvariantCultureIgnoreCase))
                        {
                            result = new CalibrationCompatibilityCheckResultOM
                            {
                                ErrorCode = 0
                            };
                        }
                        else
                        {
                            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "ECU calibration not compatible: One or more calibration parameters fail compatibility check between the reflash file and the vehicle", ClassName, strMethodName), LogLevel.WARN);
                            // The failed-parameter map carries the ECU's value, not the one the
                            // caller expected.
                            result = new CalibrationCompatibilityCheckResultOM
                            {
                                ErrorCode = 0x02011103,
                                CalibrationCompatibilityCheckFailedParameters = new Dictionary<string, string> { { paramToRead, pram.DisplayValue } }
                            };
                        }
                    }
                    else
                    {
                        Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "Data service failed for the request - required parameters IDs not present", ClassName, strMethodName), LogLevel.WARN);
                        result = new CalibrationCompatibilityCheckResultOM
                        {
                            ErrorCode = 0x0201110B
                        };
                    }
                }
                else
                {
                    Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "Data service failed for the request - read by ID failed", ClassName, strMethodName), LogLevel.WARN);
                    result = new CalibrationCompatibilityCheckResultOM
                    {
                        ErrorCode = 0x02011109
                    };
                }
            }
            else
            {
                // A null dictionary returns here directly, skipping the exit log below.
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "Data service failed for the request - CalibrationCompatibility parameter values are null", ClassName, strMethodName), LogLevel.WARN);
                return new CalibrationCompatibilityCheckResultOM
                {
                    ErrorCode = 0x0201110B
                };
            }

            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ArrowMsgConstants.EXITING, ClassName, strMethodName, null, new ReturnValue { Type = nameof(result), Value = result }), LogLevel.DEBUG);

            return result;
        }
    }
}
