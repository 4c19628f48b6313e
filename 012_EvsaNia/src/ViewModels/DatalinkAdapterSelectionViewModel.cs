/*
 * Dialog context in which the user picks an adapter. The selection command stores a candidate in
 * this dialog's own SelectedVCI, and the OK button stays disabled until a candidate exists. On OK
 * the candidate is copied to the shared AdapterViewModel's PreferredVCI, which also activates it.
 * The adapter's description is then saved as the "SelectedAdapter" user preference before the base
 * OK handling runs. The shared view model comes from the service locator in the constructor, so
 * the dialog works on whatever instance the locator returns. Cancel is always allowed.
 */
using EvsaNia.Common;
using Applications.Core;
using CommServices.Services.VCIs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static Common.Models.Conversions;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class DatalinkAdapterSelectionViewModel : ZenvivanDialogContextViewModel
    {
        #region Fields
        private AdapterViewModel adapterVM;

        #endregion
        #region Properties


        public AdapterViewModel AdapterVM
        {
            get => this.adapterVM;
            set => SetPropertyValue(ref this.adapterVM, value);
        }
        /// <summary>
        /// The candidate chosen in this dialog, kept apart from AdapterVM.SelectedVCI so that no
        /// adapter is activated until OK is pressed.
        /// </summary>
        private IVehicleCommunicationInterface _selectedVci;
        public IVehicleCommunicationInterface SelectedVCI
        {
            get { return _selectedVci; }
            set { SetPropertyValue(ref _selectedVci, value); }
        }

        public ICommand SelectVCICommand { get; private set; }

        #endregion

        /// <summary>
        /// Parameters that are not an IVehicleCommunicationInterface, null included, are ignored,
        /// and the previous candidate stays selected.
        /// </summary>
        private void Execute_SelectVCICommand(object commandParameter)
        {
            string _MethodName = "Execute_SelectVCICommand";

            // The argument list is built only when debug logging is enabled, so it costs nothing
            // otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" },
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Entered ", _className, _MethodName, arguments), LogLevel.Debug);
            }
            if (commandParameter is IVehicleCommunicationInterface vci)
            {
                SelectedVCI = vci;
            }
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Exiting ", _className, _MethodName), LogLevel.Debug);
        }


        #region Contructors
        /// <summary>
        /// Field initializers run before the constructor body, so _className is already set when
        /// the constructor writes its first log line.
        /// </summary>
        private string _className = "DatalinkAdapterSelectionViewModel";
        public DatalinkAdapterSelectionViewModel(string message, MessageType messageType = MessageType.Message,
            ResultSelectionOptions options = ResultSelectionOptions.OKCancelButtons,
            DialogResult defaultResult = DialogResult.None)
            : base(message, messageType, options, defaultResult)
        {
            AdapterVM = ApplicationContext.ServiceLocator.GetInstance<AdapterViewModel>(string.Empty);

            ViewModelType = "DatalinkAdapterSelectionViewModel";
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Entered ", _className, ViewModelType), LogLevel.Debug);
            SelectVCICommand = new RelayCommand((o) => Execute_SelectVCICommand(o));
            try
            {
                // If reading the resource throws, the exception is logged and construction still
                // finishes. A resource that is not a string arrives as null through the as cast.
                OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["SELECT"] as string);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, ViewModelType,null,null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType), LogLevel.Debug);
        }
        #endregion

        /// <summary>
        /// Keeps OK disabled until a candidate has been picked through SelectVCICommand.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return (SelectedVCI != null);
        }

        protected override void OnExecute_OKCommand(object commandParameter)
        {
            string _MethodName = "OnExecute_OKCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>
                    {
                        new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" },
                    };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Entered ", _className, _MethodName, arguments), LogLevel.Debug);
            }
            // Assigning PreferredVCI also sets AdapterVM.SelectedVCI, which activates the adapter
            // or shows the adapter error dialog.
            AdapterVM.PreferredVCI = SelectedVCI;
            // After the assignment above, both AdapterVM properties hold the same object, because
            // SelectedVCI's setter stores its value before anything can throw. This check
            // therefore only skips saving the preference when the candidate is null.
            if (AdapterVM.SelectedVCI != null)
            {
                Common.GlobalData.UserPreferences.AddOrUpdatePreference("SelectedAdapter", AdapterVM.PreferredVCI.VCIDetails.Description);
            }

            // The base OK handling runs last, after the activation and the saved preference.
            base.OnExecute_OKCommand(commandParameter);
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Exiting ", _className, _MethodName), LogLevel.Debug);
        }

        protected override bool OnCanExecute_CancelCommand(object commandParameter)
        {
            return true; // Set to false to prevent user from cancelling the dialog when no device is selected
        }
    }
}
