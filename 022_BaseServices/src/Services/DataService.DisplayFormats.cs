/*
 * Turns a parameter's value into display text chosen by a display-format string.
 * GetDisplayValueFromDisplayFormat is the entry point. A format ending in D plus optional dots
 * becomes a percentage. Listed time and date strings go to FormatTimeSpan and FormatDateTime. The
 * BCD, version and ASCII names go to the private helpers here, which read raw bytes from
 * Properties.Offset for BitLength / 8 bytes. Any other format returns the input unchanged. The
 * helpers share only _className, used in the enter and exit log lines each one writes through
 * MsgLogger.
 */
namespace BaseServices.Services
{
    using Applications.Core;
    using Common;
    using Common.Models;
    using BaseServices.Models;
    using System.Runtime.CompilerServices;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using MetadataServices.Metadata;


    /// <summary>
    /// This class implements the <see cref="IDataService"/> interface
    /// </summary>
    public partial class DataService : IDataService
    {
        #region Methods



        /// <summary>
        /// Gets a value based on the given value and the data format.
        /// </summary>
        /// <param name="displayFormat">passed in display format</param>
        /// <param name="displayValue">passed in value to be formatted</param>
        /// <param name="parameter">parameter to be used with some format values</param>
        /// <returns>The formatted value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetDisplayValueFromDisplayFormat(string displayFormat, string displayValue, Models.Parameter parameter)
        {
            string CurrentMethod = Globals.GetCurrentMethod().GetFriendlyName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Enter, this._className, CurrentMethod), LogLevel.Info);

            string returnValue = string.Empty;
            // A null format skips the percentage check, and the switch below matches no case for
            // null, so the value comes back as given.
            if (displayFormat != null)
            {
                //Regex to extract the number of decimal places
                Regex regex = new Regex(@".(D(\.)*)$");
                // The pattern needs any one character before a final D, optionally followed by
                // dots, at the very end of the format. So "0D" and "xD.." match, but "D" alone or
                // "xDy" do not; group 2 is the dot group.
                Match match = regex.Match(displayFormat);
                if (match != null && match.Success)
                {
                    string displayFormatDecimalPlaces = "F2";
                    // Each dot after the D is one decimal place (the group captures once per dot):
                    // "xD." gives "F1", "xD..." gives "F3", while "xD" with no dots keeps the default "F2".
                    if( match.Groups[2].Success )
                    {
                        displayFormatDecimalPlaces = "F" + string.Format("{0}", match.Groups[2].Captures.Count);
                    }
                    double displayValueCalc = Convert.ToDouble(displayValue);
                    // The number is only suffixed with %, not multiplied by 100: with "xD." a
                    // value of "12.345" gives "12.3%", using the current culture's decimal
                    // separator.
                    returnValue = string.Format("{0:" + displayFormatDecimalPlaces + "}" + "%", displayValueCalc);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);

                    return returnValue;                    
                }
            }

            // Only exact, case-sensitive matches of the strings below pick a helper. The time
            // strings go to FormatTimeSpan and the two d-MMM-yyyy strings to FormatDateTime, each
            // given the display value, format and parameter.
            switch (displayFormat)
            {
                case "HH:mm:ss":
                case "HH:mm":
                case "mm:ss":
                case "hmm aa":
                case "hh:mm aa":
                case "h:mm aa":
                case "mmm dd, H:mm:ss tt":
                case "MM/dd/yyyy HH:mm:ss.f":
                case "MM/dd/yyyy HH:mm:ss":
                case "tt hh:mm":
                case "mm:ss.fff":
                case "mmmm dd, yyyy H:mm:ss tt":
                case "yyyy-MM-dd HH:mm:ss":
                case "yyyy-MM-dd HH:mm:ss.f":
                    returnValue = FormatTimeSpan(displayValue, displayFormat,parameter);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                case "d-MMM-yyyy HH:mm:ss":
                case "d-MMM-yyyy HH:mm:ss.f":
                    returnValue = FormatDateTime(displayValue, displayFormat, parameter);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                // The byte-based formats from here on ignore displayValue and read the parameter's
                // raw bytes instead.
                case "Binary Coded Decimal":
                    returnValue = FormatBCD(parameter);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                case "Binary Coded Decimal with Slashed":
                    returnValue = FormatBCDSlash(parameter);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                case "Unsigned integer version number with Slashed":
                    returnValue = FormatUIntVersionSlash(parameter);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                // All three ASCII names share one helper, which picks spaced hex, spaced decimal
                // or unspaced hex from the format string.
                case "Decimal ASCII":
                case "Decimal Hex ASCII":
                case "HexASCII":
                    returnValue = FormatDecimalHexAscii(parameter, displayFormat);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
                case "InvertPercentage":
                    returnValue = FormatInvertPercentage(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
                    return returnValue;
            }

            // Any other format, including null, falls through to here and the input value is
            // returned unchanged.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = displayValue, Type = SText.AsString }), LogLevel.Info);
            return displayValue;
        }
        /// <summary>
        /// Formats a decimal, hex or array into a string of the data
        /// </summary>
        /// <param name="parameter">the parameter to format</param>
        /// <param name="displayFormat">the display format string with either hex or decimal</param>
        /// <returns>the formatted string</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatDecimalHexAscii(Models.Parameter parameter, string displayFormat)
        {
            string CurrentMethod = Globals.GetCurrentMethod().GetFriendlyName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Common.Models.Argument> msgLogArgs = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = "parameter", Value = parameter, Type = "object" },
                    new Common.Models.Argument { Name = "displayFormat", Value = displayFormat, Type = SText.AsString }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Enter, this._className, CurrentMethod, msgLogArgs), LogLevel.Info);
            }
            // RawValue.Value must hold a byte[], or this cast throws InvalidCastException. The int
            // casts below drop any fractional part of Offset.
            byte[] bytes = (byte[])parameter.RawValue.Value;
            string returnValue = "";
            double offset = parameter.Properties.Offset;
            int bytesArrayLength = parameter.Properties.BitLength / 8;//if the array size is (0), must reset bytesArrayLength because parameter.Properties.BitLength = 0
            // A BitLength below 8 gives a length of zero, and then the first byte of the array is
            // the byte count while reading still starts at offset. With offset 1 and bytes {2,
            // 0x41, 0x42}, HexASCII gives "41 42"; with offset 0 the count byte itself is printed
            // first.
            if (bytesArrayLength == 0)
            {
                if (displayFormat == "HexASCII")//Port ASCII value to Hex ASCII example: [70 61 72 61 6d 38 00 00]
                {
                    //calculate bytesArrayLength from first 4 bytes byteArray[0]=0x14,byteArray[1]=0x00,byteArray[2]=0x00,byteArray[3]=0x00
                    for (int i = 0; i < (bytes)[0]; i++)
                    {
                        // X2 gives two upper-case hex digits per byte, so 0x0A prints as "0A".
                        returnValue += (bytes)[i + (int)offset].ToString("X2");
                        returnValue += " ";
                    }
                }
                else if (displayFormat == "Decimal ASCII")
                {
                    for (int i = 0; i < (bytes)[0]; i++)
                    {
                        // Decimal ASCII prints plain byte values without padding, so 0x07 prints
                        // as "7" and 0x41 as "65".
                        returnValue += (bytes)[i + (int)offset].ToString();
                        returnValue += " ";
                    }
                }
                else
                {
                    for (int i = 0; i < (bytes)[0]; i++)
                    {
                        // The remaining format, Decimal Hex ASCII from the dispatcher, joins the
                        // hex pairs with no separator, so {0x70, 0x61} gives "7061".
                        returnValue += (bytes)[i + (int)offset].ToString("X2");
                    }
                }
            }

            else
            {
                if (displayFormat == "HexASCII")//Port ASCII value to Hex ASCII example: [70 61 72 61 6d 38 00 00]
                {
                    // A known length reads BitLength / 8 bytes from offset: 24 bits at offset 2
                    // reads indexes 2, 3 and 4, so the array must reach that far.
                    for (int i = 0; i < bytesArrayLength; i++)
                    {
                        returnValue += (bytes)[i + (int)offset].ToString("X2");
                        returnValue += " ";
                    }
                }
                else if (displayFormat == "Decimal ASCII")
                {
                    for (int i = 0; i < bytesArrayLength; i++)
                    {
                        returnValue += (bytes)[i + (int)offset].ToString();
                        returnValue += " ";
                    }
                }
                else
                {
                    for (int i = 0; i < bytesArrayLength; i++)
                    {
                        returnValue += (bytes)[i + (int)offset].ToString("X2");
                    }
                }
            }

            // Only the two spaced formats end with a trailing space, which is cut here. If no byte
            // was read the string is empty, and Remove throws ArgumentOutOfRangeException.
            if (displayFormat == "HexASCII" || displayFormat == "Decimal ASCII")
            {
                string returnTrimmedValue = returnValue.Remove(returnValue.Length - 1, 1);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnTrimmedValue, Type = SText.AsString }), LogLevel.Info);
                return returnTrimmedValue;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
            // Unspaced hex is returned as built, which is an empty string when the length was
            // zero.
            return returnValue;
        }

        /// <summary>
        /// Converts from /2147483647/ to 2147483647 'w\'
        /// </summary>
        /// <param name="parameter">the parameter to parse into /2147483647/</param>
        /// <returns>an unsigned integer version number string</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatUIntVersionSlash(Models.Parameter parameter)
        {
            string CurrentMethod = Globals.GetCurrentMethod().GetFriendlyName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Common.Models.Argument> msgLogArgs = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = "parameter", Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Enter, this._className, CurrentMethod, msgLogArgs), LogLevel.Info);
            }
            string unParsedVersion = "";

            int byteSize = parameter.Properties.BitLength / 8;//if the array size is (0), must reset byteSize because parameter.Properties.BitLength = 0
            double offset = parameter.Properties.Offset;
            byte[] Byte = (byte[])parameter.RawValue.Value;

            // With zero length, Byte[0] is the count and the values are read from index 1 onward,
            // ignoring Offset, so {2, 5, 7} gives "5.7".
            if (byteSize == 0)
            {
                for (int i = 0; i < Byte[0]; i++)//added for adaptive array
                {
                    uint tempByte = Byte[i + 1];
                    unParsedVersion = unParsedVersion + tempByte.ToString() + ".";
                }
            }
            else if (byteSize != 3)//added for adaptive array
            {
                // Any length other than three reads that many bytes from offset and prints each
                // one as a decimal number, so bytes {1, 4} at offset 0 give "1.4".
                for (int i = 0; i < byteSize; i++)
                {
                    uint tempByte = Byte[i + (int)offset];
                    unParsedVersion = unParsedVersion + tempByte.ToString() + ".";
                }
            }
            else
            {
                // Exactly three bytes get a translated label before each value, looked up by key
                // on every call. These reads use indexes 0, 1 and 2 regardless of Offset, giving a
                // label, a space and the number for each part, joined by dots.
                unParsedVersion = TranslationMetadata.Get("threeByteUIntFormatFirstByte", TargetMetadataType.None) + " " + Byte[0].ToString() + ".";
                unParsedVersion = unParsedVersion + TranslationMetadata.Get("threeByteUIntFormatSecondByte", TargetMetadataType.None) + " " + Byte[1].ToString() + ".";
                unParsedVersion = unParsedVersion + TranslationMetadata.Get("threeByteUIntFormatThirdByte", TargetMetadataType.None) + " " + Byte[2].ToString() + ".";
            }
            // Every branch leaves one trailing dot, which is cut here. A zero count leaves an
            // empty string, which makes Remove throw.
            string returnValue = unParsedVersion.Remove(unParsedVersion.Length - 1, 1);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = returnValue, Type = SText.AsString }), LogLevel.Info);
            return returnValue;
        }

        /// <summary>
        /// Returns formatted Binary Coded Decimal (BCD) data.
        /// The method has been change to properly support BCDs
        /// greater than 2 bytes. This method was written when
        /// the Was IDH ECU Software version was being dislpaye.
        /// The method parses the data taken as a byte array and 
        /// returns the values with slashes
        /// </summary>
        /// <param name="parameter">data returned from the read register</param>
        /// <returns>A string of the BCD Slash Formatted Data</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatBCDSlash(Models.Parameter parameter)
        {
            string CurrentMethod = Globals.GetCurrentMethod().GetFriendlyName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Common.Models.Argument> msgLogArgs = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = "parameter", Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Enter, this._className, CurrentMethod, msgLogArgs), LogLevel.Info);
            }
            byte[] Byte = (byte[])parameter.RawValue.Value;
            string bcdString = "";
            double offset = parameter.Properties.Offset;
            int byteSize = parameter.Properties.BitLength / 8;//if the array sizeis (0), must reset byteSize because parameter.Properties.BitLength = 0
            uint tempByte;

            // With zero length, the rest of the array after offset is used, so a 4-byte array at
            // offset 1 gives 3 bytes. A fractional offset is truncated by the cast: 4 - 1.5 gives
            // 2.
            if (byteSize == 0)
            {
                byteSize = (int)(Byte.Length - offset);
            }
            for( int i = 0; i < byteSize; i++)
            {
                // Each byte holds two packed decimal digits, the high nibble times ten plus the
                // low nibble. So 0x25 gives 2*10+5 = 25, and 0x09 gives 9 with no leading zero.
                // Nibbles above 9 are not rejected, so 0x1A gives 20.
                tempByte = (uint)(10 * (Byte[i + (int)parameter.Properties.Offset] >> 4));
                tempByte += Byte[i + (int)parameter.Properties.Offset] & (uint)0xf;
                bcdString = bcdString + tempByte.ToString() + ".";
            }
            // The trailing dot is cut, so {0x01, 0x23} gives "1.23". An empty byte range leaves an
            // empty string, and Remove throws.
            bcdString = bcdString.Remove(bcdString.Length - 1, 1);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = bcdString, Type = SText.AsString }), LogLevel.Info);
            return bcdString;
        }

        /// <summary>
        /// Format the bytes from the parameter taking advantage of the 
        /// StringBuilder class using an extractor to get the bytes.
        /// </summary>
        /// <param name="parameter">parameter to format</param>
        /// <returns>the formatted string</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatBCD(Models.Parameter parameter)
        {
            string CurrentMethod = Globals.GetCurrentMethod().GetFriendlyName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Common.Models.Argument> msgLogArgs = new List<Common.Models.Argument>
                {
                    new Common.Models.Argument { Name = "parameter", Value = parameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Enter, this._className, CurrentMethod, msgLogArgs), LogLevel.Info);
            }
            
            // Unlike the other helpers, the bytes come from ExtractByteArray rather than a direct
            // cast of RawValue.Value.
            byte[] bytes = this.ExtractByteArray(parameter.RawValue.Value);
            uint tempByte;
            var bcdBuilder = new StringBuilder();

            double offset = parameter.Properties.Offset;
            // There is no zero-length fallback here: a BitLength under 8 reads nothing, and the
            // method returns an empty string.
            int byteSize = parameter.Properties.BitLength / 8;

            for (int i = 0; i < byteSize; i++)
            {
                // Same nibble arithmetic as FormatBCDSlash, so 0x12 becomes 12 and 0x34 becomes
                // 34, appended as "1234".
                tempByte = (uint)(10 * (bytes[i + (int)offset] >> 4));
                tempByte += (uint)(bytes[i + (int)offset] & 0xf);
                // Each byte shows its two digits, so 0x01,0x05 gives "0105".
                bcdBuilder.Append(tempByte.ToString("D2"));
            }

            // D2 only pads to at least two digits, so a byte with a nibble above 9 adds three
            // digits and shifts the rest: 0xA5 gives 105.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, SText.Exit, this._className, CurrentMethod, null, new ReturnValue { Value = bcdBuilder.ToString(), Type = SText.AsString }), LogLevel.Info);
            return bcdBuilder.ToString();
        }

        #endregion
    }

}
