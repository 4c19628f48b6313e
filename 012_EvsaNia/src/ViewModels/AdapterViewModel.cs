/*
 * Holds the list of communication adapters and the adapter the connection service should use.
 * Setting SelectedVCI stores the value, makes it the active adapter through the connection
 * service, and logs the choice. If any of those steps throws, the exception is caught and turned
 * into a logged error code and a modal error dialog. PreferredVCI stores its own value and then
 * passes it through SelectedVCI, so assigning a preference also activates it. The constructor only
 * creates VCIList empty.
 */
using VelriVex;
using Applications.Core;
using CommServices.Services.VCIs;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using EvsaNia.Common;

namespace EvsaNia.ViewModels
{
    public class AdapterViewModel : SystemFeatureViewModel
    {
        #region Fields
        private IVehicleCommunicationInterface _selectedVCI;
        private IVehicleCommunicationInterface _preferredVci;
        #endregion

        #region Properties

        public ObservableCollection<IVehicleCommunicationInterface> VCIList { get; private set; }

        public IVehicleCommunicationInterface SelectedVCI
        {
            get { return _selectedVCI; }
            set
            {
                try
                {
                    // The field is stored before activation, so if SetActiveVCI or the logging
                    // below throws, SelectedVCI still returns the new value even though the error
                    // dialog is shown.
                    SetPropertyValue(ref _selectedVCI, value);
                    DiagnosticAPIs.Instance.ConnectionService.SetActiveVCI(value);
                    // A null value passes SetActiveVCI first and then throws on value.VCIDetails,
                    // which sends it into the catch block and its error dialog.
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty)
                        .Log<string>("Connection", "Adapter Selected: " + value.VCIDetails.Description, null);
                }
                catch
                {
                    string message = Convert.ToString(Application.Current.Resources["ERROR_CHANGING_ADAPTER_SETTINGS"]);
                    var dialogContext = new ZenvivanDialogContextViewModel(message, MessageType.Error,
                        ResultSelectionOptions.OKButton, DialogResult.OK);
                    dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"].ToString();
                    dialogContext.OverrideButtonDisplayText(DialogResult.OK,
                        Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
                    // The enum is cast to int so the same number is shown in the dialog and
                    // written to the log as text below.
                    dialogContext.ErrorCode = (int)SettingsErrorCodes.Error_Updating_Adapter_Settings;
                    ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>(string.Empty)
                        .Log<string>("Connection", message, string.Format("{0}", dialogContext.ErrorCode));
                    new ZenvivanDialogService().CreateDialog(dialogContext).ShowDialog();
                }
            }
        }

        public IVehicleCommunicationInterface PreferredVCI
        {
            get { return _preferredVci; }
            set
            {
                SetPropertyValue(ref _preferredVci, value);
                // Order matters: the preference is stored first, so it keeps the new value even
                // when activation through SelectedVCI fails.
                SelectedVCI = value;
            }
        }

        #endregion

        #region Constructors
        public AdapterViewModel()
        {
            VCIList = new ObservableCollection<IVehicleCommunicationInterface>();
        }
        #endregion
    }
}
