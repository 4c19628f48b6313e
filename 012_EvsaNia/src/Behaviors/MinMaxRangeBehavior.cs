/*
 * Holds two TextBox behaviors. MinMaxRangeBehavior checks each typed composition against the text
 * it would produce. PreventFocusLossIfEmptyBehavior keeps focus in the box until CanCommit allows
 * the text to be pushed to the binding source, either on focus loss or on Return. Derived classes
 * replace CanCommit with their own rule.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace EvsaNia.Behaviors
{
    /// <summary>
    /// Rejects a keystroke when the resulting text is not an integer, is above MaxValue, or is a
    /// negative value below MinValue. A non-negative value below MinValue is let through, as more
    /// digits may still bring it into range.
    /// </summary>
    public class MinMaxRangeBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Both bounds default to 0 when not set, which lets through only values equal to 0.
        /// </summary>
        public int MinValue { get; set; }

        public int MaxValue { get; set; }

        protected override void OnAttached()
        {
            AssociatedObject.PreviewTextInput += OnPreviewTextInput;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewTextInput -= OnPreviewTextInput;
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = AssociatedObject;
            // Builds the text as it would look after typing: the selection is removed, then the
            // input is inserted at the caret. Example: Text "12", caret at 2, no selection, typing
            // "5" gives "125", which is rejected when MaxValue is 100. Typing "-" into an empty
            // box gives "-", which does not parse and is rejected.
            var proposedText = textBox.Text
                .Remove(textBox.SelectionStart, textBox.SelectionLength)
                .Insert(textBox.CaretIndex, e.Text);

            if (string.IsNullOrWhiteSpace(proposedText))
            {
                // An empty result counts as 0, so it passes only when 0 is not above MaxValue.
                proposedText = "0";
            }

            // int.TryParse with default styles accepts leading and trailing spaces and a leading
            // sign, so " 5" and "-5" both parse. Any other non-numeric text, or a value beyond the
            // int range, is rejected.
            if (!int.TryParse(proposedText, out var value))
            {
                e.Handled = true;
                return;
            }

            // Example with MinValue 10 and MaxValue 99: "5" passes so that "57" can follow, while
            // "-5" is rejected because it is negative and below 10.
            if (value > MaxValue || (value < MinValue && value < 0))
            {
                e.Handled = true;
            }
        }
    }

    public class PreventFocusLossIfEmptyBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            // Preview events run before the box loses focus or acts on the key, so marking them
            // handled keeps focus in place or swallows the Return.
            AssociatedObject.PreviewLostKeyboardFocus += OnPreviewLostKeyboardFocus;
            AssociatedObject.PreviewKeyDown += OnPreviewKeyDown;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewLostKeyboardFocus -= OnPreviewLostKeyboardFocus;
            AssociatedObject.PreviewKeyDown -= OnPreviewKeyDown;
        }

        private void OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (CanCommit())
            {
                CommitText();
            }
            else
            {
                // Marking PreviewLostKeyboardFocus handled cancels the focus change, so the user
                // stays in the box until the text passes CanCommit.
                e.Handled = true;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // A Return that can commit is not marked handled, so it still reaches other
                // handlers.
                if (CanCommit())
                {
                    CommitText();
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// The default rule lets any non-blank text commit; FnPPreventFocusLossIfEmptyBehavior
        /// overrides it.
        /// </summary>
        protected virtual bool CanCommit()
        {
            return !string.IsNullOrWhiteSpace(AssociatedObject?.Text);
        }

        private void CommitText()
        {
            // UpdateSource pushes the text explicitly, so the value reaches the source even when
            // the binding would otherwise wait for another trigger. A box with no binding does
            // nothing here.
            var bindingExpression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
            bindingExpression?.UpdateSource();
        }
    }
}
