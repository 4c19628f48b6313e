/*
 * An alert notification that adds a header title and a numeric error code to the message, alert
 * type, close command and auto-close timeout that the base class receives. The constructor writes
 * an "Entered" log line with its arguments when verbose logging is enabled. It then writes the
 * "Exiting" line and assigns both values through setters that call SetPropertyValue.
 */
using Applications.Core;
using Common;
using Common.Models;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class DataplateErrorNotificationViewModel : AlertNotificationViewModel
    {
        #region Private_Members
        private string _className = "DataplateErrorNotificationViewModel";
        private string? _header;
        private int _errorCode;
        #endregion Private_Members
        #region Constructor
        public DataplateErrorNotificationViewModel(string message, int errorCode, string infoTitle, NotificationAlertType alertType, ICommand closeCommand, int autoCloseTimeoutMilliseconds) : base(message, alertType, closeCommand, autoCloseTimeoutMilliseconds)
        {
            string methodName = nameof(DataplateErrorNotificationViewModel);

            // The argument list is built only when verbose logging is enabled, so the boxing and
            // allocation are avoided at other log levels.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
            {
                var methodArguments = new List<Argument>
                {
                    new Argument() { Name = nameof(message), Value = message, Type = "string" },
                    new Argument() { Name = nameof(errorCode), Value = errorCode, Type = "int" },
                    new Argument() { Name = nameof(infoTitle), Value = infoTitle, Type = "string" },
                    new Argument() { Name = nameof(alertType), Value = alertType, Type = "enum" },
                    new Argument() { Name = nameof(autoCloseTimeoutMilliseconds), Value = autoCloseTimeoutMilliseconds, Type = "int" }                    
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Entered ", _className, methodName, methodArguments));
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, $"Exiting ", _className, methodName));

            // These values are set after the base constructor has run, through the property
            // setters rather than the backing fields.
            this.ErrorCode = errorCode;
            this.Header = infoTitle;

            
        }
        #endregion Constructor
        #region Properties

        /// <summary>
        /// The backing field is nullable and holds null until the constructor assigns infoTitle.
        /// </summary>
        public string Header
        {
            get { return _header; }
            set
            {
                SetPropertyValue(ref _header, value, true);
            }
        }

        public int ErrorCode
        {
            get { return _errorCode; }
            set
            {
                SetPropertyValue(ref _errorCode, value, true);
            }
        }

        #endregion Properties

    }
}
