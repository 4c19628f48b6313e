namespace GTIS5Services.Services.Features
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Applications.Core;
    using EltaNia.Services;
    using EltaNia.Services.ECUCalibration;
    using BaseServices.Models;
    using BaseServices.Services;
    using BaseServices.Services.ECUCalibration;
    using BaseServices.Services.ECUFlashing;
    using BaseServices.Services.ECUFlashing.DataServices;
    using BaseServices.Services.ECUFlashing.Readers;
    using Common;
    using Common.Exceptions;
    using Common.Models;
    using CommServices.Services.Comms;
    using GTIS5Core.Models;
    using GTIS5Services.Services.Comms;
    using GTIS5Services.Services.ECUFlashing.ECUFlashServices;
    using MetadataServices.Metadata;
    using MetadataServices.Models;

    /// <summary>
    /// Encapsulates the data access required for GTIS5 ECU Flashing.
    /// </summary>
    public class GTIS5DataService : ZenvivanUDSDataService, IEcuCalibrationDataService
    {
        #region Fields

        /// <summary>
        /// GTIS5DataService class name.
        /// </summary>
        private string classDotName = typeof(GTIS5DataService).Name;

        /// <summary>
        /// Only one ECU ID is supported. Both the compatibility check and SupportedEcuIds use this
        /// list.
        /// </summary>
        private readonly List<string> SupportedControllerIds = new List<string>() { ServiceSofwareModel.GTIS5.DIDs.ECUId.IdValue };

        /// <summary>
        /// Both format identifiers are passed unchanged to every download request in
        /// TransferSegments.
        /// </summary>
        private readonly byte memoryFormatIdentifier = 0x00;
        private readonly byte addressAndLengthFormatIdentifier = 0x44;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GTIS5DataService"/> class for the specified ECU.
        /// </summary>
        /// <param name="service"> The Comms Service that allows communication with the ECU. </param>
        /// <param name="metadataService"> The Metadata Service that contains all metadata for the current protocol. </param>
        /// <param name="unitGroup"> The <see cref="UnitGroup"/> used to read parameters. </param>
        public GTIS5DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : this(service, metadataService, unitGroup, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GTIS5DataService"/> class for the specified ECU.
        /// </summary>
        /// <param name="service"> The Comms Service that allows communication with the ECU. </param>
        /// <param name="metadataService"> The Metadata Service that contains all metadata for the current protocol. </param>
        /// <param name="unitGroup"> The <see cref="UnitGroup"/> used to read parameters. </param>
        /// <param name="systemMetadataService"> The system metadata service. </param>
        public GTIS5DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, ZenvivanSystemMetadataService systemMetadataService)
            : base(service, metadataService, unitGroup, systemMetadataService)
        {
            // A read-only wrapper over the list, so callers cannot change the supported IDs.
            this.SupportedEcuIds = new ReadOnlyCollection<string>(this.SupportedControllerIds);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets all supported ECU identifiers.
        /// </summary>
        public IReadOnlyCollection<string> SupportedEcuIds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        #endregion Properties

        #region IEcuCalibrationDataService members

        /// <summary>
        /// Initializes services for the current data service.
        /// </summary>
        /// <param name="subSystemCommServices">The SubSystem Comm Services.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            base.Initialize(subSystemCommServices);
            // The flag is set only after the base initialization returns. If that throws, the
            // service stays uninitialized.
            this.IsInitialized = true;
        }

        /// <summary>
        /// Checks the compatibility of one or more ECU calibrations.
        /// </summary>
        /// <param name="compatibilityCheckParameters"> A <see cref="Dictionary{TKey,TValue}"/> containing the Identification Numbers and their corresponding values, as required for compatibility checking. </param>
        /// <returns> An <see cref="ICalibrationCompatibilityCheckResultOM"/> containing the result of the compatibility check, if available. </returns>
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string methodName = nameof(CheckCalibrationCompatibility);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName));

            CalibrationCompatibilityCheckResultOM calibrationResult = null;

            // When the read fails this is an empty dictionary, not null, so the lookups below fail
            // and the method returns null.
            var identParameters = GetECUCalibrationParameters(ReadWriteFlags.IsCalibration);

            // If any key is missing from either dictionary, or a limit string does not parse as a
            // Version, the result stays null. That is distinct from a failed check, which returns
            // a non-zero ErrorCode.
            if (compatibilityCheckParameters != null
                && identParameters != null
                && compatibilityCheckParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.GTIS5SoftwareVersionNumber.IdValue, out var gtis5SoftwareVersion)
                && compatibilityCheckParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumber.IdValue, out var ecuVersion)
                && compatibilityCheckParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUType.IdValue, out var expectedEcuType)
                && compatibilityCheckParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumberLowerLimit.IdValue, out var ecuVerLowLimit)
                && compatibilityCheckParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumberUpperLimit.IdValue, out var ecuVerHighLimit)
                && Version.TryParse(ecuVerLowLimit, out Version verLow)
                && Version.TryParse(ecuVerHighLimit, out Version verHigh)
                && identParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.BootStateECUType.IdValue, out var actBootStateEcuType)
                && identParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.SoftwareVersionNumber.IdValue, out var actSoftwareVersion)
                && identParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.BootLoaderSoftwareVersionNumber.IdValue, out var actBootLoaderVer)
                && identParameters.TryGetValue(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.DowngradeProtectionVersionNumber.IdValue, out var actRollBackVer))
            {
                Version bootLoaderVersion = ConvertParamValueToVer(actBootLoaderVer);
                Version expectedMinBootLoaderVersion = ConvertParamValueToVer(actRollBackVer);

                if (bootLoaderVersion >= new Version(5, 12)
                    && this.SupportedControllerIds.Contains(actBootStateEcuType.DisplayValue)
                    && actBootStateEcuType.DisplayValue.Equals(expectedEcuType)
                    && verLow <= expectedMinBootLoaderVersion
                    && verHigh >= expectedMinBootLoaderVersion)
                {
                    // ErrorCode 0 marks a compatible calibration. Any other value is a rejection.
                    calibrationResult = new CalibrationCompatibilityCheckResultOM
                    {
                        ErrorCode = 0x0
                    };
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogCategory.Error, classDotName, methodName));
                    calibrationResult = new CalibrationCompatibilityCheckResultOM
                    {
                        ErrorCode = 0x201110E
                    };
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Value = calibrationResult, Type = typeof(ICalibrationCompatibilityCheckResultOM).Name }));

            return calibrationResult;
        }

        /// <summary>
        /// Converts the IParameter value to it System.Version value.
        /// </summary>
        /// <param name="iParameter"> IParameter object. </param>
        /// <returns> A <see cref="Version"/> containing the value. </returns>
        private Version ConvertParamValueToVer(IParameter iParameter)
        {
            // Each part is masked to one byte, so every part is 0..255 and the Version constructor
            // cannot throw for any int input.
            Version version = new Version();
            int value = iParameter.RawValueAs<int>();
            // The low byte becomes Major and the high byte Revision, so raw 0x04030201 reads as
            // 1.2.3.4. The top byte goes through uint so that a raw value with bit 31 set gives
            // 0..255 rather than a negative shift result, which Version would reject.
            version = new Version(value & 0x000000FF, (value & 0x0000FF00) >> 8, (value & 0x00FF0000) >> 16, (int)(((uint)value & 0xFF000000) >> 24));
            return version;
        }

        /// <summary>
        /// Reads information about the ECU calibrations installed, from the ECU.
        /// </summary>
        /// <param name="flags"> A <see cref="ReadWriteFlags"/> object that specifies the type of read operation, as required by the <see cref="DataServices"/>. </param>
        /// <returns> A Task that represents the asynchronous operation.
        /// The value of the TResult parameter contains a <see cref="Dictionary{TKey,TValue}"/> object containing the Identification Numbers and their associated values. </returns>
        public async Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags)
        {
            string methodName = nameof(ReadECUCalibrationParameters);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, new List<Argument> { new Argument { Name = nameof(flags), Value = flags, Type = typeof(ReadWriteFlags).Name } }));

            var calibrationData = new Dictionary<string, string>();

            await Task.Run(() =>
            {
                // The state is added before the identification values. A parameter whose ID is
                // also "ECUState" would make the later Add throw.
                AddOrUpdateECUStateParameters(calibrationData);

                var identParameters = GetECUCalibrationParameters(flags);
                if (identParameters != null)
                {
                    foreach (var parameter in identParameters.Values)
                    {
                        // Parameters that did not read cleanly are left out instead of being
                        // reported with an error value.
                        if (parameter.ReadStatus.Status == Status.NoError)
                        {
                            string value = parameter.DisplayValue;
                            if (parameter.DataType == ValueDataType.DTRaw)
                            {
                                // Raw-typed parameters are reported as their integer value in
                                // decimal instead of their display text.
                                value = parameter.RawValueAs<int>().ToString();
                            }

                            // Add throws if two parameters share an ID.
                            calibrationData.Add(parameter.ID, value);
                        }
                    }
                }
            });

            var returnValue = new ReturnValue { Type = typeof(Dictionary<string, string>).Name, Value = calibrationData };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, returnValue));

            return calibrationData;
        }

        /// <summary>
        /// Save changes to ECUCalibration.
        /// </summary>
        /// <param name="timeoutMilliSeconds"> Time out period of SaveChanges write operation. </param>
        /// <returns> Boolean value. </returns>
        public async Task<bool> SaveChanges(short timeoutMilliSeconds = 1000)
        {
            string methodName = nameof(SaveChanges);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                var methodArguments = new List<Argument>() { new Argument { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = typeof(short).Name } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, methodArguments));
            }

            // The save request is sent only after a fixed 5-second wait, whatever the timeout
            // argument says.
            await Task.Delay(5000);
            // Success means only that the request returned code 0.
            bool result = Execute("FD00").ReturnCode == 0;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Type = typeof(bool).Name, Value = result }));
            return result;
        }
        #endregion IEcuCalibrationDataService members

        #region Override methods

        /// <summary>
        /// Switches the ECU to the extended diagnostic session.
        /// </summary>
        /// <param name="timeoutMilliSeconds"> Time out period of the session change. </param>
        /// <returns> True if the session was changed else false. </returns>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            string methodName = nameof(GotoExtendedDiagnosticSession);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                var methodArguments = new List<Argument>() { new Argument { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = typeof(short).Name } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, methodArguments));
            }

            bool result = false;
            // When the comm service is not a GTIS5CommService, this returns false without sending
            // any request. The same holds for the internal request helpers below.
            if (this.CommService is GTIS5CommService gtis5CommService)
            {
                result = gtis5CommService.GotoExtendedDiagnosticSession(timeoutMilliSeconds);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Type = typeof(bool).Name, Value = result }));
            return result;
        }

        /// <summary>
        /// Checks whether the pre-programming conditions of the ECU are met.
        /// </summary>
        /// <param name="timeoutMilliseconds"> Time out period of the check. </param>
        /// <returns> True if the conditions are met else false. </returns>
        internal bool ArePreProgrammingConditionsMet(short timeoutMilliseconds = 2000)
        {
            bool result = false;
            if (this.CommService is GTIS5CommService gtis5CommService)
            {
                result = gtis5CommService.ArePreProgrammingConditionsMet(timeoutMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Enables or disables the DTC setting of the ECU.
        /// </summary>
        /// <param name="isEnabled"> True to enable, false to disable. </param>
        /// <param name="timeoutMilliseconds"> Time out period of the request. </param>
        /// <returns> True if the request succeeded else false. </returns>
        internal bool ExecuteCommAction(bool isEnabled, short timeoutMilliseconds = 2000)
        {
            bool result = false;
            if (this.CommService is GTIS5CommService gtis5CommService)
            {
                // The name and summary refer to DTC setting control. The call made here is
                // ControlDtcSetting.
                result = gtis5CommService.ControlDtcSetting(isEnabled, timeoutMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Enables or disables the communication control of the ECU.
        /// </summary>
        /// <param name="isEnabled"> True to enable, false to disable. </param>
        /// <param name="timeoutMilliseconds"> Time out period of the request. </param>
        /// <returns> True if the request succeeded else false. </returns>
        internal bool ExecuteAlternateCommAction(bool isEnabled, short timeoutMilliseconds = 2000)
        {
            bool result = false;
            if (this.CommService is GTIS5CommService gtis5CommService)
            {
                // This sends communication control, not DTC setting control.
                result = gtis5CommService.SetCommunicationControl(isEnabled, timeoutMilliseconds);
            }

            return result;
        }

        /// <summary>
        /// Adds the current ECU state to the result.
        /// </summary>
        /// <param name="result"> The dictionary the ECU state is added to. </param>
        private void AddOrUpdateECUStateParameters(Dictionary<string, string> result)
        {
            string methodName = nameof(AddOrUpdateECUStateParameters);
            var methodArguments = new List<Argument>() { new Argument { Name = nameof(result), Value = result, Type = typeof(Dictionary<string, string>).Name } };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, methodArguments));

            try
            {
                string ecuState = this.IsControllerInBootState() ? "Bootloader" : "Application";
                // The dictionary passed in must not already hold "ECUState", or Add throws.
                result.Add("ECUState", ecuState);
            }
            catch (Exception exception)
            {
                // A failed boot-state check is recorded as "Unknown" instead of ending the read,
                // so identification values are still returned.
                result.Add("ECUState", "Unknown");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogCategory.Exception, classDotName, methodName, null, null, exception));
            }
        }

        /// <summary>
        /// Reads the identification parameters required for calibration.
        /// </summary>
        /// <param name="flags"> A <see cref="ReadWriteFlags"/> object that specifies the type of read operation. </param>
        /// <returns> The parameters read, keyed by their identifiers. </returns>
        private IDictionary<string, IParameter> GetECUCalibrationParameters(ReadWriteFlags flags)
        {
            var result = new Dictionary<string, IParameter>();
            string methodName = nameof(GetECUCalibrationParameters);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                var methodArguments = new List<Argument>() { new Argument { Name = nameof(result), Value = result, Type = typeof(Dictionary<string, IParameter>).Name }, new Argument { Name = nameof(flags), Value = flags, Type = typeof(ReadWriteFlags).Name } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, methodArguments));
            }

            var ids = new List<string>()
            {
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.GTIS5SoftwareVersionNumber.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.BootStateECUType.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUType.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumberUpperLimit.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.DowngradeProtectionVersionNumber.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumberLowerLimit.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.SoftwareVersionNumber.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ECUApplicationSoftwareVersionNumber.IdValue,
                GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.BootLoaderSoftwareVersionNumber.IdValue
            };

            // A null result is logged and gives an empty dictionary. A parameter that was read
            // with an error is still included with its read status.
            var identParameters = this.Read(ids, flags, true, default(CancellationToken));
            if (identParameters == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Failed to read the parameters.", classDotName, methodName));
            }
            else
            {
                foreach (var parameter in identParameters)
                {
                    // Add throws if the read returns the same ID twice.
                    result.Add(parameter.ID, parameter);
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName));
            }

            return result;
        }

        /// <summary>
        /// This method overrides base implementation: Returns the current state of the controller to determine if it's in Bootloader or not.
        /// </summary>
        /// <returns> True if controller is in bootloader else false. </returns>
        public override bool IsControllerInBootState()
        {
            var classMethodName = nameof(IsControllerInBootState);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, classMethodName));

            bool returnValue = false;
            IParameter activeDiagSessionParameter = this.Read(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.ActiveDiagnosticSessionStatus.IdValue, ReadWriteFlags.None);
            uint activeSessionValue;

            // A null parameter and a failed read both throw instead of returning false. Callers
            // must expect DiagnosticException.
            if (activeDiagSessionParameter == null)
            {
                var diagnosticException = new DiagnosticException("Active diagnostic session parameter is null.");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogCategory.Exception, classDotName, classMethodName, null, new ReturnValue { Type = diagnosticException.GetType().Name, Value = diagnosticException }));
                throw diagnosticException;
            }
            else if (activeDiagSessionParameter.ReadStatus.Status != Status.NoError)
            {
                var diagnosticException = new DiagnosticException("Error while reading Active Diagnostic Session Parameter.");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, string.Format("{0} Read status: {1}", LogCategory.Return, activeDiagSessionParameter.ReadStatus.Status), classDotName, classMethodName, null, new ReturnValue { Type = diagnosticException.GetType().Name, Value = diagnosticException }));
                throw diagnosticException;
            }
            else
            {
                activeSessionValue = activeDiagSessionParameter.RawValueAs<uint>();
            }

            /* Session values from 51 (0x33) to 1000 (0x3E8) indicate the BOOT STATE */
            if (activeSessionValue > 0x32 && activeSessionValue <= 0x3E8)
            { returnValue = true; }
            else if (activeSessionValue > 0xffff)
            { returnValue = false; }
            else
            {
                DiagnosticException diagnosticException = new DiagnosticException($"DID contrains Invalid raw value = {activeSessionValue}");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, string.Format("{0} Invalid raw value: {1}", LogCategory.Return, activeSessionValue), classDotName, classMethodName, null, new ReturnValue { Type = diagnosticException.GetType().Name, Value = diagnosticException }));
                throw diagnosticException;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, classMethodName, null, new ReturnValue { Type = typeof(bool).Name, Value = returnValue }));
            return returnValue;
        }

        /// <summary>
        /// Checks whether programming dependencies are met or not.
        /// </summary>
        /// <param name="timeoutMilliSeconds"> Time out period of CheckProgrammingDependencies read operation. </param>
        /// <returns> Return Programming Dependencies. </returns>
        public bool CheckProgrammingDependencies(short timeoutMilliSeconds = 500)
        {
            string methodName = nameof(CheckProgrammingDependencies);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, new List<Argument> { new Argument { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = typeof(short).Name } }));

            // The fixed two-byte argument is passed to the base check unchanged.
            bool result = base.CheckProgrammingDependencies(new byte[] { 0xff, 0x01 }, timeoutMilliSeconds);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Type = typeof(bool).Name, Value = result }));

            return result;
        }

        /// <summary>
        /// Transfer Data to ECU.
        /// </summary>
        /// <param name="gtis5FlashPackageData"> GTIS5 Flash package data. </param>
        /// <param name="timeoutMilliSeconds"> Time out period of TransferSegments operation. </param>
        /// <param name="statusMonitorCallback"> The action performed to update the progress of this transfer. </param>
        /// <returns> True if transfer succeeds else false. </returns>
        public async Task<bool> TransferSegments(GTIS5FlashPackageData gtis5FlashPackageData, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            var methodName = nameof(TransferSegments);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, new List<Argument> { new Argument { Name = nameof(gtis5FlashPackageData), Value = gtis5FlashPackageData, Type = typeof(GTIS5FlashPackageData).Name }, new Argument { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = typeof(short).Name }, new Argument { Name = nameof(statusMonitorCallback), Value = statusMonitorCallback, Type = typeof(Action<ITransferSegmentsResultDataOM>).Name } }));
            }

            bool transferResult = false;
            var flashFileData = gtis5FlashPackageData.FlashFileData;
            byte startNumber = 1;

            // For any flash file that is not an IntelHexFile, the method returns false without
            // logging.
            if (flashFileData is IntelHexFile inteltHexFile)
            {
                if (inteltHexFile.Segments.Count() > 0)
                {
                    // The download, transfer and exit requests block, so the loop runs on a
                    // separate task. transferResult is read only after that task is awaited.
                    await Task.Factory.StartNew(() =>
                    {
                        double totalBytesTransferred = 0;
                        double totalBytesToTransfer = inteltHexFile.Memory.ContiguousMemoryBlocks.Sum(block => block.Value.Size);

                        for (int i = 0; i < inteltHexFile.Memory.ContiguousMemoryBlocks.Count; i++)
                        {
                            ulong maximumBlockLength = this.RequestDownload(memoryFormatIdentifier, addressAndLengthFormatIdentifier, inteltHexFile.Memory.ContiguousMemoryBlocks.ElementAt(i).Value.StartAddress, (ulong)(inteltHexFile.Memory.ContiguousMemoryBlocks.ElementAt(i).Value.Size), timeoutMilliSeconds);

                            // The length is unsigned, so this only catches 0, which means the
                            // download request was refused. Remaining blocks are then skipped.
                            if (maximumBlockLength <= 0)
                            {
                                transferResult = false;
                                break;
                            }

                            // Each block request carries two bytes besides the payload, so the
                            // length the unit reports is reduced by two to get the payload size.
                            maximumBlockLength -= 2;
                            var bytesToTransfer = inteltHexFile.Memory.ContiguousMemoryBlocks.ElementAt(i).Value.ToArray();
                            // Ceiling division gives the packet count. For example, 1000 bytes
                            // with a reported length of 258 gives a 256-byte payload: 3 full
                            // packets plus 232 left over, so 4 packets.
                            var bytesTransferredPerBlock = Convert.ToUInt64(bytesToTransfer.Count()) / maximumBlockLength;
                            var remainingBytesPerBlock = Convert.ToUInt64(bytesToTransfer.Count()) % maximumBlockLength;

                            if (remainingBytesPerBlock > 0)
                            {
                                bytesTransferredPerBlock++;
                            }

                            var sourceIndex = 0;
                            // The block sequence counter restarts at 1 for every contiguous memory
                            // block, because each block gets its own download request.
                            startNumber = 1;
                            int blockSize = Convert.ToInt32(maximumBlockLength);
                            bool isTransferError = false;
                            for (ulong j = 0; j < bytesTransferredPerBlock; j++)
                            {
                                // Only the last packet can be short. It carries the remainder, 232
                                // bytes in the example above.
                                if (j == bytesTransferredPerBlock - 1 && remainingBytesPerBlock > 0)
                                {
                                    blockSize = Convert.ToInt32(remainingBytesPerBlock);
                                }

                                byte[] packet = new byte[blockSize];
                                for (int index = 0; index < blockSize; index++)
                                {
                                    packet[index] = bytesToTransfer[index + sourceIndex];
                                }

                                if (!this.TransferData(startNumber, packet, timeoutMilliSeconds))
                                {
                                    isTransferError = true;
                                    break;
                                }

                                // After 0xFF the counter wraps to 0, not 1, giving 1..255, 0, 1, 2
                                // and so on.
                                if (startNumber == 0xff)
                                {
                                    startNumber = 0;
                                }
                                else
                                {
                                    startNumber++;
                                }

                                // The index always advances by a full payload. This is correct
                                // because only the final packet is shorter.
                                sourceIndex += (int)maximumBlockLength;
                                totalBytesTransferred += blockSize;
                                transferResult = true;
                                statusMonitorCallback?.Invoke(new TransferSegmentsResultDataOM(TransferSegmentsSteps.TransferData, transferResult, totalBytesToTransfer, totalBytesTransferred));
                            }

                            // On a failed packet, the transfer exit request is not sent and the
                            // outer loop stops.
                            if (isTransferError)
                            {
                                transferResult = false;
                                break;
                            }
                            else
                            {
                                if (!this.RequestTransferExit(timeoutMilliSeconds))
                                {
                                    transferResult = false;
                                    // This return leaves the whole transfer lambda, so no later
                                    // memory blocks are requested once a transfer exit fails.
                                    return;
                                }
                                else
                                {
                                    transferResult = true;
                                }
                            }
                        }
                    });

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Type = typeof(bool).Name, Value = transferResult }));
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogCategory.Exception, classDotName, methodName, null, new ReturnValue { Type = typeof(bool).Name, Value = transferResult }));
                }
            }

            return transferResult;
        }

        /// <summary>
        /// Gets the system type of ECU.
        /// </summary>
        /// <returns> System type of ECU. </returns>
        /// <exception cref="DiagnosticException"> System type is not defined for GTIS5. </exception>
        public virtual string GetSystemType()
        {
            // This always throws, for every call.
            throw new DiagnosticException(DiagnosticErrorCodes.NotImplemented, $"System type is not defined for GTIS5");
        }

        /// <summary>
        /// Go to boot loader state.
        /// </summary>
        /// <param name="retryCount"> Retry count. </param>
        /// <param name="statusMonitorCallback"> The action performed to update the progress of GotoBootloaderState operation. </param>
        /// <returns> Task. </returns>
        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            var methodName = nameof(GoToBootloaderStateAsync);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, new List<Argument> { new Argument { Name = nameof(retryCount), Value = retryCount, Type = typeof(int).Name } }));
            }

            await Task.Factory.StartNew(() =>
            {
                // The programming session takes the unit into its bootloader. If it cannot be
                // entered, one failure is reported with the full retry count and no boot-state
                // check is made.
                if (!this.SetSession(SessionType.Programming, 2000, 0, 1000))
                {
                    statusMonitorCallback(false, retryCount);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, null));
                    return;
                }

                // A fixed 5-second wait comes before the first boot-state check.
                System.Threading.Thread.Sleep(5000);

                // IsControllerInBootState throws on a failed or unexpected read. The exception
                // leaves the task and reaches the awaiting caller, and no further callbacks are
                // made.
                if (this.IsControllerInBootState())
                {
                    statusMonitorCallback(true, retryCount);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, null));
                    return;
                }
                else
                {
                    // After the first check fails, one (false, 0) report is sent, then one report
                    // per attempt numbered 1..retryCount. With retryCount 0 there are no further
                    // checks.
                    statusMonitorCallback(false, 0);
                    for (int i = 1; i <= retryCount; i++)
                    {
                        if (this.IsControllerInBootState())
                        {
                            statusMonitorCallback(true, i);
                            return;
                        }

                        // Attempts are about 200 ms apart, plus the read time.
                        System.Threading.Thread.Sleep(200);

                        statusMonitorCallback(false, i);
                    }
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, null));
        }

        /// <summary>
        /// Is optional save and restore supported.
        /// </summary>
        /// <param name="compatibilityCheckParameters"> Compatibility check parameters. </param>
        /// <param name="identParameters"> Ident parameters. </param>
        /// <returns> True if optional save and restore supported else false. </returns>
        public virtual bool IsOptionalSaveAndRestoreSupported(Dictionary<string, string> compatibilityCheckParameters, Dictionary<string, object> identParameters)
        {
            // This returns true for any input, including null arguments.
            return true;
        }

        /// <summary>
        /// Reads the specified parameters from the ECU, including the non-standard ones.
        /// </summary>
        /// <param name="ids"> The identifiers of the parameters to read. </param>
        /// <param name="flags"> A <see cref="ReadWriteFlags"/> object that specifies the type of read operation. </param>
        /// <param name="updateCache"> Whether the cache is updated. </param>
        /// <param name="cancellationToken"> The token used to cancel the read. </param>
        /// <returns> The parameters read. </returns>
        public override IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var methodName = nameof(Read);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Function, classDotName, methodName, new List<Argument> { new Argument { Name = nameof(ids), Value = ids, Type = typeof(List<string>).Name }, new Argument { Name = nameof(flags), Value = flags, Type = typeof(ReadWriteFlags).Name }, new Argument { Name = nameof(cancellationToken), Value = cancellationToken, Type = typeof(CancellationToken).Name } }));
            }

            IParameterGroup readGroup = new ParameterGroup();
            try
            {
                // IDs that start with the vehicle identification number ID take the non-standard
                // read path. All other IDs go to the base read in one call.
                var nonStandardIDs = ids.FindAll(id => id.StartsWith(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.VehicleIdentificationNumber.IdValue)).ToList();
                var standardIDs = ids.Where(id => !id.StartsWith(GTIS5Core.Models.ServiceSofwareModel.GTIS5.DIDs.VehicleIdentificationNumber.IdValue)).ToList();
                // Standard parameters are added first, so the group order does not follow the
                // order of ids.
                foreach (var parameter in base.Read(standardIDs, flags))
                {
                    readGroup.Add(parameter);
                    // Cancellation is checked only after each parameter is added. A read already
                    // running is not interrupted, and parameters read so far are dropped with the
                    // throw.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }

                foreach (var nonStandardIDToRead in nonStandardIDs)
                {
                    var properties = this.GetProperties(nonStandardIDToRead);
                    var parameter = this.InternalReadNonStandardParameter(properties, flags);
                    // A non-standard parameter that returns null is skipped silently and is not
                    // cached.
                    if (parameter != null)
                    {
                        // Only non-standard parameters are cached here. The updateCache argument
                        // is not used for them.
                        this.AddOrUpdateCache(parameter);
                        readGroup.Add(parameter);
                    }

                    if (cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                    }
                }
            }
            catch (Exception exception)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogCategory.Exception, classDotName, methodName, null, null, exception));
                throw;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, LogCategory.Return, classDotName, methodName, null, new ReturnValue { Type = typeof(IParameterGroup).Name, Value = readGroup }));
            return readGroup;
        }

        /// <summary>
        /// Gets a value indicating whether the SPN and FMI values read from the ECU are displayed.
        /// </summary>
        /// <returns> Always true. </returns>
        public override bool DisplaySPNFMIReadFromECU()
        {
            return true;
        }

        #endregion Override methods
    }
}
