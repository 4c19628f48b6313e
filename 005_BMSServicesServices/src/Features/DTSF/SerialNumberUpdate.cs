/*
 * Adds a serial-number action to a DTSF test screen. PopulateInput attaches a relay command to the
 * input whose Id is "SerialNumber". Invoking that command runs StartStop, which awaits
 * UpdateSerialNumberAsync to write Serial_Number, ask for a key cycle and read the value back.
 * StartStopTest toggles the test on and off through the inherited IsTestRunning flag, and when
 * starting it only reads and shows the current serial number. Both flows report progress as a
 * sequence of UpdateTestStatus messages and share ReadAndDisplaySerialNumber as their read path.
 */
using Applications.Core;
using BaseServices.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using BaseServices.Services;
using EltaNia.Services.DTSF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace BMSServices.Services.Features.DTSF
{
    /// <summary>
    /// Gets the data from the Serial Number DID and displays it to the user
    /// </summary>
    internal class SerialNumberUpdate : DTSFService
    {
        /// <summary>
        /// Created once in the constructor and handed to the SerialNumber input in PopulateInput,
        /// so every populated SerialNumber input shares this same command instance.
        /// </summary>
        private readonly IRelayCommand<object> _SerialNumberUpdate;
        /// <summary>
        /// Class name passed into every log message built in this class.
        /// </summary>
        private readonly string _className = "SerialNumberUpdate";

        /// <summary>
        /// Constructor for Serial Number Update Test
        /// </summary>
        /// <param name="featureId">The type of TSF</param>
        /// <param name="dataService">service necessary to read values from vehicle</param>
        /// <param name="metadataService">service necessary get metadata associated with this feature</param>
        public SerialNumberUpdate(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            // The lambda forwards the command parameter to StartStop, which ignores it; null is
            // passed as the second constructor argument.
            _SerialNumberUpdate = new RelayCommandBase<object>((e) => StartStop(e), null);
        }

        /// <summary>
        /// Runs the serial number update routine
        /// </summary>
        /// <param name="e"></param>
        private async void StartStop(object e)
        {
            // The DTSFResult returned by the update is discarded here, so the outcome reaches the
            // user only through the status messages the update posts.
            await UpdateSerialNumberAsync();
        }

        /// <summary>
        /// Populates the input including PerformActionCommand
        /// </summary>
        /// <param name="inputMetadata"></param>
        /// <param name="sectionMetadata"></param>
        /// <returns></returns>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            const string methodName = "PopulateInput";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, null, null), LogLevel.Trace);

            // The base builds the input from metadata. Only the input whose Id is "SerialNumber"
            // gets the update command; all others are returned as the base built them.
            DTSFInput input = base.PopulateInput(inputMetadata, sectionMetadata);
            if (input.Id == "SerialNumber")
            {
                input.PerformActionCommand = _SerialNumberUpdate;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFInput", Value = input }, null), LogLevel.Trace);

            return input;
        }

        /// <summary>
        /// Starts and Stops the Test based on the Test Condition
        /// </summary>
        /// <param name="input"></param>
        /// <returns>DTSFResult Instance</returns>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            const string methodName = "StartStopTest";

            // The argument list is built only when trace logging is enabled, so it is not
            // allocated otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument() { Name = "input", Value = input, Type = "DTSFInput" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, argList, null, null), LogLevel.Trace);
            }

            // Default failure result, returned when neither branch applies or an exception is
            // caught.
            var result = new DTSFResult() { Success = false };

            try
            {
                // The stop branch is checked first. If the test is running but
                // CheckStopPrecondition fails, the else-if cannot match because it requires
                // IsTestRunning to be false, so control falls to the unknown-status path and
                // Success stays false.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus("Stop");

                    IsTestRunning = false;

                    result = new DTSFResult() { Success = true };

                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = result }, null), LogLevel.Trace);
                    return result;
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // Starting only reads and shows the current serial number; the write happens
                    // only through the command attached in PopulateInput.
                    result = ReadAndDisplaySerialNumber();
                    if (!result.Success)
                    {
                        UpdateTestStatus("Stop");
                    }
                    else
                    {
                        UpdateTestStatus("Write Please Wait");
                    }

                    // The test counts as running only when the read succeeded, so after a failed
                    // read the next call takes the start branch again.
                    IsTestRunning = result.Success;

                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = result }, null), LogLevel.Trace);

                    return result;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Error, _className, _className, methodName, null, null, ex), LogLevel.Error);
            }

            // Reached when neither branch ran or an exception was caught; the status is set to the
            // unknown mnemonic and the current result is returned.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = result }, null), LogLevel.Trace);
            return result;
        }

        /// <summary>
        /// Runs the serial number update routine and displays the result
        /// <remarks>
        /// Writes the Serial number, runs a key cycle and reads the Serial number back
        /// </remarks>
        /// </summary>
        /// <returns>DTSFResult</returns>
        private async Task<DTSFResult> UpdateSerialNumberAsync()
        {
            const string methodName = "UpdateSerialNumberAsync";
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, null, null), LogLevel.Trace);

            var response = new DTSFResult() { Success = false };

            //Write Serial number
            byte[] data = new byte[10];
            // A non-null return from WriteBytes is treated as a failed write. The data written is
            // the freshly allocated 10-byte array.
            if ((_dataService as BMSDataService).WriteBytes("Serial_Number", data) != null)
            {
                UpdateTestStatus("Unable to write Serial No.");
            }
            //Key cycle
            else if (await BaseServices.Services.DialogService.KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30, _dataService.GetKeyCycleTimeParameterDIDs()))
            {
                // Reached only when the key cycle dialog returns true; the dialog is given the
                // comm service, the value 30 and the key-cycle time parameter DIDs.
                UpdateTestStatus("Write Successful");

                //Read Serial number
                ReadAndDisplaySerialNumber();

                response = new DTSFResult() { Success = true };
            }
            else
            {
                // The write succeeded but the key cycle returned false, so both messages are
                // posted in this order and the response stays a failure.
                UpdateTestStatus("Write Successful");
                UpdateTestStatus("Key cycle Failed");
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = response }, null), LogLevel.Trace);

            return response;
        }

        /// <summary>
        /// Reads the serial number and displays it
        /// </summary>
        /// <returns></returns>
        private DTSFResult ReadAndDisplaySerialNumber()
        {
            const string methodName = "ReadAndDisplaySerialNumber";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, null, null), LogLevel.Trace);

            var response = new DTSFResult() { Success = false };

            // Reads with the ReadMetadata flag. A null result and a status other than OK are both
            // treated as a failed read.
            var result = _dataService.Read("Serial_Number", ReadWriteFlags.ReadMetadata, true);

            if (result != null && result.ReadStatus.Status == Common.Status.OK)
            {
                // Success is shown as three separate status updates posted in order: a heading, a
                // label, then the read's DisplayValue.
                UpdateTestStatus("Serial Number");
                UpdateTestStatus("Value:");
                UpdateTestStatus(result.DisplayValue);
                response = new DTSFResult() { Success = true };
            }
            else
            {
                UpdateTestStatus("Serial No. Read Failed");
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, _className, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = response }, null), LogLevel.Trace);

            return response;
        }
    }
}
