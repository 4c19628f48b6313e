/*
 * Backs the change-serial-number dialog and hands the real work to the command carried by a
 * BP74ESerialNumbersUpdateContext. The constructor loads a localized title and apply/exit button
 * labels, falling back to literal text when a lookup throws, and then stores the context. OK is
 * enabled and run only through the context's ChangeSerialNumberCommand. Cancel runs the base
 * handling and then records Cancel as the context's result.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using System;
using System.Collections.Generic;
using Applications.Core.Presentation.Behaviors;

namespace EvsaNia.ViewModels
{
    public class ChangeSerialNumberDialogViewModel : ZenvivanDialogContextViewModel
    {
        #region Fields

        /// <summary>
        /// Class name passed to every log entry this view model builds.
        /// </summary>
        private string _className = nameof(ChangeSerialNumberDialogViewModel);
        #endregion Fields

        #region Public Constructors

        /// <summary>
        /// ChangeSerialNumberDialogViewModel Constructor
        /// </summary>
        /// <param name="context"></param>
        public ChangeSerialNumberDialogViewModel(BP74ESerialNumbersUpdateContext context)
        : base(string.Empty, MessageType.Info, ResultSelectionOptions.OKCancel, DialogResult.Cancel)
        {
            ViewModelType = nameof(ChangeSerialNumberDialogViewModel);
            // Commonly reused text
            string buttonLabelOK = "APPLY";
            string buttonLabelCancel = "EXIT";
            string dialogTitle = "Change Serial Number";

            // Entering constructor
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, ViewModelType, null, null, null), LogLevel.Debug);

            // Extract resource strings
            try
            {
                // Resource lookups replace the literal defaults. If one throws, the catch below
                // logs it, and any label not yet reached keeps its default.
                buttonLabelOK = System.Windows.Application.Current.Resources["APPLYCHANGES"] as string;
                dialogTitle = System.Windows.Application.Current.Resources["CHANGE_SERIAL_NUMBER_DIALOG_TITLE"] as string;
                buttonLabelCancel = System.Windows.Application.Current.Resources["EXIT"] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, ViewModelType, null, null, ex), LogLevel.Error);
            }

            // Save
            Data = context;

            // Set action information
            OverrideButtonDisplayText(DialogResult.OK, buttonLabelOK);
            // Only the text on the buttons changes; each button keeps its DialogResult value.
            OverrideButtonDisplayText(DialogResult.Cancel, buttonLabelCancel);
            DialogTitle = dialogTitle;

            // Exiting constructor
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType, null, null, null), LogLevel.Debug);
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Set in the constructor. Both command overrides treat a null context as nothing to run or
        /// record.
        /// </summary>
        public BP74ESerialNumbersUpdateContext Data { get; private set; }

        /// <summary>
        /// Created at declaration, so it is an empty, non-null sorted list as soon as the object
        /// exists.
        /// </summary>
        public SortedList<int, DynamicDataGridColumnMetadata> Columns { get; private set; } = new SortedList<int, DynamicDataGridColumnMetadata>();
        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// OK follows the context's command. It is disabled when there is no context or no command;
        /// otherwise it is whatever that command's CanExecute reports for the same parameter.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            return Data != null && Data.ChangeSerialNumberCommand != null && Data.ChangeSerialNumberCommand.CanExecute(commandParameter);
        }

        protected override void OnExecute_CancelCommand(object commandParameter)
        {
            // Command name
            string commandName = nameof(OnExecute_CancelCommand);
            // Entering command
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(commandParameter), Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            base.OnExecute_CancelCommand(commandParameter);
            // Writing Cancel back to the context lets code that holds only the context see that
            // the dialog was dismissed without applying.
            if (Data != null)
            {
                Data.Result = DialogResult.Cancel;
            }
            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        protected override void OnExecute_OKCommand(object commandParameter)
        {
            // Command name
            string commandName = nameof(OnExecute_OKCommand);
            // Entering command
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> entryArguments = new List<Argument>() { new Argument() { Name = nameof(commandParameter), Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, entryArguments, null, null), LogLevel.Debug);
            }
            // Re-checking the guard keeps Data and its command non-null even when this method is
            // called directly. It also stops a run that the command itself would refuse.
            if (OnCanExecute_OKCommand(commandParameter))
            {
                Data.ChangeSerialNumberCommand.Execute(commandParameter);
            }
            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }
        #endregion Protected Methods
    }
}
