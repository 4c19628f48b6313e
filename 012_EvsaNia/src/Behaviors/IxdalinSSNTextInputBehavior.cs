/*
 * Restricts a TextBox to digit entry and adds a tooltip and click-away focus handling. Typed text
 * is rejected unless every character is a digit, Space is swallowed at key-down, and pasting is
 * cancelled outright. Once the box is loaded, the behavior watches mouse presses on the whole
 * window and moves focus onward when a click lands outside the box while it holds focus.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    public class IxdalinSSNTextInputBehavior : Behavior<TextBox>
    {
        private Window _window;
        private ToolTip _toolTip;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            DataObject.AddPastingHandler(AssociatedObject, OnPaste);
            AssociatedObject.MouseEnter += AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave  += AssociatedObject_MouseLeave;
            AssociatedObject.Loaded += (s, e) =>
            {
                // The window is known only after Loaded. It is kept so that OnDetaching can unhook
                // the same instance.
                _window = Window.GetWindow(AssociatedObject);
                if (_window != null)
                {
                    _window.PreviewMouseDown += Window_PreviewMouseDown;
                }
            };
        }
        
       

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            DataObject.RemovePastingHandler(AssociatedObject, OnPaste);
            AssociatedObject.MouseEnter -= AssociatedObject_MouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObject_MouseLeave;
            if (_window != null)
            {
                _window.PreviewMouseDown -= Window_PreviewMouseDown;
            }
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the input. An empty composition passes because All is true
            // for empty text, and char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            e.Handled = !IsDigit(e.Text);
        }

        /// <summary>
        /// Handle Space Key in the Key Down fro SSN Text Boxes
        /// </summary>
        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked here because a WPF TextBox does not pass it through
            // PreviewTextInput.
            if(e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Cancel Paste Operation for Ixdalin SSN Text Fields
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // Cancels every paste, even a paste of digits only.
            e.CancelCommand();
        }

        /// <summary>
        /// A click is ignored when its source is any TextBox, including a different one, or an
        /// element inside this box. Any other click while focus is within this box pushes focus to
        /// the next element in tab order.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Check if the click is outside the TextBox
            if (AssociatedObject.IsKeyboardFocusWithin && !(e.OriginalSource is TextBox)
                && !(e.OriginalSource is Visual source && AssociatedObject.IsAncestorOf(source)))
            {
                // Move focus to the next focusable element
                AssociatedObject.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private void AssociatedObject_MouseEnter(object sender, MouseEventArgs e)
        {
            // A new ToolTip is built on each mouse entry and removed on leave. Its text comes from
            // an application resource looked up by key, which must be present because the value is
            // converted with ToString.
            _toolTip = new ToolTip();
            _toolTip.Content = Application.Current.Resources["BOSCHCCUMINLENGTH"].ToString();
            this.AssociatedObject.ToolTip = _toolTip;
            
        }
        
        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {            
            this.AssociatedObject.ToolTip = null;            
        }
        #region Additional Methods

        /// <summary>
        /// Checks whether the given text is a valid number
        /// </summary>
        /// <param name="text">Text to be validated</param>
        /// <returns>Boolean value indicating whether the given text is a valid number</returns>
        private bool IsDigit(string text) => text.All(c => char.IsDigit(c));

        #endregion
    }
}
