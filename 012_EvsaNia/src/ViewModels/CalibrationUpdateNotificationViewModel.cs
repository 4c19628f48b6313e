/*
 * Builds an alert notification that also carries an optional command for going to calibration; the
 * base notification handles the message, alert type, close command and auto-close timeout. The
 * constructor logs its entry with arguments, stores the command, then logs its exit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Applications.Core.ViewModels;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class CalibrationUpdateNotificationViewModel : Applications.Core.AlertNotificationViewModel
    {
        public ICommand NavigateToCalibrationCommand { get; private set; }
        /// <summary>
        /// Held as a field so every log line from this class names it the same way.
        /// </summary>
        private string _className = "CalibrationUpdateNotificationViewModel";

        public CalibrationUpdateNotificationViewModel(
            string message,
            Applications.Core.NotificationAlertType alertType,
            ICommand closeCommand,
            int autoCloseTimeoutMilliseconds,
            ICommand navigateToCalibrationCommand = null) : base(message, alertType, closeCommand, autoCloseTimeoutMilliseconds)
        {
            var methodName = "CalibrationUpdateNotificationViewModel";
            // The entry message and its argument list are built only when INFO messages can be
            // logged; the two commands are not included.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                var argList = new List<Argument>{
                    new Argument{Name = nameof(message), Value = message, Type = "string"},
                    new Argument{Name = nameof(alertType), Value = alertType, Type = "enum"},
                    new Argument{Name = nameof(autoCloseTimeoutMilliseconds), Value = autoCloseTimeoutMilliseconds, Type = "int"}};
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Entered ", this._className, methodName, argList), Applications.Core.LogLevel.INFO);
            }

            // Stored as given, so it stays null when the caller omits it; this is the only place
            // the property is set.
            this.NavigateToCalibrationCommand = navigateToCalibrationCommand;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Exiting ", this._className, methodName), Applications.Core.LogLevel.INFO);
        }
    }
}
