/*
 * Extends the UDS data service with session control, flashing, routine and I/O control, fault
 * reads and parameter read/write for a BMS controller. Most requests go to the comm service after
 * casting it to BMSCommService, IUDSCommService or SimCommService. Flashing runs in a fixed order:
 * GoToBootloaderState, or its async form, puts the ECU in the programming session.
 * TransferSegments then erases, requests a download, sends the data segments and exits the
 * transfer for each block. GetCurrentSessionType is the session read that every session check here
 * uses, and Execute and WriteBytes use it to switch to the extended session only when needed.
 * Reads of ids fetch their DIDs first, and writes convert values to base units before sending,
 * then refresh the cached parameters that were written.
 */
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BMSServices.Services.Comms;
using Common;
using Common.Models;
using CommServices.Attributes;
using CommServices.Services;
using CommServices.Services.Comms;
using MetadataServices;
using MetadataServices.Metadata;
using MetadataServices.Models;
using SimServices.Services.Comms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BMSServices.Services
{
    /// <summary>
    /// Overrides the base UDS read, write, routine and fault calls with BMS-specific handling, and
    /// adds the flashing steps required by the reflash and calibration interfaces.
    /// </summary>
    public class BMSDataService : UDSDataService, IBMSDataService, IUDSReflashDataService, IEcuCalibrationDataService
    {
        #region private members
        /// <summary>
        /// Class label put into every log message built here; it is set once in the constructor
        /// from the runtime type.
        /// </summary>
        private string CLASS_NAME;
        /// <summary>
        /// Backing field for SystemMetadataService; it is assigned only in the constructor and may
        /// stay null.
        /// </summary>
        private BMSSystemMetadataService _systemMetadataService;
        /// <summary>
        /// Passed as the dataFormatIdentifier of each RequestDownload issued by TransferSegments.
        /// </summary>
        private readonly byte SERVER_ID;
        /// <summary>
        /// Passed as the addressAndLengthFormatID of each RequestDownload. Under UDS, 0x44 in that
        /// field means four bytes each for the memory address and the memory size.
        /// </summary>
        private readonly byte SERVER_TYPE;
        #endregion

        /// <summary>
        /// Exposes the optional metadata service given to the constructor. Outside code can read
        /// it, but only this class can set it.
        /// </summary>
        public BMSSystemMetadataService SystemMetadataService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _systemMetadataService; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { _systemMetadataService = value; }
        }

        #region constructor
        /// <summary>
        /// Hands the comm service, metadata service and unit group to the base class, then sets up
        /// the log label and the download format. The systemMetadataService argument is optional
        /// and null is accepted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BMSDataService(CommServices.Services.Comms.ICommService service, IMetadataService metadataService, BaseServices.Models.UnitGroup unitGroup, BMSSystemMetadataService systemMetadataService = null) : base(service, metadataService, unitGroup)
        {
            SERVER_TYPE = 0x44;
            // Uses the runtime type, so a derived class gets its own label. For this class the
            // result is "BMSBMSDataService".
            CLASS_NAME = $"BMS{this.GetType().Name}";

            // Stored as given, with no null check.
            SystemMetadataService = systemMetadataService;
        }
        #endregion

        /// <summary>
        /// Marks the service as uninitialized while the base initialization runs. If
        /// base.Initialize throws, IsInitialized stays false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, CommServices.Services.Comms.ICommService> subSystemCommServices = null)
        {
            // Clearing the flag first means a repeated call reports false for the whole time the
            // base re-initializes.
            IsInitialized = false;
            base.Initialize(subSystemCommServices);
            IsInitialized = true;
        }

        /// <summary>
        /// Requests the programming session and confirms it by reading the session back. The method
        /// returns true as soon as the read shows Programming. If SetSession fails, or no read
        /// shows Programming in time, it returns false. Because it sleeps, it blocks the calling
        /// thread for up to 2000 + retryCount × 200 ms; for example, retryCount 5 gives at most
        /// 3000 ms.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GoToBootloaderState(int retryCount)
        {
            string METHOD_NAME = "GoToBootloaderState";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(retryCount), Value = retryCount, Type = nameof(Int32) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, args), LogLevel.DATA_SERVICE);
            }

            bool success = false;
            // The request being accepted is not enough on its own; the session is still read back
            // below before success is set.
            if (SetSession(SessionType.Programming))
            {
                // If the first read already shows Programming, the else branch returns true
                // without any wait.
                if (GetCurrentSessionType() != SessionType.Programming)
                {
                    // Gives the ECU a fixed 2000 ms to switch before polling starts.
                    System.Threading.Thread.Sleep(2000);

                    // Polls at most retryCount times, sleeping 200 ms after each miss. A
                    // retryCount of zero or less skips polling, so the result is false.
                    for (int count = 0; count < retryCount; count++)
                    {
                        if (GetCurrentSessionType() == SessionType.Programming)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                                returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success }), LogLevel.DATA_SERVICE);
                            success = true;
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                                returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success }), LogLevel.DATA_SERVICE);
                    success = true;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success }), LogLevel.DATA_SERVICE);

            return success;
        }

        /// <summary>
        /// Runs the same programming-session switch as GoToBootloaderState on a worker task and
        /// reports progress through statusMonitorCallback(reached, attempt) instead of returning a
        /// result. The last callback gives the outcome: (true, n) means the session was reached on
        /// attempt n, and (false, retryCount) means it never was. The callback runs on the worker
        /// thread, and an exception it throws surfaces at the await.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            string METHOD_NAME = "GoToBootloaderStateAsync";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(retryCount), Value = retryCount, Type = nameof(Int32) });
                args.Add(new Argument() { Name = nameof(statusMonitorCallback), Value = statusMonitorCallback, Type = nameof(Action) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, args), LogLevel.DATA_SERVICE);
            }

            // The lambda is synchronous, so the awaited task finishes only when the sleeps and
            // polls are done.
            await Task.Factory.StartNew(() =>
            {
                // When the session request itself fails, the callback gets (false, retryCount) so
                // the caller sees the retries as used up.
                if (!SetSession(SessionType.Programming))
                {
                    statusMonitorCallback(false, retryCount);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME), LogLevel.DATA_SERVICE);
                    return;
                }

                // An immediate match reports (true, retryCount) with no delay.
                if (GetCurrentSessionType() == SessionType.Programming)
                {
                    statusMonitorCallback(true, retryCount);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME), LogLevel.DATA_SERVICE);
                    return;
                }
                else
                {
                    // Reports attempt 0 as a miss before the 2000 ms settle time, so the caller
                    // can show that waiting has begun.
                    statusMonitorCallback(false, 0);
                    System.Threading.Thread.Sleep(2000);

                    // Attempts are numbered from 1 so the callback count matches the number of
                    // polls. For example, with retryCount 3 and success on the second poll the
                    // calls are (false,0), (false,1), (true,2).
                    for (int count = 1; count <= retryCount; count++)
                    {
                        if (GetCurrentSessionType() == SessionType.Programming)
                        {
                            statusMonitorCallback(true, count);
                            return;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(200);
                            statusMonitorCallback(false, count);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Reads the active session type directly from the ECU and maps the UDS session values to
        /// SessionType. A failed read and any value other than 1, 2 or 3 both give NotConfigured,
        /// so callers cannot tell those two cases apart.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SessionType GetCurrentSessionType()
        {
            // DISABLE_CACHE_UPDATE makes the Read override below skip its virtual-fault DID
            // pre-read and go straight to the base read.
            var sessionTypeInfo = Read(Pid.ACTIVE_DIAGNOSTIC_SESSION_TYPE, ReadWriteFlags.DISABLE_CACHE_UPDATE, true);
            if (sessionTypeInfo.ReadStatus.Status == Status.SUCCESS)
            {
                // The UDS session values are 0x01 default, 0x02 programming and 0x03 extended.
                if (sessionTypeInfo.RawValueAs<int>() == 0x01)
                {
                    return SessionType.Default;
                }
                else if (sessionTypeInfo.RawValueAs<int>() == 0x02)
                {
                    return SessionType.Programming;
                }
                else if (sessionTypeInfo.RawValueAs<int>() == 0x03)
                {
                    return SessionType.Extended;
                }
                else
                {
                    return SessionType.NotConfigured;
                }
            }
            else
            {
                return SessionType.NotConfigured;
            }
        }

        /// <summary>
        /// This function will verify whether the programming dependencies are set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckProgrammingDependencies(short timeoutMilliSeconds = 500)
        {
            return base.CheckProgrammingDependencies(new byte[] { 0xFF, 0x01 }, timeoutMilliSeconds);
        }

        /// <summary>
        /// This function will command the ECU to perform hard reset (power cycle) as defined by the diagnostic specification.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ECUReset(short timeoutMilliSeconds = 100)
        {
            return base.ECUReset(resetMode: 0x01, timeoutMilliSeconds: timeoutMilliSeconds);
        }

        /// <summary>
        /// Flashes every block of flashFileReader in order. For each block it erases the memory
        /// range, requests a download, sends the data in sequenced TransferData segments and ends
        /// with RequestTransferExit. statusMonitorCallback gets a TransferSegmentsResultDataOM
        /// after each segment and after each step that fails or ends a block, carrying the step,
        /// its status and the running byte total. The first failure stops the whole flash and false
        /// is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            string METHOD_NAME = "TransferSegments";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(flashFileReader), Value = flashFileReader, Type = nameof(IFlashFileReader) });
                args.Add(new Argument() { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = nameof(Int16) });
                args.Add(new Argument() { Name = nameof(statusMonitorCallback), Value = statusMonitorCallback, Type = nameof(Action) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, args), LogLevel.DATA_SERVICE);
            }

            bool success = false;
            // A reader with no blocks returns false at once, with no ECU traffic and no callback.
            if (flashFileReader.BlockData.Count <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                        returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success }), LogLevel.DATA_SERVICE);
                return success;
            }

            // The worker task writes to the captured success flag, and that flag is what is
            // returned after the await.
            await Task.Run(() =>
            {
                // Running byte count across all blocks, reported as transfferedSoFar against
                // TotalDataSize.
                double totalTransferredData = 0;
                for (int dataBlockCount = 0; dataBlockCount < flashFileReader.BlockData.Count; dataBlockCount++)
                {
                    // Reset per block, so each block's result depends only on its own segments.
                    success = false;
                    // The block's start and size define the memory range that is erased before it
                    // is downloaded. A failure here reports the EraseMemory step and ends the
                    // flash.
                    if (!EraseMemory(flashFileReader.BlockData[dataBlockCount].Start, flashFileReader.BlockData[dataBlockCount].Size, -1))
                    {
                        statusMonitorCallback(new TransferSegmentsResultDataOM(
                            step: TransferSegmentsSteps.EraseMemory,
                            status: success,
                            transfferedSoFar: totalTransferredData,
                            totalDataSizeToTransfer: flashFileReader.TotalDataSize
                            )
                        );
                        return;
                    }

                    // The returned value is the largest block the ECU will accept per
                    // TransferData. A zero means the request failed.
                    ulong maxBlockLength = RequestDownload(
                         dataFormatIdentifier: this.SERVER_ID,
                         addressAndLengthFormatID: this.SERVER_TYPE,
                         memoryAddress: flashFileReader.BlockData[dataBlockCount].Start,
                         memorySize: flashFileReader.BlockData[dataBlockCount].Size,
                         timeoutMilliSeconds: timeoutMilliSeconds
                         );
                    // Because the value is unsigned, this check only catches a zero length.
                    if (maxBlockLength <= 0)
                    {
                        statusMonitorCallback(new TransferSegmentsResultDataOM(
                            step: TransferSegmentsSteps.RequestDownload,
                            status: success,
                            totalDataSizeToTransfer: flashFileReader.TotalDataSize,
                            transfferedSoFar: totalTransferredData
                            )
                        );
                        return;
                    }
                    //Step 2.  Remove 2 Bytes from blocklength above. (due to UDS application mandate)
                    maxBlockLength = maxBlockLength - 2;
                    //Step 3.  Get all data into one list
                    var dataBuffer = flashFileReader.BlockData[dataBlockCount].Data.ToArray();
                    //Step 4.  Get how many transfer actions are needed to transfer all data.
                    var totalTransferSegments = (ulong)dataBuffer.Count() / maxBlockLength;
                    // Worked example: 1000 data bytes and a returned block length of 258 give 256
                    // after the 2 bytes are removed, so 1000 / 256 = 3 full segments with a
                    // remainder of 232. That makes 4 segments, the last one 232 bytes long.
                    var reminderLength = (ulong)dataBuffer.Count() % maxBlockLength;
                    // A remainder of zero means the data fills the last segment exactly, so no
                    // extra segment is added.
                    if (reminderLength > 0)
                    {
                        totalTransferSegments++;
                    }
                    //Step 5.  Transfer all data
                    var count = 0;
                    // Block sequence counter for TransferData. It starts at 1 for each block, as
                    // UDS requires after a RequestDownload.
                    byte j = 1;
                    // Every segment uses the full block length except the last one when there is a
                    // remainder.
                    var currentTransferLength = (int)maxBlockLength;
                    // Lets the outer block loop stop after a TransferData failure that happened
                    // inside the segment loop.
                    bool isBreakOutOfForLoop = false;
                    for (ulong i = 0; i < totalTransferSegments; i++)
                    {
                        // Only the final segment is shortened, and only when the data does not
                        // fill it exactly.
                        if ((i == totalTransferSegments - 1) && (reminderLength > 0))
                            currentTransferLength = (int)reminderLength;

                        // Copies the segment's bytes out of the block buffer, starting at offset
                        // count.
                        byte[] transferBuffer = new byte[currentTransferLength];
                        for (int buffercount = 0; buffercount < currentTransferLength; buffercount++)
                        {
                            transferBuffer[buffercount] = dataBuffer[buffercount + count];
                        }
                        // A failed segment reports the TransferData step with the total sent
                        // before it, and the flash then stops without a RequestTransferExit.
                        if (!TransferData(sequenceCounter: j, data: transferBuffer, timeoutMilliSeconds: timeoutMilliSeconds))
                        {
                            success = false;
                            statusMonitorCallback(new TransferSegmentsResultDataOM(
                                step: TransferSegmentsSteps.TransferData,
                                status: success,
                                totalDataSizeToTransfer: flashFileReader.TotalDataSize,
                                transfferedSoFar: totalTransferredData
                                )
                            );
                            isBreakOutOfForLoop = true;
                            break;
                        }

                        // The counter wraps from 0xFF to 0x00, not to 1, so 256 segments in one
                        // block run 1…255, 0.
                        if (j == 0xFF)
                            j = 0x00;
                        else
                            j += 0x01;

                        // Moves the read offset forward by a full block length. Only the last
                        // segment can be shorter, so no later segment reads from this offset.
                        count = count + (int)maxBlockLength;
                        totalTransferredData = totalTransferredData + currentTransferLength;
                        success = true;
                        statusMonitorCallback(new TransferSegmentsResultDataOM(
                            step: TransferSegmentsSteps.TransferData,
                            status: success,
                            totalDataSizeToTransfer: flashFileReader.TotalDataSize,
                            transfferedSoFar: totalTransferredData
                            )
                        );
                    }
                    //Step 5.  Send TransferExit
                    if (isBreakOutOfForLoop)
                        break;
                    // Closes the block's download. A failure here reports the RequestTransferExit
                    // step and ends the flash.
                    if (!RequestTransferExit(timeoutMilliSeconds))
                    {
                        success = false;
                        statusMonitorCallback(new TransferSegmentsResultDataOM(
                            step: TransferSegmentsSteps.RequestTransferExit,
                            status: success,
                            totalDataSizeToTransfer: flashFileReader.TotalDataSize,
                            transfferedSoFar: totalTransferredData
                            )
                        );
                        return;
                    }

                    // Reports the block as finished. The status is the success flag left by the
                    // segment loop, so a block with no data bytes reports false here even though
                    // its transfer exit succeeded.
                    statusMonitorCallback(new TransferSegmentsResultDataOM(
                        step: TransferSegmentsSteps.RequestTransferExit,
                        status: success,
                        totalDataSizeToTransfer: flashFileReader.TotalDataSize,
                        transfferedSoFar: totalTransferredData
                        )
                    );
                }
            });

            // This log is written on every path that reaches the await, not only when DATA_SERVICE
            // logging is enabled.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(Boolean), Value = success }), LogLevel.DATA_SERVICE);
            return success;
        }

        /// <summary>
        /// Runs the routine id on the ECU. Arguments are matched by name to the routine's declared
        /// inputs, and the extended diagnostic session is entered first when it is not already
        /// active. If the session switch fails, the error is logged and a new, empty
        /// RoutineResponse is returned without running the routine.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommServices.Services.Comms.RoutineResponse Execute(string id, Dictionary<string, object> args = null, bool SaveChangesNeeded = false)
        {
            string METHOD_NAME = "Execute";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> _args = new List<Argument>();
                _args.Add(new Argument() { Name = nameof(id), Value = id, Type = nameof(String) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, _args), LogLevel.DATA_SERVICE);
            }

            CommServices.Services.Comms.RoutineResponse response = new CommServices.Services.Comms.RoutineResponse();
            var inputArgs = new Dictionary<string, ParameterValue>();
            // The routine's declared inputs come from the BMS comm service. Without them, or
            // without args, the routine runs with no inputs.
            var routine_properties = (this.CommService as BMSCommService).GetRoutineProperties(id);

            // Each key in args is expected to be the Name of one of the routine's input arguments,
            // because the lookup result is used without a check.
            if (routine_properties != null && args != null)
            {
                foreach (var name in args.Keys)
                {
                    // The matched argument supplies the id and data type of the value; the value
                    // itself is passed through unconverted.
                    var arg = routine_properties.InputArgs.Find(e => e.Name == name);
                    var pv = new ParameterValue(null)
                    {
                        Id = arg.Id,
                        Type = arg.Properties.DataType,
                        Value = args[name]
                    };
                    inputArgs.Add(name, pv);
                }
            }
            // The session is read from the ECU on every call, so an extended session that has
            // since timed out is entered again.
            if (GetCurrentSessionType() != SessionType.Extended)
            {
                if (GotoExtendedDiagnosticSession())
                {
                    response = CommService.Execute(id, inputArgs);
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, CLASS_NAME, CLASS_NAME, METHOD_NAME), LogLevel.ERROR);
                }
            }
            else
            {
                response = CommService.Execute(id, inputArgs);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(CommServices.Services.Comms.RoutineResponse), Value = response }), LogLevel.DATA_SERVICE);

            return response;
        }

        /// <summary>
        /// Sends an I/O control request for id through the BMS comm service and returns its text
        /// result. Unlike Execute, this method does not change the diagnostic session first. As
        /// with Execute, each key in args must name one of the routine's input arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string InputOutputControlById(string id, Dictionary<string, object> args)
        {
            string METHOD_NAME = "Execute";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> _args = new List<Argument>();
                _args.Add(new Argument() { Name = nameof(id), Value = id, Type = nameof(String) });
                _args.Add(new Argument() { Name = nameof(args), Value = args, Type = nameof(Dictionary<string, object>) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, _args), LogLevel.DATA_SERVICE);
            }

            var inputArgs = new Dictionary<string, ParameterValue>();
            var routine_properties = (CommService as BMSCommService).GetRoutineProperties(id);
            if (routine_properties != null && args != null)
            {
                foreach (var name in args.Keys)
                {
                    var arg = routine_properties.InputArgs.Find(e => e.Name == name);
                    // Only BYTE_INPUT arguments are forwarded to the I/O control request. Other
                    // argument types are dropped. A "0x.." text (the contactor drive values) is sent as its number.
                    if (arg.Type == RoutineArgType.BYTE_INPUT)
                    {
                        // Worked example: the text "0x1F" is sent as the ulong 31, while a
                        // non-string value or a string without the prefix is passed through
                        // unchanged.
                        var pv = new ParameterValue(null)
                        {
                            Id = arg.Id,
                            Type = arg.Properties.DataType,
                            Value = args[name] is string text && text.StartsWith("0x") ? (object)Convert.ToUInt64(text.Substring(2), 16) : args[name]
                        };
                        inputArgs.Add(name, pv);
                    }
                }
            }

            // An empty inputArgs is still sent when no routine properties were found or args was
            // null.
            string dInfo = (CommService as BMSCommService).ExecuteInputOutputControlById(id, inputArgs);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(String), Value = dInfo }), LogLevel.DATA_SERVICE);

            return dInfo;
        }

        /// <summary>
        /// Reports only whether the controller is in its boot state. The result is a dictionary
        /// with exactly one entry under BOOT_STATE, set to "Y" or "N". The check runs on a worker
        /// task, and the flags argument is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags)
        {
            string METHOD_NAME = "ReadECUCalibrationParameters";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> _args = new List<Argument>();
                _args.Add(new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, _args), LogLevel.DATA_SERVICE);
            }

            var response = new Dictionary<string, string>();
            // An exception from the boot-state check is logged and reported as "N", so a failed
            // check and a controller outside the boot state look the same to callers.
            await Task.Run(() =>
            {
                try
                {
                    string strStatus = IsControllerInBootState() ? "Y" : "N";
                    response.Add(CalibrationDetailsKey.BOOT_STATE, strStatus);
                }
                catch (Exception exception)
                {
                    response.Add(CalibrationDetailsKey.BOOT_STATE, "N");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                        exception: exception), LogLevel.ERROR);
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(Byte), Value = response }), LogLevel.DATA_SERVICE);

            return response;
        }

        /// <summary>
        /// Reads the freeze-frame snapshots for one DTC and turns each record into a
        /// DTCFreezeFrameRecord whose data items are parameters built from metadata. The method
        /// returns null when the comm service gives no data, an empty list when there are no
        /// records or the comm service is not a UDS one, and otherwise one entry per record.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {
            string METHOD_NAME = "ReadFFData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> _args = new List<Argument>();
                _args.Add(new Argument() { Name = nameof(dTCValue), Value = dTCValue, Type = nameof(DTCValue) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, _args), LogLevel.DATA_SERVICE);
            }

            var commService = CommService as IUDSCommService;
            if (commService != null)
            {
                // Under UDS, a record number of 0xFF asks for every snapshot record stored for the
                // DTC.
                var values = commService.ReadFreezeFrameData(dTCValue, 0xFF);

                List<DTCFreezeFrameRecord> response = new List<DTCFreezeFrameRecord>();
                // Null from the comm service is passed on as null, unlike an empty result, and
                // nothing is logged on this path.
                if (values == null)
                {
                    return null;
                }

                if (values != null && values.Count > 0)
                {
                    foreach (var value in values)
                    {
                        var parameterValues = value.Value;
                        var ff = new DTCFreezeFrameRecord();
                        ff.RecordId = value.Key;
                        ff.DataItems = new List<IParameter>();
                        foreach (var parameterValue in parameterValues)
                        {
                            // Each raw value is paired with the metadata for its id, so the built
                            // parameter carries that id's data type and units.
                            var properties = GetProperties(parameterValue.Id);
                            var parameter = BuildDisposableParameter(properties, parameterValue);
                            ff.DataItems.Add(parameter);
                        }
                        response.Add(ff);
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                    returnValue: new ReturnValue() { Type = nameof(DTCFreezeFrameRecord), Value = response }), LogLevel.DATA_SERVICE);

                return response;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(DTCFreezeFrameRecord), Value = new List<DTCFreezeFrameRecord>() }), LogLevel.DATA_SERVICE);

            // Without a UDS comm service, no freeze frames are read and an empty list is returned.
            return new List<DTCFreezeFrameRecord>();
        }

        /// <summary>
        /// Asks only a BMSCommService for the count; any other comm service gives 0, which looks
        /// the same as having no DTCs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override long ReadDTCCount(DTCValue dTCValue)
        {
            var commService = CommService as BMSCommService;
            if (commService != null)
            {
                return commService.ReadDTCCount(dTCValue);
            }
            return 0;
        }

        /// <summary>
        /// Accepts any non-null parameter dictionary as compatible without reading its contents.
        /// The method returns a result with ErrorCode 0 in that case and null when the dictionary
        /// is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string METHOD_NAME = "CheckCalibrationCompatibility";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DATA_SERVICE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(compatibilityCheckParameters), Value = compatibilityCheckParameters, Type = nameof(DTCValue) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME, args), LogLevel.DATA_SERVICE);
            }

            CalibrationCompatibilityCheckResultOM calibrationCompatibilityCheckResultOM = null;

            if (compatibilityCheckParameters != null)
            {
                calibrationCompatibilityCheckResultOM = new CalibrationCompatibilityCheckResultOM() { ErrorCode = 0 };
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DATA_SERVICE, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                returnValue: new ReturnValue() { Type = nameof(CalibrationCompatibilityCheckResultOM),
                    Value = calibrationCompatibilityCheckResultOM }), LogLevel.DATA_SERVICE);

            return calibrationCompatibilityCheckResultOM;
        }

        /// <summary>
        /// Bulk read in two passes: first the distinct DIDs behind the requested ids, then the ids
        /// themselves. For example, ids A and B in DID X and C in DID Y give the DID pass [X, Y].
        /// Both passes add to the same failedParameters list, and only the result of the id pass is
        /// returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags,
            bool updateCache = true, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            //Handling bulk read for systems with different master and slave_DID request and response behaviour
            var dids = new List<string>();
            foreach (var id in ids)
            {
                var properties = GetProperties(id);
                // Ids without metadata add no DID but are still passed to the second read. Shared
                // DIDs are listed once, so each DID is read only one time.
                if (properties != null && !dids.Contains(properties.DID))
                {
                    dids.Add(properties.DID);
                }
            }
            // The result of this pass is not used here; the call exists for the read of the whole
            // DIDs.
            base.Read(dids, ref failedParameters, flags, updateCache, cancellationToken);
            return base.Read(ids, ref failedParameters, flags, updateCache, cancellationToken);
        }

        /// <summary>
        /// Single-parameter read. For ids in the virtual fault group, it first reads the DID the id
        /// belongs to, unless cache updates are disabled. The UpdateCache argument is not passed
        /// on; the base read uses its own default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool UpdateCache = true)
        {
            // GetCurrentSessionType sets DISABLE_CACHE_UPDATE, so its session reads never trigger
            // this DID pre-read.
            if (id.Contains(Pid.VIRTUAL_FAULT_PARAMETER_GROUP_NAME) && !flags.HasFlag(ReadWriteFlags.DISABLE_CACHE_UPDATE))
            {
                var properties = GetProperties(id);
                if (properties != null)
                {
                    base.Read(properties.DID, flags);
                }
            }
            //Handling read for systems with different master and slave_DID request and response behaviour
            return base.Read(id, flags);
        }

        /// <summary>
        /// Returns the raw bytes of a virtual-fault-group id from the BMS comm service. Any other
        /// id, an id without metadata, or a call with DISABLE_CACHE_UPDATE set gives an empty array
        /// rather than null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadRawValue(string id, ReadWriteFlags flags)
        {
            if (id.Contains(Pid.VIRTUAL_FAULT_PARAMETER_GROUP_NAME) && !flags.HasFlag(ReadWriteFlags.DISABLE_CACHE_UPDATE))
            {
                var properties = GetProperties(id);
                if (properties != null)
                {
                    return (this.CommService as BMSCommService).ReadRawValue(id);
                }
            }

            // Callers should treat an empty array as "not read", since no read took place on this
            // path.
            return new byte[0];
        }

        /// <summary>
        /// Enters the extended session through the BMS comm service when there is one; otherwise
        /// the comm service is used as the simulation comm service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            var commService = CommService as BMSCommService;
            if (commService == null)
            {
                return (CommService as SimCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
            }

            return (CommService as BMSCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
        }

        /// <summary>
        /// Converts each value from its display unit to the base unit, writes the values through
        /// the BMS comm service and returns the ids that failed. Ids that were written and are
        /// already cached are then updated in place. An empty list is returned on full success, but
        /// also when the comm service is not a BMSCommService (nothing is sent) and when an
        /// exception was caught and logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            string METHOD_NAME = "Write";

            try
            {
                var converted_values = new Dictionary<string, ParameterValue>();
                foreach (string id in values.Keys)
                {
                    var properties = GetProperties(id);
                    // A missing unit family is passed to the unit converter as an empty string.
                    var family = (properties.UnitFamily != null) ? properties.UnitFamily : string.Empty;
                    object converted_value = null;
                    // The converted value, not the caller's value, is both sent and written back
                    // to the cache.
                    this.UoMService.ConvertToBase(values[id], properties.UnitMnemonic, family, out converted_value);
                    var para_value = new ParameterValue(null)
                    {
                        Id = id,
                        Type = properties.DataType,
                        Value = converted_value
                    };
                    converted_values.Add(id, para_value);
                }
                var failedParameters = new List<string>();
                var commService = CommService as BMSCommService;
                // Only a BMSCommService can do the write; no other comm service is tried.
                if (commService != null)
                {
                    failedParameters = commService.Write(converted_values);
                    // The parameters that succeeded take the values sent (a write where all succeeded included).
                    if (failedParameters != null)
                    {
                        foreach (string id in converted_values.Keys)
                        {
                            if (!failedParameters.Contains(id))
                            {
                                IParameter parameter;
                                // Only parameters already in the cache are refreshed, and no new
                                // cache entry is made. Each refresh builds a fresh parameter from
                                // the metadata and sent value and copies it into the cached one.
                                if (ParametersCache.TryGetParameter(id, out parameter))
                                {
                                    var updatedParameter = BuildDisposableParameter(GetProperties(id), converted_values[id]);
                                    parameter.UpdateSelfFrom(updatedParameter);
                                }
                            }
                        }
                    }
                }

                // A null returned by the comm service is passed on as null and leaves the cache
                // unchanged.
                return failedParameters;
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, CLASS_NAME, CLASS_NAME, METHOD_NAME,
                    exception: exception), LogLevel.ERROR);
            }

            return new List<string>();
        }

        /// <summary>
        /// Writes raw bytes to id through the BMS comm service, entering the extended session first
        /// when it is not already active. The method returns the comm service's result string, or
        /// the id itself when the session switch fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WriteBytes(string id, byte[] bytesToWrite)
        {
            string METHOD_NAME = "WriteBytes";

            if (GetCurrentSessionType() != SessionType.Extended)
            {
                if (GotoExtendedDiagnosticSession())
                {
                    return (this.CommService as BMSCommService).WriteBytes(id, bytesToWrite);
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, CLASS_NAME, CLASS_NAME, METHOD_NAME), LogLevel.ERROR);
                }
            }
            else
            {
                return (this.CommService as BMSCommService).WriteBytes(id, bytesToWrite);
            }
            // Reached only when entering the extended session failed; the error has already been
            // logged.
            return id;
        }
    }
}
