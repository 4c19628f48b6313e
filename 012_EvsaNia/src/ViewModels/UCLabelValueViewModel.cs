/*
 * Holds a label and value pair for display. The label lives in the inherited DisplayName and the
 * text in DisplayValue, which notifies bindings through SetPropertyValue.
 */
namespace EvsaNia.ViewModels
{
    public class UCLabelValueViewModel : ParameterViewModel
    {
        private string displayValue;

        public string DisplayValue
        {
            get
            {
                return displayValue;
            }
            set
            {
                SetPropertyValue<string>(ref this.displayValue, value, true, "DisplayValue", false);
            }
        }

        public UCLabelValueViewModel()
        {
        }
        public UCLabelValueViewModel(string DisplayName, string DisplayValue)
        {
            this.DisplayName = DisplayName;
            this.DisplayValue = DisplayValue;
        }

    }
}
