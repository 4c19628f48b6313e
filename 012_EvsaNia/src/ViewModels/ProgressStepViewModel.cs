/*
 * Wraps a ProgressStep and its step number as two bindable properties, each setter passing its own
 * property name explicitly to SetPropertyValue.
 */
using Applications.Core;
using Applications.Core.DataModel;

namespace EvsaNia.ViewModels
{
    public class ProgressStepViewModel : SystemFeatureViewModel
    {
        private ProgressStep _data;
        private string _stepNumber;

        public ProgressStep Data
        {
            get { return _data; }
            set { SetPropertyValue(ref _data, value, nameof(Data)); }
        }

        public string StepNumber
        {
            get { return _stepNumber; }
            set { SetPropertyValue(ref _stepNumber, value, nameof(StepNumber)); }
        }
    }
}
