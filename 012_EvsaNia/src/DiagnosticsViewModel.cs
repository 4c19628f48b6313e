/*
 * Shows a progress dialog on every selection of the diagnostics tab while a background task
 * records that the tab has been initialized. The selection override hands off to InitializeAsync,
 * which creates the dialog through the IDialogService resolved in the constructor, starts the
 * task, shows the dialog and awaits the task. When the task finishes, it sets the dialog context's
 * Result to OK.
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
    /// Diagnostics view model.
    /// </summary>
    public class DiagnosticsViewModel : SystemFeatureViewModel
    {
        #region Private Fields
        /// <summary>
        /// Used to identify whether or not diagnostics is initialized
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Used to hold className
        /// </summary>
        private string _className = "DiagnosticsViewModel";
        /// <summary>
        /// Used to hold the dialog service.
        /// </summary>
        private IDialogService _dialogService;
        #endregion Private Fields

        #region public Methods
        /// <summary>
        /// Initializes a new instance of diagnostics class
        /// </summary>
        public DiagnosticsViewModel()
        {
            string functionName = "DiagnosticsViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Entered ", _className, functionName), LogLevel.File_Function_Only);

            // No fallback service is created here, so _dialogService keeps its default null value
            // when the locator has no IDialogService.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
            {
                _dialogService = dialogService;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }

        #region protected Methods
        /// <summary> 
        /// Set DashBoard specific, mandatory functionality when the Diagnostics tab is selected.
        /// </summary>
        /// <param name="currentIsSelectedValue">Indicates if the Diagnostics tab is activated.</param>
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

                // Deselection does nothing in this class; only a selection starts InitializeAsync.
                if (currentIsSelectedValue)
                {
                    // InitializeAsync is async void and is not awaited. It runs synchronously up
                    // to its first await, so dialog creation and ShowDialog happen inside this
                    // call and are covered by the catch below. Anything thrown after that await
                    // does not return here.
                    InitializeAsync(currentIsSelectedValue);
                }
            }

            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.User_Functionality_Only);
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }
        /// <summary>
        /// Its only caller passes true, so currentIsSelectedValue is always true inside this
        /// method.
        /// </summary>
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
            ZenvivanDialogContextViewModel contxt = new ZenvivanDialogContextViewModel(Application.Current.Resources["READSCMDATA"].ToString(), MessageType.Custom, ResultSelectionOptions.None, DialogResult.None)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true

            };
            contxt.DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString();
            IDialog dlg = _dialogService.CreateDialog(contxt);

            // The task is started before ShowDialog is called, so its work runs while the dialog
            // is being shown rather than after it.
            Task<bool> setDiagnosticsStateMachineTask = Task.Factory.StartNew(() =>
            {
                // After the first selection the flag is already true and nothing in this class
                // clears it. On later selections the task only sets the dialog result, and the
                // dialog is still shown every time.
                if (!_isInitialized)
                {
                    if (currentIsSelectedValue)
                    {
                        _isInitialized = true;
                    }
                }
                //
                // sets the result when the initialization completes to allow the dialog to close
                contxt.Result = DialogResult.OK;
                return true;
            });

            //
            // shows the progress dialog while initializing
            dlg.ShowDialog();
            // The bool result is not read; awaiting only delays the Exiting log line until the
            // task has finished.
            await setDiagnosticsStateMachineTask;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.File_Function_Only, "Exiting ", _className, functionName), LogLevel.File_Function_Only);
        }



        #endregion protected Methods
        #endregion Public Methods
    }
}
