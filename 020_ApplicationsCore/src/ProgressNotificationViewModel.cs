/*
 * Extends an alert notification with a progress range and a current value, exposing progress as a
 * percentage and as an angle for a circular display. Both derived values are computed on each
 * read, so changing any of the three inputs raises change notifications for both. The alert type
 * is fixed to None. The range starts as 0 to 100, and progress is indeterminate unless the caller
 * passes false.
 */
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class ProgressNotificationViewModel : AlertNotificationViewModel
    {
        public double MinValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => minValue;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue(ref minValue, value);

                // The derived properties have no setters, so they must be announced here or bound
                // views keep showing stale numbers.
                NotifyPropertyChanged("PercentageProgress");
                NotifyPropertyChanged("DegreesProgress");
            }
        }

        public double MaxValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => maxValue;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue(ref maxValue, value);

                NotifyPropertyChanged("PercentageProgress");
                NotifyPropertyChanged("DegreesProgress");
            }
        }

        public double CurrentValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => currentValue;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue(ref currentValue, value);

                NotifyPropertyChanged("PercentageProgress");
                NotifyPropertyChanged("DegreesProgress");
            }
        }

        public double PercentageProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                double percentageProgress = double.NaN;

                // Example: Min 20, Max 70, Current 45 gives a range of 50 and an offset of 25, so
                // the percentage is 50. Values outside the range are not clamped and give results
                // below 0 or above 100.
                var range = MaxValue - MinValue;
                var effectiveCurrentValue = CurrentValue - MinValue;

                // An empty range, where Min equals Max, yields NaN instead of dividing by zero.
                if (0 != range)
                {
                    percentageProgress = (effectiveCurrentValue * 100) / range;
                }

                return percentageProgress;
            }
        }

        public double DegreesProgress
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                double progressDegrees = 0;

                var percentageProgress = PercentageProgress;

                // NaN maps to 0 degrees; otherwise 50 percent becomes 180 degrees.
                if (!double.IsNaN(percentageProgress))
                {
                    progressDegrees = (percentageProgress * 360) / 100; 
                }

                return progressDegrees;
            }
        }

        public bool IsProgressIndeterminate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => isProgressIndeterminate;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetPropertyValue(ref isProgressIndeterminate, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProgressNotificationViewModel(
            string message,
            bool isProgressIndeterminate = true,
            ICommand closeCommand = null)
            : base(message, NotificationAlertType.None, closeCommand)
        {
            // Writing the field directly sets the default range of 0 to 100 without raising
            // notifications during construction.
            this.maxValue = 100;
            this.isProgressIndeterminate = true;

            IsProgressIndeterminate = isProgressIndeterminate;
        }

        double minValue, maxValue, currentValue;

        bool isProgressIndeterminate;
    }
}
