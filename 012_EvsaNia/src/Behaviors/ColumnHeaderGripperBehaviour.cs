/*
 * Lets XAML switch off double-click handling on a Thumb, such as a column header's resize gripper.
 * Setting DisableAutoFit to true subscribes a handler that marks PreviewMouseDoubleClick as
 * handled, so later handlers that skip handled events don't run; setting it back to false
 * unsubscribes. The callback fires only when the value changes, so setting true twice doesn't add
 * a second subscription.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace EvsaNia.Behaviors
{
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    public static class ColumnHeaderGripperBehaviour
    {
        public static readonly DependencyProperty DisableAutoFitProperty =
          DependencyProperty.RegisterAttached("DisableAutoFit", typeof(bool), typeof(ColumnHeaderGripperBehaviour), new PropertyMetadata(false, OnDisableAutoFitChanged));

        public static bool GetDisableAutoFit(DependencyObject obj)
        {
            return (bool)obj.GetValue(DisableAutoFitProperty);
        }

        public static void SetDisableAutoFit(DependencyObject obj, bool value)
        {
            obj.SetValue(DisableAutoFitProperty, value);
        }

        private static void OnDisableAutoFitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Elements that aren't a Thumb are ignored.
            if (d is Thumb thumb)
            {
                if ((bool)e.NewValue)
                {
                    thumb.PreviewMouseDoubleClick += Thumb_PreviewMouseDoubleClick;
                }
                else
                {
                    thumb.PreviewMouseDoubleClick -= Thumb_PreviewMouseDoubleClick;
                }
            }
        }

        private static void Thumb_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
