using Applications.Core;
using Common;
using Common.Models;
using TorveTro.Models;
using System.Collections.Generic;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>Model for name+value(+button) row with the ability to toggle the button On and Off</summary>
    class NameValueTextButtonToggleRowModel : DataModelPanel
    {
        /// <summary>Button</summary>

        private bool isButtonOn;
        /// <summary>
        /// Bound by the row view to show the button as on or off; no code in this class reads or
        /// changes it.
        /// </summary>
        public bool IsButtonOn
        {
            get { return isButtonOn; }
            set { SetPropertyValue(ref isButtonOn, value); }
        } // IsButtonOn

        /// <summary>Validation property for text input</summary>
        private string textValidationValue = "^[0-9./-]+$";

        /// <summary>
        /// The getter recomputes the pattern from the row's value parameter on every read, so a
        /// value assigned through the setter is overwritten whenever MinLimit parses as a number.
        /// </summary>
        public string TextValidationValue
        {
            get
            {
                var norledorRow = this.DataRow as NorledorSectionRow;
                // With no value parameter, or a MinLimit that does not parse, the last pattern is
                // kept, which starts as digits, dots, slashes and hyphens in any order.
                if (norledorRow?.ValueParameter != null)
                {
                    bool valueParsed = double.TryParse(norledorRow.ValueParameter.MinLimit, out double doubleMinValue);
                    if (valueParsed)
                    {
                        // A negative minimum allows one leading minus sign, e.g. "-12.5" passes;
                        // with a minimum of 0 or more, "-12.5" fails and "12.5" passes. Both
                        // patterns need digits after a dot, so "3." is rejected.
                        if (doubleMinValue < 0)
                            textValidationValue = @"^-?[0-9]+(\.[0-9]+)?$";
                        else
                            textValidationValue = @"^[0-9]+(\.[0-9]+)?$";
                    }
                }
                return textValidationValue;
            }
            set { SetPropertyValue(ref textValidationValue, value); }
        } // TextValidationValue

        public string TextValue { get; set;}
        public string Value { get; set; }

        /// <summary>Button click command</summary>
        public ICommand SendButtonClickCommand { get; }

        private string _className = "NameValueTextButtonToggleRowModel";

        /// <summary>Constructor</summary>
        public NameValueTextButtonToggleRowModel()
        {
            SendButtonClickCommand = new RelayCommand(new System.Action<object>(ExecuteSendButtonClickCommand), CanExecute_SendButtonClickCommand);

        } // NameValueTextButtonToggleRowModel

        #region Method 

        /// <summary>Determines whether the SendButtonClickCommand can execute</summary>
        /// <param name="obj">The command parameter.</param>
        /// <returns>True if a text value has been entered, otherwise False.</returns>
        private bool CanExecute_SendButtonClickCommand(object obj)
        {
            // Whitespace-only input keeps the send button disabled, so an empty value is never
            // passed to the mediator.
            return !string.IsNullOrWhiteSpace(TextValue);

        } // CanExecute_SendButtonClickCommand

        /// <summary>Passes the entered text value to the mediator for the row's parameter</summary>
        /// <param name="parameter">The parameter the the exeute function was called with</param>
        private void ExecuteSendButtonClickCommand(object parameter)
        {
            #region Debug
            // log entry into function
            string procName = "ExecuteSendButtonClickCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG_LOG))
            {
                List<Argument> arguments = new List<Argument> {
                    new Argument { Name="parameter", Value=parameter, Type="object"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Entered ", _className, procName, arguments));
            }
            #endregion

            // The hard cast throws if DataRow is not an NorledorSectionRow, unlike the null-tolerant
            // cast in TextValidationValue.
            var norledorRow = (NorledorSectionRow)DataRow;
            // The value parameter's ID takes precedence; the button parameter's ID is used only
            // when the row has no value parameter, and that one must then be set.
            Mediator.Instance.OnButtonClicked(norledorRow.ValueParameter != null ? norledorRow.ValueParameter.ID : norledorRow.ButtonParameter.ID , TextValue);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG_LOG, "Exiting ", _className, procName));

        } // ExecuteSendButtonClickCommand

        #endregion Methods

    } // NameValueTextButtonToggleRowModel

} // EvsaNia.ViewModels
