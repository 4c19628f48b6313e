using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Windows;

namespace EvsaNia
{
    /// <summary>
    /// Audit trail view model.
    /// </summary>
    public class AuditTrailViewModel : SystemFeatureViewModel
    {
        #region Private Fields

        /// <summary>
        /// Used to identify whether or not audit trail is initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to hold AuditTrailDashboardViewModel.
        /// </summary>
        private AuditTrailDashboardViewModel auditTrailDashboardViewModel;


        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "AuditTrailViewModel";
        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Property to access AuditTrailDashboardViewModel
        /// </summary>
        public AuditTrailDashboardViewModel AuditTrailDashboardViewModel
        {
            get 
            { 
                return auditTrailDashboardViewModel; 
            }
            set 
            {
                SetPropertyValue(ref auditTrailDashboardViewModel, value);
            }
        }
        #endregion public Properties

        #region public Methods

        /// <summary>
        /// Builds the dashboard on first selection only and, on every selection, asks an existing
        /// dashboard to refresh before the busy indicator is closed.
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
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName, arguments, null), LogLevel.File_Function_Only);
            }

            try
            {
                base.OnIsSelectedChanged(currentIsSelectedValue);

                if (currentIsSelectedValue)
                {
                    // The indicator is shown on every selection, so the close call below must
                    // always be reached; an exception in between is followed by the close call in
                    // the catch block.
                    ShowDelayIndicator(Application.Current.Resources["SYSTEM_MSG"].ToString(), Application.Current.Resources["READAUDITDATA"].ToString());
                    if (AuditTrailDashboardViewModel != null)
                    {
                        // On the first selection the dashboard is still null, so it is created
                        // below and not refreshed here.
                        AuditTrailDashboardViewModel.RefreshOnTabChanged();
                    }
                }
                // Initialization happens once for the life of this object; nothing in this class
                // resets the flag.
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        AuditTrailDashboardViewModel = new AuditTrailDashboardViewModel();
                        _isInitialized = true;
                    }
                }
                // Also reached on deselection, when no indicator was shown.
                CloseDelayIndicator();
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
                CloseDelayIndicator();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        #endregion public Methods
    }
}
