/*
 * Holds the VCI channel that a controller connection will use and writes it, along with per-family
 * extra arguments, into a Controller. At construction it looks up the shared AdapterViewModel from
 * the service locator. If one is found, it subscribes to that model's changes and picks the
 * selected VCI's default channel, and it picks again each time SelectedVCI changes.
 * SetConnectionConfiguration copies SelectedChannel onto the controller and empties
 * AdditionalArgs. It then calls the virtual OnSetConnectionConfiguration hook, so subclasses add
 * their keys to a fresh map.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using System;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    public class ControllerConnectionConfigurator : CollectionItemViewModel, IControllerConnectionConfigurator
    {
        private AdapterViewModel _adapterViewModel;

        public AdapterViewModel AdapterVM
        {
            get => _adapterViewModel;
            private set => SetPropertyValue(ref _adapterViewModel, value);
        }

        private string _className = "ControllerConnectionConfigurator";

        #region Constructor
        public ControllerConnectionConfigurator(string targetName)
        {
            ViewModelType = "ControllerConnectionConfigurator";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, ViewModelType, new List<Argument>() { { new Argument() { Name = "targetName", Value = targetName, Type = "string" } } }));

            this.TargetName = targetName;

            // When no AdapterViewModel is registered, AdapterVM stays null, no handler is attached
            // and SelectedChannel starts out null.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out AdapterViewModel adapterViewModel))
            {
                AdapterVM = adapterViewModel;

                // The handler is attached before the first selection, so the channel follows every
                // later VCI change on the adapter.
                AdapterVM.PropertyChanged += AdapterVM_PropertyChanged;
                SelectDefaultVCIChannel(adapterViewModel);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, ViewModelType));
        }
        #endregion Constructor

        #region Events
        private void AdapterVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a SelectedVCI change resets the channel; other adapter properties are ignored.
            if (nameof(AdapterVM.SelectedVCI) == e.PropertyName)
            {
                SelectDefaultVCIChannel(AdapterVM);
            }
        }
        #endregion Events

        #region Methods
        private void SelectDefaultVCIChannel(AdapterViewModel adapterViewModel)
        {
            string methodName = "SelectDefaultVCIChannel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName));

            IVCIChannel vciChannel = null;
            // If no VCI is selected, the channel becomes null, which clears any earlier choice.
            if (adapterViewModel.SelectedVCI != null)
            {
                vciChannel = adapterViewModel.SelectedVCI.DefaultChannel;
            }
            // This overwrites any channel set through the public setter, so a manual choice lasts
            // only until the next VCI change.
            SelectedChannel = vciChannel;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, methodName));
        }
        #endregion Methods

        #region Properties and Attributes
        private IVCIChannel _vciChanel;

        public IVCIChannel SelectedChannel
        {
            get { return _vciChanel; }
            set { SetPropertyValue(ref _vciChanel, value); }
        }

        public string Id => "ControllerConnectionConfigurator";

        public string TargetName { get; private set; }
        #endregion Properties and Attributes

        /// <summary>
        /// The base hook is empty. It runs after VCIChannel is set and AdditionalArgs is emptied,
        /// so overrides always start from an empty map.
        /// </summary>
        protected virtual void OnSetConnectionConfiguration(Controller controller)
        {

        }

        #region Public Methods
        public void SetConnectionConfiguration(Controller controller)
        {
            string methodName = "SetConnectionConfiguration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName, new List<Argument>() { { new Argument() { Name = "controller", Value = controller, Type = nameof(Controller) } } }));

            // A null controller is only logged; nothing is written.
            if (controller is not null)
            {
                controller.VCIChannel = SelectedChannel;

                // STEP X - Ensure AdditionalArgs object has been created and cleared out before we populate it.
                if (controller.AdditionalArgs == null)
                {
                    controller.AdditionalArgs = new Dictionary<string, string>();
                }
                // Clearing removes keys from earlier calls, so the map holds only what this call's
                // hook adds.
                controller.AdditionalArgs.Clear();

                // STEP X - Ask deriving classes to set additional channel arguments
                OnSetConnectionConfiguration(controller);

            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, methodName));
        }
        #endregion Public Methods
    }
}
