/*
 * Writes one certificate entry into a slot on the unit and checks that all four certificate slots
 * read 255 before injection. InnerCertificateProcess takes the entry at processIndex and extracts
 * the Base64 block from its tagged text. It decodes the block, appends a signature for index 0
 * only, adds a five-byte header, and hands the buffer to WriteCertificateToVccu, which writes it
 * through VCCUDataService.WriteBytesEx. Failures on either side end in ShowErrorDialog, which
 * builds a translated title and description and adds a line chosen by the error code.
 * CheckSlotsPopulated walks the same four slot ids, in the same order, through CheckSlotFull,
 * which looks up values already held in ReadSlots.
 */
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using EltaNia.Services.DTSF;

namespace VCCUServices.Services.Features.DTSF
{
    partial class CCU_Certification_Injection : DTSFService
    {
        #region Helpers Private  Functions

        /// <summary>
        /// Inner Wrapper method to read certificates from VCCU 
        /// </summary>
        /// <returns>bool</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool InnerCertificateProcess(int processIndex)
        {
            string methodName = nameof(InnerCertificateProcess); // get the method name for logging

            // The argument list is only built when DEBUG logging is on, so the normal path does
            // not pay for it.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = nameof(processIndex), Value = processIndex, Type = typeof(int).Name });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", componentName, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            // Build list for writing.
            List<byte> listBytesToWrite = new List<byte>();

            // Declared outside the try so the header step below can read the decoded length; it
            // stays null only when the try fails, and that path returns early.
            byte[] rawPemBytes = null;
            //Get the cert file
            try
            {
                // Only the first tagged block is used, and the lazy match stops at the first
                // closing tag. RegexOptions.Singleline lets '.' cross line breaks, so Base64 split
                // over several lines still matches. When no block is found, the catch below fails
                // the step.
                var certInfo = Regex.Match(certificateEntries.ElementAt(processIndex).Value, @"<Continental>(?<certificate>.*?)</Continental>", RegexOptions.Singleline);
                // A failed match throws the FormatException below. A missing block therefore
                // reaches the same catch as bad Base64 or a processIndex that certificateEntries
                // cannot supply.
                if (certInfo != null && certInfo.Success && certInfo.Groups["certificate"].Success)
                {
                    // Convert.FromBase64String throws FormatException on invalid Base64, which
                    // also lands in the catch; an empty captured group decodes to an empty array,
                    // so nothing is added to the payload.
                    rawPemBytes = Convert.FromBase64String(certInfo.Groups["certificate"].Value);
                    if (rawPemBytes.Length > 0)
                    {
                        // The cast gives null when _dataService is some other service type; then
                        // nothing is added to listBytesToWrite.
                        VCCUDataService vccuDataService = (_dataService as VCCUDataService);
                        if (vccuDataService != null)
                        {
                            // Certificate bytes go first; the signature, when present, follows
                            // them in the same buffer.
                            listBytesToWrite.AddRange(rawPemBytes);
                            // Only the entry at index 0 gets a signature appended; entries 1 to 3
                            // are written as bare certificate bytes.
                            if (processIndex == 0)
                            {
                                // GetCertificateSignature receives the decoded certificate bytes;
                                // a null or empty result adds nothing, and the write goes ahead
                                // with the certificate alone.
                                byte[] signature = vccuDataService.GetCertificateSignature(rawPemBytes);
                                if (signature != null && signature.Length > 0)
                                {
                                    listBytesToWrite.AddRange(signature);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Throwing rather than returning gives a missing block the same dialog, status
                    // and comms shutdown as a decoding error.
                    throw new FormatException("Certificate block not found.");
                }
            }
            catch (Exception e)
            {
                // Any exception from the try is reported the same way. This covers the entry
                // lookup, the missing block, the decoding and the signature call. Each sets the
                // failed status, shows certificate error code 14, closes comms and returns false,
                // so no slot is written.
                UpdateTestStatus("TXT_TEST_FAILED*~^");
                UpdateTestStatus("Error Getting Certificate");
                ShowErrorDialog(new CertificateInjectionErrorMessage(14,
                            _metadataService.TranslationMetadata.Get("TXT_CERTIFICATE_FILE_NOT_FOUND", TargetMetadataType.TEST_OUTCOME_POSTFIX)));
                CloseDownComms();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exception", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = "false" }, e), LogLevel.DEBUG);
                return false;
            }

            //get slot condition
            bool isFull = GetSlotValueForCert(processIndex);

            //Get the slot
            List<string> slotIds = new List<string>()
            {
                "909", "914", "917", "YhWOsoRX9ORFX2ILG9"
            };
            // sourcelist and the slot ids above are indexed in parallel by processIndex: 0 gives
            // slot "909" with source byte 0x00, 1 gives "914" with 0x02, 2 gives "917" with 0x03,
            // 3 gives the fourth id with 0x04. Any processIndex outside 0 to 3 throws here,
            // outside the try.
            List<byte> sourcelist = new List<byte> { 0x00, 0x02, 0x03, 0x04 };
            string id = slotIds[processIndex];
            // Payload layout: flag byte, source byte, a constant 0x01, two big-endian length
            // bytes, then the certificate bytes and any signature.
            List<byte> bytesToWrite = new List<byte>();
            // isFull, from GetSlotValueForCert for this index, only selects the first byte; the
            // write happens either way.
            if (isFull)
            {
                bytesToWrite.Add(0x00);
            }
            else
            {
                bytesToWrite.Add(0x01);
            }
            bytesToWrite.Add(sourcelist[processIndex]);
            // Constant third header byte, the same for every slot.
            bytesToWrite.Add((byte)1);
            // rawPemBytes is set on every path that reaches this point, since the catch returns;
            // the check keeps the length header and body together.
            if (rawPemBytes != null)
            {
                // The length field counts only the decoded certificate, not the appended
                // signature. A 1234-byte certificate gives 0x04 then 0xD2; lengths above 65535
                // keep only their low 16 bits.
                bytesToWrite.Add((byte)((rawPemBytes.Length >> 8) & 0xFF));
                bytesToWrite.Add((byte)(rawPemBytes.Length & 0xFF));
                bytesToWrite.AddRange(listBytesToWrite);
            }

            bool bWriteCertOk = false;
            // A failed write has already shown the comms dialog and set the failed status inside
            // WriteCertificateToVccu, so this method only passes false on; unlike the decode
            // failure, comms are not closed here.
            if (WriteCertificateToVccu(id, bytesToWrite.ToArray()))
            {
                bWriteCertOk = true;
            }
            else
            {
                bWriteCertOk = false;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = bWriteCertOk }, null), LogLevel.DEBUG);

            return bWriteCertOk;
        }

        /// <summary>
        /// Writes the data to the VCCU
        /// </summary>
        /// <param name="id"></param>
        /// <param name="bytesToWrite"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteCertificateToVccu(string id, byte[] bytesToWrite)
        {
            string methodName = nameof(WriteCertificateToVccu); // get the method name for logging

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                // Bytes are logged as space-separated hex, so {0x00, 0x02, 0x01} appears as "0x00
                // 0x02 0x01"; the string is only built when DEBUG logging is on.
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).Name });
                // left represented as hex array
                arguments.Add(new Argument()
                {
                    Name = nameof(bytesToWrite),
                    Value = string.Join(" ", bytesToWrite.Select(b => string.Format("0x{0:X2}", b))),
                    Type = typeof(byte[]).Name
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", componentName, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            bool bWriteOk = false;
            // The whole header-plus-body buffer goes to the slot id in a single WriteBytesEx call,
            // and only its OperationStatus decides the return value.
            IParameterOperationResult results = (_dataService as VCCUDataService).WriteBytesEx(id, bytesToWrite);//write the new value        
            if (results.OperationStatus == Common.Status.Success)
            {
                bWriteOk = true;
            }
            else
            {
                // The comms error code goes to ShowErrorDialog, where it is matched as hex, and
                // the test is marked failed; the empty text argument is never shown, as the comms
                // branch does not use message Text.
                ShowErrorDialog(new CommsErrorMessage(results.ErrorCode, ""));
                UpdateTestStatus("TXT_TEST_FAILED*~^");
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = bWriteOk }, null), LogLevel.DEBUG);

            return bWriteOk;
        }

        /// <summary>
        /// Shows an error dialog with the appropriate message.
        /// </summary>
        /// <param name="e"></param> the ErrorMessage to show to the user
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowErrorDialog(ErrorMessage e)
        {
            // pull in resources
            IDialogService dialogservice = ApplicationContext.ServiceLocator.GetInstance<IDialogService>("");
            // Every dialog starts from the same translated description and title; the branches
            // below only append to the description, and only certificate code 33 replaces the
            // title.
            string descriptionText = _metadataService.TranslationMetadata.Get("TEST_COULD_NOT_BE_COMPLETED_UNIT_REJECTED_DETAILS", TargetMetadataType.TEST_OUTCOME_POSTFIX) + Environment.NewLine;
            string title = _metadataService.TranslationMetadata.Get("TEST_COULD_NOT_BE_COMPLETED_UNIT_REJECTED", TargetMetadataType.TEST_OUTCOME_POSTFIX);

            // unique messages for errors
            if (e is CommsErrorMessage)
            {
                // Comms codes are converted to a byte and formatted as two hex digits, so the case
                // labels are hex: a code of 19 becomes "13" and 90 becomes "5A".
                string errorCode = Convert.ToByte(((CommsErrorMessage)e).ErrorCode).ToString("X2");
                switch (errorCode)
                {
                    // error messages from Comms Layer
                    case "13":
                        descriptionText += $@"Cyclic attempt to connect has timed out" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "22":
                        descriptionText += $@"CAN Light module interface error" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "31":
                        descriptionText += $@"Fixture is not present" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "33":
                        descriptionText += $@"Unable to communicate with device to switch BL and DL" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "72":
                        descriptionText += $@"I2C Security Reset failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "50":
                        descriptionText += $@"Read Parameters Timed Out(10s)" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "12":
                        descriptionText += $@"CCU could not be contacted" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "21":
                        descriptionText += $@"Cyclic attempt to communicate with CCU has timed out." + Environment.NewLine + Environment.NewLine;
                        break;
                    case "24":
                        descriptionText += $@"CAN error" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "35":
                        descriptionText += $@"BCM reprogramming failed. Please try again." + Environment.NewLine + Environment.NewLine;
                        break;
                    case "36":
                        descriptionText += $@"CCU reprogramming failed. Please try again or replace the CCU." + Environment.NewLine + Environment.NewLine;
                        break;
                    case "37":
                        descriptionText += $@"The following Cyclic message failed to contact the VCCU: " + Environment.NewLine + Environment.NewLine;
                        break;
                    // uniquely generated comms error messages
                    case "51":
                        descriptionText += $@"Put BCM into programming mode failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "52":
                        descriptionText += $@"Put BCM into programming mode timeout" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "53":
                        descriptionText += $@"Connect BCM Boot Loader failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "54":
                        descriptionText += $@"Connect BCM Boot Loader timeout" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "55":
                        descriptionText += $@"BCM Switch Drive Level failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "56":
                        descriptionText += $@"BCM Switch Drive Level timeout" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "57":
                        descriptionText += $@"CCU Switch Drive Level failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "58":
                        descriptionText += $@"CCU Switch Drive Level timeout" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "59":
                        descriptionText += $@"Connect CCU Boot Loader failed" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "5A":
                        descriptionText += $@"Connect CCU Boot Loader timeout" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "5B":
                        descriptionText += $@"CCU and BCM have the same serial number" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "5C":
                        descriptionText += $@"BCM serial number does not match record" + Environment.NewLine + Environment.NewLine;
                        break;
                    case "5D":
                        descriptionText += $@"CCU serial number does not match record" + Environment.NewLine + Environment.NewLine;
                        break;
                    // Any generic error messages from the comms layer
                    default:
                        {
                            // Comms codes without a case still get a generic retest line.
                            descriptionText += $@"Default Comms Exception occured. Please re-test" + Environment.NewLine + Environment.NewLine;
                            break;
                        }
                }
                // The comms branch ends with the translated COMMS_ERROR text and, unlike the
                // certificate branch, leaves out the message's own Text.
                descriptionText += _metadataService.TranslationMetadata.Get("COMMS_ERROR", TargetMetadataType.TEST_OUTCOME_POSTFIX);
            }
            else if (e is CertificateInjectionErrorMessage)
            {
                // Certificate codes use decimal format D2, unlike the hex comms codes: 2 becomes
                // "02" and 14 becomes "14". The same label, such as "13", can therefore mean
                // different errors in the two switches.
                string errorCode = Convert.ToByte(((CertificateInjectionErrorMessage)e).ErrorCode).ToString("D2");
                // There is no default case: an unlisted certificate code shows only the generic
                // description, without the message Text.
                switch (errorCode)
                {
                    case "02":
                        {
                            // Code 2 is the one CheckSlotFull raises when a slot value is not 255.
                            descriptionText += $@"The certificate files might not exist on VM." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "09":
                        {
                            descriptionText += $@"The length of this certification file exceeded 1500 bytes." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "10":
                        {
                            descriptionText += $@"An exception occured when writing the certificate files(Issues with Comms library)." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "11":
                        {
                            descriptionText += $@"The metadata does not have the appropriate entry for PKI Certificate or V5 Ford Graudated Cert type." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "12":
                        {
                            descriptionText += $@"Certificate or product manager signature file not present in metatdata." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "13":
                        {
                            descriptionText += $@"The is an issue with Comms and the write process." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "14":
                        {
                            // Code 14 is the one InnerCertificateProcess raises for any failure
                            // while locating or decoding a certificate entry.
                            descriptionText += $@"Cert File has Invalid Product Name. Either PERN File has been compromised or a wrong Cert File has been provided." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "15":
                        {
                            descriptionText += $@"Cert File has Invalid PERN. Either PERN File has been compromised or a wrong Cert File has been provided." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "16":
                        {
                            descriptionText += $@"Cert File is Missing PERN. Either PERN File has been compromised or a wrong Cert File has been provided." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "17":
                        {
                            descriptionText += $@"The length of this certification file exceeded 512 bytes(incorrect cert message length)." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "18":
                        {
                            descriptionText += $@"The generic certification writing error issue." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "19":
                        {
                            descriptionText += $@"The generic certification writing error issue(exceptions were not thrown)." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "20":
                        {
                            descriptionText += $@"Exception occured while Setting Certification Writing Status Slot to error value." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "21":
                        {
                            descriptionText += $@"The generic certification writing error issue(some exceptions were not thrown)." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "22":
                        {
                            descriptionText += $@"Exception occured while Setting Certification Writing Status Slot to error value(some exceptions were not thrown)." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "23":
                        {
                            descriptionText += $@"The value of the certificate or product manager writing status slot is not set to 0." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "24":
                        {
                            descriptionText += $@"The generic certification writing error issue while checking the status slots." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "31":
                        {
                            descriptionText += $@"Certification Writing Failed with Certificate CANNOT LOAD error code." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "32":
                        {
                            descriptionText += $@"Certification Writing Failed with Certificate CANNOT USE error code." + Environment.NewLine + Environment.NewLine + e.Text;
                            break;
                        }
                    case "33":
                        {
                            descriptionText += $@"Certification Writing Failed with VCCU Cert Status ERROR." + Environment.NewLine + Environment.NewLine + e.Text;
                            // Only code 33 swaps the title for the certificate-injection-specific
                            // one.
                            title = _metadataService.TranslationMetadata.Get("ERROR_OPERATION_CODE_CERTIFICATE_INJECTION", TargetMetadataType.TEST_OUTCOME_POSTFIX);
                            break;
                        }
                }
            }

            // The composed description and title go into one error dialog per call; other
            // ErrorMessage types get only the generic text.
            DialogContext context = new DialogContext(descriptionText, MessageType.Error);
            context.Title = title;
            dialogservice.CreateDialog(context).ShowDialog();
        }

        /// <summary>
        /// Method that only returns true if all 4 certificate slots pass the slot check
        /// </summary>
        /// <returns>bool</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckSlotsPopulated()
        {
            string methodName = nameof(CheckSlotsPopulated); // get the method name for logging

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", componentName, methodName, null, null, null), LogLevel.DEBUG);
            }

            // default condition met
            bool retVal = true;

            // Same four ids in the same order as the slot list in InnerCertificateProcess; keeping
            // the two lists in step keeps the check and the writes on the same slots.
            string[] slotsToRead = { "909", "914", "917", "YhWOsoRX9ORFX2ILG9" };
            // loop to check for full condition
            for (int i = 0; i < slotsToRead.Length; i++)
            {
                // The loop stops at the first slot that fails. At most one slot dialog appears per
                // call, and later slots are not checked.
                if (false == CheckSlotFull(slotsToRead[i]))
                {
                    // On failure two Exiting lines are logged: this one naming the cause, and the
                    // common one below with false.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = @"Slot is not full." }, null), LogLevel.DEBUG);

                    retVal = false;
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = retVal }, null), LogLevel.DEBUG);

            return retVal;
        }

        /// <summary>
        /// Helper method that returns true if the read value of the slot is 255
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckSlotFull(string id)
        {
            string methodName = nameof(CheckSlotFull); // get the method name for logging

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = nameof(id), Value = id, Type = typeof(string).Name });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", componentName, methodName, arguments, null, null), LogLevel.DEBUG);
            }

            int slotValue;
            // ReadSlots must already hold a value for the id; an absent id counts as not full and
            // raises no dialog.
            if (ReadSlots.TryGetValue(id, out slotValue))
            {
                // Only 255 passes; any other value, e.g. 0, shows certificate error code 2 with
                // the Certification_Slot_Not_Clean text, and the method then returns false.
                if (255 != slotValue)
                {
                    // show an error if it is not blank
                    ShowErrorDialog(new CertificateInjectionErrorMessage(2,
                                        _metadataService.TranslationMetadata.Get("Certification_Slot_Not_Clean", TargetMetadataType.TEST_OUTCOME_POSTFIX)));
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = (255 == slotValue) }, null), LogLevel.DEBUG);

                return (255 == slotValue);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", componentName, methodName, null, new ReturnValue() { Type = typeof(bool).Name, Value = "Slot condition not met." }, null), LogLevel.DEBUG);

            // Reached only when the id is missing from ReadSlots.
            return false;
        }
        #endregion
    }
}
