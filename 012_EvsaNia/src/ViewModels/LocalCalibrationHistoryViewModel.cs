/*
 * A calibration history tab that reads history from a local database service the first time the
 * tab is selected. OnIsSelectedChanged calls LoadAsync once. LoadAsync first clears Data to an
 * empty table, then queries the service on a thread-pool thread using the part number details and
 * the scm code. It converts the result with the inherited BuildDataTable and assigns it to Data.
 * The loaded flag is set only after a load succeeds, so a failed load is tried again on the next
 * selection.
 */
using EltaNia.Services;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;

namespace EvsaNia.ViewModels;

public class LocalCalibrationHistoryViewModel : CalibrationHistoryTabViewModel
{
    #region Fields

    private readonly EltaNia.Services.ISpeedECUCalibrationLocalDBService _speedECUCalibrationLocalDBService;
    private readonly CalibrationPartNumberDetails _calibrationPartNumberDetails;
    private bool _isInitialized = false;
    private string _className = "LocalCalibrationHistoryViewModel";
    #endregion

    #region Constructor(s)
    public LocalCalibrationHistoryViewModel(EltaNia.Services.ISpeedECUCalibrationLocalDBService speedECUCalibrationLocalDBService, CalibrationPartNumberDetails calibrationPartNumberDetails, string scmCode) : base(scmCode)
    {
        string methodName = "OnlineCalibrationHistoryViewModel";

        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
        {
            var methodArguments3 = new List<Argument>
            {
                new Argument() {Name = "speedECUCalibrationLocalDBService", Value = speedECUCalibrationLocalDBService, Type = nameof(speedECUCalibrationLocalDBService)},
                new Argument() {Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = nameof(calibrationPartNumberDetails)},
                new Argument() {Name = "scmCode", Value = scmCode, Type = "string"},
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName, methodArguments3));
        }

        // With "as string", a missing or non-string resource gives a null Header instead of
        // throwing.
        Header = Application.Current.Resources["LOCAL_HEADER"] as string;
        this._speedECUCalibrationLocalDBService = speedECUCalibrationLocalDBService;
        this._calibrationPartNumberDetails = calibrationPartNumberDetails;

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
    }
    #endregion

    #region Methods

    /// <summary>
    /// Because this method is async void, its exceptions cannot reach the caller, so the load below
    /// is wrapped in try/catch.
    /// </summary>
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

        // Deselecting the tab, or selecting it after a successful load, skips the load entirely.
        if (currentIsSelectedValue && !_isInitialized)
        {
            try
            {
                await LoadAsync();
                // This is reached only when LoadAsync completes without throwing. If it throws,
                // the flag stays false and the next selection retries.
                _isInitialized = true;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exception: {ex.Message}", _className, methodName));
            }
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
    }

    public override Task LoadAsync()
    {
        string methodName = nameof(LoadAsync);
        if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName));
        }
        // Data is replaced before the background work starts, so the view shows an empty table
        // while the query runs.
        Data = new DataTable();

        return Task.Run(() =>
        {
            // The query and the table build run on the thread pool, off the calling thread.
            var details = _speedECUCalibrationLocalDBService.GetCalibrationHistoryLocal(_calibrationPartNumberDetails, _scmCode);
            Data = BuildDataTable(details);
            // The "Exiting" line is written inside the task, so it marks the end of the query
            // rather than the moment LoadAsync returns.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));
        });
    }
    #endregion
}
