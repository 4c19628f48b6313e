/*
 * Puts a FlowDocument into a RichTextBox and reports through HasAllContentViewed whether the user
 * has scrolled to the bottom. On attach the Document value is pushed into the RichTextBox. On
 * Loaded the inner ScrollViewer is found in the visual tree, and its ScrollChanged events re-check
 * the scroll position. Once HasAllContentViewed is true this code never sets it back, and the next
 * scroll event unhooks the handler.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Applications.Core.Presentation.Behaviors
{
    public class RichTextBoxExtendedPropertiesBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// Only the value present when OnAttached runs is copied into the RichTextBox; the change
        /// callback sets the property on its owner but does not touch the RichTextBox.
        /// </summary>
        public static readonly DependencyProperty DocumentPropertyName = DependencyProperty.RegisterAttached(nameof(Document), typeof(FlowDocument), typeof(RichTextBoxExtendedPropertiesBehavior), new UIPropertyMetadata(OnPropertyChanged));
        public static readonly DependencyProperty HasAllContentViewedPropertyName = DependencyProperty.RegisterAttached(nameof(HasAllContentViewed), typeof(bool), typeof(RichTextBoxExtendedPropertiesBehavior), new UIPropertyMetadata());

        /// <summary>
        /// Null until Loaded finds a ScrollViewer, and stays null if the visual tree holds none.
        /// </summary>
        private ScrollViewer m_scrollViewer;
        
        public bool HasAllContentViewed
        {
            get { return (bool)GetValue(HasAllContentViewedPropertyName); }
            set { SetValue(HasAllContentViewedPropertyName, value); }
        }

        public FlowDocument Document
        {
            get { return GetValue(DocumentPropertyName) as FlowDocument; }
            set { SetValue(DocumentPropertyName, value); }
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(DocumentPropertyName, e.NewValue);            
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject != null)
            {
                AssociatedObject.Loaded += AssociatedObject_Loaded;

                // A null Document leaves the RichTextBox's own document in place.
                if (Document != null)
                {
                    AssociatedObject.Document = Document;
                }
            }
        }

        private void AssociatedObject_Loaded(object d, RoutedEventArgs e)
        {
            m_scrollViewer = FindDescendant<ScrollViewer>(AssociatedObject);
            if (m_scrollViewer != null)
            {
                m_scrollViewer.ScrollChanged += M_scrollViewer_ScrollChanged;
            }
            // Checked once at load so that content short enough to need no scrolling counts as
            // viewed at once: ScrollableHeight is 0, VerticalOffset is 0, and 0 >= 0 holds.
            ValidateReviewedContent();
        }

        /// <summary>
        /// Depth-first search that returns the given element itself when it is a ScrollViewer,
        /// otherwise the first one found while visiting children in index order.
        /// </summary>
        private ScrollViewer FindDescendant<T>(DependencyObject d)
        {           
            var sv = d as ScrollViewer;
            if (sv != null)
            {
                // Found a match. End of recursion.
                return sv;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i) as DependencyObject;

                // recursion
                var match = FindDescendant<T>(child);
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }

        private void M_scrollViewer_ScrollChanged(object d, ScrollChangedEventArgs e)
        {
            if (HasAllContentViewed == false)
            {
                ValidateReviewedContent();
            }
            else
            {
                // Reached on the first scroll event after the flag turned true, so later scrolling
                // no longer runs the check.
                m_scrollViewer.ScrollChanged -= M_scrollViewer_ScrollChanged;
            }
        }

        private void ValidateReviewedContent()
        {
            if (m_scrollViewer != null)
            {
                // Example: with ScrollableHeight 400, scrolling to VerticalOffset 400 sets the
                // flag, while 399 leaves it false.
                if (
                    (m_scrollViewer.VerticalOffset >= m_scrollViewer.ScrollableHeight)                     
                    && HasAllContentViewed == false)
                {
                    HasAllContentViewed = true;
                }
            }
            else
            {
                // Without a ScrollViewer there is no scroll position to measure, so the content
                // counts as viewed.
                HasAllContentViewed = true;
            }
        }
    }
}
