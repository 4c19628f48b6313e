/*
 * Switches a ContentControl between a display template and an editing template. Attaching shows
 * Template. A double click sets IsInEditMode and swaps in EditingTemplate, or the selector's
 * choice when EditingTemplateSelector is set. Losing focus, or pressing Enter when
 * ExitEditModeOnEnterKey is true, calls ExitEditMode to restore Template. The three event handlers
 * are hooked in OnAttached and unhooked in OnDetaching, and bindings can read IsInEditMode while
 * only these handlers change it.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Applications.Core.Presentation.Behaviors
{
    public class ContentControlEditingModeBehavior : Behavior<ContentControl>
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(DataTemplate), typeof(ContentControlEditingModeBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty EditingTemplateProperty = DependencyProperty.Register("EditingTemplate", typeof(DataTemplate), typeof(ContentControlEditingModeBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty EditingTemplateSelectorProperty = DependencyProperty.Register("EditingTemplateSelector", typeof(DataTemplateSelector), typeof(ContentControlEditingModeBehavior), new PropertyMetadata(null));
        public static readonly DependencyProperty IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(ContentControlEditingModeBehavior), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to false, so unless it is turned on only a loss of focus leaves edit mode.
        /// </summary>
        public static readonly DependencyProperty ExitEditModeOnEnterKeyProperty = DependencyProperty.Register("ExitEditModeOnEnterKey", typeof(bool), typeof(ContentControlEditingModeBehavior), new PropertyMetadata(false));

        public bool ExitEditModeOnEnterKey
        {
            get { return (bool)GetValue(ExitEditModeOnEnterKeyProperty); }
            set { SetValue(ExitEditModeOnEnterKeyProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            private set { SetValue(IsInEditModeProperty, value); }
        }

        public DataTemplate Template
        {
            get { return (DataTemplate)GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        public DataTemplate EditingTemplate
        {
            get { return (DataTemplate)GetValue(EditingTemplateProperty); }
            set { SetValue(EditingTemplateProperty, value); }
        }

        public DataTemplateSelector EditingTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(EditingTemplateSelectorProperty); }
            set { SetValue(EditingTemplateSelectorProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Template is copied only here and in ExitEditMode, so a later change to Template
            // shows after the next exit; if Template is still null at this point the
            // ContentTemplate is cleared.
            AssociatedObject.ContentTemplate = this.Template;
            // KeyDown bubbles, so keys pressed in elements inside the content reach this handler
            // unless one of them marks the event handled.
            AssociatedObject.KeyDown += this.AssociatedObject_PreviewKeyDown;
            AssociatedObject.MouseDoubleClick += this.AssociatedObject_MouseDoubleClick;
            AssociatedObject.LostFocus += AssociatedObject_OnLostFocus;
        }

        private void AssociatedObject_PreviewKeyDown(object d, System.Windows.Input.KeyEventArgs e)
        {
            if (ExitEditModeOnEnterKey && e.Key == System.Windows.Input.Key.Return)
            {
                ExitEditMode();
            }
        }

        /// <summary>
        /// LostFocus is a bubbling routed event, so focus leaving any element inside the editing
        /// template also ends edit mode, not only focus leaving the ContentControl itself.
        /// </summary>
        protected virtual void AssociatedObject_OnLostFocus(object d, RoutedEventArgs e)
        {
            ExitEditMode();
        }

        private void ExitEditMode()
        {
            this.IsInEditMode = false;
            AssociatedObject.ContentTemplate = this.Template;
        }

        /// <summary>
        /// Asked on each double click before the editing template is set; false keeps the control
        /// as it is.
        /// </summary>
        protected virtual bool AssociatedObject_CanSetEditingTemplate(object sender, MouseButtonEventArgs e) => true;

        private void AssociatedObject_MouseDoubleClick(object d, MouseButtonEventArgs e)
        {
            if (!AssociatedObject_CanSetEditingTemplate(d, e))
            {
                return;
            }

            this.IsInEditMode = true;
            var dataTemplate = this.EditingTemplate;
            // A selector takes precedence over EditingTemplate, and whatever it returns, null
            // included, becomes the ContentTemplate.
            if (EditingTemplateSelector != null)
            {
                dataTemplate = EditingTemplateSelector.SelectTemplate(AssociatedObject.Content, AssociatedObject);
            }

            AssociatedObject.ContentTemplate = dataTemplate;
            // Marking the double click handled keeps other handlers from also acting on it.
            e.Handled = true;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.KeyDown -= this.AssociatedObject_PreviewKeyDown;
            AssociatedObject.MouseDoubleClick -= this.AssociatedObject_MouseDoubleClick;
            AssociatedObject.LostFocus -= AssociatedObject_OnLostFocus;
            base.OnDetaching();
        }
    }
}
