/*
 * Backs a section row's input panel by forwarding a switch state or typed text to
 * Mediator.Instance.OnButtonClicked, keyed by a parameter ID from the NorledorSectionRow in
 * DataRow. The switch sends 1 or 0 and prefers the ButtonParameter ID, while send passes the text
 * and prefers the ValueParameter ID. The validation pattern starts as 1 to 17 letters or digits
 * and becomes numeric when the row has a value parameter with a parsable minimum.
 */
using TorveTro.Models;
using System.Windows.Input;
using EvsaNia.ViewModels;

namespace SectionInputPanels
{
    internal class TextInputPanel : DataModelPanel
    {
        #region Private Properties
        bool isButtonOn;
        string _textValidationValue;
        string textValue;
        public ICommand SwitchOnOffCommand { get; }
        public ICommand SendButtonClickCommand { get; }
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
                // Each read recomputes the pattern: a MinLimit of "-5" parses below zero and
                // allows a leading minus, while "0" gives the unsigned form; both accept at most
                // two decimals after a comma or dot. An unparsable MinLimit keeps the last stored
                // pattern.
                NorledorSectionRow sectionRow = DataRow as NorledorSectionRow;
                if (sectionRow?.ValueParameter != null)
                {
                    if (double.TryParse(sectionRow.ValueParameter.MinLimit, out double rangeMin))
                    {
                        _textValidationValue = rangeMin < 0 ? @"^((-?\d*[,.]?\d{0,2})|(\d*))$" :
                           @"^((\d*[,.]?\d{0,2})|(\d*))$";
                    }
                }
                return _textValidationValue;
            }
            set
            {
                SetPropertyValue(ref _textValidationValue, value, "TextValidationValue");
            }
        }
        public string TextValue
        {
            get
            {
                return textValue;
            }
            set
            {
                textValue = value;
            }
        }

        #endregion

        #region Constructor
        public TextInputPanel()
        {
            _textValidationValue = "^[a-zA-Z0-9]{1,17}$";
            SwitchOnOffCommand = new Applications.Core.RelayCommand(SwitchOnOff, CanSwitchOnOff);
            SendButtonClickCommand = new Applications.Core.RelayCommand(SendButtonClick, CanExcuteSendButtonClick);
        }
        #endregion

        #region Private Functions

        private bool CanExcuteSendButtonClick(object obj)
        {
            // Send stays disabled while the text is null, empty or only whitespace.
            return !string.IsNullOrWhiteSpace(TextValue);
        }

        public bool CanSwitchOnOff(object obj)
        {
            return true;
        }

        private void SwitchOnOff(object obj)
        {
            // DataRow must be a NorledorSectionRow, and the fallback parameter must be set
            // whenever the preferred one is null.
            var objRow = (TorveTro.Models.NorledorSectionRow)DataRow;
            Mediator.Instance.OnButtonClicked(objRow.ButtonParameter != null ? objRow.ButtonParameter.ID : objRow.ValueParameter.ID,
                IsButtonOn ? 1 : 0);
        }

        private void SendButtonClick(object obj)
        {
            var objRow = (TorveTro.Models.NorledorSectionRow)DataRow;
            Mediator.Instance.OnButtonClicked(objRow.ValueParameter != null ? objRow.ValueParameter.ID : objRow.ButtonParameter.ID,
                TextValue);
        }
        #endregion
    }
}
