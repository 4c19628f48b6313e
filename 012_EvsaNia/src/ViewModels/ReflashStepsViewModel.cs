/*
 * Bindable state for one step in a reflash progress list: its number, name, status, colour,
 * progress type and whether the step and its connecting line are shown. Every setter forwards to
 * the base class's SetPropertyValue with the property name as a literal. Nothing here links these
 * fields to each other, so whoever drives the steps must set status, colour and the in-progress
 * flag together.
 */
using System.Windows;
using System.Windows.Media;

namespace EvsaNia.ViewModels
{
    public class ReflashStepsViewModel : SystemFeatureViewModel
    {
        /// <summary>
        /// A new step starts as DEFAULT because it is the first member and therefore the enum's
        /// zero value.
        /// </summary>
        public enum Status
        {
            DEFAULT,
            INPROGRESS,
            FINISHED,
            FAILED,
            SKIPPED
        }

        /// <summary>
        /// Null until assigned; no brush is picked from StepStatus here.
        /// </summary>
        private SolidColorBrush _color;
        public SolidColorBrush Color
        {
            //getters
            get
            {
                return _color;
            }
            //setters
            set
            {
                SetPropertyValue(ref _color, value, true, "Color");
            }
        }

        private string _stepName;
        public string StepName
        {
            get
            {
                return _stepName;
            }
            set
            {
                SetPropertyValue(ref _stepName, value, true, "StepName");
            }
        }

        /// <summary>
        /// The step number is kept as text, so it is neither formatted nor validated here.
        /// </summary>
        private string _stepNo;
        public string StepNo
        {
            // getter
            get
            {
                return _stepNo;
            }
            //setter
            set
            {
                SetPropertyValue(ref _stepNo, value, true, "StepNo");
            }
        }

        /// <summary>
        /// Not derived from StepStatus; setting StepStatus to INPROGRESS leaves this flag false
        /// until it is set separately.
        /// </summary>
        private bool _isStepInProgress;
        public bool IsStepInProgress
        {
            //getters
            get
            {
                return _isStepInProgress;
            }
            //setters
            set
            {
                SetPropertyValue(ref _isStepInProgress, value, true, "IsStepInProgress");
            }
        }

        private Status _stepStatus;
        public Status StepStatus
        {
            //getters
            get
            {
                return _stepStatus;
            }
            //setters
            set
            {
                SetPropertyValue(ref _stepStatus, value, true, "StepStatus");
            }
        }

        private string _progressType;
        public string ProgressType
        {
            //getters
            get
            {
                return _progressType;
            }
            //setters
            set
            {
                SetPropertyValue(ref _progressType, value, true, "ProgressType");
            }
        }

        /// <summary>
        /// Visibility's zero value is Visible, so a new step and its line are shown until they are
        /// set to Hidden or Collapsed.
        /// </summary>
        private Visibility _stepVisibility;
        public Visibility StepVisibility
        {
            //getters
            get
            {
                return _stepVisibility;
            }
            //setters
            set
            {
                SetPropertyValue(ref _stepVisibility, value, true, "StepVisibility");
            }
        }
        private Visibility _stepLineVisibility;
        public Visibility StepLineVisibility
        {
            //getters
            get
            {
                return _stepLineVisibility;
            }
            //setters
            set
            {
                SetPropertyValue(ref _stepLineVisibility, value, true, "StepLineVisibility");
            }
        }

    }
}
