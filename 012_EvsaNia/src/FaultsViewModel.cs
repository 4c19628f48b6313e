/*
 * Manages the faults dashboard view model, creating it inside a background task behind a progress
 * dialog when the tab is selected. The constructor resolves the dialog service and the connection
 * view model and subscribes to ConnectionChanged. That handler clears _isInitialized whenever the
 * status is not Connected, so the next selection builds a new dashboard. Selection goes through
 * InitializeAsync, while deselection is forwarded straight to the existing dashboard without a
 * dialog.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia
{
    /// <summary>
    /// Faults view model.
    /// </summary>
    public class FaultsViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Used to identify whether or not faults is initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to Hold ConnectionViewModel
        /// </summary>
        private readonly IConnectionViewModel _connectionViewModel;

        /// <summary>
        /// Used to hold FaultsDashBoardViewModel.
        /// </summary>
        private FaultsDashBoardViewModel _faultsViewModelInstance;

        /// <summary>
        /// Used to hold the dialog service.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "FaultsViewModel";
        #endregion Private Fields

        #region public Properties

        /// <summary>
        /// Property to access FaultsViewModelInstance
        /// </summary>
        public FaultsDashBoardViewModel FaultsViewModelInstance
        {
            get { return _faultsViewModelInstance; }
            set
            {
                SetPropertyValue(ref _faultsViewModelInstance, value);
            }
        }

        #endregion public Properties

        /// <summary>
        /// Initializes a new instance of FaultsViewModel class
        /// </summary>
        public FaultsViewModel()
        {
            string functionName = "FaultsViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName), LogLevel.File_Function_Only);
            // If the locator has no IDialogService, the readonly field stays null; it is assigned
            // only in this constructor.
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }

            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectViewModel))
            {
                _connectionViewModel = connectViewModel;
                // Without a connection view model in the locator, no handler is attached and
                // _isInitialized is never cleared after the first selection.
                _connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectionChanged;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }

        /// <summary> 
        /// Set DashBoard specific, mandatory functionality when the Faults tab is selected.
        /// </summary>
        /// <param name="currentIsSelectedValue">Indicates if the Faults tab is activated.</param>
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
                // InitializeAsync is async void and not awaited. It runs synchronously up to its
                // await, so dialog creation and display fall under the catch below, but a failure
                // raised at the await does not come back here.
                if (currentIsSelectedValue)
                {
                    InitializeAsync(currentIsSelectedValue);
                }
                else if (_faultsViewModelInstance != null)
                {
                    // Deselection skips the dialog and only updates an existing dashboard; before
                    // the first selection the field is null and nothing happens.
                    _faultsViewModelInstance.IsSelected = currentIsSelectedValue;
                }
            }

            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        private async void InitializeAsync(bool currentIsSelectedValue)
        {
            string functionName = "InitializeAsync";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.File_Function_Only))
            {
                List<Argument> arguments = new List<Argument>
                {
                     new Argument {Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName, arguments), LogLevel.File_Function_Only);
            }

            //
            // creates the dialog
            ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(Application.Current.Resources ["READSCMDATA"].ToString(), MessageType.Custom,  ResultSelectionOptions.None, DialogResult.None)
            {
                DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            IDialog dlg = _dialogService.CreateDialog(contxt);

            // The task starts before the dialog is shown and does both the dashboard creation and
            // the IsSelected update itself.
            Task<bool> setFaultsStateMachineTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Example: a select creates dashboard A; a disconnect clears the flag; the
                    // next select creates dashboard B and assigns it through the property,
                    // replacing A.
                    if (!_isInitialized)
                    {
                        if (currentIsSelectedValue)
                        {
                            FaultsViewModelInstance = new FaultsDashBoardViewModel();
                            _isInitialized = true;
                        }
                    }

                    // This runs on every selection, so a dashboard that already exists is marked
                    // selected again even when no new one was created.
                    if (_faultsViewModelInstance != null)
                    {
                        _faultsViewModelInstance.IsSelected = currentIsSelectedValue;
                    }
                }
                finally
                {
                    // The finally block sets the result to OK even when creation or the IsSelected
                    // assignment throws. The exception then stays in the task and is rethrown at
                    // the await below, and the Exiting log line is skipped.
                    contxt.Result = DialogResult.OK;
                }

                return true;
            });

            //
            // shows the progress dialog while initializing
            dlg.ShowDialog();
            await setFaultsStateMachineTask;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }

        /// <summary>
        /// Only the status is checked: any status other than Connected clears the flag, and a
        /// Connected notification leaves it as it is.
        /// </summary>
        private void ConnectionViewModel_ConnectionChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            if (e.CurrentStatus != ViewModels.ConnectionStatus.Connected)
                _isInitialized = false;
        }
    }
}
