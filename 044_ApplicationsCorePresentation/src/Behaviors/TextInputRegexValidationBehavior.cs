/*
 * Filters what a TextBox accepts by testing the text it would hold against ValidationRegex. Typed
 * text arrives through PreviewTextInput, the space key through PreviewKeyDown, and pastes through
 * the DataObject pasting handler; the first two share MeetsCondition, while pastes build their own
 * candidate string. Marking an event handled or cancelling the paste command drops the input.
 * Handlers are wired in OnAttached and removed in OnDetaching, and the pattern and AllowPaste are
 * read at input time, so changes to them apply while attached.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Environment = System.Environment;

namespace Applications.Core.Presentation.Behaviors;

/// <summary>
/// Blocks typed or space input unless the field's text with the new input appended matches
/// ValidationRegex, and pasted input unless the text the paste would leave matches it; when the
/// pattern is null or empty, every such input is rejected.
/// </summary>
public class TextInputRegexValidationBehavior : Behavior<TextBox>
{
    public static readonly DependencyProperty ValidationRegexProperty =
        DependencyProperty.Register(nameof(ValidationRegex), typeof(string), typeof(TextInputRegexValidationBehavior));

    /// <summary>
    /// Defaults to true, so pastes are checked against the pattern unless this is turned off, in
    /// which case every paste is cancelled.
    /// </summary>
    public static readonly DependencyProperty AllowPasteProperty =
        DependencyProperty.Register(
            nameof(AllowPaste),
            typeof(bool),
            typeof(TextInputRegexValidationBehavior),
            new PropertyMetadata(true)
        );

    public string ValidationRegex
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (string)GetValue(ValidationRegexProperty);
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetValue(ValidationRegexProperty, value);
    }

    public bool AllowPaste
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => (bool)GetValue(AllowPasteProperty);
        [MethodImpl(MethodImplOptions.NoInlining)]
        set => SetValue(AllowPasteProperty, value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnAttached()
    {
        base.OnAttached();

        if (AssociatedObject != null)
        {
            AssociatedObject.PreviewTextInput += Previews_TextInput;
            AssociatedObject.PreviewKeyDown += Previews_KeyDown;

            DataObject.AddPastingHandler(AssociatedObject, PasteHandler);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void PasteHandler(object d, DataObjectPastingEventArgs e)
    {
        if (AllowPaste == false)
            e.CancelCommand();
        else if (e.DataObject.GetDataPresent(DataFormats.Text))
        {
            var text = (string)e.DataObject.GetData(DataFormats.Text);
            var current = AssociatedObject.Text;
            var caret = AssociatedObject.CaretIndex;
            var selectionStart = AssociatedObject.SelectionStart;
            var selectionLength = AssociatedObject.SelectionLength;
            // Removes the selected range, then inserts the clipboard text at the caret index of
            // the shortened string: for "abcdef" with selection start 2, length 2 and caret 2, txt
            // is "abef" and newText is "ab" + paste + "ef".
            var txt = current.Substring(0, selectionStart) + current.Substring(selectionStart + selectionLength);
            var newText = txt.Substring(0, caret) + text + txt.Substring(caret);

            // An empty pattern cancels the paste, as MeetsCondition does for typed input.
            if (string.IsNullOrEmpty(ValidationRegex) || !Regex.IsMatch(newText, ValidationRegex))
                e.CancelCommand();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Previews_KeyDown(object d, KeyEventArgs e)
    {
        // Only the space key is checked here, tested as an appended underscore; every other key
        // returns early, leaving letters and digits to PreviewTextInput.
        var isSpace = false;
        string t = null;

        //check for digits and letters
        if (e.Key >= Key.D0 && e.Key <= Key.D9 || e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9 ||
            e.Key >= Key.A && e.Key <= Key.Z)
            return;
        else if (e.Key == Key.Space)
        {
            t = "_";
            isSpace = true;
        }
        else if (e.Key == Key.Enter
                 || e.Key == Key.Escape
                 || e.Key == Key.Tab
                 || e.Key == Key.Back) return;
        else
            return;

        if (isSpace)
            e.Handled = !MeetsCondition(t);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Previews_TextInput(object d, TextCompositionEventArgs e)
    {
        e.Handled = !MeetsCondition(e.Text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    bool MeetsCondition(string newCharacter)
    {
        var check = false;

        // The candidate is the current text with the input appended at the end, whatever the caret
        // or selection; with no control or no pattern the result stays false and the input is
        // blocked.
        if (AssociatedObject != null && string.IsNullOrEmpty(ValidationRegex) == false)
            check = Regex.IsMatch(AssociatedObject.Text + newCharacter, ValidationRegex);

        return check;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnDetaching()
    {
        // Handlers are removed before base.OnDetaching so AssociatedObject is still set.
        AssociatedObject.PreviewTextInput -= Previews_TextInput;
        AssociatedObject.PreviewKeyDown -= Previews_KeyDown;

        DataObject.RemovePastingHandler(AssociatedObject, PasteHandler);

        base.OnDetaching();
    }
}
