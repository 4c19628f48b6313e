/*
 * Builds the export dialog's view model from the work order dashboard view model, whose selected
 * images, Save As command, batch export command and three selection commands it takes over in the
 * constructor. The dialog's own check, uncheck and select-all commands pass each request on to the
 * matching dashboard command. Afterwards they re-read the OK button text and the selected images
 * from the dashboard. On OK, the handler compares that button text with the upper-cased EXPORT
 * resource to choose between batch export and Save As. The constructor requires a
 * WorkOrderDashboardViewModel, since it reads from it at once without a null check.
 */
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Interfaces;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class ExportImageDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Source of all shared state and commands. It is set once in the constructor and read
        /// again after each forwarded command to pick up the new button text and selection.
        /// </summary>
        private WorkOrderDashboardViewModel _workorderDashboardViewModel { get; set; }

        /// <summary>
        /// Dashboard commands copied in the constructor. The dialog's own commands call them only
        /// when they are non-null, and otherwise do nothing. A command the dashboard replaces later
        /// is not seen here, because only the reference taken at construction is kept.
        /// </summary>
        private ICommand _exportImageDialogSelectAllCommandExternal;
        private ICommand _sCMImagesSelectAllCommandExternal;
        private ICommand _exportImagesCheckCommandExternal;
        private ICommand _exportImagesUnCheckCommandExternal;
        /// <summary>
        /// Bound by the dialog view. Each one passes the request to the matching dashboard command
        /// and then refreshes the OK label and SelectedSCMImages.
        /// </summary>
        public ICommand ExportImagesCheckCommand { get; private set; }
        public ICommand ExportImagesUnCheckCommand { get; private set; }
        public ICommand ExportImageDialogSelectAllCommand { get; private set; }
        /// <summary>
        /// Both are taken unchanged from the dashboard. OnExecute_OKCommand runs one of them,
        /// depending on the OK button's text.
        /// </summary>
        public ICommand SaveAsCommand { get; private set; }
        public ICommand ExportBatchImagesCommand { get; private set; }
        /// <summary>
        /// Holds the dashboard's own collection rather than a copy, so images added or removed
        /// there show up here. The reference is reassigned after each forwarded command so that a
        /// collection the dashboard replaced is picked up.
        /// </summary>
        public ObservableCollection<WorkOrderImage> SelectedSCMImages { get; set; }

        private bool _isExportDialogAllImagesChecked;
        /// <summary>
        /// Two-way flag for the select-all checkbox. Changing it runs
        /// ExportImageDialogSelectAllCommand with the new value. Writing the value it already holds
        /// does nothing.
        /// </summary>
        public bool IsExportDialogAllImagesChecked
        {
            get { return _isExportDialogAllImagesChecked; }
            set
            {
                // This equality check keeps a write-back of an unchanged value from running the
                // select-all command again.
                if (_isExportDialogAllImagesChecked != value)
                {
                    SetPropertyValue(ref _isExportDialogAllImagesChecked, value);

                    // Passes the new bool as the command parameter, for example true when the box
                    // is ticked. It runs after SetPropertyValue, so the getter already returns the
                    // new value here. The command has no null check, so it must exist before this
                    // setter is first used with a changed value.
                    ExportImageDialogSelectAllCommand.Execute(IsExportDialogAllImagesChecked);
                }
            }
        }

        #region Private Members
        /// <summary>
        /// Class name written into every log message of this view model.
        /// </summary>
        private string _className = "ExportImageDialogContext";


        private ObservableCollection<WorkOrderImage> _selectedSCMImages = new ObservableCollection<WorkOrderImage>();

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ExportImageDialogContext(
            ViewModel workorderDashboardVM = null,
            WorkorderService workorderService = null)
            : base(string.Empty,
                  MessageType.None,
                  ResultSelectionOptions.OKCancel,
                  DialogResult.Cancel)
        {
            // Also passed as the function name in the constructor's entry and exit log lines.
            ViewModelType = "ExportImageDialogContext";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                ViewModelType),
                LogLevel.Verbose);

            // The as-cast gives null for a null argument or for any other ViewModel type, and the
            // next line then throws, so callers must pass the dashboard view model.
            _workorderDashboardViewModel = workorderDashboardVM as WorkOrderDashboardViewModel;

            SelectedSCMImages = _workorderDashboardViewModel.SelectedSCMImages;

            _exportImagesCheckCommandExternal = _workorderDashboardViewModel.ExportImagesCheckCommand;
            _exportImagesUnCheckCommandExternal = _workorderDashboardViewModel.ExportImagesUnCheckCommand;
            _sCMImagesSelectAllCommandExternal = _workorderDashboardViewModel.SCMImagesSelectAllCommand;
            _exportImageDialogSelectAllCommandExternal = _workorderDashboardViewModel.ExportImageDialogSelectAllCommand;
            SaveAsCommand = _workorderDashboardViewModel.SaveAsCommand;
            ExportBatchImagesCommand = _workorderDashboardViewModel.ExportBatchImagesCommand;


            // The dialog's commands wrap the dashboard's. As written, their can-execute methods
            // return true, so whether anything happens is decided only by the null checks inside
            // the execute methods.
            ExportImagesCheckCommand = new RelayCommand(Execute_ExportImagesCheckCommand, OnCanExecute_ExportImagesCheckCommand);

            ExportImagesUnCheckCommand = new RelayCommand(Execute_ExportImagesUnCheckCommand, OnCanExecute_ExportImagesUnCheckCommand);

            ExportImageDialogSelectAllCommand = new RelayCommand(Execute_ExportImageDialogSelectAllCommand, OnCanExecute_ExportImageDialogSelectAllCommand);


            // The OK label comes from the dashboard. OnExecute_OKCommand later compares this same
            // text to pick the export action.
            OverrideButtonDisplayText(DialogResult.OK, _workorderDashboardViewModel.ExportDialogBtnText);
            SetDialogTitle("EXPORT_SCM_IMAGES");
            WindowSize = new Size(672, 480);


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                ViewModelType),
                LogLevel.Verbose);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Confirms the dialog by running one dashboard action. When ExportDialogBtnText equals the
        /// EXPORT resource in upper case (for example, a resource of "Export" becomes "EXPORT"),
        /// batch export runs; any other text runs Save As. Result becomes OK only when the chosen
        /// command exists. If it is null, the result stays at the Cancel default passed to the base
        /// constructor. Exceptions are logged and not rethrown.
        /// </summary>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            const string functionName = "OnExecute_OKCommand";

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {
                // String equality here is ordinal and case-sensitive, so the dashboard text must
                // already be upper case to match. Text such as "Export" falls through to Save As.
                if (_workorderDashboardViewModel.ExportDialogBtnText == System.Windows.Application.Current.Resources["EXPORT"].ToString().ToUpper())
                {
                    if (ExportBatchImagesCommand != null)
                    {
                        // Result is set before Execute, so the OK outcome stands even if the
                        // command then throws into the catch below.
                        Result = DialogResult.OK;
                        ExportBatchImagesCommand.Execute(commandParameter);
                    }
                }
                else
                {
                    if (SaveAsCommand != null)
                    {
                        Result = DialogResult.OK;
                        SaveAsCommand.Execute(commandParameter);
                    }
                }


            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }

        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return base.OnCanExecute_OKCommand(commandParameter);
        }


        /// <summary>
        /// RelayCommand entry point. It routes to the virtual OnExecute method so that a subclass
        /// can change the behaviour.
        /// </summary>
        private void Execute_ExportImagesCheckCommand(object commandParameter)
        {
            OnExecute_ExportImagesCheckCommand(commandParameter);
        }

        /// <summary>
        /// Returns true as written. A subclass can override it to disable the check command.
        /// </summary>
        protected virtual bool OnCanExecute_ExportImagesCheckCommand(object commandParameter)
        {
            return true;
        }

        private bool CanExecute_ExportImagesCheckCommand(object commandParameter)
        {
            return OnCanExecute_ExportImagesCheckCommand(commandParameter);
        }

        /// <summary>
        /// Passes a check request to the dashboard and then re-syncs the dialog. The dashboard
        /// command runs first; only after it returns are the OK label and SelectedSCMImages read
        /// back, so any change it made to them is shown. If the dashboard supplied no such command,
        /// nothing happens. Exceptions are logged and swallowed.
        /// </summary>
        protected virtual void OnExecute_ExportImagesCheckCommand(object commandParameter)
        {
            const string functionName = "OnExecute_ExportImagesCheckCommand";

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {
                if (_exportImagesCheckCommandExternal != null)
                {
                    _exportImagesCheckCommandExternal.Execute(commandParameter);

                    // Re-reading the label here keeps the OK action in step with it, because
                    // OnExecute_OKCommand branches on this same text.
                    OverrideButtonDisplayText(DialogResult.OK, _workorderDashboardViewModel.ExportDialogBtnText);

                    SelectedSCMImages = _workorderDashboardViewModel.SelectedSCMImages;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }

        private void Execute_ExportImagesUnCheckCommand(object commandParameter)
        {
            OnExecute_ExportImagesUnCheckCommand(commandParameter);
        }

        protected virtual bool OnCanExecute_ExportImagesUnCheckCommand(object commandParameter)
        {
            return true;
        }

        private bool CanExecute_ExportImagesUnCheckCommand(object commandParameter)
        {
            return OnCanExecute_ExportImagesUnCheckCommand(commandParameter);
        }

        /// <summary>
        /// Same sequence as the check handler, using the dashboard's uncheck command: forward
        /// first, then refresh the OK label and the selected images.
        /// </summary>
        protected virtual void OnExecute_ExportImagesUnCheckCommand(object commandParameter)
        {
            const string functionName = "OnExecute_ExportImagesUnCheckCommand";

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {
                if (_exportImagesUnCheckCommandExternal != null)
                {
                    _exportImagesUnCheckCommandExternal.Execute(commandParameter);
                    OverrideButtonDisplayText(DialogResult.OK, _workorderDashboardViewModel.ExportDialogBtnText);

                    SelectedSCMImages = _workorderDashboardViewModel.SelectedSCMImages;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }

        private void Execute_ExportImageDialogSelectAllCommand(object commandParameter)
        {
            OnExecute_ExportImageDialogSelectAllCommand(commandParameter);
        }

        protected virtual bool OnCanExecute_ExportImageDialogSelectAllCommand(object commandParameter)
        {
            return true;
        }

        private bool CanExecute_ExportImageDialogSelectAllCommand(object commandParameter)
        {
            return OnCanExecute_ExportImageDialogSelectAllCommand(commandParameter);
        }

        /// <summary>
        /// Runs when IsExportDialogAllImagesChecked changes, with the new bool as its parameter, or
        /// when the view invokes the command directly. It forwards to the dashboard's export-dialog
        /// select-all command and then re-syncs in the same way as the check handlers.
        /// </summary>
        protected virtual void OnExecute_ExportImageDialogSelectAllCommand(object commandParameter)
        {
            const string functionName = "OnExecute_ExportImageDialogSelectAllCommand";

            if (MsgLogger.Instance.CanLogMsg())
            {
                var arguments = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Entered ",
                _className,
                functionName,
                arguments),
                LogLevel.Verbose);
            }

            try
            {
                if (_exportImageDialogSelectAllCommandExternal != null)
                {
                    _exportImageDialogSelectAllCommandExternal.Execute(commandParameter);
                    OverrideButtonDisplayText(DialogResult.OK, _workorderDashboardViewModel.ExportDialogBtnText);

                    SelectedSCMImages = _workorderDashboardViewModel.SelectedSCMImages;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    functionName,
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.Verbose,
                "Exiting ",
                _className,
                functionName),
                LogLevel.Verbose);
        }

        #endregion

        #region Private  Methods

        /// <summary>
        /// Looks up the title in application resources. A key whose value is not a string gives a
        /// null title rather than an exception, and any exception from the lookup is logged instead
        /// of thrown.
        /// </summary>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Error,
                    "Exception occurred ",
                    _className,
                    nameof(SetDialogTitle),
                    null,
                    null,
                    ex),
                    LogLevel.Error);
            }
        }

        #endregion
    }
}
