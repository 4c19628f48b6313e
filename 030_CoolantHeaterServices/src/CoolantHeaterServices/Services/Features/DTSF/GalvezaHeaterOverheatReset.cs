/*
 * Drives an overheat reset screen for a coolant heater. ReadInitialState binds ResetCommand to the
 * footer start/stop button and starts heater monitoring. While monitoring runs,
 * HeaterWorkStateChanged events from a CoolantHeaterDataService are checked; once more than one
 * heater is detected, the reset is disabled, monitoring stops and a warning dialog is shown.
 * Running the command shows a progress dialog while a background task clears DTCs through the data
 * service, waits, reads the first detected heater's state and reports success unless that state is
 * the permanent lock. Outcomes are reported through UpdateTestStatus with translation keys.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using CoolantHeaterServices.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CoolantHeaterServices.Services.Features.DTSF
{
    internal class GalvezaHeaterOverheatReset : DTSFService
    {
        /// <summary>
        /// Set in ReadInitialState; stays null if the footer has no ID_BUTTON_STARTSTOP item, and
        /// then ResetCommand is attached to no button.
        /// </summary>
        private DTSFInput _resetButton;
        /// <summary>
        /// Returned by CanExecute_ResetCommand; it starts true and is only ever set to false, when
        /// more than one heater is detected, so this instance never enables the reset again.
        /// </summary>
        private bool _enableReset = true;
        readonly string _className;
        /// <summary>
        /// Lets the stop, dialog and status update for multiple heaters happen once per instance
        /// even though later events keep arriving.
        /// </summary>
        private bool _isMultipleHeatersDetected;

        public IRelayCommand<object> ResetCommand { get; private set; }

        public GalvezaHeaterOverheatReset(string featureId, IDataService dataService,
            IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = "GalvezaHeaterOverheatReset";
            // The command asks CanExecute_ResetCommand whether it is available and calls
            // Execute_ResetCommand to run the reset.
            ResetCommand = new RelayCommandBase<object>(Execute_ResetCommand, CanExecute_ResetCommand);
            // With any other data service type no handler is attached, so the multiple-heater
            // check never runs.
            if (_dataService is CoolantHeaterDataService coolantHeaterDataService)
            {
                coolantHeaterDataService.HeaterWorkStateChanged += GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs;
            }
        }

        /// <summary>
        /// Event handler to receive heater monitored data.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The meassage event arguments</param>
        private void GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs(object sender, CoolentHeaterMeassageEventArgs e)
        {
            const string methodName = "GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs";

            // A null event argument is ignored without logging; the check below reads
            // DetectedHeaters on the data service rather than fields of e.
            if (e != null)
            {
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
                {
                    List<Argument> entryAttributes = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "e",
                        Value = e,
                        Type = "CoolentHeaterMeassageEventArgs"
                    }
                };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                       Applications.Core.LogLevel.Info, $"Entered Receive Heater meassges on SF",
                        _className, methodName, entryAttributes));
                }

                CoolantHeaterDataService coolantHeaterDataService = _dataService as CoolantHeaterDataService;

                if (coolantHeaterDataService != null)
                {
                    // Example: two detected heaters disable the reset at once; a later event that
                    // still sees two heaters sets _enableReset again but skips the block below.
                    if (coolantHeaterDataService != null && coolantHeaterDataService.DetectedHeaters.Count > 1)
                    {
                        _enableReset = false;

                        if (!_isMultipleHeatersDetected)
                        {
                            // The flag is set before monitoring stops and the dialog opens, so
                            // only the first qualifying event does this work.
                            _isMultipleHeatersDetected = true;

                            (_dataService as CoolantHeaterDataService).StoptMonitoring();

                            var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                            var context = new DialogContext($"{_metadataService.TranslationMetadata.Get("OPERATION_CANNOT_CONTINUE_MULTIPLE_EHEATERS_ARE_DETECTED")}",
                                MessageType.Warning, ResultSelectionOptions.OK, DialogResult.OK);

                            context.Title = _metadataService.TranslationMetadata.Get("OPERATION_FAILED");

                            var dialog = dialogService.CreateDialog(context);
                            dialog.Show();

                            // The status uses the same translation key as the dialog message.
                            UpdateTestStatus("OPERATION_CANNOT_CONTINUE_MULTIPLE_EHEATERS_ARE_DETECTED");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a heater state number to translated text: 0 off, 1 locked until next start, 2
        /// locked until service, 3 locked permanently, 4 normal operation; any other number gives
        /// an empty string. Example: 3 gives the ENUM_3_LOCKED_PERMANENT text, which
        /// Execute_ResetCommand treats as a failed reset.
        /// </summary>
        private string GetHeaterState(int state)
        {
            var heaterState = string.Empty;

            switch (state)
            {
                case 0:
                    {
                        heaterState = _metadataService.TranslationMetadata.Get("ENUM_0_Off");
                        break;
                    }
                case 1:
                    {
                        heaterState = _metadataService.TranslationMetadata.Get("ENUM_1_LOCKED_UNTIL_NEXT_START");
                        break;
                    }
                case 2:
                    {
                        heaterState = _metadataService.TranslationMetadata.Get("ENUM_2_LOCKED_UNTIL_SERVICE");
                        break;
                    }
                case 3:
                    {
                        heaterState = _metadataService.TranslationMetadata.Get("ENUM_3_LOCKED_PERMANENT");
                        break;
                    }
                case 4:
                    {
                        heaterState = _metadataService.TranslationMetadata.Get("ENUM_4_NORMAL_OPERATION");
                        break;
                    }
            }

            return heaterState;
        }

        /// <summary>
        /// Reads the Current state of DTSF features like Inputs
        /// </summary>
        /// <returns>DTSFFeature.</returns>
        public override DTSFFeature ReadInitialState()
        {
            const string methodName = "ReadInitialState";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                Applications.Core.LogLevel.Info, $"Entered ",
                 _className, methodName));

            var feature = base.ReadInitialState();
            // Footer sections of _feature are flattened into their inputs, and the first input
            // with id ID_BUTTON_STARTSTOP becomes the reset button.
            IEnumerable<DTSFInput> enumerable = _feature.Sections.OfType<DTSFFooterSection>().SelectMany(section => section.Items);

            _resetButton = enumerable.FirstOrDefault(input => input.Id == "ID_BUTTON_STARTSTOP");

            if (_resetButton != null)
            {
                // Pressing the button now runs ResetCommand, gated by CanExecute_ResetCommand.
                _resetButton.PerformActionCommand = ResetCommand;
            }

            // Monitoring is (re)started here: a screen that saw several heaters stops it, and a screen
            // opened again must see the heaters to keep the reset blocked.
            (_dataService as CoolantHeaterDataService).StartMonitoring();
            UpdateTestStatus("MONITORING_IN_PROGRESS");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = feature, Type = $"DTSFFeature" }));

            return feature;
        }

        /// <summary>
        /// Executes the custom action
        /// </summary>
        private async void Execute_ResetCommand(object obj)
        {
            // Being async void, the method hands control back to the command at the await; the
            // work runs in Task.Run and its exceptions are logged inside that task.
            var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
            var context = new DialogContext($"{_metadataService.TranslationMetadata.Get("RESET_IN_PROGRESS")}",
                MessageType.Processing, ResultSelectionOptions.None, DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            context.Title = _metadataService.TranslationMetadata.Get("SYSTEM_MESSAGE");

            var Dialog = dialogService.CreateDialog(context);
            // The reset runs on a thread-pool task while this method shows the indeterminate
            // progress dialog.
            var dialogShown = Task.Run(() =>
            {
                try
                {
                    if (TryResettingHeater())
                    {
                        CoolantHeaterDataService coolantHeaterDataService = _dataService as CoolantHeaterDataService;
                        if (coolantHeaterDataService != null && coolantHeaterDataService != null && coolantHeaterDataService.DetectedHeaters.Count > 0)
                        {
                            // Waits two seconds after the DTC clear before reading the heater
                            // state from DetectedHeaters.
                            Thread.Sleep(2000);
                            // Only the first detected heater is checked; its Value is the state
                            // number passed to GetHeaterState.
                            var bankMessage = coolantHeaterDataService.DetectedHeaters.First();
                            var state = GetHeaterState(bankMessage.Value);

                            // Success is decided by comparing translated texts: Value 4 gives the
                            // normal operation text and reports success, while Value 3 gives the
                            // permanent-lock text and reports failure.
                            if (state != _metadataService.TranslationMetadata.Get("ENUM_3_LOCKED_PERMANENT"))
                            {
                                UpdateTestStatus("COOLANT_HEATER_RESET_SUCCESSFUL");
                            }
                            else
                            {
                                UpdateTestStatus("COOLANT_HEATER_RESET_FAILED");
                            }
                        }
                        else
                        {
                            // With no heater detected, even a successful DTC clear reports
                            // failure.
                            UpdateTestStatus("COOLANT_HEATER_RESET_FAILED");
                        }
                    }
                    else
                    {
                        UpdateTestStatus("COOLANT_HEATER_RESET_FAILED");
                    }

                }
                catch (Exception ex)
                {
                    // Exceptions are only logged and set no failure status, so the status stays at
                    // whatever was last written, such as RESET_IN_PROGRESS.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                         Applications.Core.LogLevel.Error, string.Format($"Exception caught while execute reset: {ex}"),
                          _className, "Execute_ResetCommand", null, null, ex));
                }
                finally
                {
                    // Runs on every path, including after an exception, so the progress dialog's
                    // context always receives a result.
                    context.Result = DialogResult.OK;
                }
            });

            Dialog.ShowDialog();
            // Awaited after ShowDialog returns, so the method does not finish before the
            // background reset does.
            await dialogShown;
        }

        /// <summary>
        /// Can the execute.
        /// </summary>
        /// <param name="obj">The command parameter.</param>
        /// <returns></returns>
        private bool CanExecute_ResetCommand(object obj)
        {
            const string methodName = "PopulateOutputSection";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                List<Argument> entryAttributes = new List<Argument>()
                {
                    new Argument
                    {
                        Name = "obj",
                        Value = obj,
                        Type = "object"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.Info, $"Entered ",
                     _className, methodName, entryAttributes));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = _enableReset, Type = $"bool" }));

            // Availability rests only on the multiple-heater check, not on whether a reset is
            // already running.
            return _enableReset;
        }

        /// <summary>
        /// Try resetting Heater and updates the test status.
        /// </summary>
        /// <returns></returns>
        private bool TryResettingHeater()
        {
            // Written before anything else, so this status appears on every call, even when the
            // data service is not a CoolantHeaterDataService.
            UpdateTestStatus("RESET_IN_PROGRESS");
            const string methodName = "TryResettingHeater";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                Applications.Core.LogLevel.Info, $"Entered ",
                 _className, methodName));

            var retVal = false;

            CoolantHeaterDataService coolantHeaterDataService = _dataService as CoolantHeaterDataService;

            // Returns false without clearing anything for other data service types; otherwise
            // ClearDTCs' result is passed through.
            if (coolantHeaterDataService != null)
            {
                retVal = coolantHeaterDataService.ClearDTCs();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                 Applications.Core.LogLevel.Info, $"Exiting ",
                 _className, methodName, null, new ReturnValue
                 { Value = retVal, Type = $"DTSFResult" }));
            return retVal;
        }
    }
}
