/*
 * Turns a TextBox into an overwrite-only time mask. A typed digit replaces the character at the
 * caret and advances the caret, Backspace writes '_' one place back, and every other typed
 * character is swallowed. After each such edit, text that is not exactly six digits marks the Text
 * binding invalid with the TIMETOOLTIP resource string. On Enter or loss of focus the digits are
 * collected: six of them become the text and the remembered value, otherwise the remembered value
 * is put back. Focus then moves to the next element.
 */
using Microsoft.Xaml.Behaviors;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EvsaNia.Behaviors
{
    public class TimeMaskedTextBoxBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Holds the last accepted six-digit text, which is restored when an edit ends incomplete;
        /// OnAttached replaces this default with whatever text the box holds at that moment.
        /// </summary>
        private string _previousValidValue = "000000"; // Default time mask

        protected override void OnAttached()
        {
            base.OnAttached();
            _previousValidValue = AssociatedObject.Text; // Store initial value
            AssociatedObject.PreviewKeyDown += AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewTextInput += AssociatedObject_PreviewTextInput;
            AssociatedObject.LostFocus += OnLostFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewKeyDown -= AssociatedObject_PreviewKeyDown;
            AssociatedObject.PreviewTextInput -= AssociatedObject_PreviewTextInput;
            AssociatedObject.LostFocus -= OnLostFocus;
            base.OnDetaching();
        }

        private void AssociatedObject_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Backspace is marked handled so the TextBox's own deletion does not run and shorten
            // the text; the mask length stays fixed.
            if (e.Key == Key.Back)
            {
                HandleBackspace();
                e.Handled = true;

                if (sender is TextBox textBox)
                {
                    // Any remaining '_' fails the six-digit check, as in "12_456", and the Text
                    // binding is then marked invalid.
                    if (!Regex.IsMatch(textBox.Text, @"^\d{6}$"))
                    {
                        SetValidationError(textBox, Application.Current.Resources["TIMETOOLTIP"].ToString());
                    }
                }
            }
            else if (e.Key == Key.Return)
            {
                OnLostFocus(sender, e);
                e.Handled = true;
            }
        }

        private void AssociatedObject_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (char.IsDigit(e.Text[0]))
            {
                InsertDigit(e.Text[0]);
                e.Handled = true;

                if (sender is TextBox textBox)
                {
                    if (!Regex.IsMatch(textBox.Text, @"^\d{6}$"))
                    {
                        SetValidationError(textBox, Application.Current.Resources["TIMETOOLTIP"].ToString());
                    }
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        private void HandleBackspace()
        {
            int caretIndex = AssociatedObject.CaretIndex;
            if (caretIndex > 0)
            {
                char[] textArray = AssociatedObject.Text.ToCharArray();
                // Backspace with the caret at 3 in "123456" gives "12_456" with the caret at 2;
                // with the caret at 0 nothing changes.
                textArray[caretIndex - 1] = '_'; // Reset previous position to '_'
                AssociatedObject.Text = new string(textArray);
                AssociatedObject.CaretIndex = caretIndex - 1;
            }
        }

        private void InsertDigit(char digit)
        {
            int caretIndex = AssociatedObject.CaretIndex;
            string currentText = AssociatedObject.Text;
            // With the caret at the end the digit is dropped, so the text never grows. Caret 2 in
            // "12_456" with 3 typed gives "123456" and caret 3; the caret is set again because
            // assigning Text moves it.
            if (caretIndex < currentText.Length)
            {
                char[] textArray = currentText.ToCharArray();
                textArray[caretIndex] = digit;
                AssociatedObject.Text = new string(textArray);
                AssociatedObject.CaretIndex = caretIndex + 1; // Move caret forward
            }
        }

        private void ValidateAndRestore()
        {
            // Only digits are kept: "12_456" yields five digits and brings back the previous
            // value, while "12:34:56" yields "123456", which is stored.
            string filteredDigits = new string(AssociatedObject.Text.Where(char.IsDigit).ToArray());

            if (filteredDigits.Length == 6)
            {
                AssociatedObject.Text = filteredDigits; // Keep as typed, even if values are "invalid"
                _previousValidValue = filteredDigits;
            }
            else
            {
                AssociatedObject.Text = _previousValidValue; // Restore last valid value if not complete
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            ValidateAndRestore();

            var tr = new TraversalRequest(FocusNavigationDirection.Next);

            // Only when the first focus move succeeds is the same request made again through
            // Dispatcher.Invoke at Background priority.
            if (AssociatedObject.MoveFocus(tr))
            {
                // Ensure the focus moves after the UI is updated
                AssociatedObject.Dispatcher.Invoke(() => AssociatedObject.MoveFocus(tr), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void SetValidationError(TextBox textBox, string errorMessage)
        {
            // Without a Text binding there is nothing to mark, so the message is dropped;
            // MarkInvalid attaches the error to the binding so Validation.HasError becomes true.
            BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            if (bindingExpression != null)
            {
                // Create a validation error manually
                var validationError = new ValidationError(new ExceptionValidationRule(), bindingExpression, errorMessage, null);

                // Explicitly cast BindingExpression to BindingExpressionBase
                Validation.MarkInvalid((BindingExpressionBase)bindingExpression, validationError);
            }
        }
    }
}
