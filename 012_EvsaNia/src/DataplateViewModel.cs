/*
 * Creates the dataplate dashboard view model lazily on the first tab selection, then forwards
 * every later selection change, true or false, to that dashboard's IsSelected. Nothing in this
 * class clears _isInitialized, so one dashboard instance is kept for the object's lifetime.
 */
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
    /// Dataplate view model.
    /// </summary>
    public class DataplateViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Used to identify whether or not dataplate is initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to hold DataplateDashboardViewModel.
        /// </summary>
        private DataplateDashboardViewModel dataplateDashboardViewModel;


        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "DataplateViewModel";
        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Property to access DataplateDashboardViewModel
        /// </summary>
        public DataplateDashboardViewModel DataplateDashboardViewModel
        {
            get 
            { 
                return dataplateDashboardViewModel; 
            }
            set 
            {
                SetPropertyValue(ref dataplateDashboardViewModel, value);
            }
        }
        #endregion public Properties

        #region public Methods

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

                // Example: a select creates the dashboard, and the check below sets its IsSelected
                // to true in the same call; a deselect sets it to false; a second select reuses
                // the same instance and sets it to true.
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        DataplateDashboardViewModel = new DataplateDashboardViewModel();
                        _isInitialized = true;
                    }
                }


                // Before the first selection the dashboard is still null, so a deselection
                // arriving then is not forwarded and no instance is created for it.
                if (DataplateDashboardViewModel != null)
                {
                    DataplateDashboardViewModel.IsSelected = currentIsSelectedValue;
                }
            }
            catch (Exception ex)
            {
                // A failure in creation or in the IsSelected assignment is logged without
                // rethrowing. If the constructor threw, _isInitialized stays false and the next
                // selection tries again.
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        #endregion public Methods
    }
}
