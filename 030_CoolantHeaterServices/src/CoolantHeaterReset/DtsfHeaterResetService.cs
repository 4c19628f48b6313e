/*
 * Runs a heater reset test as a DTSF feature service. The constructor creates a relay command
 * whose CanExecute returns m_canDiagEn. It also subscribes to HeaterWorkStateChanged when the data
 * service is a CoolantHeaterDataService. ReadInitialState binds that command to a footer input.
 * When the event arrives while two or more heaters are detected, diagnostics are disabled, and the
 * first time this happens monitoring stops and an error dialog is shown. Executing the command
 * shows a progress dialog and clears DTCs on a background task. After a two-second wait it marks
 * the test passed or failed from the first detected heater's state label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BaseServices.Services;
using EltaNia.Services.DTSF;
using EltaNia.Models.Feature.DTSF;
using MetadataServices.Metadata;
using Applications.Core;
using Common.Models;
using Common;
using System.Threading.Tasks;
using CoolantHeaterServices;
using CoolantHeaterServices.Models;

namespace CoolantHeaterReset
{
    internal class DtsfHeaterResetService : DTSFService
    {
        #region -- Private Fields ---
        /// <summary>
        /// The DTSF input
        /// </summary>
        private DTSFInput m_input;

        /// <summary>
        /// The command
        /// </summary>
        private IRelayCommand<object> m_resetCommand;

        /// <summary>
        /// The can diag en
        /// </summary>
        private bool m_canDiagEn = true;

        /// <summary>
        /// Makes sure the multi-heater error handling (stopping monitoring, showing the dialog,
        /// setting the status) runs at most once per instance; no shown code resets it.
        /// </summary>
        private bool showMessageOnlyOnce = false;

        // Log Variables
        private readonly string m_logApp;
        #endregion

        #region -- Public Properties --
        /// <summary>
        /// Gets the reset command
        /// </summary>
        /// <returns>The reset command</returns>
        public IRelayCommand<object> GetResetCommand()
        {
            return m_resetCommand;
        }
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Initializes a new instance of the <see cref="DtsfHeaterResetService"/> class.
        /// </summary>
        /// <param name="featureSerialNumber">The feature serial number.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        public DtsfHeaterResetService(string featureSerialNumber, IDataService dataService, IMetadataService metadataService)
            : base(featureSerialNumber, dataService, metadataService)
        {
            // Every log entry written by this class uses this tag as its application name.
            m_logApp = "OverHeatReset";

            // CanExecute returns m_canDiagEn, so once the work-state handler clears that flag the
            // command reports that it cannot run.
            m_resetCommand = new RelayCommandBase<object>(Execute_ResetCommand, CanExecute_ResetCommand);

            // The subscription is made only for the coolant data service type; with any other data
            // service the multi-heater check never runs and m_canDiagEn stays true.
            if (_dataService is CoolantHeaterDataService coolantDataService)
            {
                coolantDataService.HeaterWorkStateChanged += GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs;
            }
        }
        #endregion

        #region -- Private Methods --
        /// <summary>
        /// Send Can message when  event raised
        /// </summary>
        /// <param name="sender">Sender Instance</param>
        /// <param name="e">Heater Message Event</param>
        private void GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs(object sender, CoolentHeaterMeassageEventArgs e)
        {
            // A null event argument is ignored entirely, including the trace entry.
            if (e != null)
            {
                string logFN = "GalvezaHeaterOverheatReset_HeaterUIUpdateOnMessageReceivedEventArgs";
                // The argument list is built only when trace logging is enabled, so a disabled
                // trace level skips the allocation.
                if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
                {
                    //Entered
                    List<Argument> args = new List<Argument>() {
                        new Argument() { Name = "e", Value = e, Type = "CoolentHeaterMeassageEventArgs" } };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Entry, m_logApp, logFN, args), LogLevel.L6_TRACE);
                }
                CoolantHeaterDataService dataservice = _dataService as CoolantHeaterDataService;
                // The check needs at least two detected heaters; with zero or one heater the event
                // changes nothing.
                if (dataservice != null && dataservice is CoolantHeaterDataService && dataservice.DetectedHeaters.Count > 1)
                {
                    // Clearing the flag on every qualifying event is harmless because it only ever
                    // moves from true to false here.
                    m_canDiagEn = false;
                    if (!showMessageOnlyOnce)
                    {
                        showMessageOnlyOnce = true;
                        (_dataService as CoolantHeaterDataService).StoptMonitoring();
                        IDialogService dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                        // The dialog offers OK and Cancel with OK as the default, but the chosen
                        // result is not read afterwards.
                        IDialogContext dialogContext = new DialogContext(this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_COMMUNICATION_ERROR_DESC"), MessageType.Error, ResultSelectionOptions.OKCancel, DialogResult.OK);
                        dialogContext.Title = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_COMMUNICATION_ERROR", TargetMetadataType.Display);
                        IDialog dialog = dialogService.CreateDialog(dialogContext);
                        dialog.Show();
                        // The test status is set to the error description key so the feature shows
                        // why the reset is unavailable.
                        base.UpdateTestStatus("GALVEZA_HEATER_COMMUNICATION_ERROR_DESC");
                    }
                }
            }
        }

        /// <summary>
        /// Maps a numeric heater state to its translated display label. Ids 0 to 4 map to off,
        /// warmup, overheat, running and off-cycle; any other id returns an empty string. For
        /// example, 3 gives the running label.
        /// </summary>
        private string GetStateLabel(int stateId)
        {
            string state = string.Empty;
            switch (stateId)
            {
                case 0:
                    state = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_OFF", TargetMetadataType.Display);
                    break;
                case 1:
                    state = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_WARMUP", TargetMetadataType.Display);
                    break;
                case 2:
                    state = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_OVERHEAT", TargetMetadataType.Display);
                    break;
                case 3:
                    state = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_RUNNING", TargetMetadataType.Display);
                    break;
                case 4:
                    state = this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_OFFCYCLE", TargetMetadataType.Display);
                    break;
            }
            return state;
        }
        #endregion

        #region -- Public Methods --
        /// <summary>
        /// Reads the initial state
        /// </summary>
        /// <returns>
        /// The feature
        /// </returns>
        public override DTSFFeature ReadInitialState()
        {
            string logFN = "ReadInitialState";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Entry, m_logApp, logFN), LogLevel.L6_TRACE);

            // The base call fills _feature, which the footer search below depends on, so it must
            // run first.
            DTSFFeature feature = base.ReadInitialState();

            // Only items in footer sections are searched, and the first one with the reset id is
            // used. If none exists, the reset command is never bound to the UI.
            m_input = _feature.Sections.OfType<DTSFFooterSection>().SelectMany(x => x.Items).FirstOrDefault(i => i.Id == "GALVEZA_HEATER_RESET_ID");
            if (m_input != null)
            {
                m_input.PerformActionCommand = GetResetCommand();
            }
            // Sets the initial status message shown before any reset is attempted.
            base.UpdateTestStatus("GALVEZA_STATUS_MESSAGE");

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Exit_1, m_logApp, logFN, null, new ReturnValue { Type = "DTSFFeature", Value = feature }), LogLevel.L6_TRACE);
            return feature;
        }
        #endregion

        #region -- Relay Commands --
        /// <summary>
        /// Execute reset command
        /// </summary>
        /// <param name="obj"></param>
        private async void Execute_ResetCommand(object obj)
        {
            // The dialog service is resolved on each execution rather than stored on the instance.
            IDialogService dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();

            // Show dialog indicating that heater is being reset
            IDialogContext dialogContext = new DialogContext(this._metadataService.TranslationMetadata.Get(FeatureStrings.RESETTING_HEATER_MESSAGE), MessageType.Information, ResultSelectionOptions.None, DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true,
            };
            // The progress dialog has no result buttons and an indeterminate progress bar. It
            // waits for the background task to set its Result.
            dialogContext.Title = this._metadataService.TranslationMetadata.Get("GALVEZA_HOR_FLAME_SENSOR_DESC_NAME", TargetMetadataType.Display);

            IDialog dialog = dialogService.CreateDialog(dialogContext);

            // Communicate with device to reset heater
            Task<bool> resetTask = Task.Run(() =>
            {
                try
                {
                    // TryResettingHeater runs on the worker thread, so ClearDTCs and the status
                    // update it makes both happen off the UI thread.
                    if (this.TryResettingHeater())
                    {
                        // If no heaters are detected, a successful DTC clear alone counts as a
                        // pass.
                        if (this._dataService is CoolantHeaterDataService dataService && dataService.DetectedHeaters.Count > 0)
                        {
                            // The pause gives the heater time to report its new work state before
                            // it is read. It blocks only the worker thread.
                            Thread.Sleep(2000);                           
                            // Only the first detected heater's state is checked, even if several
                            // are present.
                            var Headertype = dataService.DetectedHeaters.First();
                            // The pass decision compares translated labels, not ids. A value of 3
                            // gives the running label and passes, while a value of 2 (overheat) or
                            // an unmapped id gives a different label and fails.
                            if (GetStateLabel((int)Headertype.Value) != this._metadataService.TranslationMetadata.Get("GALVEZA_HEATER_STATE_RUNNING", TargetMetadataType.Display))
                            {
                                this.UpdateTestStatus(FeatureStrings.GALVEZA_RESET_TEST_FAILED);
                            }
                            else
                            {                                
                                this.UpdateTestStatus(FeatureStrings.GALVEZA_RESET_TEST_PASSED);
                            }
                        }
                        else
                        {
                            this.UpdateTestStatus(FeatureStrings.GALVEZA_RESET_TEST_PASSED);
                        }
                    }
                    else
                    {
                        this.UpdateTestStatus(FeatureStrings.GALVEZA_RESET_TEST_FAILED);
                    }
                }
                catch (Exception ex)
                {
                    // An exception is logged but writes no pass or fail status, so the status
                    // stays at whatever was set last, normally the resetting message.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L2_ERROR, string.Format(FeatureStrings.RESET_HEATER_ERROR_MESSAGE, ex), m_logApp, nameof(Execute_ResetCommand), null, null, ex), LogLevel.L2_ERROR);
                }
                finally
                {
                    // The result is set in finally, so the progress dialog gets a result on every
                    // path, including when the reset throws.
                    dialogContext.Result = DialogResult.OK;
                }
                // The returned value is always true and carries no reset outcome; the outcome is
                // reported only through the test status.
                return true;
            });

            // The background task is already running while this dialog is shown. The await below
            // runs only after the dialog returns.
            dialog.ShowDialog();
            // Awaiting keeps the async void method alive until the task finishes. The task catches
            // its own exceptions, so nothing escapes here.
            await resetTask;
        }

        /// <summary>
        /// Check execuetion gor reset command
        /// </summary>
        /// <param name="obj"></param>
        private bool CanExecute_ResetCommand(object obj)
        {
            // The trace entry is written only when the level is enabled, but the exit entry is
            // always passed to the logger.
            string logFN = nameof(CanExecute_ResetCommand);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                //Entered
                List<Argument> args = new List<Argument>() { 
                    new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Entry, m_logApp, logFN, args), LogLevel.L6_TRACE);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Exit_1, m_logApp, logFN, null, new ReturnValue { Type = "bool", Value = m_canDiagEn }), LogLevel.L6_TRACE);

            // The flag is true until the work-state handler sees two or more detected heaters,
            // after which the command stays disabled for this instance.
            return m_canDiagEn;
        }
        #endregion

        #region -- Private Methods --
        /// <summary>
        /// Will reset the heater
        /// </summary>
        /// <returns></returns>
        private bool TryResettingHeater()
        {
            // The status switches to the resetting message before the attempt, so the UI reflects
            // the reset while it is in progress.
            base.UpdateTestStatus(FeatureStrings.RESETTING_HEATER_MESSAGE);
            string logFN = nameof(TryResettingHeater);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Entry, m_logApp, logFN), LogLevel.L6_TRACE);

            bool isResetPassed = false;
            // With any data service other than the coolant type, the reset reports failure without
            // contacting the device.
            if (this._dataService is CoolantHeaterDataService dataService)
            {
                // The reset outcome is exactly the boolean returned by ClearDTCs.
                isResetPassed = dataService.ClearDTCs();                
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, FeatureStrings._0_Exit_1, m_logApp, logFN, null, new ReturnValue { Type = "bool", Value = isResetPassed }), LogLevel.L6_TRACE);

            return isResetPassed;
        }
        #endregion
    }
}
