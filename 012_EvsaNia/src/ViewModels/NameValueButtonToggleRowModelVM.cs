/*
 * Backs a table row that pairs an on/off toggle with a text entry, and both send to the Mediator
 * singleton for the parameter described by the row's NorledorSectionRow data. The toggle command
 * is always enabled and sends IsButtonOn as 1 or 0. The send command is enabled only when
 * TextValue holds non-whitespace text, and it sends that text unchanged. TextValidationValue
 * supplies the input pattern, which it tightens or relaxes from the row's minimum limit.
 */
using Applications.Core;
using Common;
using Common.Models;
using TorveTro.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    class NameValueButtonToggleRowModelVM : DataModelPanel
    {
        private string _className = "NameValueButtonToggleRowModelVM";

        private bool isButtonOn;
        public bool IsButtonOn
        {
            get
            {
                return isButtonOn;
            }

            set
            {
                SetPropertyValue(ref isButtonOn, value);
            }
        }

        /// <summary>
        /// This fallback pattern is returned while the row has no value parameter or its MinLimit
        /// does not parse as a double.
        /// </summary>
        private string textValidationValue = "^[0-9./-]+$";
        public string TextValidationValue
        {
            get
            {
                NorledorSectionRow row = DataRow as NorledorSectionRow;
                double d;
                // A MinLimit of "-40" parses below zero, so the signed pattern is chosen and
                // "-12.5" is accepted. A MinLimit of "0" gives the unsigned form, which rejects
                // "-1" and also "1.", because a dot must be followed by digits.
                if (row?.ValueParameter != null && double.TryParse(row.ValueParameter.MinLimit, out d))
                {
                    // The field is written directly, not through SetPropertyValue, so this read
                    // raises no change notification and replaces any pattern set earlier.
                    textValidationValue = d < 0 ? "^-?[0-9]+(\\.[0-9]+)?$" : "^[0-9]+(\\.[0-9]+)?$";
                }
                return textValidationValue;
            }

            set
            {
                SetPropertyValue(ref textValidationValue, value);
            }
        }

        public string TextValue { get; set; }

        public NameValueButtonToggleRowModelVM()
        {
            SwitchOnOffCommand = new RelayCommand(ExecuteSwitchOnOffCommand, CanExecute_SwitchOnOffCommand);
            SendButtonClickCommand = new RelayCommand(ExecuteSendButtonClickCommand, CanExecute_SendButtonClickCommand);
        }

        /// <summary>
        /// Whitespace-only text counts as empty, so "  " keeps the send button disabled.
        /// </summary>
        private bool CanExecute_SendButtonClickCommand(object obj)
        {
            //This in for the button enable/disable
            return !string.IsNullOrWhiteSpace(TextValue);
            
        }

        public bool CanExecute_SwitchOnOffCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Uses the button parameter's ID when the row has one and falls back to the value
        /// parameter's ID. ExecuteSendButtonClickCommand uses the opposite preference.
        /// </summary>
        private void ExecuteSwitchOnOffCommand(object parameter)
        {
            string methodName = "ExecuteSwitchOnOffCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                var arguments = new List<Argument>() { new Argument { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, arguments, null, null), LogLevel.MINIMAL);
            }

            // A direct cast, so a DataRow that is not a NorledorSectionRow throws
            // InvalidCastException.
            NorledorSectionRow row = (NorledorSectionRow)DataRow;

            //call the mediator fuctions
            Mediator.Instance.OnButtonClicked(row.ButtonParameter != null ? row.ButtonParameter.ID : row.ValueParameter.ID, IsButtonOn ? 1 : 0); //send the btn state through mediator

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);
        }

        /// <summary>
        /// No pattern check is made in this method, so TextValue goes to the mediator as typed.
        /// </summary>
        private void ExecuteSendButtonClickCommand(object parameter)
        {
            string methodName = "ExecuteSendButtonClickCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MINIMAL))
            {
                var arguments = new List<Argument>() { new Argument { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Entered ", _className, methodName, arguments, null, null), LogLevel.MINIMAL);
            }

            NorledorSectionRow row = (NorledorSectionRow)DataRow;

            //call the mediator fuctions
            Mediator.Instance.OnButtonClicked(row.ValueParameter != null ? row.ValueParameter.ID : row.ButtonParameter.ID, TextValue); //send the text value through mediator

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MINIMAL, "Exiting ", _className, methodName, null, null, null), LogLevel.MINIMAL);
        }

        public ICommand SwitchOnOffCommand { get;}
        public ICommand SendButtonClickCommand { get; }
    }
}
