/*
 * A calibration history tab that fetches history from an online calibration service the first time
 * it is selected, showing a progress dialog during the fetch. LoadAsync creates the dialog from a
 * progress context and starts the fetch on the thread pool. The fetch fills Data, sets
 * IsOnlineCalibrationHistoryAvailable, and finally sets the context's Result to OK. Only after the
 * task has been started does LoadAsync call ShowDialog. It then awaits the task, so the "Exiting"
 * line comes after both the dialog call and the fetch are done.
 */
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia.ViewModels;

public class OnlineCalibrationHistoryViewModel : CalibrationHistoryTabViewModel
{
    #region Fields

    private readonly EltaNia.Services.ZenvivanSpeedEcuCalibrationService _zenvivanSpeedEcuCalibrationService;
    private Applications.Core.IDialogService _dialogService;
    private bool _isInitialized = false;
    private bool _isOnlineCalibrationHistoryAvailable;
    private string _className = "OnlineCalibrationHistoryViewModel";
    #endregion

    #region Constructor(s)
    public OnlineCalibrationHistoryViewModel(EltaNia.Services.ZenvivanSpeedEcuCalibrationService zenvivanSpeedEcuCalibrationService, string scmCode) : base(scmCode)
    {
        string methodName = "OnlineCalibrationHistoryViewModel";

        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
        {
            var methodArguments3 = new List<Argument>
            {
                new Argument() {Name = "zenvivanSpeedEcuCalibrationService", Value = zenvivanSpeedEcuCalibrationService, Type = nameof(zenvivanSpeedEcuCalibrationService)},
                new Argument() {Name = "scmCode", Value = scmCode, Type = "string"},
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName, methodArguments3));
        }

        Header = Application.Current.Resources["ONLINE_HEADER"] as string;
        this._zenvivanSpeedEcuCalibrationService = zenvivanSpeedEcuCalibrationService;

        // A dialog service registered with the service locator is used when there is one;
        // otherwise a local ZenvivanDialogService is created, so _dialogService is never null.
        if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance(out Applications.Core.IDialogService? dialogService))
        {
            this._dialogService = dialogService;
        }
        else
        {
            this._dialogService = new ZenvivanDialogService();
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
    }
    /// <summary>
    /// This is true only when the fetch returned at least one table row. It is false when the
    /// result is null, has no rows, or the fetch threw.
    /// </summary>
    public bool IsOnlineCalibrationHistoryAvailable
    {
        get { return _isOnlineCalibrationHistoryAvailable; }
        set
        {
            SetPropertyValue(ref _isOnlineCalibrationHistoryAvailable, value, true);
        }
    }
    #endregion

    #region Methods

    protected override async void OnIsSelectedChanged(bool currentIsSelectedValue)
    {
        string methodName = nameof(OnIsSelectedChanged);
        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
        {
            var methodArguments = new List<Argument>
                {
                    new Argument() { Name = nameof(currentIsSelectedValue), Value = currentIsSelectedValue, Type = "bool" },
                };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName, methodArguments));
        }

        // Unlike the local tab, there is no try/catch here. The fetch's own exceptions are caught
        // inside LoadAsync, and _isInitialized is set once it has finished.
        if (currentIsSelectedValue && !_isInitialized)
        {
            await LoadAsync();
            _isInitialized = true;
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
    }

    public override async Task LoadAsync()
    {
        string methodName = nameof(LoadAsync);
        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName));
        }

        // Clearing Data first means a previous result is not shown while the new fetch runs.
        Data = new DataTable();
        // The context shows the "WAIT_FETCHING_HISTORY" text as an informational message with a
        // cancel option and OK as its initial result.
        var context = new ProgressDialogContextViewModel(Application.Current.Resources["WAIT_FETCHING_HISTORY"].ToString(), Applications.Core.MessageType.Informational, Applications.Core.ResultSelectionOptions.ShowCancel, Applications.Core.DialogResult.OK);
        // No progress count is reported during the fetch, so the bar is indeterminate.
        context.IsIndeterminate = true;
        context.Title = Application.Current.Resources["SYSTEM_MSG"].ToString();
        Applications.Core.IDialog dialog = _dialogService.CreateDialog(context);

        Task<bool> task = Task.Run<bool>(async () =>
        {
            try
            {
                // The request context carries the scm code, the online source, the server choice
                // and an empty final string argument.
                ZenvivanCalibrationDetailsContext calibrationDetailsContext = new ZenvivanCalibrationDetailsContext(_scmCode, CalibrationSource.FromOnline, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, "");
                // The result type is nullable, and the lines below handle a null result.
                CalibrationHistoryDataOM? details = await _zenvivanSpeedEcuCalibrationService.GetCalibrationHistory(EvsaNiaRegistrableAssembly.Instance.Token, calibrationDetailsContext);
                Data = BuildDataTable(details);
                // The lifted comparison yields false when details or TableRows is null, because
                // null > 0 is false. With 3 rows it yields true.
                IsOnlineCalibrationHistoryAvailable = details?.TableRows?.Count > 0;
                await Task.Delay(100);
            }
            catch (Exception exc)
            {
                // The flag is cleared on failure so the view does not keep a true value from an
                // earlier state.
                IsOnlineCalibrationHistoryAvailable = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"LoadAsync: {exc}", _className, methodName, exception: exc));
                await Task.Delay(100);
            }
            finally
            {
                // The finally block sets the context's Result to OK on both success and failure.
                context.Result = Applications.Core.DialogResult.OK;
            }

            // The task's value is always true, and nothing here reads it beyond the await.
            return true;
        });
        // The dialog is shown only after the task has started. If the fetch has already finished,
        // the context's Result is already OK by the time ShowDialog is called.
        dialog.ShowDialog();
        // Exceptions are caught inside the task, so this await completes normally once the fetch
        // and its finally block have run.
        await task;

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
    }
    #endregion
}
