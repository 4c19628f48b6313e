/*
 * Creates a help tab view model on the first selection of the help tab and marks it selected on
 * every selection after that. The constructor keeps a dialog service taken from the locator, or a
 * newly created ZenvivanDialogService when the locator has none.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;

namespace EvsaNia
{
    /// <summary>
    /// Help view model.
    /// </summary>
    public class HelpViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Used to identify whether or not help is initialized.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to hold the dialog service.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Used to hold HelpTabDashboardViewModel.
        /// </summary>
        private HelpTabViewModel _helpTabdViewModel;

        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "SettingsViewModel";

        #endregion Private Fields
        /// <summary>
        /// Property to access HelpTabDashboardViewModel
        /// </summary>
        public HelpTabViewModel HelpTabDashboardViewModel
        {
            get { return _helpTabdViewModel; }
            set
            {
                SetPropertyValue(ref _helpTabdViewModel, value);
            }
        }

        #region public Methods
        /// <summary>
        /// Initializes a new instance of HelpViewModel class
        /// </summary>
        public HelpViewModel()
        {
            string functionName = "HelpViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName), LogLevel.File_Function_Only);
            // The locator's instance is preferred; a new ZenvivanDialogService is made only when
            // TryGetInstance reports none.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }

        #region protected Methods
        /// <summary> 
        /// Set help specific, mandatory functionality when the help tab is selected.
        /// </summary>
        /// <param name="currentIsSelectedValue">Indicates if the help tab is activated.</param>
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

                // Only selections are handled. A deselection is not forwarded, so after the first
                // selection the child's IsSelected stays true unless other code changes it.
                if (currentIsSelectedValue)
                {
                    // Nothing in this class clears the flag, so a single HelpTabViewModel is built
                    // and reused for the object's lifetime.
                    if (!_isInitialized)
                    {
                        // If the constructor throws, the flag stays false and the catch below logs
                        // the exception, so the next selection tries creation again.
                        HelpTabDashboardViewModel = new HelpTabViewModel() ;
                        _isInitialized = true;
                    }
                    
                    // Example: the first selection creates the child and sets its IsSelected to
                    // true in the same call; later selections skip creation and set true again on
                    // the same instance.
                    if (HelpTabDashboardViewModel != null)
                    {
                        HelpTabDashboardViewModel.IsSelected = currentIsSelectedValue;
                    }
                }
            }

            catch (Exception ex)
            {
                // Exceptions are logged without rethrowing, so the override returns normally and
                // the Exiting line is still written.
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        #endregion protected Methods

       
        #endregion Protected Methods
    }
}
