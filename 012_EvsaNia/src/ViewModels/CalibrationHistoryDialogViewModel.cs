/*
 * Builds the view model for a calibration history dialog that holds its history sources as tabs.
 * One constructor makes a local tab and an online tab, and the other makes only the online tab. In
 * both cases the first tab added starts out active. CheckOnlineCalibrationHistoryAvailable reads
 * the online tab's availability flag only while that tab is active. The cancel command closes
 * whichever Window the view passes as the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Applications.Core;
using Applications.Core.ViewModels;
using EltaNia.Services;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Container whose Items are the history tabs; ActiveItem is the tab currently shown.
    /// </summary>
    class CalibrationHistoryDialogViewModel : ContainerViewModel<CalibrationHistoryTabViewModel>
    {
        /// <summary>
        /// Class label written into each log message of this class.
        /// </summary>
        private string _className = "CalibrationHistoryDialogViewModel";

        /// <summary>
        /// Starts as the resource text for the dialog title; the `as` cast leaves it null if that
        /// resource is not a string.
        /// </summary>
        private string _dialogTitle = Application.Current.Resources["LABEL_DIAG_TITLE_HISTORY"] as string;
        public string DialogTitle
        {
            get { return _dialogTitle; }
            set { SetPropertyValue(ref _dialogTitle, value); }
        }

        /// <summary>
        /// Get-only, so it is assigned once in each constructor and never replaced afterwards.
        /// </summary>
        public ICommand CancelHistoryCommand { get; }

        /// <summary>
        /// Create a Calibration History Dialog view model for Local (DB4/HPL) and Online history
        /// </summary>
        /// <param name="calibrationPartNumberDetails"></param>
        /// <param name="scmCode"></param>
        /// <param name="zenvivanSpeedEcuCalibrationService"></param>
        public CalibrationHistoryDialogViewModel(CalibrationPartNumberDetails calibrationPartNumberDetails,
            string scmCode, ZenvivanSpeedEcuCalibrationService zenvivanSpeedEcuCalibrationService)
        {
            const string methodName = "CalibrationHistoryDialogViewModel";
            // Entry logging and its argument list are built only when verbose logging is enabled;
            // the exit message below is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Entered ", _className, methodName,
                        new List<Argument>
                        {
                            new Argument
                            {
                                Name = "zenvivanSpeedEcuCalibrationService",
                                Value = zenvivanSpeedEcuCalibrationService,
                                Type = "zenvivanSpeedEcuCalibrationService"
                            },
                            new Argument
                            {
                                Name = "calibrationPartNumberDetails",
                                Value = calibrationPartNumberDetails,
                                Type = "calibrationPartNumberDetails"
                            },
                            new Argument
                            {
                                Name = "scmCode",
                                Value = scmCode,
                                Type = "string"
                            }
                        }));
            }

            // Asks the online service for a custom service by a fixed GUID. The `as` cast yields
            // null when the returned service does not implement
            // ISpeedECUCalibrationLocalDBService, and that null is passed straight to the local
            // tab.
            var localDbService = zenvivanSpeedEcuCalibrationService
                .GetEcuCustomCalibrationService(new Guid("{485D7859-D283-4FA8-A11A-220B68B19CC9}"))
                as ISpeedECUCalibrationLocalDBService;

            // The local tab is added first, so it sits at index 0 and the online tab at index 1.
            Items.Add(new LocalCalibrationHistoryViewModel(localDbService, calibrationPartNumberDetails, scmCode));
            Items.Add(new OnlineCalibrationHistoryViewModel(zenvivanSpeedEcuCalibrationService, scmCode));

            // The local tab is shown first, so CheckOnlineCalibrationHistoryAvailable returns
            // false until the online tab becomes active.
            ActiveItem = Items[0];

            // define our command(s)
            CancelHistoryCommand = new RelayCommand(ExecuteCancelHistoryCommand);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Create a Calibration History Dialog view model for Online history only
        /// </summary>
        /// <param name="scmCode"></param>
        /// <param name="zenvivanSpeedEcuCalibrationService"></param>
        public CalibrationHistoryDialogViewModel(string scmCode, ZenvivanSpeedEcuCalibrationService zenvivanSpeedEcuCalibrationService)
        {
            const string methodName = "CalibrationHistoryDialogViewModel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Entered ", _className, methodName,
                        new List<Argument>
                        {
                            new Argument
                            {
                                Name = "zenvivanSpeedEcuCalibrationService",
                                Value = zenvivanSpeedEcuCalibrationService,
                                Type = "zenvivanSpeedEcuCalibrationService"
                            },
                            new Argument
                            {
                                Name = "scmCode",
                                Value = scmCode,
                                Type = "string"
                            }
                        }));
            }

            var localDbService = zenvivanSpeedEcuCalibrationService
                .GetEcuCustomCalibrationService(new Guid("{485D7859-D283-4FA8-A11A-220B68B19CC9}"));

            // The online tab is the only item here, so Items[0] below is the online tab.
            Items.Add(new OnlineCalibrationHistoryViewModel(zenvivanSpeedEcuCalibrationService, scmCode));

            // Because the online tab is active from the start, the availability check reflects
            // online data immediately with this constructor.
            ActiveItem = Items[0];

            // define our command(s)
            CancelHistoryCommand = new RelayCommand(ExecuteCancelHistoryCommand);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName));
        }

        /// <summary>
        /// Check if the active online history tab has any data
        /// </summary>
        public bool CheckOnlineCalibrationHistoryAvailable()
        {
            const string methodName = "CheckOnlineCalibrationHistoryAvailable";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Entered ", _className, methodName));
            }

            // Stays false whenever the active tab is not the online one.
            bool result = false;
            // For example, with the local-and-online constructor and the local tab still active,
            // this test fails and the method returns false even if online history exists.
            if (ActiveItem is OnlineCalibrationHistoryViewModel ocHistDialogVm)
            {
                result = ocHistDialogVm.IsOnlineCalibrationHistoryAvailable;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName, null,
                    new ReturnValue
                    {
                        Value = result,
                        Type = "bool"
                    }));

            return result;
        }

        #region Command Methods

        /// <summary>
        /// Closes the dialog window passed as the command parameter
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteCancelHistoryCommand(object obj)
        {
            const string methodName = "ExecuteCancelHistoryCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_VERBOSE))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Entered ", _className, methodName));
            }

            // The view must pass the dialog's Window as the command parameter; null or any other
            // object leaves the dialog open, and only the log lines run.
            if (obj is Window window)
            {
                window.Close();
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.L6_VERBOSE, "Exiting ", _className, methodName));
        }
        #endregion
    }
}
