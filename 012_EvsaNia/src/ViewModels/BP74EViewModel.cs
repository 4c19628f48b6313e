using System.Windows;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using Applications.Core;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The BP74EViewModel class provides the container view model for the collection of BP74E Network view models. This 
    /// class is derived from the ContainerViewModel.
    /// </summary>
    public class BP74EViewModel : ContainerViewModel<IBP74ENetworkViewModel>, ISystemViewModel
    {
        private IVehicleSystem _vehicleSystem;

        /// <summary>
        /// Gets the currently loaded vehicle system.
        /// </summary>
        public IVehicleSystem CurrentSystem
        {
            get { return _vehicleSystem; }
            private set { SetPropertyValue(ref _vehicleSystem, value); }
        }

        /// <summary>
        /// Gets the controller connection configurator for the system
        /// </summary>
        public IControllerConnectionConfigurator ConnectionConfigurator { get; private set; }

        /// <summary>
        /// Gets whether the VehicleSystemManager is running identification
        /// </summary>
        public bool IsRunning { get; private set; }

        private string _className = "BP74EViewModel";

        /// <summary>
        /// Initializes a new instance of the BP74EViewModel class.
        /// </summary>
        public BP74EViewModel()
        {
            ViewModelType = "BP74EViewModel";
            // Defaults used when the resource lookup throws. If a key is just missing, the "as
            // string" cast gives null instead.
            string engineStr = "DL3";
            string endOfTractorStr = "DL5";
            string esPanelStr = "DL6";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
            try
            {
                engineStr = Application.Current.Resources["DL3NETWORKNAME"] as string;

                endOfTractorStr = Application.Current.Resources["DL5NETWORKNAME"] as string;

                esPanelStr = Application.Current.Resources["DL6NETWORKNAME"] as string;
            }
            catch (System.Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, ViewModelType, null, null, ex), LogLevel.ERROR);
            }
            // Create engine network view model
            Items.Add(new BP74ENetworkViewModel(BP74ENetwork.DL3, engineStr, displayOrder: 0));

            // Create end of tractor network view model
            Items.Add(new BP74ENetworkViewModel(BP74ENetwork.DL5, endOfTractorStr, displayOrder: 1));

            // Create ES panel network view model
            Items.Add(new BP74ENetworkViewModel(BP74ENetwork.DL6, esPanelStr, displayOrder: 2));

            // Set the current active view model
            ActiveItem = Items[0];

            // Build connection configurator
            ConnectionConfigurator = new BP74EControllerConnectionConfigurator("BP74E", this);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.MINIMAL);
        }

        /// <summary>
        /// Runs startup and load operations for the view model.
        /// </summary>
        /// <param name="vehicleSystem">Active vehicle system to use for setup.</param>
        public void Startup(IVehicleSystem vehicleSystem)
        {
            string methodName = "Startup";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, null, null, null), LogLevel.MINIMAL);
            CurrentSystem = vehicleSystem;

            // Only the active network is loaded. The other networks keep empty tab lists until
            // something loads them.
            BP74ENetworkViewModel viewModel = ActiveItem as BP74ENetworkViewModel;
            if (viewModel != null)
                viewModel.Load(vehicleSystem);

            IsRunning = true;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);

        }

        /// <summary>
        /// Runs shutdown operations for the view model.
        /// </summary>
        public void Shutdown()
        {
            string methodName = "Shutdown";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, null, null, null), LogLevel.MINIMAL);
            CurrentSystem = null;
            IsRunning = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);

        }
    }
}
