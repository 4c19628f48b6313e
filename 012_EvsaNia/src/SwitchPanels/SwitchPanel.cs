/*
 * Backs a switch panel bound to a NorledorSectionRow: toggling sends IsButtonOn as 1 or 0 to
 * Mediator.Instance.OnButtonClicked, keyed by the row's ValueParameter ID or, when that is null,
 * its ButtonParameter ID.
 */
using System.Windows.Input;
using EvsaNia.ViewModels;

namespace SwitchPanels
{
    internal class SwitchPanel : DataModelPanel
    {
        #region Private Properties
        bool isButtonOn;
        string _textValidationValue;
        public ICommand SwitchOnOffCommand { get; }
        #endregion

        #region Public Properties

        public bool IsButtonOn
        {
            get
            {
                return isButtonOn;
            }
            set
            {
                SetPropertyValue(ref isButtonOn, value, "IsButtonOn");
            }
        }
        public string TextValidationValue
        {
            get
            {
                return _textValidationValue;
            }
            set
            {
                SetPropertyValue(ref _textValidationValue, value, "TextValidationValue");
            }
        }

        #endregion

        #region Constructor
        public SwitchPanel()
        {
            // The default pattern accepts an unsigned number with up to two decimals after a comma
            // or dot, such as "12,5"; the setter can replace it.
            _textValidationValue = @"^((\d*[,.]?\d{0,2})|(\d*))$";

            SwitchOnOffCommand = new Applications.Core.RelayCommand(SwitchOnOff, CanSwitchOnOff);
        }
        #endregion

        #region Private Functions

        public bool CanSwitchOnOff(object obj)
        {
            return true;
        }

        private void SwitchOnOff(object obj)
        {
            // DataRow must be a NorledorSectionRow, otherwise the cast throws.
            var objRow = (TorveTro.Models.NorledorSectionRow)DataRow;
            Mediator.Instance.OnButtonClicked(objRow.ValueParameter != null ? objRow.ValueParameter.ID : objRow.ButtonParameter.ID,
                IsButtonOn ? 1 : 0);
        }
        #endregion
    }
}
