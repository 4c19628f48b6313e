/*
 * Backs a section input panel that pairs a text entry with a send button. The entered text in
 * TextValue enables the send command only when it has non-whitespace content. Running the command
 * logs entry, passes the row's parameter ID and the text to Mediator, then logs exit. The panel
 * expects its inherited DataRow to be a NorledorSectionRow, which also sets the validation format
 * string.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Applications.Core;
using EvsaNia.ViewModels;
using TorveTro.Models;
using Common.Models;
using Common;
using static Strings.StringLookup;

namespace SectionInputPanels;

internal class TextButtonPanel : DataModelPanel
{
    /// <summary>
    /// Class name used in log messages, filled from the string lookup in the constructor.
    /// </summary>
    private string className;

    private bool isButtonOn;

    private string textValidationValue;

    private string textValue;

    private string valueText;

    private readonly ICommand sendButtonClickCommand;

    public bool IsButtonOn
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return isButtonOn;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            // Goes through SetPropertyValue, unlike the TextValue and Value setters, which only
            // store the field.
            SetPropertyValue(ref isButtonOn, value, true, "IsButtonOn", false);
        }
    }

    public string TextValidationValue
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Recomputed on every read when the row is a NorledorSectionRow whose ValueParameter
            // has a MinLimit that parses as a double; otherwise the stored value, from the
            // constructor or the setter, is returned unchanged.
            if (base.DataRow is NorledorSectionRow norledorSectionRow && norledorSectionRow.ValueParameter != null && double.TryParse(norledorSectionRow.ValueParameter.MinLimit, out var result))
            {
                // A negative minimum selects a width-7 number format, anything else a width-8
                // integer format: a MinLimit of "-5" gives "{1,7:N}", while "0" or "12" gives
                // "{1,8:D}". The field is written directly, so no change notification is raised
                // here.
                textValidationValue = ((result < 0.0) ? "{1,7:N}" : "{1,8:D}");
            }
            return textValidationValue;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetPropertyValue(ref textValidationValue, value, true, "TextValidationValue", false);
        }
    }

    public string TextValue
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return textValue;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            // Plain store with no change notification; CanExecuteSendButtonClickCommand reads this
            // value to decide whether the send button is enabled.
            textValue = value;
        }
    }

    public string Value
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return valueText;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            valueText = value;
        }
    }

    public ICommand SendButtonClickCommand
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return sendButtonClickCommand;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public TextButtonPanel()
    {
        className = wrLcWyFrxt(82566);
        textValidationValue = wrLcWyFrxt(70366);
        sendButtonClickCommand = new RelayCommand(ExecuteSendButtonClickCommand, CanExecuteSendButtonClickCommand);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanExecuteSendButtonClickCommand(object d)
    {
        // Null, empty or whitespace-only text disables the send command.
        return !string.IsNullOrWhiteSpace(TextValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteSendButtonClickCommand(object parameter)
    {
        string methodName = wrLcWyFrxt(82504);
        // The argument list is built only when verbose logging is on, so the usual path skips that
        // allocation.
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
        {
            List<Argument> inputs = new List<Argument>
            {
                new Argument
                {
                    Name = "parameter",
                    Value = parameter,
                    Type = wrLcWyFrxt(4022)
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, wrLcWyFrxt(2650), className, methodName, inputs, null, null), LogLevel.Verbose);
        }
        // Assumes DataRow is a NorledorSectionRow; any other row type throws an invalid cast here.
        NorledorSectionRow norledorSectionRow = (NorledorSectionRow)base.DataRow;
        // The value parameter's ID takes precedence; the button parameter's ID is used only when
        // ValueParameter is null.
        Mediator.Instance.OnButtonClicked((norledorSectionRow.ValueParameter != null) ? norledorSectionRow.ValueParameter.ID : norledorSectionRow.ButtonParameter.ID, TextValue);
        // This exit entry is written without the CanLogMsg check; only the entry log's argument
        // building is guarded.
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, wrLcWyFrxt(2670), className, methodName, null, null, null), LogLevel.Verbose);
    }
}
