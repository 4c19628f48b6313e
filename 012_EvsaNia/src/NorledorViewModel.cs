using EvsaNia.ViewModels;
using Applications.Core;
using BaseServices;
using BaseServices.Services.Connection;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvsaNia
{
    /// <summary>
    /// Norledor view model.
    /// </summary>
    public class NorledorViewModel : SystemFeatureViewModel, ISystemViewModel
    {
        #region Private Fields

        /// <summary>
        /// Used to identify whether or not norledor is initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to hold norledorDashBoardViewModel.
        /// </summary>
        private NorledorDashBoardViewModel norledorDashBoardViewModel;

        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "NorledorViewModel";

        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Property to access norledorViewModel
        /// </summary>
        public NorledorDashBoardViewModel NorledorDashBoardViewModel
        {
            get
            {
                return norledorDashBoardViewModel;
            }
            private set
            {
                SetPropertyValue(ref norledorDashBoardViewModel, value);
            }
        }

        #endregion public Properties

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of NorledorViewModel class
        /// </summary>
        public NorledorViewModel()
        {
            // The configurator exists from construction, independent of Startup and Shutdown.
            ConnectionConfigurator = new NorledorControllerConnectionConfigurator("NORLEDOR");
        }

        /// <summary>
        /// Gets the currently running Norledor system
        /// </summary>
        public IVehicleSystem CurrentSystem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a configurator for the system used to alter CommPort connection to a controller.
        /// </summary>
        public IControllerConnectionConfigurator ConnectionConfigurator
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets whether or not the Norledor system has been started.
        /// </summary>
        public bool IsRunning
        {
            get;
            private set;
        }

        /// <summary>
        /// Stops and cleans up the specified Norledor system.
        /// </summary>
        public void Shutdown()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, "Shutdown"), LogLevel.File_Function_Only);
            CurrentSystem = null;
            _isInitialized = false;

            IsRunning = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, "Shutdown"), LogLevel.File_Function_Only);
        }
    

        /// <summary>
        /// Starts up the Norledor system using the specified vehicle system.
        /// </summary>
        /// <param name="vehicleSystem">An instance of an IVehicleSystem which exposes a vehicle comm port and application context.</param>
        public void Startup(IVehicleSystem vehicleSystem)
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, "Startup"), LogLevel.File_Function_Only);
            CurrentSystem = vehicleSystem;
            IsRunning = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, "Startup"), LogLevel.File_Function_Only);
        }
        #endregion public Methods

        #region protected Methods

         /// <summary>
         /// Creates a new dashboard on the first selection after construction or after Shutdown;
         /// deselection changes nothing.
         /// </summary>
         protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.File_Function_Only))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument {Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName, arguments), LogLevel.File_Function_Only);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);
                if(!_isInitialized)
                {
                    if(currentIsSelectedValue)
                    {
                        NorledorDashBoardViewModel = new NorledorDashBoardViewModel();
                        _isInitialized = true;
                    }
                }  
                
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);

        }
        #endregion protected Methods
    }
}
