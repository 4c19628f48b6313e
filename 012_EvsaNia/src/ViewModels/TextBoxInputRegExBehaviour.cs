/*
 * Filters edits to an attached TextBox before they land. For typed characters, pastes, and
 * Backspace or Delete, the handlers compute the text as it would read after the edit. Typed and
 * pasted text go through ValidateText, which applies the regular expression, then a numeric range,
 * then an optional integer check. A rejected keystroke is marked handled and a rejected paste is
 * cancelled. EmptyValue acts as placeholder text: it is shown when a deletion would leave the box
 * empty, and cleared before typing. OnAttached and OnDetaching add and remove the same three
 * handlers.
 */
using Common;
using Common.Models;
using Microsoft.Xaml.Behaviors;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class TextBoxInputRegExBehaviour : Behavior<TextBox>
    {
        private string _className = "TextBoxInputRegExBehaviour";

        #region properties                  
        #region TextRegularExpression
        /// <summary>
        /// Regular expression dependency property
        /// </summary>
        public static readonly DependencyProperty TextValidationExpressionProperty =
          DependencyProperty.Register("TextValidationExpression", typeof(string),
          typeof(TextBoxInputRegExBehaviour), new FrameworkPropertyMetadata(".*"));

        /// <summary>
        /// Gets or sets the Regular expression
        /// </summary>
        public string TextValidationExpression
        {
            get
            {
                // The registered default ".*" matches any text, so without a bound expression only
                // the range and integer checks apply.
                return (string)GetValue(TextValidationExpressionProperty);
            }
            set
            {
                SetValue(TextValidationExpressionProperty, value);
            }
        }
        #endregion

        #region MaxLenght
        /// <summary>
        ///  MaxLenght dependency property
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty =
          DependencyProperty.Register("MaxLength", typeof(int),
          typeof(TextBoxInputRegExBehaviour), new FrameworkPropertyMetadata(int.MinValue));

        /// <summary>
        ///  Gets or sets the MaxLength
        /// </summary>
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }
        #endregion
        #region MaxValue
        /// <summary>
        ///  MaxValue dependency property
        /// </summary>
        public static readonly DependencyProperty MaxValueProperty =
          DependencyProperty.Register("MaxValue", typeof(int),
          typeof(TextBoxInputRegExBehaviour), new FrameworkPropertyMetadata(int.MaxValue));

        /// <summary>
        ///  Gets or sets the MaxValue
        /// </summary>
        public int MaxValue
        {
            // Compared against the text parsed as a double. The bound is inclusive, so with
            // MaxValue 100 the text "100" passes and "100.5" fails.
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        #endregion
        #region MinValue
        /// <summary>
        ///  MinValue dependency property
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
          DependencyProperty.Register("MinValue", typeof(int),
          typeof(TextBoxInputRegExBehaviour), new FrameworkPropertyMetadata(int.MinValue));

        /// <summary>
        ///  Gets or sets the MinValue
        /// </summary>
        public int MinValue
        {
            // Inclusive lower bound, applied the same way. Partial entries are also checked: with
            // MinValue 10, typing the first digit "5" of "50" is rejected.
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        #endregion
        #region EmptyValue
        /// <summary>
        ///  EmptyValue dependency property
        /// </summary>
        public static readonly DependencyProperty EmptyValueProperty =
          DependencyProperty.Register("EmptyValue", typeof(string),
          typeof(TextBoxInputRegExBehaviour), null);

        /// <summary>
        ///  Gets or sets the EmptyValue
        /// </summary>
        public string EmptyValue
        {
            // Registered with no metadata, so it defaults to null, and PreviewKeyDownHandler then
            // returns at once.
            get { return (string)GetValue(EmptyValueProperty); }
            set { SetValue(EmptyValueProperty, value); }
        }
        #endregion
        #region ValidationType
        /// <summary>
        ///  ValidationType dependency property
        /// </summary>
        public static readonly DependencyProperty ValidationTypeProperty =
          DependencyProperty.Register("ValidationType", typeof(string),
          typeof(TextBoxInputRegExBehaviour), new FrameworkPropertyMetadata("Text"));

        /// <summary>
        ///  Gets or sets the ValidationType
        /// </summary>
        public string ValidationType
        {
            // Only the exact string "Integer" adds an extra check; the default "Text" and any
            // other value do not.
            get { return (string)GetValue(ValidationTypeProperty); }
            set { SetValue(ValidationTypeProperty, value); }
        }
        #endregion
        #endregion

        #region methods
        protected override void OnAttached()
        {
            string strMethodName = "OnAttached";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
            // The handlers are attached right after base.OnAttached; OnDetaching must remove
            // exactly these three.
            base.OnAttached();
            // add event handler for PreviewTextInput of the attached TextBox
            this.AssociatedObject.PreviewTextInput += PreviewTextInputHandler;
            // add event handler for Backspace and Delete keys
            this.AssociatedObject.PreviewKeyDown += PreviewKeyDownHandler;
            // add event handler for pasting text
            DataObject.AddPastingHandler(this.AssociatedObject, PastingHandler);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
        }

        protected override void OnDetaching()
        {
            string strMethodName = "OnDetaching";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
            base.OnDetaching();
            // remove event handler for PreviewTextInput
            this.AssociatedObject.PreviewTextInput -= PreviewTextInputHandler;
            // remove event handler for Backspace and Delete keys
            this.AssociatedObject.PreviewKeyDown -= PreviewKeyDownHandler;
            // remove event handler for pasting text
            DataObject.RemovePastingHandler(this.AssociatedObject, PastingHandler);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
        }

        /// <summary>
        /// PreviewTextInput Event handler
        /// </summary>
        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            // Clears the placeholder before the candidate is built, so it never becomes part of
            // the validated text. The clearing is not undone if the keystroke is then rejected.
            if (this.AssociatedObject.Text == EmptyValue)
            {
                this.AssociatedObject.Text = string.Empty;
            }
            string text;
            // Inserting past the end of the string would throw ArgumentOutOfRangeException, so in
            // that case the current text is validated without the new input.
            if (this.AssociatedObject.Text.Length < this.AssociatedObject.CaretIndex)
            {
                text = this.AssociatedObject.Text;
            }
            else
            {
                //Remaining text after removing selected text.
                string remainingTextAfterRemoveSelection;
                // With a selection, the input replaces it. Text "123" with "2" selected (start 1)
                // and "9" typed gives "13", then "193". Without a selection, "9" at caret 3 gives
                // "1239".
                text = TreatSelectedText(out remainingTextAfterRemoveSelection) ?
                  remainingTextAfterRemoveSelection.Insert(this.AssociatedObject.SelectionStart, e.Text)
                  : this.AssociatedObject.Text.Insert(this.AssociatedObject.CaretIndex, e.Text);
            }
            // Handled = true keeps the character from reaching the TextBox.
            e.Handled = !ValidateText(text);
        }

        /// <summary>
        /// Handles Backspace and Delete so that a text box left empty shows the EmptyValue text
        /// </summary>
        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Only matters when a placeholder is defined; otherwise deletions are left to the
            // TextBox.
            if (string.IsNullOrEmpty(EmptyValue))
                return;
            // Stays null when no result was computed, such as for other keys or Backspace at
            // position 0. Null is not treated as empty below.
            string text = null;

            // Handle the Backspace key
            if (e.Key == Key.Back)
            {
                if (!TreatSelectedText(out text))
                {
                    // Removes the character before the caret. Text "5" with SelectionStart 1
                    // becomes "", which triggers the placeholder.
                    if (this.AssociatedObject.SelectionStart > 0)
                        text = this.AssociatedObject.Text.Remove(this.AssociatedObject.SelectionStart - 1, 1);
                }
            }
            // Handle the Delete key
            else if (e.Key == Key.Delete)
            {
                // If text was selected, delete it
                if (!TreatSelectedText(out text) && this.AssociatedObject.Text.Length > this.AssociatedObject.SelectionStart)
                {
                    // Otherwise delete next symbol
                    text = this.AssociatedObject.Text.Remove(this.AssociatedObject.SelectionStart, 1);
                }
            }

            // Only a deletion that leaves exactly nothing shows the placeholder. Any non-empty
            // result is left to the TextBox to perform.
            if (text == string.Empty)
            {
                // If resulting string is empty - set special predefined text
                this.AssociatedObject.Text = EmptyValue;
                // After Backspace, the selection start is moved forward by one.
                if (e.Key == Key.Back)
                    ++this.AssociatedObject.SelectionStart;

                // Marks the key handled, so the TextBox does not also delete from the placeholder
                // just set.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Paste event handler
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes without text are cancelled. Pasted text is validated as merged into the
            // existing text, replacing any selection.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Converts the clipboard text format to a string before merging.
                string pastedText = Convert.ToString(e.DataObject.GetData(DataFormats.Text));
                string remainingTextAfterRemoveSelection;
                // Falls back to the whole current text when nothing is selected, or when the
                // selection starts at or after the end and no remainder was produced.
                if (!TreatSelectedText(out remainingTextAfterRemoveSelection) || remainingTextAfterRemoveSelection == null)
                    remainingTextAfterRemoveSelection = this.AssociatedObject.Text;
                // Inserts at SelectionStart. For example, "12" with the caret at 2 and "3" pasted
                // gives "123", which is then validated as a whole.
                string text = remainingTextAfterRemoveSelection.Insert(this.AssociatedObject.SelectionStart, pastedText);
                if (!ValidateText(text))
                    e.CancelCommand();
            }
            else
                e.CancelCommand();
        }

        /// <summary>
        /// Validate certain text by our regular expression
        /// and text length conditions
        /// </summary>
        private bool ValidateText(string text)
        {
            string strMethodName = "ValidateText";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE))
            {
                List<Argument> arg = new List<Argument>()
                            {
                                new Argument{Name="text", Value=text, Type="string"}
                            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName, arg), Applications.Core.LogLevel.TRACE);
            }
            // Empty text and the placeholder always pass, so a field can be cleared whatever the
            // pattern and range.
            if (string.IsNullOrEmpty(text) || text == EmptyValue)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = true }), Applications.Core.LogLevel.TRACE);
                return true;
            }

            // The regular expression is built on each call and matched case-insensitively. IsMatch
            // succeeds on a match anywhere, so only an anchored pattern checks the whole text.
            if (!new System.Text.RegularExpressions.Regex(TextValidationExpression, System.Text.RegularExpressions.RegexOptions.IgnoreCase).IsMatch(text))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = false }), Applications.Core.LogLevel.TRACE);
                return false;
            }
            else
            {
                double iText;
                // The range check runs only for text that parses as a double under the current
                // culture. Text that matches the pattern but is not numeric skips it.
                if (double.TryParse(text, out iText))
                {
                    if (iText > MaxValue || iText < MinValue)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = false }), Applications.Core.LogLevel.TRACE);
                        return false;
                    }
                }

                if (ValidationType == "Integer")
                {
                    int intResult = 0;
                    // "1.5" can pass the range check yet fail here, because int.TryParse rejects
                    // fractional text.
                    if (!int.TryParse(text, out intResult))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = false }), Applications.Core.LogLevel.TRACE);
                        return false;
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = true }), Applications.Core.LogLevel.TRACE);
                return true;
            }
        }

        /// <summary>
        /// If some text is selected in text box we should process it, treat it (remove it)
        /// </summary>
        /// <param name="text">Text remaining after the selection is removed</param>
        private bool TreatSelectedText(out string text)
        {
            string strMethodName = "TreatSelectedText";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
            // Null unless a remainder is actually computed below.
            text = null;
            // No selection returns false, so callers use their own insert or delete path.
            if (this.AssociatedObject.SelectionLength <= 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = false }), Applications.Core.LogLevel.TRACE);
                return false;
            }

            int len = this.AssociatedObject.Text.Length;
            // A selection that starts at or after the end returns true with text still null.
            if (this.AssociatedObject.SelectionStart >= len)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = true }), Applications.Core.LogLevel.TRACE);
                return true;
            }
            if (this.AssociatedObject.SelectionStart + this.AssociatedObject.SelectionLength >= len)
            {
                // Trims the TextBox's own selection to end at the last character, which changes
                // the control's selection as a side effect.
                this.AssociatedObject.SelectionLength = len - this.AssociatedObject.SelectionStart;
            }
            // Text "abcd" with start 1 and length 2 leaves "ad".
            text = this.AssociatedObject.Text.Remove(this.AssociatedObject.SelectionStart, this.AssociatedObject.SelectionLength);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName, null, new ReturnValue { Type = "bool", Value = true }), Applications.Core.LogLevel.TRACE);
            return true;
        }
        #endregion
    }
}
