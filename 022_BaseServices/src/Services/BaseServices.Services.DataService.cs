/*
 * Converts raw values into display text and reads routine input arguments for the data service.
 * ExtractByteArray accepts either a byte array or hex text separated by slashes. The Format
 * helpers each parse a numeric string and render it by comparing a display-format key against
 * fixed keys. FormatDateTime and FormatTimeSpan also copy the parameter's display format into its
 * DisplayUnit. BuildInputArgParameterValue picks a builder from the argument's data type and
 * passes a shared counter by reference, so the builder reads InputData at the caller's current
 * position and can move that position on. Most methods log their arguments on entry and their
 * result before returning.
 */
using System.Linq;

namespace BaseServices.Services {
    
    
    public partial class DataService : IDataService {
        
        /// <summary>
        /// Returns the input itself when it is already a byte[], parses it when it is a string, and
        /// returns null for anything else. NoInlining keeps this method as its own stack frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private byte[] ExtractByteArray(object input) {
            string methodName = "du048iRS6IfMnnuKq2QcBg==";
            byte[] bytes;
            // Building the argument list for the entry log is costly, so it happens only when info
            // logging is enabled. Every method here uses the same guard.
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "urnuZoVCPF9cYORYFdPP/g==",
                            Value = input,
                            Type = "vyWk8yhBLWUzymTnavwM8g==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // The 'as' cast yields null for non-arrays and for a null input, so null input falls
            // through to the else branch below.
            bytes = (input as byte[]);
            if ((bytes != null)) {
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, null, new Common.Models.ReturnValue() {
                                    Value = bytes,
                                    Type = "JNNrLBXLxeRIlLQhid2Ruw==",
                                }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                return bytes;
            }
            // A null input is not a string, so it takes the warning branch and ends with a null
            // return.
            if ((input is string)) {
                try {
                    // Splits on '/', drops empty pieces and parses each piece as base-16. For
                    // example "0A/ff/10" gives {10, 255, 16}, and "0A//ff" gives {10, 255}. An
                    // empty string has no pieces, so it returns an empty array rather than null.
                    byte[] parsedBytes = input.ToString().Split("/".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries).Select(part => System.Convert.ToByte(part, 16)).ToArray();
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, null, new Common.Models.ReturnValue() {
                                        Value = parsedBytes,
                                        Type = "JNNrLBXLxeRIlLQhid2Ruw==",
                                    }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                    return parsedBytes;
                }
                catch (System.Exception ex) when (ex is System.FormatException || ex is System.OverflowException) {
                    // Catches only parse failures: "zz" raises FormatException, and "1FF" (511)
                    // raises OverflowException because it does not fit in a byte. Both fall
                    // through to the null return. Other exception types still propagate.
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_WARNING, "Zv7ot7YwZequTyTxSDdwzg==", _className, methodName, null, null, ex), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                }
            }
            else {
                // Any input that is neither a byte[] nor a string is reported here and yields
                // null.
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_WARNING, "eEUhx2U/Li62Ev7qmsCXyg==", _className, methodName, null, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // Reached only when string parsing failed or the input type was unsupported.
            return null;
        }
        
        /// <summary>
        /// Parses displayValue as a double and formats it with one of four composite format strings
        /// chosen by an exact, case-sensitive match on displayFormat. When no key matches, the
        /// original text is returned unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FormatDecimal(string displayValue, string displayFormat) {
            string methodName = "OZLNZ19Dovr4Rxbjv9Dr/Q==";
            double value;
            string result;
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "Wkfj6P7iqJt+fXlPlq6dQw==",
                            Value = displayValue,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "wYzNnClxVgiO6y3aRZHkyQ==",
                            Value = displayFormat,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // Parsing happens before the key is checked, so a non-numeric displayValue throws
            // FormatException even when the format is unmatched and the text would have been
            // returned as-is. A null displayValue converts to 0.
            value = System.Convert.ToDouble(displayValue);
            result = "";
            // A null displayFormat matches none of the keys and ends in the fallback branch.
            if ((displayFormat == "lt7NKYtEL63x0LlUt2U48Q==")) {
                result = string.Format("MHmt2JGeBU8KiqCeAwYeWQ==", value);
            }
            else {
                if ((displayFormat == "CBS5lLlcI9YWVXIrAsjrSw==")) {
                    result = string.Format("p1eTk9Cf7QNH0z9Q1RQFKA==", value);
                }
                else {
                    if ((displayFormat == "Pxc6i30njzGmrUBbMMM7Dw==")) {
                        result = string.Format("+udloepFDBlR+Cr8px1FRA==", value);
                    }
                    else {
                        if ((displayFormat == "uHuRDtZIJc32gYXi7Fbh8Q==")) {
                            result = string.Format("mWNpVGMMolD7XLBDP/RreQ==", value);
                        }
                        else {
                            // The fallback returns the caller's original text, not the parsed
                            // double, so values such as "1e3" keep their written form.
                            result = displayValue;
                        }
                    }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "Dq3nSdpCBmkjAgsYP83Wnw==", _className, methodName, null, new Common.Models.ReturnValue() {
                                Value = result,
                                Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                            }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            return result;
        }
        
        /// <summary>
        /// Treats displayValue as a number of seconds added to a fixed base moment, renders the
        /// result with one of three formats, and records the parameter's display format as its
        /// display unit. An unmatched format yields an empty string, unlike FormatDecimal, which
        /// returns the input.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FormatDateTime(string displayValue, string displayFormat, BaseServices.Models.Parameter parameter) {
            string methodName = "eggCTMWsp73PzIV7Tw4yaw==";
            System.DateTime baseTime;
            System.DateTime dateTime;
            string result;
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "Wkfj6P7iqJt+fXlPlq6dQw==",
                            Value = displayValue,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "wYzNnClxVgiO6y3aRZHkyQ==",
                            Value = displayFormat,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "8byww3bhd1MKZk2zvxRAUw==",
                            Value = parameter,
                            Type = "AfO+qARoFY3Wfz9S6vwXlg==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // The base moment is assembled from the class's base date and time fields. DateTime's
            // constructor throws ArgumentOutOfRangeException if those fields form an invalid date.
            baseTime = new System.DateTime(baseYear, baseMonth, baseDay, baseHour, baseMinute, baseSecond);
            // Fractional seconds are kept. For example "90" gives base + 1 min 30 s, and "90061"
            // gives base + 1 day 1 h 1 min 1 s. The result must stay inside DateTime's range, or
            // AddSeconds throws.
            dateTime = baseTime.AddSeconds(System.Convert.ToDouble(displayValue));
            result = "";
            // The first key fills a composite format with month, day and a 24-hour "HH:mm" time.
            // The other two keys use fixed custom patterns.
            if ((displayFormat == "hB3qEzE+2Yl2WogdBtLulg==")) {
                result = string.Format("azkn/nCsTZSyC8Jn2FZ2vIQdCYRqd8dKRxUIDTVPj/I=", dateTime.Month, dateTime.Day, dateTime.ToString("HH:mm"));
            }
            else {
                if ((displayFormat == "N9rdg7M/6E62CQX1G75rzA==")) {
                    result = dateTime.ToString("yyyy-MM-dd");
                }
                else {
                    if ((displayFormat == "ucNwmaoaPrRa9Ssb0cR/RA==")) {
                        result = dateTime.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }
            }
            // The display unit is updated whichever format matched, including when none did. A
            // non-null parameter must have non-null Properties, or this line throws
            // NullReferenceException.
            if ((parameter != null)) {
                parameter.DisplayUnit = parameter.Properties.DisplayFormat;
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "Dq3nSdpCBmkjAgsYP83Wnw==", _className, methodName, null, new Common.Models.ReturnValue() {
                                Value = result,
                                Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                            }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            return result;
        }
        
        /// <summary>
        /// Interprets displayValue as seconds, except in the ninth case, and renders the duration
        /// by the format key. An unmatched key leaves the result empty. Like FormatDateTime, it
        /// copies the parameter's display format into DisplayUnit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FormatTimeSpan(string displayValue, string displayFormat, BaseServices.Models.Parameter parameter) {
            string methodName = "q7QPkD1EJK+3rBKmE0Ynrg==";
            System.TimeSpan timeSpan;
            string result;
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "Wkfj6P7iqJt+fXlPlq6dQw==",
                            Value = displayValue,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "wYzNnClxVgiO6y3aRZHkyQ==",
                            Value = displayFormat,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "8byww3bhd1MKZk2zvxRAUw==",
                            Value = parameter,
                            Type = "AfO+qARoFY3Wfz9S6vwXlg==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // FromSeconds throws OverflowException when the value exceeds TimeSpan's range and
            // ArgumentException for NaN. Non-numeric text throws FormatException.
            timeSpan = System.TimeSpan.FromSeconds(System.Convert.ToDouble(displayValue));
            result = "";
            // The switch uses ordinal string matching, so keys must match exactly. Worked example
            // for "3725" (1 h 2 min 5 s): TotalHours 1.03 truncates to 1, Minutes is 2, Seconds is
            // 5, TotalMinutes truncates to 62, TotalSeconds is 3725 and TotalMilliseconds is
            // 3725000.
            switch (displayFormat) {
                case "TIMESPAN_FORMAT_1":
                    // Whole hours are cast from TotalHours, so durations of a day or more keep
                    // counting hours (for example 26) instead of wrapping. Minutes is the 0–59
                    // component.
                    result = string.Format("TWRjNtJ4SV6Hbx59SA+1VA==", (long)timeSpan.TotalHours, timeSpan.Minutes);
                    break;
                case "TIMESPAN_FORMAT_2":
                    // Total milliseconds are passed as an unsigned integer, so the fractional part
                    // of a millisecond is dropped.
                    result = string.Format("MY3IEFWSeRSWkhjuJ7gb8A==", (ulong)timeSpan.TotalMilliseconds);
                    break;
                // This case is keyed by a different label from its neighbours but also renders
                // whole hours, truncated toward zero.
                case "VTAvwXcZDVe1HiwFfykZmA==":
                    result = string.Format("MY3IEFWSeRSWkhjuJ7gb8A==", (long)timeSpan.TotalHours);
                    break;
                case "TIMESPAN_FORMAT_4":
                    result = string.Format("MY3IEFWSeRSWkhjuJ7gb8A==", (long)timeSpan.TotalMinutes);
                    break;
                case "TIMESPAN_FORMAT_5":
                    result = string.Format("MY3IEFWSeRSWkhjuJ7gb8A==", (long)timeSpan.TotalSeconds);
                    break;
                case "TIMESPAN_FORMAT_6":
                    // Whole minutes come from TotalMinutes, which does not wrap at the hour, and
                    // seconds are the 0–59 component. For 3725 this passes 62 and 5.
                    result = string.Format("faI8KfTcHunfQ3G1Ks1zVg==", (long)timeSpan.TotalMinutes, timeSpan.Seconds);
                    break;
                case "TIMESPAN_FORMAT_7":
                    // Both of these cases pass the same three values (hours not wrapped at a day,
                    // then minutes and seconds) and differ only in their format string. For 3725
                    // they pass 1, 2 and 5.
                    result = string.Format("ybdY0Cy9gSZCN6r7G8klvQ==", (long)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
                    break;
                case "TIMESPAN_FORMAT_8":
                    result = string.Format("kkYjfppwwhh8ybmRBxkDIg==", (long)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
                    break;
                case "TIMESPAN_FORMAT_9":
                    // Only this case reparses displayValue as hours rather than seconds. For
                    // example "5" gives 5 hours, so TotalHours is 5.
                    timeSpan = System.TimeSpan.FromHours(System.Convert.ToDouble(displayValue));
                    result = string.Format("5Kb84R+vl6HGslOzrURAiw==", (long)timeSpan.TotalHours);
                    break;
            }
            // As in FormatDateTime, a non-null parameter must carry non-null Properties.
            if ((parameter != null)) {
                parameter.DisplayUnit = parameter.Properties.DisplayFormat;
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "Dq3nSdpCBmkjAgsYP83Wnw==", _className, methodName, null, new Common.Models.ReturnValue() {
                                Value = result,
                                Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                            }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            return result;
        }
        
        /// <summary>
        /// Returns 100 minus the parsed value as text, with no clamping. For example "25" gives
        /// "75", "12.5" gives "87.5" and "120" gives "-20".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string FormatInvertPercentage(string displayValue) {
            string methodName = "Key01mrt0qCyMtfm/VDM/A==";
            double value;
            double result;
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "Wkfj6P7iqJt+fXlPlq6dQw==",
                            Value = displayValue,
                            Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            value = System.Convert.ToDouble(displayValue);
            result = (100 - value);
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "Dq3nSdpCBmkjAgsYP83Wnw==", _className, methodName, null, new Common.Models.ReturnValue() {
                                Value = result.ToString(),
                                Type = "ewAGlSYPZd2OZEEBLUvt7A==",
                            }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            return result.ToString();
        }
        
        /// <summary>
        /// The base answer is always false. The method is virtual, so derived services can override
        /// it to require the session.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual bool IsExtendedDiagnosticSessionRequired() {
            return false;
        }
        
        /// <summary>
        /// Chooses a builder from routineArg.Properties.DataType and returns its ParameterValue, or
        /// null for unsupported types. routineArg must be non-null here, because its Properties is
        /// read without a check. counter is passed by ref so the chosen builder can advance the
        /// caller's read position in InputData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected Common.Models.ParameterValue BuildInputArgParameterValue(MetadataServices.Models.RoutineArg routineArg, ref int counter, System.Collections.Generic.List<object> InputData) {
            string methodName = "2W7EfMIstVxDbNSrsBHi+A==";
            Common.Models.ParameterValue parameterValue;
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "CpV+7hYNA5ueN4PeJgF7uA==",
                            Value = routineArg,
                            Type = "9jcQMhNOYQQ027OfZtGThA==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "peLRfh2HvmxULoNdCLxxdA==",
                            Value = InputData,
                            Type = "9tA8KMBh28J4PloKyXXDOA==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            // The switch covers four groups of types: the integer, byte and floating-point types,
            // STRUCTURE, ARRAY, and STRING. Each group has its own builder.
            switch (routineArg.Properties.DataType) {
                case Common.ValueDataType.UINT8:
                case Common.ValueDataType.SINT8:
                case Common.ValueDataType.UINT16:
                case Common.ValueDataType.SINT16:
                case Common.ValueDataType.UINT32:
                case Common.ValueDataType.SINT32:
                case Common.ValueDataType.UINT64:
                case Common.ValueDataType.SINT64:
                case Common.ValueDataType.BYTE:
                case Common.ValueDataType.FLOAT:
                case Common.ValueDataType.REAL:
                    // All eleven numeric data types share one decimal builder. Their exit log
                    // appends the concrete data type to the message.
                    parameterValue = BuildDecimalInputArgParameterValue(routineArg, ref counter, InputData);
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "Dq3nSdpCBmkjAgsYP83Wnw==" + string.Format("AykwHWPnYk8Pgrt9hcoLBA==", routineArg.Properties.DataType), _className, methodName, null, new Common.Models.ReturnValue() {
                                        Value = parameterValue,
                                        Type = "Q+i3qRzmVvVBx9b17gNNBw==",
                                    }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                    return parameterValue;
                case Common.ValueDataType.STRUCTURE:
                    // Structures and arrays are delegated whole, so any reading of nested members
                    // from InputData happens inside those builders through the same ref counter.
                    parameterValue = BuildStructureInputArgParameterValue(routineArg, ref counter, InputData);
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "P/3hQjU0zluX24/O0mHggg==", _className, methodName, null, new Common.Models.ReturnValue() {
                                        Value = parameterValue,
                                        Type = "Q+i3qRzmVvVBx9b17gNNBw==",
                                    }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                    return parameterValue;
                case Common.ValueDataType.ARRAY:
                    parameterValue = BuildArrayInputArgParameterValue(routineArg, ref counter, InputData);
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "EamBu93xVEC5dLcg9y30mg==", _className, methodName, null, new Common.Models.ReturnValue() {
                                        Value = parameterValue,
                                        Type = "Q+i3qRzmVvVBx9b17gNNBw==",
                                    }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                    return parameterValue;
                case Common.ValueDataType.STRING:
                    parameterValue = BuildStringInputArgParameterValue(routineArg, ref counter, InputData);
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "LaPoZOdyxKSW7at643WuRA==", _className, methodName, null, new Common.Models.ReturnValue() {
                                        Value = parameterValue,
                                        Type = "Q+i3qRzmVvVBx9b17gNNBw==",
                                    }, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
                    return parameterValue;
                // Any other data type is logged as a warning, and control falls through to the
                // null return.
                default:
                    Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_WARNING, "X4V43BfQlHB5PAVDa7vB8Q==", _className, methodName, null, null, null), Applications.Core.LogLevel.LOG_LEVEL_WARNING);
                    break;
            }
            // Reached only from the default branch. Callers must handle null for unsupported
            // types.
            return null;
        }
        
        /// <summary>
        /// Consumes exactly one entry of InputData at counter as the argument's string value and
        /// wraps it in a ParameterValue. The value is tagged with the argument's name and data
        /// type. A null argument yields null and leaves counter untouched.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected Common.Models.ParameterValue BuildStringInputArgParameterValue(MetadataServices.Models.RoutineArg routineArgProperty, ref int counter, System.Collections.Generic.List<object> InputData) {
            string methodName = "5hCFcQhrpOqLiJyX/dfoCg==";
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO)) {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument() {
                            Name = "chSS08dApPRm2RbLN9zB3A==",
                            Value = routineArgProperty,
                            Type = "9jcQMhNOYQQ027OfZtGThA==",
                        });
                arguments.Add(new Common.Models.Argument() {
                            Name = "peLRfh2HvmxULoNdCLxxdA==",
                            Value = InputData,
                            Type = "9tA8KMBh28J4PloKyXXDOA==",
                        });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_INFO, "CbQyfEpqk7jZkAh5BXnnGg==", _className, methodName, arguments, null, null), Applications.Core.LogLevel.LOG_LEVEL_INFO);
            }
            if ((routineArgProperty != null)) {
                // GetRange(counter, 1) requires 0 <= counter < Count. Otherwise it throws
                // ArgumentOutOfRangeException or ArgumentException. The cast throws
                // InvalidCastException for a non-string entry, and a null entry gives a null
                // value.
                string value = ((string)(InputData.GetRange(counter, 1).ToArray()[0]));
                // Advancing only after a successful read keeps counter pointing at the next unread
                // entry. For example, counter 2 over ["a", 5, "xyz"] reads "xyz" and leaves
                // counter at 3.
                counter = (counter + 1);
                // Id comes from the argument's name and Type from its declared data type, so the
                // value keeps the metadata it was built from.
                Common.Models.ParameterValue parameterValue = new Common.Models.ParameterValue(null) {
                            Id = routineArgProperty.Name,
                            Type = routineArgProperty.Properties.DataType,
                            Value = value,
                        };
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_WARNING, "Dq3nSdpCBmkjAgsYP83Wnw==", _className, methodName, null, new Common.Models.ReturnValue() {
                                    Value = parameterValue,
                                    Type = "Q+i3qRzmVvVBx9b17gNNBw==",
                                }, null), Applications.Core.LogLevel.LOG_LEVEL_WARNING);
                return parameterValue;
            }
            // A null argument consumes nothing from InputData, so the caller's position is
            // unchanged.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.LOG_LEVEL_WARNING, "X4V43BfQlHB5PAVDa7vB8Q==", _className, methodName, null, null, null), Applications.Core.LogLevel.LOG_LEVEL_WARNING);
            return null;
        }
    }
}
