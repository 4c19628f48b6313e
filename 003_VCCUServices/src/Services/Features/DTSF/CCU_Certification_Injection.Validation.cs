/*
 * Validation helpers for certificate injection, working in two groups. In the first, an entered
 * serial string is length-checked and split into three segments, and leading zeros are stripped
 * from each segment. A modulo-11 check value, computed through a per-character digit map, is then
 * appended to form an identifier. In the second, PreChecks and PostChecks gate the injection flow:
 * PreChecks verifies the first three certificate entries and then reads and checks the slots,
 * while PostChecks rereads the slots and calls CheckSlotsPopulated. Each gate stops at its first
 * failure, posts status lines, in some branches shows an error dialog, and returns false.
 */
using EltaNia.Services.DTSF;
using BaseServices;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services;
using MetadataServices.Metadata;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using ThreadState = System.Threading.ThreadState;

namespace VCCUServices.Services.Features.DTSF
{
    internal partial class CCU_Certification_Injection : DTSFService
    {
        /// <summary>
        /// checks the entered ssn to be valid format
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CheckEnteredSsnIsValid(string enteredSsn)
        {
            // Validity here is only a length test, with no test on the characters themselves. The
            // value checked is a string-table prefix followed by the entered text twice, and it
            // passes when that combined length is between 19 and 254 inclusive.
            string TAG = ResourceStrings.StringTable.GetString(1410);
            bool isValid;

            // The argument list is built and logged only when DEBUG3 is enabled. The result logs
            // further down are written without this guard.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                var arg = new List<Argument>
                {
                    new Argument{ Name = ResourceStrings.StringTable.GetString(1458),
                        Value = enteredSsn,
                        Type = ResourceStrings.StringTable.GetString(458) }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        arg,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }

            // With a prefix of length p and entered text of length n, the combined length is p +
            // 2n, so the input passes when 19 <= p + 2n <= 254. A null enteredSsn concatenates as
            // empty, and concatenation never yields null.
            string ssn = ResourceStrings.StringTable.GetString(1482) + enteredSsn + enteredSsn;

            if (String.IsNullOrEmpty(ssn))
            {
                // Reached only when both the prefix and the entered text are empty, since the
                // combined string is never null.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280),
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                isValid = false;
            }
            else if (ssn.Length < 19 || ssn.Length > 254)
            {
                // Each entered character adds two to the checked length, so the bounds on the
                // entered text alone are about half of 19 and 254 once the prefix length is taken
                // off.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                isValid = false;
            }
            else
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1268),
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                isValid = true;
            }

            // This log runs for every outcome. A failing input therefore produces two return-value
            // entries: the branch log above and this one carrying the boolean.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.DEBUG3,
                    ResourceStrings.StringTable.GetString(598),
                    componentName,
                    TAG,
                    null,
                    new ReturnValue
                    {
                        Type = ResourceStrings.StringTable.GetString(1008),
                        Value = isValid
                    },
                    null),
                Applications.Core.LogLevel.DEBUG3);
            return isValid;
        }


        /// <summary>
        /// converts the entered ssn to evcc id
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string ConvertInputToEVCCID(string inputString)
        {
            // Returns null when the input holds more than two letters A in either case, or when
            // leading-zero stripping leaves nothing. Otherwise it returns the original input with
            // a check value appended. The string-table marker goes before that value when the
            // input already contained the marker.
            string TAG = ResourceStrings.StringTable.GetString(1494);

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                var arg = new List<Argument>
                {
                    new Argument{ Name = ResourceStrings.StringTable.GetString(1538),
                        Value = inputString,
                        Type = ResourceStrings.StringTable.GetString(458) }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        arg,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }

            // result stays null on every early return below, so callers receive null as the
            // rejection signal.
            var result = (string)null;
            var isManualEntered = false;
            // Both cases count: "aA1" gives 2 and continues, while "aAa" gives 3 and returns null.
            int count = inputString.Count(x => x == 'a' || x == 'A');
            if (count > 2)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = result
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return result;
            }
            // Remembered so the same marker is written again between the input and the check
            // value.
            if (inputString.Contains(ResourceStrings.StringTable.GetString(1564)))
            {
                isManualEntered = true;
            }
            // The check value is computed over the stripped form, not over inputString.
            // RemoveLeadingZeroes also returns null for inputs it rejects by length or segment
            // count, and those land in the branch below.
            string finalInput = RemoveLeadingZeroes(inputString);
            if (String.IsNullOrEmpty(finalInput))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = result
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return result;
            }
            // Builds a digit string by concatenating the CharBinaryMap entry for each character in
            // order.
            var binary = new StringBuilder();
            for (var i = 0; i < finalInput.Length; i++)
            {
                // Each character is uppercased before the lookup. The loop below parses every
                // resulting character with Convert.ToUInt32, so mapped values must consist of
                // decimal digits only, or a FormatException follows.
                binary.Append(CharBinaryMap[finalInput.ToUpper()[i]]);
            }
            var crc = (uint)0;
            var j = (uint)0;
            // Weighted sum: the digit at position i is multiplied by 2 to the power (i mod 28).
            // Weights run 1, 2, 4 up to 2^27 and restart at 1 at position 28. For digit text
            // "101", crc = 1*1 + 0*2 + 1*4 = 5.
            for (var i = 0; i < binary.ToString().Length; i++)
            {
                var target = j % 28;
                var val = Math.Pow(2, target);

                // Math.Pow returns a double, so each term is computed in floating point and cast
                // back. A single-digit term is at most 9 * 2^27, below 2^32, so the cast is exact.
                // The running uint total wraps modulo 2^32 in the default unchecked context.
                crc += (uint)(Convert.ToUInt32(binary.ToString()[i].ToString()) * val);

                j++;
            }

            // crcCalc lies in 0 to 10, so the appended check value is one or two characters. The
            // crc of 5 above gives 5, and a crc of 21 gives 10.
            var crcCalc = crc % 11;
            if (isManualEntered)
            {
                // inputString, not finalInput, is kept here, so leading zeros and separators
                // survive and only the marker and check value are added.
                result = inputString + ResourceStrings.StringTable.GetString(1564) + crcCalc;
            }
            else
            {
                result = inputString + crcCalc;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.DEBUG3,
                    ResourceStrings.StringTable.GetString(598),
                    componentName,
                    TAG,
                    null,
                    new ReturnValue
                    {
                        Type = ResourceStrings.StringTable.GetString(458),
                        Value = result
                    },
                    null),
                Applications.Core.LogLevel.DEBUG3);
            return result;

        }

        /// <summary>
        /// removes leading zeros from the entered ssn
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string RemoveLeadingZeroes(string e)
        {
            // Splits the input into three segments, strips leading '0' characters from each, and
            // joins them without separators. Returns null when the shape is wrong or nothing
            // remains. It shares its log tag with ConvertInputToEVCCID, its caller here.
            string TAG = ResourceStrings.StringTable.GetString(1494);

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                var arg = new List<Argument>
                {
                    new Argument{ Name = ResourceStrings.StringTable.GetString(1538),
                        Value = e,
                        Type = ResourceStrings.StringTable.GetString(458) }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        arg,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }

            // Stays null on each rejection path, which ConvertInputToEVCCID treats as a rejected
            // input.
            var result = (string)null;
            string[] inputArray;
            // With the marker present, the split is on '-' and exactly three parts are required.
            // Both "1-2" and "1-2-3-4" return null, and no length bound applies on this path.
            if (e.Contains(ResourceStrings.StringTable.GetString(1564)))
            {
                inputArray = e.Split('-');
                if (inputArray.Length != 3)
                {
                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(
                            Applications.Core.LogLevel.DEBUG3,
                            ResourceStrings.StringTable.GetString(598),
                            componentName,
                            TAG,
                            null,
                            new ReturnValue
                            {
                                Type = ResourceStrings.StringTable.GetString(458),
                                Value = result
                            },
                            null),
                        Applications.Core.LogLevel.DEBUG3);
                    return result;
                }
            }
            else
            {
                // Without the marker, the raw string must be 19 to 254 characters. These are the
                // same bounds CheckEnteredSsnIsValid applies to its combined string.
                if (e.Length < 19 || e.Length > 254)
                {
                    MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(
                            Applications.Core.LogLevel.DEBUG3,
                            ResourceStrings.StringTable.GetString(598),
                            componentName,
                            TAG,
                            null,
                            new ReturnValue
                            {
                                Type = ResourceStrings.StringTable.GetString(458),
                                Value = result
                            },
                            null),
                        Applications.Core.LogLevel.DEBUG3);
                    return result;
                }
                // Fixed layout: characters 0 to 2, character 3, then everything from index 4 on.
                // The minimum length of 19 guarantees each Substring has enough characters.
                inputArray = new string[3];
                inputArray[0] = e.Substring(0, 3);
                inputArray[1] = e.Substring(3, 1);
                inputArray[2] = e.Substring(4, (e.Length - 4));
            }
            var outputString = new StringBuilder();

            // Each segment loses its leading zeros independently, and an all-zero segment becomes
            // empty. For "007-0-00AB0", the parts "007", "0" and "00AB0" become "7", "" and "AB0",
            // giving "7AB0". Zeros after the first nonzero character stay.
            for (int i = 0; i < inputArray.Length; i++)
            {
                string str = inputArray[i];
                for (int j = 0; j < inputArray[i].Length; j++)
                {
                    if (inputArray[i][j] != '0')
                    {
                        break;
                    }
                    // Removing index 0 of the copy while j walks the unchanged original keeps them
                    // in step, because each removal matches exactly one zero already passed.
                    str = str.Remove(0, 1);
                }
                outputString.Append(str);
            }
            // An input made only of zeros and separators, such as "000-0-000", ends here with
            // null.
            if (string.IsNullOrEmpty(outputString.ToString()))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(598),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = result
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return result;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.DEBUG3,
                    ResourceStrings.StringTable.GetString(598),
                    componentName,
                    TAG,
                    null,
                    new ReturnValue
                    {
                        Type = ResourceStrings.StringTable.GetString(458),
                        Value = outputString.ToString()
                    },
                    null),
                Applications.Core.LogLevel.DEBUG3);
            return outputString.ToString();
        }

        /// <summary>
        /// checks slot number of files from test script
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CheckFileNamesForCorrectOrder()
        {
            // Checks by position: the first, second and third entries of certificateEntries, in
            // its enumeration order, must each have a key containing its own string-table
            // substring. Two swapped entries fail even when all three substrings are present.
            string TAG = ResourceStrings.StringTable.GetString(1570);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        null,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }

            // Callers need at least three entries, since ElementAt throws
            // ArgumentOutOfRangeException for a missing position.
            string keys1 = certificateEntries.ElementAt(0).Key;
            if (keys1 == null || !keys1.Contains(ResourceStrings.StringTable.GetString(1632)))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(1642),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = false
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            // Only reached when the first key matched, so a failure here identifies the second
            // position specifically in its log message.
            string key2 = certificateEntries.ElementAt(1).Key;
            if (key2 == null || !key2.Contains(ResourceStrings.StringTable.GetString(1760)))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(1770),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = false
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            // Third and last position checked; each position has its own log message on failure.
            string key3 = certificateEntries.ElementAt(2).Key;
            if (key3 == null || !key3.Contains(ResourceStrings.StringTable.GetString(1888)))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(1898),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(458),
                            Value = false
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            // Entries beyond the third are not examined, and this success path returns without a
            // return-value log.
            return true;
        }

        /// <summary>
        /// The gate works in order: file-name order, then a slot read without a security request,
        /// then CheckSlots. The first failure posts its status lines, logs a failure and returns
        /// false, so later steps never run.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool PreChecks()
        {
            var TAG = ResourceStrings.StringTable.GetString(2016);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        null,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }

            // A misordered file set is reported only through four status lines. No error dialog is
            // shown in this branch.
            if (!CheckFileNamesForCorrectOrder())
            {
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2038));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2104));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2154));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2194));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(2278),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }

            // getting the ssn slot data
            if (!ReadSlotsProcess(securityRequestRequired: false).Success)
            {
                // A failed read posts two status lines and shows no dialog, unlike the same
                // failure in PostChecks.
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2386));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2434));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(2488),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            // check whether the slot data is populated and slots are not engaged
            if (!CheckSlots())
            {
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2570));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2608));
                // Error code 17 and its translated text are shared with the CheckSlotsPopulated
                // failure in PostChecks.
                ShowErrorDialog(new CertificateInjectionErrorMessage(17,
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.GetString(2694), TargetMetadataType.LogView)));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(2854),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }

            // Success is logged only after all three steps pass.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.DEBUG3,
                    ResourceStrings.StringTable.GetString(598),
                    componentName,
                    TAG,
                    null,
                    new ReturnValue
                    {
                        Type = ResourceStrings.StringTable.GetString(1008),
                        Value = ResourceStrings.StringTable.GetString(1268),
                    },
                    null),
                Applications.Core.LogLevel.DEBUG3);
            return true;
        }

        /// <summary>
        /// Skips the file-name check. It rereads the slots without a security request, then calls
        /// CheckSlotsPopulated rather than CheckSlots, and stops at the first failure like
        /// PreChecks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool PostChecks()
        {
            var TAG = ResourceStrings.StringTable.GetString(2924);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG3))
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(274),
                        componentName,
                        TAG,
                        null,
                        null,
                        null),
                    Applications.Core.LogLevel.DEBUG3);
            }


            // getting the ssn slot data
            if (!ReadSlotsProcess(securityRequestRequired: false).Success)
            {
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2386));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2434));
                // Here a failed read also shows error code 16, which PreChecks does not do for the
                // same failure.
                ShowErrorDialog(new CertificateInjectionErrorMessage(16,
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.GetString(2948), TargetMetadataType.LogView)));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(2488),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            //check whether the slot data is populated and slots are not engaged
            if (!CheckSlotsPopulated())
            {
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2570));
                UpdateTestStatus(ResourceStrings.StringTable.GetString(2608));
                // The status lines, error code and translation key match the CheckSlots failure in
                // PreChecks, so the user sees the same message; only the log message differs.
                ShowErrorDialog(new CertificateInjectionErrorMessage(17,
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.GetString(2694), TargetMetadataType.LogView)));
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        Applications.Core.LogLevel.DEBUG3,
                        ResourceStrings.StringTable.GetString(3110),
                        componentName,
                        TAG,
                        null,
                        new ReturnValue
                        {
                            Type = ResourceStrings.StringTable.GetString(1008),
                            Value = ResourceStrings.StringTable.GetString(1280)
                        },
                        null),
                    Applications.Core.LogLevel.DEBUG3);
                return false;
            }
            // Reached only when both the read and CheckSlotsPopulated succeeded.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    Applications.Core.LogLevel.DEBUG3,
                    ResourceStrings.StringTable.GetString(598),
                    componentName,
                    TAG,
                    null,
                    new ReturnValue
                    {
                        Type = ResourceStrings.StringTable.GetString(1008),
                        Value = ResourceStrings.StringTable.GetString(1268),
                    },
                    null),
                Applications.Core.LogLevel.DEBUG3);
            return true;
        }

    }
}
