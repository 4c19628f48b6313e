/*
 * A behavior attached to a WPF WebBrowser shows an HTML string held in its HTMLContent dependency
 * property. The string is rendered through NavigateToString in two cases: when the property
 * changes while the behavior is attached, and when the behavior is attached after a value was
 * already set. A null or empty string never navigates, so the browser keeps whatever page it last
 * showed.
 */
using System.Windows;
using System.Windows.Controls;

using Microsoft.Xaml.Behaviors;

namespace Applications.Core.Presentation.Behaviors
{
    public class WebBrowserExtensionBehavior : Behavior<WebBrowser>
    {
        public static readonly DependencyProperty HTMLContentPropertyName = DependencyProperty.RegisterAttached("HTMLContent", typeof(string), typeof(WebBrowserExtensionBehavior), new UIPropertyMetadata(OnPropertyChanged));

        public string HTMLContent
        {
            get => GetValue(HTMLContentPropertyName) as string;
            set
            {
                SetValue(HTMLContentPropertyName, value);
            }
        }

        /// <summary>
        /// Registered as the property's change callback; it writes the new value back onto the same
        /// object.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(HTMLContentPropertyName, e.NewValue);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // AssociatedObject is null until attach; a value set before then is shown later by
            // OnAttached.
            if (e.Property.Equals(HTMLContentPropertyName)
                && null != AssociatedObject)
            {
                if (e.NewValue is string cnt
                    && !string.IsNullOrEmpty(cnt))
                {
                    AssociatedObject.NavigateToString(cnt);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (null != AssociatedObject)
            {
                if (GetValue(HTMLContentPropertyName) is string cnt
                    && !string.IsNullOrEmpty(cnt))
                {
                    AssociatedObject.NavigateToString(cnt);
                }
            }
        }
    }
}
