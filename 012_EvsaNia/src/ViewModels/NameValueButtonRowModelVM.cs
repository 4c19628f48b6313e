/*
 * Row view model for rows that have an on/off button. It holds the button state and a validation
 * pattern for the row's text. SwitchOnOffCommand is always executable. Running it reports the
 * row's parameter ID and the current state, as 1 or 0, through Mediator.OnButtonClicked.
 */
using Applications.Core;
using TorveTro.Models;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    internal class NameValueButtonRowModelVM : DataModelPanel
    {
        private string _className = "NameValueButtonRowModelVM";
        private bool isButtonOn;
        public bool IsButtonOn
        {
            get => isButtonOn;
            set => SetPropertyValue(ref isButtonOn, value);
        }


        /// <summary>
        /// The default pattern accepts one or more characters, each a digit, '.', '/' or '-'. For
        /// example "12.5" and "-3" match, while "" and "1e5" do not.
        /// </summary>
        private string textValidationValue = "^[0-9./-]+$";

        public string TextValidationValue
        {
            get => textValidationValue;
            set => SetPropertyValue(ref textValidationValue, value);
        }


        public ICommand SwitchOnOffCommand { get; }

        public NameValueButtonRowModelVM()
        {
            // The command parameter is only logged; the sent value comes from IsButtonOn.
            SwitchOnOffCommand = new RelayCommand(o => ExecuteSwitchOnOffCommand(o), o => CanExecute_SwitchOnOffCommand(o));
        }

        public bool CanExecute_SwitchOnOffCommand(object parameter)
        {
            return true;
        }

        private void ExecuteSwitchOnOffCommand(object parameter)
        {
            string strMethodName = "ExecuteSwitchOnOffCommand";
            if (global::Common.MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<global::Common.Models.Argument> arg = new List<global::Common.Models.Argument>()
                            {
                                new global::Common.Models.Argument{Name="parameter", Value=parameter, Type="object"}
                            };
                global::Common.MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.TRACE, "Entered ", _className, strMethodName, arg), LogLevel.TRACE);
            }

            // DataRow must be an NorledorSectionRow, otherwise the cast throws InvalidCastException.
            var norledorSectionRow = (NorledorSectionRow)this.DataRow;
            // Uses the ValueParameter ID when present, otherwise the ButtonParameter ID.
            // IsButtonOn is read at the moment the command runs, so true sends 1 and false sends
            // 0.
            Mediator.Instance.OnButtonClicked(norledorSectionRow.ValueParameter != null ? norledorSectionRow.ValueParameter.ID : norledorSectionRow.ButtonParameter.ID, IsButtonOn ? 1 : 0);
            global::Common.MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.TRACE, "Exiting ", _className, strMethodName), LogLevel.TRACE);
        }
    }
}
