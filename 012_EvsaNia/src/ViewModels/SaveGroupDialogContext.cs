/*
 * Dialog view model for naming a new group. The base dialog is set up as a yes/no error-type
 * dialog defaulting to YES; its buttons are relabeled from the SAVEGROUP and CANCEL resources and
 * its title comes from CREATE_GROUP. Confirming runs the base OK handling, then passes the entered
 * name to the caller-supplied command. OK is enabled only while the name is non-empty and the base
 * allows it, and TextLimit tracks whether the name has reached 50 characters.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class SaveGroupDialogContext : ZenvivanDialogContextViewModel
    {
        #region Public Properties
        public ICommand ConfirmCommand { get; private set; }
        /// <summary>
        /// Setting the name only recomputes TextLimit; no notification is raised for NewGroupName
        /// itself.
        /// </summary>
        public string NewGroupName
        {
            get { return _newGroupName; }
            set
            {
                _newGroupName = value;
                UpdateTextLimit();
            }
        }
        #endregion

        #region Constructors
        public SaveGroupDialogContext(bool textlimit, ICommand command = null, string groupName = null, string textValidation = null)
            : base(String.Empty, MessageType.ERROR, ResultSelectionOptions.YES_NO, DialogResult.YES)
        {
            ViewModelType = _className;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new System.Collections.Generic.List<Argument> { { new Argument() { Name = "textlimit", Value = textlimit, Type = "bool" } }, { new Argument() { Name = "groupName", Value = groupName, Type = "string" } }, { new Argument() { Name = "textValidation", Value = textValidation, Type = "string" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, ViewModelType, _params), LogLevel.DEBUG);
            }
            base.OverrideButtonDisplayText(DialogResult.YES, Application.Current.Resources["SAVEGROUP"].ToString());
            base.OverrideButtonDisplayText(DialogResult.NO, Application.Current.Resources["CANCEL"].ToString());
            this.ConfirmCommand = command;
            // The name is assigned before TextLimit, so the textlimit argument overrides the value
            // UpdateTextLimit just computed until the name next changes.
            this.NewGroupName = groupName;
            this.NameTextValidationValue = textValidation;
            this.TextLimit = textlimit;
            base.HasWindowChrome = false;
            SetDialogTitle("CREATE_GROUP");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, ViewModelType), LogLevel.DEBUG);
        }
        #endregion

        #region Overriding Methods
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            string _method = "OnExecute_OKCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var _params = new System.Collections.Generic.List<Argument> { { new Argument() { Name = "commandParameter", Value = commandParameter, Type = "object" } } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, _method, _params), LogLevel.DEBUG);
            }
            try
            {
                // Base handling runs first, then the supplied command receives NewGroupName. With
                // a null command only the base behaviour runs, and any exception from either is
                // logged and not rethrown.
                base.OnExecute_OKCommand(commandParameter);

                if (this.ConfirmCommand != null)
                {
                    this.ConfirmCommand.Execute(this.NewGroupName);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, _method, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, _method), LogLevel.DEBUG);
        }

        protected override bool OnCanExecute_OKCommand(object commandParameter)
        {
            // Null or empty names disable OK; a name made only of spaces still enables it.
            return !string.IsNullOrEmpty(this.NewGroupName) && base.OnCanExecute_OKCommand(commandParameter);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the dialog title based on text set in the resource dictionary matching resourceName
        /// </summary>
        /// <param name="resourceName"></param>
        private void SetDialogTitle(string resourceName)
        {
            try
            {
                // A missing or non-string resource gives a null title through the as cast.
                this.DialogTitle = Application.Current.Resources[resourceName] as string;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred ", _className, "SetDialogTitle", exception: ex), LogLevel.ERROR);
            }
        }
        public string NameTextValidationValue { get; set; }
        private string _newGroupName;

        public bool TextLimit { get; set; }

        private void UpdateTextLimit()
        {
            // The threshold is 50: a 49-character name gives false, 50 or more gives true. The
            // notification is raised here because TextLimit is an auto-property.
            if (!string.IsNullOrEmpty(NewGroupName) && NewGroupName.Length >= 50)
            {
                TextLimit = true;
            }
            else
            {
                TextLimit = false;
            }
            NotifyPropertyChanged("TextLimit");
        }
        private String _className = "SaveGroupDialogContext";
        #endregion
    }
}
