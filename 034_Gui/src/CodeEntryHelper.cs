using System;
using System.Windows.Forms;

/// <summary>
/// Moves the caret through a code that is typed into several boxes, one part each.
/// </summary>
internal sealed class CodeEntryHelper
{
    /// <summary>Only letters, digits and editing keys go into a code part.</summary>
    public bool Accepts(char keyChar) => char.IsLetterOrDigit(keyChar) || char.IsControl(keyChar);

    /// <summary>A full part hands the caret on to the next one.</summary>
    public void Advance(TextBox[] parts, TextBox part)
    {
        int index = Array.IndexOf(parts, part);
        if (part.TextLength >= part.MaxLength && index < parts.Length - 1)
            parts[index + 1].Focus();
    }

    /// <summary>Backspace in an empty part goes back to the one before.</summary>
    public void StepBack(TextBox[] parts, TextBox part, Keys key)
    {
        int index = Array.IndexOf(parts, part);
        if (key == Keys.Back && part.TextLength == 0 && index > 0)
            parts[index - 1].Focus();
    }
}
