/*
 * Backs a general settings page. It offers language, unit family, work-order mode, demo mode and
 * preferred adapter choices, and saves most of them into GlobalData.UserPreferences. The
 * constructor fills fixed language and unit lists and wires the RelayCommands, while the current
 * selections are read from preferences only the first time the page becomes selected, in
 * OnIsSelectedChanged. Property setters push each choice out to DiagnosticAPIs and the preference
 * store. When a setter or a command handler fails, it shows a ZenvivanDialogService error dialog
 * and records a settings error code through IActivityLogger. The work-order checkbox's enable
 * state follows the connection view model's ConnectionChanged event, and a registration
 * deactivation resets preferences and shuts the application down.
 */
using Applications.Core;
using Applications.Core.Presentation;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EvsaNia.Views;
using VelriVex;
using Dorvodor.Registration.Api;
using BaseServices.Models;
using System.Diagnostics;
using static EvsaNia.Common.GlobalData;
using Common;
using Common.Models;
using CyveVo.Services;
using CommServices.Services.Comms;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Settings item that can be selected inside a collection, so its setup is split between the
    /// constructor and the first selection handled in OnIsSelectedChanged.
    /// </summary>
    public class GeneralSettingsViewModel : CollectionItemViewModel
    {
        /// <summary>
        /// Class name passed to every BuildLogMsg call, so log lines from this type can be told
        /// apart.
        /// </summary>
        private string _className = "GeneralSettingsViewModel";

        #region Constructor
        /// <summary>
        /// Builds the fixed choice lists and the commands, subscribes to deactivation and
        /// connection events, and sets the first enable state of the work-order checkbox. No saved
        /// selection is applied yet; that waits for the first selection.
        /// </summary>
        public GeneralSettingsViewModel()
        {
            string METHOD = "GeneralSettingsViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD), LogLevel.Debug);

            // Four languages are offered. OnIsSelectedChanged later picks one of them by comparing
            // each Id with GlobalData.SelectedLanguage, so the Id values must match what is stored
            // there.
            LanguageObservableCollection.Add(new Language() { Name = "English", Id = "en-EN", Code = LanguageCode.English });
            LanguageObservableCollection.Add(new Language() { Name = "Spanish", Id = "en-ES", Code = LanguageCode.EsES });
            LanguageObservableCollection.Add(new Language() { Name = "French (France)", Id = "en-FR", Code = LanguageCode.FrFR });
            LanguageObservableCollection.Add(new Language() { Name = "日本語 (Japanese)", Id = "ja-JP", Code = LanguageCode.JaJP });

            ///Initialize unit family with 4 options
            UnitFamilyViewModel metricUnitfamily = new UnitFamilyViewModel(UnitGroup.Metric, "Metric");
            // The families are matched later by their Name text: "Metric" is the fallback, and
            // other names come from the saved UnitsSystem preference. Renaming an entry here
            // breaks that lookup for previously saved values.
            UnitFamilies.Add(new UnitFamilyViewModel(UnitGroup.UK, "UK"));
            UnitFamilies.Add(new UnitFamilyViewModel(UnitGroup.LatinAmerica, "Latin America"));
            UnitFamilies.Add(new UnitFamilyViewModel(UnitGroup.USA, "USA"));
            // Metric is added last, so it is the fourth entry in the list even though it is the
            // default choice.
            UnitFamilies.Add(metricUnitfamily);

            // Each command pairs an execute handler with a can-execute handler; most of the
            // can-execute handlers return true unconditionally.
            LanguageSelectionChangedCommand = new RelayCommand(ExecuteLanguageSelectionChangedCommand, CanExecuteLanguageSelectionChangedCommand);
            ContactUsCommand = new RelayCommand(ExecuteContactUsCommand, CanExecute_ContactUsCommand);
            CloseWindowCommand = new RelayCommand(ExecuteCloseWindowCommand, CanExecute_CloseWindowCommand);
            SecurityCloseWindowCommand = new RelayCommand(ExecuteSecurityCloseWindowCommand, CanExecuteSecurityCloseWindowCommand);
            AdapterSelectionChangedCommand = new RelayCommand(ExecuteAdapterSelectionChangedCommand, CanExecuteAdapterSelectionChangedCommand);
            TorlalorHyperlinkCommand = new RelayCommand(ExecuteTorlalorHyperlinkCommand, CanExecuteTorlalorHyperlinkCommand);
            ApplyChangeAdapterCommand = new RelayCommand(ExecuteApplyChangeAdapterCommand, CanExecute_ApplyChangeAdapterCommand);
            DemoModeCheckboxCheckedCommand = new RelayCommand(Execute_DemoModeCheckboxCheckedCommand, CanExecute_DemoModeCheckboxCheckedCommand);

            // The handler removes itself from this event once it runs, because it ends by shutting
            // the application down.
            RegistrationAccess.DeactivatedCompleted += RegistrationAccess_DeactivatedCompleted;

            // The connection view model is optional. If none is registered, _connectionViewModel
            // stays null, and the work-order checkbox stays enabled unless later code changes it.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionViewModel))
            {
                ConnectionVM = connectionViewModel;
                // Keeps IsWOCheckboxEnable in step with whatever item gets connected or
                // disconnected later.
                connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
            }

            // Defaults to enabled. The full check runs only when an item is already connected at
            // construction time.
            isWOCheckboxEnable = true;
            if (_connectionViewModel?.ConnectedItem != null)
            {
                isWOCheckboxEnable = CanWorkOrderTogglebuttonEnabled();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD), LogLevel.Debug);
        }

        #endregion
        #region Private Methods
        /// <summary>
        /// This method is used to CanWorkOrderTogglebuttonEnabled
        /// </summary>
        private bool CanWorkOrderTogglebuttonEnabled()
        {
            // Starts as true and is only ever set to false. An exception thrown anywhere in the
            // try block therefore leaves the result as true.
            bool isTogglebuttonEnabled = true;
            string METHOD = "CanWorkOrderTogglebuttonEnabled";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD),
                                                                    LogLevel.Debug);
            try
            {
                // Type and Id are turned into strings so they can be compared against the literal
                // names and the ControllerViewModelFactory constants below.
                string _controllerSystemType = _connectionViewModel.ConnectedItem.System?.Controller?.SystemType.ToString();
                string _controllerSystemId = _connectionViewModel.ConnectedItem.System?.Controller?.SystemId.ToString();
                if (_connectionViewModel.ConnectedItem != null)
                {
                    // Nato communication disables the toggle outright, whatever the controller
                    // type is.
                    if (_connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Nato)
                    {
                        isTogglebuttonEnabled = false;
                    }
                    else if (!(!(_controllerSystemType == ControllerViewModelFactory.NORLEDOR)
                    && !(_controllerSystemType == "CANY2")
                    && !(_controllerSystemType == ControllerViewModelFactory.BP74E)
                    && !(_controllerSystemType == ControllerViewModelFactory.GALROTEC)
                    && !(_controllerSystemType == "ELFA3" && !_controllerSystemId.Equals("ELFA3_1"))
                    && !(_controllerSystemType == "BMS")
                    && !(_controllerSystemType == "ZENVAZA")
                    && !(_controllerSystemType == "CYLADOR")
                    && !(_controllerSystemType == "MSCM")
                    && !(_controllerSystemType == "VCCU")
                    && !(_controllerSystemType == ControllerViewModelFactory.CHARGE_CONTROL_UNIT_1)
                    && !(_controllerSystemType == "GTIS5" && !_controllerSystemId.StartsWith("GTIS5_ELFA3_V3_2"))
                    && !(_controllerSystemType == ControllerViewModelFactory.ACCESSORY_INVERTOR)
                    && !(_controllerSystemType == ControllerViewModelFactory.COOLANTHEATER)
                    && !(_controllerSystemType == ControllerViewModelFactory.CHARGE_CONTROL_UNIT_1)
                    &&
                    _connectionViewModel?.ConnectedItem?.CurrentRunLocation == RunLocation.InVehicle &&
                    !(_connectionViewModel?.ConnectedItem?.System?.Controller?.CommType == CommType.Nato)))
                    {
                        // This is reached unless every listed check passes. The toggle stays
                        // enabled only when the controller type is none of the listed types, the
                        // item runs InVehicle, and the comm type is not Nato. Two listed types
                        // have exceptions: ELFA3 with Id "ELFA3_1", and GTIS5 with an Id starting
                        // "GTIS5_ELFA3_V3_2", do not count as listed. Example: type "BMS" in
                        // vehicle gives false. An unlisted type running outside the vehicle also
                        // gives false.
                        isTogglebuttonEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            { MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exception occurred ", _className, METHOD, null, null, ex), LogLevel.Debug); }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                    LogLevel.Debug);
            // Read by the constructor and by ConnectionViewModel_ConnectedItemChanged, which store
            // the result in IsWOCheckboxEnable.
            return isTogglebuttonEnabled;
        }
        /// <summary>
        /// can Execute_DemoMode Checkbox Checked Command
        /// </summary>
        private bool CanExecute_DemoModeCheckboxCheckedCommand(object obj)
        {
            return true;
        }
        /// <summary>
        /// Execute_DemoMode Checkbox Checked Command.
        /// </summary>
        private void Execute_DemoModeCheckboxCheckedCommand(object obj)
        {
            string METHOD = "Execute_DemoModeCheckboxCheckedCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }
            try
            {
                // The command parameter is expected to be the checkbox's boolean state. Any
                // non-bool value is ignored without an error.
                if (obj != null && obj is bool)
                {
                    // Demo mode is not saved as a preference here. It is written straight to the
                    // concrete ConnectionViewModel. If ConnectionVM returns null, the assignment
                    // throws and control moves to the catch block.
                    bool isDemoChecked = ((bool)obj);
                    (ConnectionVM as ConnectionViewModel).IsSimulatorModeChecked = isDemoChecked;
                }
            }
            catch (Exception ex)
            {
                string warnMessage = string.Empty;
                // Error path shared by the settings handlers: load a localized message, build an
                // OK-only error dialog, record the error code through the activity logger, show
                // the dialog, then log the exception.
                warnMessage = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_WORKSPACE_SETTINGS"]);

                ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                // The settings error code identifies which operation failed, both in the dialog
                // and in the activity log entry.
                context.ErrorCode = (int)EvsaNia.Common.SettingsErrorCodes.Error_Setting_Simulator_Mode;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                IDialog dialog = dialogService.CreateDialog(context);
                dialog.ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, METHOD, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                    LogLevel.Debug);
        }
        /// <summary>
        /// Executes the connected item changed action.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="ConnectionStatusChangedEventArgs"/> instance containing the event data.</param>
        private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs eventArgs)
        {
            string METHOD = "ConnectionViewModel_ConnectedItemChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "sender", Value = sender, Type = "object" },
                                                       new Argument(){ Name = "eventArgs", Value = eventArgs, Type = "ConnectionStatusChangedEventArgs" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }
            // A connected item means the enable rules must be re-evaluated. No current item, for
            // example after a disconnect, puts the checkbox back to enabled.
            if (eventArgs != null && eventArgs.CurrentItem != null)
            {
                IsWOCheckboxEnable = CanWorkOrderTogglebuttonEnabled();
            }
            else
            {
                IsWOCheckboxEnable = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                    LogLevel.Debug);
        }

        /// <summary>
        /// Called when [is selected changed].
        /// </summary>
        /// <param name="currentIsSelectedValue">if set to <c>true</c> [current is selected value].</param>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string METHOD = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }

            try
            {
                // The base handling runs first; the one-time setup below runs only on the first
                // selection.
                base.OnIsSelectedChanged(currentIsSelectedValue);

                // The one-time setup runs only when the page is being selected and has not been
                // initialized yet. Both operands are plain bools, so the non-short-circuit & gives
                // the same result as &&.
                if (!_isInitialized & currentIsSelectedValue)
                {
                    //Updating adapterVM
                    AdapterVM = ApplicationContext.ServiceLocator.GetInstance<AdapterViewModel>(string.Empty);

                    //Updating ConnectionVM
                    if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionViewModel))
                    {
                        ConnectionVM = connectionViewModel;
                    }

                    //Setting language selection
                    SelectedLanguage = LanguageObservableCollection.Where(x => x.Id == EvsaNia.Common.GlobalData.SelectedLanguage).ToList().FirstOrDefault();

                    //Setting unit family selection
                    EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("UnitsSystem", out Preference selectedUnitPreference);
                    // A missing UnitsSystem preference falls back to "Metric". Otherwise the
                    // family whose Name equals the saved value is chosen. Because the setter saves
                    // Name again, selecting here rewrites the same preference.
                    SelectedUnitFamily = selectedUnitPreference == null
                        ? UnitFamilies.FirstOrDefault(x => x.Name == "Metric")
                        : UnitFamilies.FirstOrDefault(x => x.Name == selectedUnitPreference.Value);

                    //Intilaizing WorkOrder Mode
                    EvsaNia.Common.GlobalData.UserPreferences.Preferences.TryGetValue("WorkOrderMode", out Preference workOrderModePreference);
                    // bool.Parse accepts "True" or "False" in any letter case, the same form that
                    // bool.ToString writes in IsWorkOrderModeChecked. A missing or malformed
                    // preference throws into the catch block.
                    IsWorkOrderModeChecked = bool.Parse(workOrderModePreference.Value);

                    // Set only after every step above has succeeded. Any exception skips this
                    // line, so the whole initialization is retried on the next selection.
                    _isInitialized = true;
                }
            }
            catch (Exception ex)
            { MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, METHOD, null, null, ex), LogLevel.Error); }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                    LogLevel.Debug);
        }
        /// <summary>
        /// Executes when device is deactivated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegistrationAccess_DeactivatedCompleted(object sender, EventArgs e)
        {
            string METHOD = "RegistrationAccess_DeactivatedCompleted";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "sender", Value = sender, Type = "object" },
                                                       new Argument(){ Name = "e", Value = e, Type = "EventArgs" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }

            // Deactivation clears EULA acceptance and puts work-order mode back on, so the next
            // start begins from those values.
            EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("EULAcceptance", false.ToString());
            EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("WorkOrderMode", true.ToString());
            //Since application is being closed, unregister events
            RegistrationAccess.DeactivatedCompleted -= RegistrationAccess_DeactivatedCompleted;

            // The localized license-released text is a format string; the application's name is
            // inserted into it.
            string strMessage = string.Format(Application.Current.Resources["LICENSE_RELEASED"] as string, Application.Current.Resources["APPLICATION"] as string);
            var dialogContext = new ZenvivanDialogContextViewModel(strMessage, MessageType.Information, ResultSelectionOptions.OK, DialogResult.None);

            dialogContext.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
            // The message is shown only when a dialog service is registered. Shutdown below
            // happens either way.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
            {
                dialogService.CreateDialog(dialogContext).ShowDialog();
            }

            // Shutdown is passed to TryInvokeActiveDispatcher rather than called directly from
            // this event handler.
            TryInvokeActiveDispatcher(delegate
            {
                Application.Current.Shutdown();
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                        LogLevel.Debug);
        }
        /// <summary>
        /// Determines if the support hyperlink command can execute
        /// </summary>
        /// <returns></returns>
        private bool CanExecuteTorlalorHyperlinkCommand(object obj)
        {
            // Always allowed; the support link has no preconditions.
            return true;
        }
        /// <summary>
        /// Opens the support hyperlink.
        /// </summary>
        private void ExecuteTorlalorHyperlinkCommand(object obj)
        {
            // Hands the fixed support address to Process.Start, which opens it in the system's
            // default handler.
            Process.Start("https://www.vendor.example/support/digital-products-and-services-support");
        }
        /// <summary>
        /// This will be executed only if CanExecuteAdapterSelectionChangedCommand is true
        /// </summary>
        private bool CanExecuteAdapterSelectionChangedCommand(object obj)
        {
            return true;
        }
        /// <summary>
        /// Executes the adapter selection changed
        /// </summary>
        private void ExecuteAdapterSelectionChangedCommand(object obj)
        {
        }
        /// <summary>
        /// This will be executed only if CanExecuteLanguageSelectionChangedCommand is true
        /// </summary>
        private bool CanExecuteLanguageSelectionChangedCommand(object obj)
        {
            // Always allowed; ExecuteLanguageSelectionChangedCommand itself skips the work when no
            // language is selected.
            return true;
        }
        /// <summary>
        /// Executes the language selection changed
        /// </summary>
        private void ExecuteLanguageSelectionChangedCommand(object obj)
        {
            string METHOD = "ExecuteLanguageSelectionChangedCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                      LogLevel.Debug);
            }

            // Nothing happens when no language is selected, for example when the saved Id matched
            // no entry.
            if (SelectedLanguage != null)
            {
                // The global Id, the application resources and the saved LanguageSetting
                // preference are all updated, so the choice takes effect now and is restored on
                // the next start.
                EvsaNia.Common.GlobalData.SelectedLanguage = SelectedLanguage.Id;
                App.Instance.SwitchLanguage(SelectedLanguage.Id);
                EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("LanguageSetting", SelectedLanguage.Id);

                // Tab headers are reassigned from the resources after SwitchLanguage, so they pick
                // up strings from the newly loaded language. This order must be kept.
                MainWindowViewModel mainWindowViewModel = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>(string.Empty);
                if (mainWindowViewModel != null)
                {
                    // update visible tabs
                    foreach (var item in mainWindowViewModel.ApplicationContent.Items)
                    {
                        // Every tab item is cast to TabMenuItemViewModel, and a different item
                        // type would throw; this method has no catch. Tabs whose ViewModelType is
                        // not listed below keep their current header.
                        switch (((TabMenuItemViewModel)item).Content.ViewModelType)
                        {
                            case "SettingsViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-SETTINGS"]);
                                break;
                            case "AuditTrailViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-AUDITTRAIL"]);
                                break;
                            case "WorkOrdersViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-WORKORDERS"]);
                                break;
                            case "CalibrationViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-CALIBRATIONS"]);
                                break;
                            case "SpecialFeaturesViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-SPECIALFEATURES"]);
                                break;
                            case "TestsViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-TESTS"]);
                                break;
                            case "MonitoringViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-MONITORING"]);
                                break;
                            case "ParametersViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-FEATURESANDPARAMETERS"]);
                                break;
                            case "DiagnosticsViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-DIAGNOSTICS"]);
                                break;
                            case "FaultsViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-FAULTS"]);
                                break;
                            case "DataplateViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-DATAPLATE"]);
                                break;
                            case "ConnectionViewModel":
                                ((TabMenuItemViewModel)item).Header.Text = Convert.ToString(Application.Current.Resources["TAB-CONNECTION"]);
                                break;
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                        LogLevel.Debug);
        }
        /// <summary>
        /// Executes the Apply Change Adapter
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteApplyChangeAdapterCommand(object parameter)
        {
            string METHOD = "ExecuteApplyChangeAdapterCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                      LogLevel.Debug);
            }

            try
            {
                // The can-execute check is repeated here, so the command does nothing when no
                // adapter is selected or the selection already is the preferred one.
                if (CanExecute_ApplyChangeAdapterCommand(null))
                {
                    // Copying the selection into PreferredVCI makes
                    // CanExecute_ApplyChangeAdapterCommand false until another adapter is chosen.
                    AdapterVM.PreferredVCI = AdapterVM.SelectedVCI;
                    if (AdapterVM.SelectedVCI != null)
                    {
                        // The adapter is saved by its VCIDetails description, not by the VCI
                        // object itself.
                        EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("SelectedAdapter", AdapterVM.PreferredVCI.VCIDetails.Description);
                    }
                }
            }
            catch (Exception ex)
            {
                string warnMessage = string.Empty;
                warnMessage = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_DEFAULT_ADAPTER_SETTINGS"]);

                ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                context.ErrorCode = (int)EvsaNia.Common.SettingsErrorCodes.Error_Updating_Default_Adapter_Settings;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                IDialog dialog = dialogService.CreateDialog(context);
                dialog.ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, METHOD, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                        LogLevel.Debug);
        }
        /// <summary>
        /// Determines if checkbox to change adapter should be Enabled.
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_ApplyChangeAdapterCommand(object commandParameter)
        {
            // True only when an adapter view model exists, an adapter is selected, and that
            // adapter is not already the preferred one. Example: selected A and preferred B gives
            // true; after applying, both are A and the result is false.
            return (AdapterVM != null && AdapterVM.SelectedVCI != null && (AdapterVM.SelectedVCI != AdapterVM.PreferredVCI));
        }
        private bool CanExecute_SCMPasswordsCommand(object commandParameter)
        {
            bool enableMenu = false;
            try
            {
                // The menu is considered only when a connected item's system offers the "MLS"
                // feature as an IMLSService.
                if ((_connectionViewModel != null) && _connectionViewModel.ConnectedItem != null && (_connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("MLS") is CyveVo.Services.IMLSService))
                {
                    // Even then it needs a live connection, an InVehicle run location and a comm
                    // type other than Nato. Example: connected InVehicle over Nato gives false.
                    enableMenu = (_connectionViewModel.ConnectedItem.IsConnected && RunLocation.InVehicle == _connectionViewModel.ConnectedItem.CurrentRunLocation && !(_connectionViewModel.ConnectedItem.System.Controller.CommType == CommType.Nato));
                }
            }
            catch (Exception)
            {
                // Any exception while checking, such as a missing System or Controller, disables
                // the menu instead of propagating.
                enableMenu = false;
            }
            return enableMenu;
        }
        /// <summary>
        /// Determines if the security window can be closed.
        /// </summary>
        /// <param name="commandParameter">The parameter.</param>
        private bool CanExecuteSecurityCloseWindowCommand(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// Executes the window close command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteSecurityCloseWindowCommand(object parameter)
        {
            string METHOD = "ExecuteSecurityCloseWindowCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }

            // The command parameter is expected to be the window itself. Anything that is not a
            // Window is ignored and nothing is closed.
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                        LogLevel.Debug);
        }
        /// <summary>
        /// Determines if window should be Enabled
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_ContactUsCommand(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// Determines if window should be closed
        /// </summary>
        /// <param name="commandParameter"></param>
        /// <returns></returns>
        private bool CanExecute_CloseWindowCommand(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// Executes the contact us command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteContactUsCommand(object parameter)
        {
            string METHOD = "ExecuteContactUsCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }


            try
            {
                
                // The contact dialog starts with an empty message and only a localized title.
                ContactUsDialogViewmodel contactDialogVM = new ContactUsDialogViewmodel("", MessageType.None, DialogResult.None);
                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                contactDialogVM.DialogTitle = Application.Current.Resources["Contact_Support"].ToString();
                dialogService.CreateDialog(contactDialogVM).ShowDialog();
                

                // The exit log line sits inside the try block, so it is written only when the
                // dialog opened without error.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),LogLevel.Debug);

            }
            catch (Exception ex)
            {
                string warnMessage = string.Empty;
                // The contact failure path uses a common event error code, not a settings one.
                warnMessage = Application.Current.Resources["CONTACT_US_UNKNOWN_ERROR"].ToString();

                ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                context.ErrorCode = (int)EvsaNia.Common.CommonEventErrorCodes.UnknownErrorContactUs;
                ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                ZenvivanDialogService dialogService = new ZenvivanDialogService();
                IDialog dialog = dialogService.CreateDialog(context);
                dialog.ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, $"Exception occurred ", _className, METHOD, null, null, ex), LogLevel.Error);
            }
        }
        /// <summary>
        /// Executes the window close command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void ExecuteCloseWindowCommand(object parameter)
        {
            string METHOD = "ExecuteCloseWindowCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Entered ", _className, METHOD, args),
                                                                        LogLevel.Debug);
            }

            // The same close behaviour as the security command: only a Window parameter is closed.
            Window window = parameter as Window;

            if (window != null)
            {
                window.Close();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, $"Exiting ", _className, METHOD),
                                                                        LogLevel.Debug);
        }

        #endregion
        #region Private Fields
        private SidePanelViewModel sidePanelViewModel { get; set; }
        /// <summary>
        /// Backing field for ConnectionVM. CanWorkOrderTogglebuttonEnabled,
        /// CanExecute_SCMPasswordsCommand and IsDisconnected read it directly.
        /// </summary>
        private IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// Guards the one-time setup in OnIsSelectedChanged and becomes true only after that setup
        /// has fully succeeded.
        /// </summary>
        private bool _isInitialized;
        private ObservableCollection<Language> languageObservableCollection = new ObservableCollection<Language>();
        private SCMMLSDialog scmMlsDialogWindow;
        private bool isWorkOrderModeChecked;
        private Language selectedLanguage;
        private string selectedUnit;
        private AdapterViewModel adapterVM;
        private ObservableCollection<string> unitObservableCollection;
        /// <summary>
        /// Backing field for IsWOCheckboxEnable. The constructor sets it directly, before any
        /// binding exists, so no change notification is raised there.
        /// </summary>
        private bool isWOCheckboxEnable;
        private UnitFamilyViewModel _unitFamilyViewModel;
        #endregion
        #region Public Properties

        /// <summary>
        /// Filled once in the constructor. The private setter means the list object itself is never
        /// replaced from outside.
        /// </summary>
        public ObservableCollection<UnitFamilyViewModel> UnitFamilies { get; private set; } = new ObservableCollection<UnitFamilyViewModel>();
        /// <summary>
        /// Set from the service locator on the first selection. Until then it is null, and the
        /// adapter command cannot execute.
        /// </summary>
        public AdapterViewModel AdapterVM
        {
            get { return adapterVM; }
            set
            {
                SetPropertyValue(ref adapterVM, value, true);
            }
        }
        public IConnectionViewModel ConnectionVM
        {
            // Returns the stored view model only if it is the concrete ConnectionViewModel type;
            // any other IConnectionViewModel implementation reads back as null.
            get { return _connectionViewModel as ConnectionViewModel; }
            set
            {
                SetPropertyValue(ref _connectionViewModel, value, true);
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is work order mode checked.
        /// </summary>
        public bool IsWorkOrderModeChecked
        {
            get { return isWorkOrderModeChecked; }
            set
            {
                // Acts only on an actual change, so re-assigning the same value neither saves nor
                // notifies.
                if (isWorkOrderModeChecked != value)
                {
                    try
                    {
                        SetPropertyValue(ref isWorkOrderModeChecked, value, true);
                        // Saves the new state as "True" or "False", the form that bool.Parse reads
                        // back in OnIsSelectedChanged. If this step fails, the field keeps the new
                        // value; the catch only reports the error.
                        EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("WorkOrderMode", value.ToString());
                    }
                    catch
                    {
                        string warnMessage = string.Empty;
                        warnMessage = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_WORKSPACE_SETTINGS"]);

                        ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                        context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                        context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                        context.ErrorCode = (int)EvsaNia.Common.SettingsErrorCodes.Error_Seting_WorkOrder_Mode;
                        ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                        ZenvivanDialogService dialogService = new ZenvivanDialogService();
                        IDialog dialog = dialogService.CreateDialog(context);
                        dialog.ShowDialog();
                    }

                }


            }
        }

        /// <summary>
        /// Enable state of the work-order checkbox. It comes from CanWorkOrderTogglebuttonEnabled,
        /// or is set to true when there is no connected item.
        /// </summary>
        public bool IsWOCheckboxEnable
        {
            get
            {
                return isWOCheckboxEnable;
            }
            set
            {
                // SetPropertyValue stores the new value and raises the change notification.
                SetPropertyValue(ref isWOCheckboxEnable, value, true);
            }
        }

        public Language SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                try
                {
                    SetPropertyValue(ref selectedLanguage, value, true);
                    // Every assignment, including the one made on first selection, forwards the
                    // language code to DiagnosticAPIs. Switching the application's resources is
                    // left to ExecuteLanguageSelectionChangedCommand.
                    DiagnosticAPIs.Instance.SetLanguageCode(value.Code);
                }
                catch
                {
                    string warnMessage = string.Empty;
                    warnMessage = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_LANGUAGE"]);

                    ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                    context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();

                    context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                    context.ErrorCode = (int)EvsaNia.Common.SettingsErrorCodes.Error_Changing_Language;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    IDialog dialog = dialogService.CreateDialog(context);
                    dialog.ShowDialog();
                }

            }
        }
        public UnitFamilyViewModel SelectedUnitFamily
        {
            get { return _unitFamilyViewModel; }
            set
            {
                try
                {
                    SetPropertyValue(ref _unitFamilyViewModel, value, true);
                    // The family's unit group goes to DiagnosticAPIs, and its Name is saved under
                    // UnitsSystem. Example: choosing UK saves "UK", which OnIsSelectedChanged
                    // later matches back to the UK entry.
                    DiagnosticAPIs.Instance.SetUnitGroup(value.Family);
                    EvsaNia.Common.GlobalData.UserPreferences.AddOrUpdatePreference("UnitsSystem", value.Name);
                }
                catch
                {
                    string warnMessage = string.Empty;
                    warnMessage = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_UNIT"]);

                    ZenvivanDialogContextViewModel context = new ZenvivanDialogContextViewModel(warnMessage, MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                    context.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    context.OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());

                    context.ErrorCode = (int)EvsaNia.Common.SettingsErrorCodes.Error_Changing_Unit;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty).Log("Settings", warnMessage, $"{context.ErrorCode}");

                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    IDialog dialog = dialogService.CreateDialog(context);
                    dialog.ShowDialog();
                }
            }
        }
        public ObservableCollection<Language> LanguageObservableCollection
        {
            get { return languageObservableCollection; }
            set
            {
                SetPropertyValue(ref languageObservableCollection, value, true);
            }
        }
        public bool IsDisconnected
        {
            get
            {
                // False when no connection view model is held, so a missing connection does not
                // count as disconnected.
                return _connectionViewModel != null && !_connectionViewModel.IsConnected;
            }
        }
        /// <summary>
        /// All eight commands are assigned in the constructor; the first three cannot be reassigned
        /// afterwards.
        /// </summary>
        public ICommand CloseWindowCommand { get; }
        public ICommand ContactUsCommand { get; }
        public ICommand SecurityCloseWindowCommand { get; }
        public ICommand ApplyChangeAdapterCommand { get; set; }
        public ICommand LanguageSelectionChangedCommand { get; set; }
        public ICommand AdapterSelectionChangedCommand { get; set; }
        public ICommand TorlalorHyperlinkCommand { get; set; }
        public ICommand DemoModeCheckboxCheckedCommand { get; set; }
        #endregion
    }
}
