/*
 * Lets the user pick an output folder and run a log-collection batch script through
 * ToolDiagnosticLogService, which produces a timestamped zip in that folder. The folder starts at
 * the desktop or at a saved preference, and Browse stores each new choice back under the same
 * preference key. CollectLogs first asks for permission, then starts a background task and shows a
 * modal progress dialog. The task reports its outcome through IsCollectLogsSuccessful and
 * LogsGeneratedPath, and it always sets the progress context's Result to Ok in its finally block.
 * Failures show one of two error dialogs, each of which also writes an activity-log entry with its
 * error code.
 */
using EvsaNia.Common;
using EvsaNia.ViewModels;
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class ToolDiagnosticLogViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// The folder the zip is written to; the constructor sets it and the Browse command
        /// replaces it.
        /// </summary>
        private string? _selectedOutputPath;        
        /// <summary>
        /// Reset to false at the start of each collection run, so a success from an earlier run
        /// does not carry over.
        /// </summary>
        private bool _isCollectLogsSuccessful;
        private string? _fileName;
        private string? _logsGeneratedPath;
        /// <summary>
        /// One service instance per view model, reused by every collection run.
        /// </summary>
        private readonly ToolDiagnosticLogService _service = new();
        private string _className = "ToolDiagnosticLogViewModel";
        public ICommand? BrowseCommand { get; set; }
        public ICommand? CollectLogsCommand { get; set; }
        public ICommand? CopyToClipboardCommand { get; private set; }
        /// <summary>
        /// Gets or sets the path of the generated log file.
        /// </summary>
        public string? LogsGeneratedPath
        {
            get => _logsGeneratedPath;
            set => SetPropertyValue(ref _logsGeneratedPath, value);
        }
        /// <summary>
        /// Gets or sets a value indicating whether the log collection was successful.
        /// </summary>
        public bool IsCollectLogsSuccessful
        {
            get => _isCollectLogsSuccessful;
            set => SetPropertyValue(ref _isCollectLogsSuccessful, value);
        }

        public string? SelectedOutputPath
        {
            get => _selectedOutputPath;
            set => SetPropertyValue(ref _selectedOutputPath, value);
        }

        public ToolDiagnosticLogViewModel() 
        {
            string MethodName = "ToolDiagnosticLogViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName));

            // The desktop default is set first, so it remains when the preference is missing or
            // holds an empty value.
            SelectedOutputPath=Environment.GetFolderPath(Environment.SpecialFolder.Desktop);            
            // This key must match the one Execute_Browse writes, or the saved folder is not
            // restored.
            if (GlobalData.UserPreferences.Preferences.TryGetValue("LogCollectorPreferedPath", out var setting))
            {
                SelectedOutputPath = string.IsNullOrEmpty(setting.Value) ? SelectedOutputPath : setting.Value;
            }
            this.BrowseCommand = new RelayCommand(Execute_Browse);
            this.CopyToClipboardCommand = new RelayCommand(Execute_CopyToClipboardCommand);
            this.CollectLogsCommand = new RelayCommand(Execute_CollectLogs);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
        private void Execute_CopyToClipboardCommand(object parameter)
        {
            string MethodName = "Execute_CopyToClipboardCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName, Args));
            }
            // Only a string parameter is copied; null or any other type leaves the clipboard
            // unchanged.
            var logFilePath = parameter as string;
            if (logFilePath != null)
            {
                Clipboard.SetText(logFilePath);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }

        private void Execute_Browse(object parameter)
        {
            string MethodName = "Execute_Browse";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName, Args));
            }
            try
            {
                // The Windows Forms folder dialog is disposed at the end of the try block by the
                // using declaration.
                using var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog opens at the current output folder.
                folderBrowserDialog.SelectedPath = SelectedOutputPath;
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedOutputPath = folderBrowserDialog.SelectedPath;
                    // A blank selection updates the property but is not saved as a preference;
                    // cancelling changes neither the path nor the preference.
                    if(!string.IsNullOrWhiteSpace(SelectedOutputPath))
                        GlobalData.UserPreferences.AddOrUpdatePreference("LogCollectorPreferedPath", SelectedOutputPath);
                }
                // This exit line is written only when no exception occurs; the catch block writes
                // an error entry instead.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred Browse Failed", _className, MethodName, null, null, ex));
            }
        }
        private void Execute_CollectLogs(object parameter)
        {
            string functionName = "Execute_CollectLogs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Creation))
            {
                List<Argument> Args = new List<Argument>();
                Args.Add(new Argument { Name = "parameter", Value = parameter, Type = "object" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, functionName, Args));
            }
            // Show "Permission required" dialog with Proceed/Cancel
            var permissionContext = new ZenvivanDialogContextViewModel(
                Application.Current.Resources["PERMISSION_DIALOG_DESCRIPTION"].ToString()!,
                MessageType.Information,
                ResultSelectionOptions.OkCancelOption,
                DialogResult.Ok)
            {
                DialogTitle = Application.Current.Resources["PERMISSION_DIALOG_TITLE"].ToString()
            };
            // Relabels the OK button as the proceed action; the result it returns is still
            // DialogResult.Ok.
            permissionContext.OverrideButtonDisplayText(DialogResult.Ok, Application.Current.Resources["PROCEED_BTN_TEXT"].ToString()!);
            var dialogService = new ZenvivanDialogService();
            var permissionDialog = dialogService.CreateDialog(permissionContext);
            var result = permissionDialog.ShowDialog();

            // Cancel or any other result ends the command here, before any collection starts and
            // without the exit log line.
            if (result != DialogResult.Ok)
                return;

            // Show progress dialog and run collection in background
            var progressContext = new ZenvivanDialogContextViewModel(
                Application.Current.Resources["COLLECTING_LOGS_PROGRESS_DESCRIPTION"].ToString()!,
                MessageType.None,
                ResultSelectionOptions.None,
                DialogResult.None)
            {
                DialogTitle = Application.Current.Resources["SYSTEM_MSG"].ToString(),
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            var progressDialog = dialogService.CreateDialog(progressContext);

            // Run collection logic in background
            _ = Task.Run(async () =>
            {
                IsCollectLogsSuccessful = false;
                try
                {
                    // The name is built from local time as year, month and day, then an
                    // underscore, then hours, minutes and seconds, so runs in different seconds
                    // get different names.
                    _fileName = string.Format("ADT_LOG_{0:yyyyMMdd_HHmmss}.zip", DateTime.Now);

                    // The script executable is expected to be in the application directory
                    var scriptRelativeExecutablePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ADT_Collector.bat");

                    // The service gets the base name without the extension, for example
                    // ADT_LOG_<stamp> for ADT_LOG_<stamp>.zip. On success the view model assumes
                    // the result is the full name, with .zip, inside SelectedOutputPath.
                    if (await _service.CollectLogsAsync(scriptRelativeExecutablePath, SelectedOutputPath!, Path.GetFileNameWithoutExtension(_fileName)))
                    {
                        IsCollectLogsSuccessful = true;
                        // Set only on success; a failed run keeps whatever path an earlier run
                        // produced.
                        LogsGeneratedPath = Path.Combine(SelectedOutputPath!, _fileName);
                    }
                    else
                    {
                        // Log collection was not successful, handle accordingly
                        ShowGenericExceptionErrorDialog();
                        IsCollectLogsSuccessful = false;
                    }
                }
                catch (IOException ioEx)
                {
                    // Check specifically for "Not enough disk space"
                    // HResult -2147024784 is ERROR_DISK_FULL (0x80070070)
                    if (ioEx.HResult == unchecked((int)0x80070070))
                    {
                        ShowDiskSpaceErrorDialog();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred Not enough disk space", _className, functionName, null, null, ioEx));
                    }
                    else
                    {
                        ShowGenericExceptionErrorDialog();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred  Generic IOException", _className, functionName, null, null, ioEx));
                    }
                }
                catch (Exception ex)
                {
                    // Any error other than an IOException gets the generic dialog and its own log
                    // message.
                    ShowGenericExceptionErrorDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred Unexpected error during log collection", _className, functionName, null, null, ex));
                }
                finally
                {
                    // Runs after success and after every handled error, so the progress context
                    // always ends with a result.
                    progressContext.Result = DialogResult.Ok;
                }
            });

            // Modal: the UI thread waits here until the progress dialog closes.
            progressDialog.ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, functionName));
        }
        /// <summary>
        /// Builds an error dialog with the disk-full error code and the resource message, records
        /// both in the activity log, and then shows the dialog modally; it is called from the
        /// collection task.
        /// </summary>
        private void ShowDiskSpaceErrorDialog()
        {
            string MethodName = "ShowDiskSpaceErrorDialog";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName));

            string? warningMessageDisplay = Application.Current.Resources["DISKSPACE_ERROR_MESSAGE"].ToString();
            ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(warningMessageDisplay!, MessageType.Error, ResultSelectionOptions.OkOption, DialogResult.Ok);
            dialogContext.ErrorCode = (int)ToolDiagnosticLogErrorCodes.DISK_FULL;
            dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"]!.ToString();
            // The error code is logged as its numeric text, so the log entry carries the same code
            // as the dialog.
            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Tool Diagnostic Log", warningMessageDisplay!, $"{dialogContext.ErrorCode}");
            var dialog = new ZenvivanDialogService().CreateDialog(dialogContext);
            dialog.ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
        /// <summary>
        /// Same steps as ShowDiskSpaceErrorDialog with the generic message and error code; used for
        /// a false result from the service, for an IOException that is not disk-full and for any
        /// other exception.
        /// </summary>
        private void ShowGenericExceptionErrorDialog()
        {
            string MethodName = "ShowGenericExceptionErrorDialog";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Entered ", _className, MethodName));

            string? warningMessageDisplay = string.Empty;
            warningMessageDisplay = Application.Current.Resources["UNKNOWN_ERROR_COLLECTLOGS_DESCRITPION"].ToString();
            ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(warningMessageDisplay!, MessageType.Error, ResultSelectionOptions.OkOption, DialogResult.Ok);
            dialogContext.DialogTitle = Application.Current.Resources["OPERATION_FAILED"]!.ToString();
            dialogContext.ErrorCode = (int)ToolDiagnosticLogErrorCodes.GENERIC_EXCEPTION;
            // The activity-log entry uses the same category text as the disk-space case and
            // differs only in message and code.
            ApplicationContext.ServiceLocator.GetInstance<IActivityLogger>("").Log("Tool Diagnostic Log", warningMessageDisplay!, $"{dialogContext.ErrorCode}");
            var dialog = new ZenvivanDialogService().CreateDialog(dialogContext);
            dialog.ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Creation, "Exiting ", _className, MethodName));
        }
    }

}
