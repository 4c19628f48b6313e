/*
 * Holds one editable DTSF item with its text, original value, tooltip and error messages, and
 * validates proposed Text values according to Name. The short OEM identifier item works on the
 * first two characters of ValueParameter's display value and accepts only "WM". The VIN item works
 * on the rest of that display value and accepts exactly six digits. A failed check puts an error
 * message into ToolTip and returns a ValidationResult with code -1. A passing or unchecked
 * property clears ToolTip and defers to the base validation.
 */
using Applications.Core;
using BaseServices.Models;
using System.Collections.Generic;
using Common;
using System.Runtime.CompilerServices;
using System;

namespace CCU1Services.Services.Features.DTSF
{
    public class EVCCIDParameter : ObservableObject
    {
        public string Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public IParameter ValueParameter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        private string _text;
        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _text; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetPropertyValue(ref _text, value, true, nameof(Text), true); }
        }

        private int _textValidLength;
        public int TextValidLength
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _textValidLength; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetPropertyValue(ref _textValidLength, value, true, nameof(TextValidLength), false); }
        }

        private string _originalValue;
        public string OriginalValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _originalValue; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetPropertyValue(ref _originalValue, value, true, nameof(OriginalValue), true);  }
        }

        private string _toolTip;
        public string ToolTip
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _toolTip; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetPropertyValue(ref _toolTip, value, true, nameof(ToolTip), true); }
        }

        private Dictionary<string, string> _errorMessageCollection;
        public Dictionary<string, string> ErrorMessageCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _errorMessageCollection; }
            // Assigning null stores an empty dictionary instead, so a later message lookup throws
            // KeyNotFoundException rather than NullReferenceException. Either exception is caught
            // in OnValidateProperty.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { SetPropertyValue(ref _errorMessageCollection, value ?? new Dictionary<string, string>(), true, nameof(ErrorMessageCollection), true);  }
        }

        /// <summary>
        /// Hides the base class's PropertyChanged. OnPropertyChanged raises only this event, and
        /// handlers attached through an ObservableObject reference go to the base event instead.
        /// </summary>
        public new event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EVCCIDParameter()
        {
            // Sets the field directly, bypassing SetPropertyValue, so the collection is never null
            // even before a caller assigns one.
            _errorMessageCollection = new Dictionary<string, string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Applications.Core.ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            try
            {
                if (propertyName == nameof(Text))
                {
                    if (this.Name == Item.DTSF.ItemResources.OEM_Short_Identifier_Name)
                    {
                        // A null ValueParameter gives an empty Value. A display value that is
                        // empty or shorter than two characters gives the fixed fallback string.
                        // Otherwise Value is the display value's first two characters.
                        var Value = ValueParameter == null ? string.Empty : (string.IsNullOrEmpty(ValueParameter.DisplayValue) || ValueParameter.DisplayValue.Length < 2) ? "0000000000000000000000000000000000000000000000000000000000000000" : ValueParameter.DisplayValue.Substring(0, 2);
                        // OriginalValue holds the current part only when that part differs from
                        // the proposed text; otherwise it is cleared.
                        if (!string.IsNullOrEmpty(Value) && !Object.Equals(Value, proposedValue))
                        {
                            OriginalValue = Value;
                        }
                        else
                        {
                            OriginalValue = string.Empty;
                        }
                        // The message must already be in ErrorMessageCollection under this key. A
                        // missing key throws, and the method then ends in the catch with a code 0
                        // result.
                        var invalidResponse = this.ErrorMessageCollection["0000000000000000000000000000000000000000000000000000000000000011"];
                        // A null proposedValue throws on ToString and likewise ends in the catch.
                        if (proposedValue.ToString().Length != 2)
                        {
                            ToolTip = invalidResponse;
                            return new ValidationResult(null, -1, invalidResponse, invalidResponse);
                        }
                        else
                        {
                            string checkData = proposedValue.ToString();

                            for (int iter = 0; iter < checkData.Length; iter++)
                            {
                                // Each character must be a letter and uppercase, so "wm" or "W1"
                                // fails here.
                                if (((Char.IsLetter(checkData[iter]) == false) || (Char.IsUpper(checkData[iter]) == false)))
                                {
                                    ToolTip = invalidResponse;
                                    return new ValidationResult(null, -1, invalidResponse, invalidResponse);
                                }
                            }
                            // Passing the letter check is not enough: "AB" reaches this point and
                            // is still rejected, since only "WM" is accepted.
                            if (!proposedValue.ToString().Equals("WM"))
                            {
                                ToolTip = ErrorMessageCollection["0000000000000000000000000000000000000000000000000000000000000044"];
                                return new ValidationResult(null, -1, invalidResponse, invalidResponse);
                            }
                        }
                    }
                    else if (this.Name == Item.DTSF.ItemResources.VIN_Name)
                    {
                        // Substring(2) takes everything after the first two characters, the part
                        // the OEM item does not use. For example, a display value "WM123456" gives
                        // "123456".
                        var Value = ValueParameter == null ? string.Empty : (string.IsNullOrEmpty(ValueParameter.DisplayValue) || ValueParameter.DisplayValue.Length < 2) ? "01-01-2020" : ValueParameter.DisplayValue.Substring(2);
                        if (!string.IsNullOrEmpty(Value) && !Object.Equals(Value, proposedValue))
                        {
                            OriginalValue = Value;
                        }
                        else
                        {
                            OriginalValue = string.Empty;
                        }
                        var invalidResponse = ErrorMessageCollection["0000000000000000000000000000000000000000000000000000000000000055"];
                        // Exactly six characters are required, each a digit as Char.IsDigit judges
                        // it. "123456" passes, and "12345A" fails at its last character.
                        if (proposedValue.ToString().Length != 6)
                        {
                            ToolTip = invalidResponse;
                            return new ValidationResult(null, -1, invalidResponse, invalidResponse);
                        }
                        else
                        {
                            string checkData = proposedValue.ToString();

                            for (int iter = 0; iter < checkData.Length; iter++)
                            {
                                if ((Char.IsDigit(checkData[iter]) == false))
                                {
                                    ToolTip = invalidResponse;
                                    return new ValidationResult(null, -1, invalidResponse, invalidResponse);
                                }
                            }
                        }
                    }
                }
                // Reached for every property that passed a check above or had no check. Clearing
                // ToolTip drops an earlier error once Text is valid, except when ToolTip or
                // OriginalValue is itself the property being validated.
                if (propertyName != nameof(ToolTip) && (propertyName != nameof(OriginalValue)))
                {
                    ToolTip = null;
                }
                return base.OnValidateProperty(propertyName, currentValue, proposedValue);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.ERR);
            }
            // Reached only after an exception. The result has code 0 and no messages, and ToolTip
            // is left as it was.
            return new ValidationResult(null, 0, null, null);
        }
    }
}
