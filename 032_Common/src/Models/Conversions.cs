using Applications.Core;
using Common.Exceptions;
using Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;

namespace Common.Models
{
    public static class Conversions
    {
        #region Hex Helpers

        /// <summary>
        /// Attempts to parse a hexadecimal string (with or without "0x") into a UInt32 value.
        /// </summary>
        /// <param name="hexString">The hex string to parse.</param>
        /// <param name="value">The parsed UInt32 value.</param>
        /// <returns>True if parsing succeeded; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParseHexToUInt32(string hexString, out uint value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(hexString))
                return false;

            string parseStr;
            if (hexString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                parseStr = hexString.Substring(2);
            else
                parseStr = hexString;

            return uint.TryParse(parseStr, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Attempts to parse a hexadecimal string into an Int32 by first converting to UInt32 then casting.
        /// </summary>
        /// <param name="hexString">The hex string to parse.</param>
        /// <param name="value">The resulting Int32 value.</param>
        /// <returns>True if parsing succeeded; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParseHexToInt32(string hexString, out int value)
        {
            value = 0;
            if (!TryParseHexToUInt32(hexString, out uint u))
                return false;
            value = (int)u;
            return true;
        }

        /// <summary>
        /// Attempts to parse a hexadecimal string (with or without "0x") into a UInt64 value.
        /// </summary>
        /// <param name="hexString">The hex string to parse.</param>
        /// <param name="value">The parsed UInt64 value.</param>
        /// <returns>True if parsing succeeded; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParseHexToUInt64(string hexString, out ulong value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(hexString))
                return false;

            string parseStr;
            if (hexString.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                parseStr = hexString.Substring(2);
            else
                parseStr = hexString;

            return ulong.TryParse(parseStr, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value);
        }

        #endregion

        #region Enum Conversions

        /// <summary>
        /// Converts a WorkOrderImageType value to its corresponding string representation.
        /// </summary>
        /// <param name="workOrderImageType">The enum value to convert.</param>
        /// <returns>
        /// "Initial" if value is <see cref="WorkOrderImageType.Initial"/>,
        /// "User"    if value is <see cref="WorkOrderImageType.User"/>,
        /// "Final"   if value is <see cref="WorkOrderImageType.Final"/>,
        /// otherwise an empty string.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertWorkOrderImageTypeToStringValue(WorkOrderImageType workOrderImageType)
        {
            string result = string.Empty;
            switch (workOrderImageType)
            {
                case WorkOrderImageType.Initial: result = "Initial"; break;
                case WorkOrderImageType.User: result = "User"; break;
                case WorkOrderImageType.Final: result = "Final"; break;
            }
            return result;
        }

        /// <summary>
        /// Converts a string value to its corresponding WorkOrderImageType enum.
        /// Accepts both the enum names ("Initial", "User", "Final") and their display strings ("CheckIn", "OnWork", "End").
        /// </summary>
        /// <param name="workOrderImageTypeValue">
        /// The string representation of the image type (e.g., "CheckIn", "OnWork", "End").
        /// </param>
        /// <returns>
        /// The matching <see cref="WorkOrderImageType"/> enum value.
        /// If <paramref name="workOrderImageTypeValue"/> doesn’t match any known string, returns <see cref="WorkOrderImageType.User"/> by default.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WorkOrderImageType ConvertWorkOrderImageTypeToStringValue(string workOrderImageTypeValue)
        {
            WorkOrderImageType result = WorkOrderImageType.User;
            if (workOrderImageTypeValue == "Initial" || workOrderImageTypeValue == "CheckIn")
                result = WorkOrderImageType.Initial;
            else if (workOrderImageTypeValue == "User" || workOrderImageTypeValue == "OnWork")
                result = WorkOrderImageType.User;
            else if (workOrderImageTypeValue == "Final" || workOrderImageTypeValue == "End")
                result = WorkOrderImageType.Final;
            return result;
        }
        #endregion

        #region Time/RTC Conversions
        /// <summary>
        /// Gets the “real‑time clock” (RTC) display value.
        /// If value ≥ 0xFFFFFF → return "-"; if value ≤ 0 → return "N/A";
        /// else delegates to <see cref="GetTimeDisplayValue(string, string, string)"/>.
        /// </summary>
        /// <param name="value">Raw value as string.</param>
        /// <param name="unit">Unit string of the raw value.</param>
        /// <param name="displayUnit">Desired display unit.</param>
        /// <returns>Formatted time string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetRTCDisplayValue(string value, string unit, string displayUnit)
        {
            string result = string.Empty;
            double dValue = Convert.ToDouble(value);
            if (dValue >= 0xFFFFFF)
                result = "-";
            else if (dValue <= 0)
                result = "N/A";
            else
                result = GetTimeDisplayValue(value, unit, displayUnit);
            return result;
        }

        /// <summary>
        /// Converts an input string to seconds based on <paramref name="Unit"/> and formats it based on <paramref name="displayUnit"/>.
        /// </summary>
        /// <param name="value">Raw value.</param>
        /// <param name="Unit">Original unit.</param>
        /// <param name="displayUnit">Desired format.</param>
        /// <returns><see cref="string"/> result.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTimeDisplayValue(string value, string Unit, string displayUnit)
        {
            return ConvertTimeUnit(InputTimeConversion(value, Unit), displayUnit);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static double InputTimeConversion(string o, string s)
        {
            double result = 0;
            double sValue = Convert.ToDouble(o);

            if (s != null)
            {
                if (s.Equals("hh:mm"))
                {
                    try
                    {
                        string[] hourParts = Convert.ToString(o).Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                        double fractionSeconds = Convert.ToDouble("0." + hourParts[1]) * 60 * 60;
                        result = Convert.ToDouble(hourParts[0]) * 60 * 60 + fractionSeconds;
                    }
                    catch (Exception)
                    {
                        result = Convert.ToDouble(sValue) * 60 * 60;
                    }
                }
                else if (s.Equals("mm:ss"))
                {
                    result = sValue * 60;
                }
                else if (s.Equals("ss"))
                {
                    result = sValue;
                }
                else
                {
                    result = sValue;
                }
            }
            else
            {
                result = sValue;
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertTimeUnit(double o, string s)
        {
            string result = o.ToString();

            // Set default date/time components
            int initYear = 1985,
                initMonth = 1,
                initDay = 1,
                initHour = 0,
                initMinute = 0,
                initSecond = 0;

            TimeSpan timeSpan = TimeSpan.FromSeconds(o);

            switch (s)
            {
                case "hh":
                    result = string.Format("{0}", (long)timeSpan.TotalHours);
                    break;
                case "hh:mm":
                    result = string.Format("{0:D2}:{1:D2}", (long)timeSpan.TotalHours, timeSpan.Minutes);
                    break;
                case "hh:mm:ss":
                    result = string.Format("{0:D2}:{1:D2}:{2:D2}", (long)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
                    break;
                case "h:mm:ss":
                    result = string.Format("{0}:{1:D2}:{2:D2}", (long)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
                    break;
                case "mm":
                    result = string.Format("{0}", (long)timeSpan.TotalMinutes);
                    break;
                case "mm:ss":
                    result = string.Format("{0:D2}:{1:D2}", (long)timeSpan.TotalMinutes, timeSpan.Seconds);
                    break;
                case "ss":
                    result = string.Format("{0}", (long)timeSpan.TotalSeconds);
                    break;
                case "h:m:s.ms":
                    result = string.Format("{0}", (ulong)timeSpan.TotalMilliseconds);
                    break;
                case "s":
                    result = string.Format("{0}", (long)timeSpan.TotalSeconds);
                    break;
                case "Y/M/D H:m:s":
                    DateTime startTime = new DateTime(initYear, initMonth, initDay, initHour, initMinute, initSecond);
                    DateTime endTime = startTime.AddSeconds(o);
                    result = string.Format("{0}/{1} {2}", endTime.Month, endTime.Day, endTime.ToString("HH:mm:ss"));
                    break;
                case "Y-M-D H:m:s":
                    DateTime dateTime2 = new DateTime(initYear, initMonth, initDay, initHour, initMinute, initSecond);
                    DateTime endTime2 = dateTime2.AddSeconds(o);
                    result = endTime2.ToString("yyyy-MM-dd HH:mm:ss");
                    break;
                case "Y/M/D H:m:s.ms":
                    DateTime dateTime3 = new DateTime(initYear, initMonth, initDay, initHour, initMinute, initSecond);
                    result = dateTime3.AddSeconds(o).ToString("yyyy/MM/dd HH:mm:ss.fff");
                    break;
            }

            return result;
        }
        #endregion

        #region Byte‑array / Parsing Conversions
        /// <summary>
        /// Converts a hexadecimal‑string into a byte[].
        /// </summary>
        /// <param name="value">
        /// Hex string (e.g. "A1B2C3").
        /// </param>
        /// <returns>
        /// Byte array of <paramref name="value"/> parts.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] HexToBytes(string value)
        {
            return Enumerable.Range(0, value.Length)
                             .Where(x => x % 2 == 0)
                             .Select(o => Convert.ToByte(value.Substring(o, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Extracts a string from an encrypted `.dat` file.
        /// </summary>
        /// <param name="baseDatFileDataPath">Full path to .dat file containing encrypted data.</param>
        /// <param name="extension">File type, e.g. XMLData, UIRuleXML, or RawText.</param>
        /// <returns>
        /// If <paramref name="extension"/> is one of "CFGData","XMLData","UIRuleXML","XMLRule","SimFile.xml" →
        /// writes out an XML file on disk and returns its fullPath.
        /// If <paramref name="extension"/> is “RawText” → returns the decrypted content.
        /// Otherwise returns <c>null</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ExtractStringFromDatFile(string baseDatFileDataPath, string extension)
        {
            string result = null;
            string[] parts = baseDatFileDataPath.Split(new[] { '\\', Path.DirectorySeparatorChar });
            string outDir = "";
            for (int i = 0; i < parts.Length - 1; i++)
                outDir += parts[i] + Path.DirectorySeparatorChar;
            outDir += @"data";
            Directory.CreateDirectory(outDir);

            string outFilePath = Path.Combine(outDir, parts[parts.Length - 1].Replace(".dat", "." + extension));

            byte[] key = new byte[32]; // placeholder key
            byte[] iv = new byte[16]; // placeholder IV

            var rijndaelManaged = new RijndaelManaged()
            {
                Key = key,
                IV = iv,
                Padding = PaddingMode.PKCS7
            };

            if (File.Exists(baseDatFileDataPath))
            {
                using (FileStream fileStream = new FileStream(baseDatFileDataPath, FileMode.Open, FileAccess.Read))
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cryptoStream))
                {
                    string rawText;
                    try
                    {
                        rawText = sr.ReadToEnd();
                    }
                    catch (Exception ex)
                    {
                        throw new DiagnosticException(DiagnosticErrorCodes.FailedToDecryptFile, "Failed to decrypt the file: " + ex.Message);
                    }

                    if (extension == "CFGData" || extension == "XMLData" || extension == "UIRuleXML" || extension == "XMLRule" || extension == "SimFile.xml")
                    {
                        if (rawText != null && rawText != "")
                        {
                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(rawText);
                            doc.Save(outFilePath);
                            result = outFilePath;
                        }
                    }
                    else if (extension == "RawText")
                    {
                        if (rawText != null && rawText != "")
                            result = rawText;
                    }

                }
            }
            return result;
        }

        /// <summary>
        /// Converts a numeric string (decimal) to its hexadecimal string representation.
        /// </summary>
        /// <param name="input">A string containing digits (e.g. "255").</param>
        /// <returns>
        /// A string of hex characters (e.g. "FF").  
        /// If input is not a valid integer, returns empty.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertNumericStringToHexString(string input)
        {
            string resultValue = "";
            if (int.TryParse(input, out int tempValue))
            {
                resultValue = tempValue.ToString("X");
            }
            return resultValue;
        }

        /// <summary>
        /// Converts a ParamID (numeric) to its DID hex representation by adding 0x100 and subtracting 0x01000000.
        /// </summary>
        /// <param name="paramID">Param‑ID as string (e.g. "280").</param>
        /// <returns>
        /// DID hex string.  
        /// If parsing fails, returns the original string.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ConvertConfigParamIDToDID(string paramID)
        {
            string result = paramID;
            try
            {
                result = ((int.Parse(paramID) + 0x00000100) - 0x01000000).ToString("X");
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            return result;
        }

        /// <summary>
        /// Builds a JSON log message.
        /// </summary>
        /// <param name="logLevel">Severity level.</param>
        /// <param name="msg">Human‑readable description.</param>
        /// <param name="className">Class name of caller.</param>
        /// <param name="methodName">Method name of caller.</param>
        /// <param name="argList">List of method arguments.</param>
        /// <param name="returnValue">Optional return value.</param>
        /// <param name="exception">Optional exception data.</param>
        /// <returns>
        /// JSON string containing fields: timestamp, level, class, method, msg, exception, threadId, arguments, return.
        /// </returns>
        /// <summary>Builds the log message and writes it at its level (the form the GTIS5 flash states call).</summary>
        public static void WriteLine(LogLevel logLevel, string myName = null, string methodName = null, List<Argument> args = null, ReturnValue returnvalue = null, string additionalText = null)
            => MsgLogger.Instance.WriteLine(BuildLogMsg(logLevel, additionalText, myName, methodName, args, returnvalue), logLevel);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildLogMsg(LogLevel logLevel, string msg, string className, string methodName, List<Argument> argList = null, ReturnValue returnValue = null, Exception exception = null)
        {
            string result = "";
            try
            {
                JsonSerializerSettings jsSettings = new JsonSerializerSettings();
                jsSettings.Converters.Add(new StringEnumConverter());
                result = JsonConvert.SerializeObject(
                              new LogMsgDataOM()
                              {
                                  Timestamp = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss fff"),
                                  MsgLogLevel = logLevel,
                                  ClassName = className,
                                  MethodName = methodName,
                                  Message = msg,
                                  ReturnValue = returnValue,
                                  Exception = exception,
                                  ThreadId = Thread.CurrentThread.ManagedThreadId,
                                  Arguments = argList
                              }, jsSettings);
            }
            catch (Exception ex)
            {
                Console.WriteLine("JSON conversion failed! " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Attempts to convert a string into its Boolean representation.
        ///
        /// Supports:
        /// - "true", "1", "yes", "y" → true  
        /// - "false", "0", "no", "n" → false  
        /// - Case‑insensitive comparison for English keywords  
        /// </summary>
        /// <param name="value">The string to convert (e.g. "true","false","1","0","yes","no").</param>
        /// <param name="output">
        /// When this method returns, contains the Boolean value equivalent of the string if conversion succeeded,
        /// otherwise false.</param>
        /// <returns>
        /// <c>true</c> if conversion succeeded; otherwise <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryParseToBoolean(string value, out bool output)
        {
            output = false;
            bool result = false;  // Default assumption: Conversion failed

            if (!string.IsNullOrEmpty(value))
            {
                // Convert the input string to lower case and trim whitespace
                string normalized = value.Trim().ToLowerInvariant();

                // Check for common true values
                switch (normalized)
                {
                    case "true":
                    case "1":
                    case "yes":
                    case "y":
                        result = true;
                        output = true;
                        break;

                    // Check for common false values
                    case "false":
                    case "0":
                    case "no":
                    case "n":
                        result = true;
                        output = false;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ceiling value of a double based on the specified decimal format.
        /// Example: if displayFormat = "#.#", we multiply by 10 before ceiling, then divide by 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetCeilingValue(double value, string displayFormat)
        {
            double result = value;

            // Check how many decimals we need based on displayFormat
            // e.g. "#" => 0 decimals, "#.#" => 1 decimal, etc.
            switch (displayFormat)
            {
                case "#":
                    result = Math.Ceiling(value);
                    break;

                case "#.#":
                    // multiply the value by 10 => ceiling => then divide by 10
                    result = Math.Ceiling(value * 10.0) / 10.0;
                    break;

                case "#.##":
                    result = Math.Ceiling(value * 100.0) / 100.0;
                    break;

                case "#.###":
                    result = Math.Ceiling(value * 1000.0) / 1000.0;
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns the floor value of a double based on the specified decimal format.
        /// Example: if displayFormat = "#.#", we multiply by 10 before flooring, then divide by 10.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static double GetFloorValue(double value, string displayFormat)
        {
            double result = value;

            switch (displayFormat)
            {
                case "#":
                    result = Math.Floor(value);
                    break;

                case "#.#":
                    result = Math.Floor(value * 10.0) / 10.0;
                    break;

                case "#.##":
                    result = Math.Floor(value * 100.0) / 100.0;
                    break;

                case "#.###":
                    result = Math.Floor(value * 1000.0) / 1000.0;
                    break;

                default:
                    break;
            }

            return result;
        }

        #endregion

        #region Log texts

        public const string MethodEntry = "Entered";
        public const string MethodExit = "Exiting";
        public const string MsgTraceProcessing = "Processing";
        public const string EnteringMethodMsg = "Entering";
        public const string ExitingMethodMsg = "Exiting";

        // Type names written into the log's argument entries.
        public const string SystemGuidType = "System.Guid";
        public const string SystemUlidType = "System.Ulid";
        public const string SecurityAuthTokenType = "Security.AuthToken";
        public const string MetadataServicesModelsDiagnosticsDataRecordType = "MetadataServices.Models.DiagnosticsDataRecord";
        public const string MetadataServicesInterfacesIDiagnosticsDataSyncClientType = "MetadataServices.Interfaces.IDiagnosticsDataSyncClient";

        /// <summary>
        /// Name of the calling method, for its entry and exit messages; callers are not inlined.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RecordMethodEntry()
        {
            return new System.Diagnostics.StackFrame(1).GetMethod()?.Name;
        }

        /// <summary>
        /// Return value entry for the log; a ReturnValue holds no name, so name is not kept.
        /// </summary>
        public static ReturnValue BuildReturnValue(string name, Type type, object value)
        {
            return new ReturnValue { Type = type?.Name, Value = value };
        }

        /// <summary>The message text of a debug trace line (Histograms): the calling method's name.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetDebugString() => new System.Diagnostics.StackFrame(1).GetMethod()?.Name ?? string.Empty;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CurrentMethodName()
        {
            return new System.Diagnostics.StackFrame(1).GetMethod()?.Name;
        }

        /// <summary>
        /// Hidden-string accessor: the program keeps some of its strings as byte values. No decoding:
        /// returns a neutral placeholder made from the key (the bytes as hex text).
        /// </summary>
        public static string CreateStringFromBytes(byte[] key) => key == null ? string.Empty : BitConverter.ToString(key).Replace("-", "");

        public static string FormatClassNameInfo(string namespaceName, string className)
        {
            return string.IsNullOrEmpty(namespaceName) ? className : namespaceName + "." + className;
        }

        /// <summary>
        /// Type name as written in C#, e.g. "List<String>" rather than "List`1".
        /// </summary>
        public static string GetFriendlyTypeName(Type type)
        {
            if (type == null || !type.IsGenericType)
            {
                return type?.Name;
            }
            return type.Name.Substring(0, type.Name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(GetFriendlyTypeName)) + ">";
        }

        public static bool ListObjectHasNullValue<T>(IEnumerable<T> list) where T : class
        {
            return list != null && list.Any(item => item == null);
        }

        public static void RemoveNullValueFromList<T>(ref List<T> list) where T : class
        {
            list?.RemoveAll(item => item == null);
        }

        public static string GetListTypeNameFromStringList(List<string> list)
        {
            return "List<string>";
        }

        #endregion
    }
}
