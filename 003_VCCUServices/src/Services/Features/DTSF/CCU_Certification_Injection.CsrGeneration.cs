/*
 * Generates a device certificate and then injects it, or writes a certificate signing request
 * (CSR) to a file for the module. CertificationGenerationProcess first awaits
 * GenerateCertificateProcess, and only if that succeeds does it run PreChecks and then
 * RunCertificateProcess. WriteCertToFile checks the SSN and sets up comms. It then writes the Unix
 * time and an EVCCID derived from the SSN, reads the ECCID from the EOL region, and saves a CSR
 * built from the returned bytes. From comms setup onward, each failure calls CloseDownComms before
 * returning false. The csrStringBuilder field is cleared and refilled on each call.
 */
using CommServices.Services.Comms;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using EltaNia.Services.DTSF;
using Common;
using BaseServices.Services;
using System.IO.Compression;
using MetadataServices.Metadata;

namespace VCCUServices.Services.Features.DTSF
{
    /// <summary>
    /// Certificate service for the Ixdalin DCU
    /// </summary>
    internal partial class CCU_Certification_Injection : DTSFService
    {
        public async Task<DTSFResult> CertificationGenerationProcess()
        {
            const string methodName = nameof(CertificationGenerationProcess);
            Asm(() => "", methodName);
            // The result starts as failed, so a failed generation step or a failed PreChecks
            // returns it unchanged.
            DTSFResult resultReturn = new DTSFResult()
            {
                Success = false
            };
            if ((await GenerateCertificateProcess()).Success)
            {
                //proceed with injecting certificate into ECU
                if (!PreChecks()) //- initial step
                    return resultReturn;

                // RunCertificateProcess runs on the thread pool and is awaited at once, so reading
                // Result on the next line does not block.
                var timedTask = Task.Run<bool>(RunCertificateProcess);
                await timedTask;
                if (timedTask.Result)
                    resultReturn.Success = true;
                await Task.Delay(10);
            }
            Asm(() => $"", methodName, resultReturn);
            return resultReturn;
        }

        public async Task<bool> WriteCertToFile(string filenamePlusLocation)
        {
            string m = nameof(WriteCertToFile);
            Asm(() => "filenamePlusLocation", m);

            string ccu;
            if (CheckEnteredSsnIsValid(ixdalinInstance.SSN))
            {
                // A fixed prefix is followed by the SSN written twice. For example, SSN "123"
                // gives the prefix plus "123123", which ConvertInputToEVCCID then turns into the
                // EVCCID.
                ccu = ConvertInputToEVCCID("Vtec_Delphi_EDC17CV44_007_" + ixdalinInstance.SSN + ixdalinInstance.SSN);
            }
            else
            {

                UpdateTestStatus("Comms Error");//Wrong SSN found
                ShowErrorDialog(
                new CertificateInjectionErrorMessage(18,
                _metadataService.TranslationMetadata.Get("Entered SSN is not valid.", TargetMetadataType.LAST)));
                Asr(() => "Returning", m);
                return false;
            }

            if (!SetupComms(false))
            {
                CloseDownComms();
                Asr(() => "Returning", m);
                return false;
            }

            if (!WriteUnixTime())
            {
                CloseDownComms();
                Asr(() => "Returning", m);
                return false;
            }

            // An empty conversion result is rejected before IxdalinCheck runs.
            if (string.IsNullOrEmpty(ccu) || !IxdalinCheck(ccu))
            {
                UpdateTestStatus("Comms Error");
                CloseDownComms();
                return false;
            }

            if (!WriteEvccidToModule(ccu))
            {
                CloseDownComms();
                Asr(() => "Returning", m);
                return false;
            }

            // The return code is checked before any output argument is read.
            var result = _dataService.Execute("CommsCmd_ECCID_From_EOLRegionInfo", null, false);
            if (result.ReturnCode != ReturnCodes.Normal)
            {
                UpdateTestStatus("Comms Error");
                ShowErrorDialog(
                new CertificateInjectionErrorMessage(19,
                _metadataService.TranslationMetadata.Get("Unable to get IXDALIN ECCID.", TargetMetadataType.LAST)));
                CloseDownComms();
                Asr(() => "Returning", m);
                return false;
            }

            // The first output argument is a status, and only "000000" means success. If OutputArg
            // is null, the null-conditional yields null, so this takes the failure branch.
            // NAND-ACCESSERROR gets error code 20, and any other status gets 21.
            if (result.OutputArg?[0].Value.ToString() != "000000")//unable to get ECCID
            {
                if (result.OutputArg?[0].Value.ToString() == "NAND-ACCESSERROR")
                {
                    UpdateTestStatus("Comms Error");
                    ShowErrorDialog(
                    new CertificateInjectionErrorMessage(20,
                    _metadataService.TranslationMetadata.Get("Unable to get ECCID from EOL Region. NAND-ACCESSERROR.", TargetMetadataType.LAST)));
                }
                else
                {
                    UpdateTestStatus("Comms Error");
                    ShowErrorDialog(
                    new CertificateInjectionErrorMessage(21,
                    _metadataService.TranslationMetadata.Get("Unable to get ECCID from EOL Region.", TargetMetadataType.LAST)));
                }
                CloseDownComms();
                Asr(() => "Returning", m);
                return false;
            }
            else//save crt to file
            {
                // Output arguments from index 1 onward are the CSR bytes. Convert.ToByte parses
                // each value as a decimal string and throws if the text is not numeric or lies
                // outside 0 to 255.
                List<byte> hexArray = new List<byte>();
                for (int i = 1; i < result.OutputArg.Count; i++)
                {
                    hexArray.Add(Convert.ToByte(result.OutputArg?[i].Value.ToString()));
                }

                // Clearing the shared builder first stops a CSR left from an earlier call from
                // being appended to.
                csrStringBuilder.Clear();
                csrStringBuilder.Append(BuildCsr(hexArray));

                if (string.IsNullOrEmpty(csrStringBuilder.ToString()))
                {
                    UpdateTestStatus("Comms Error");
                    ShowErrorDialog(
                    new CertificateInjectionErrorMessage(22,
                    _metadataService.TranslationMetadata.Get("Unable to get CSR.", TargetMetadataType.LAST)));
                    CloseDownComms();
                    Asr(() => "Returning", m);
                    return false;
                }

                {
                    // File.CreateText creates the file or overwrites an existing one. WriteLine
                    // adds a line terminator after the CSR text.
                    StreamWriter myFile = File.CreateText(@filenamePlusLocation);
                    myFile.WriteLine(csrStringBuilder.ToString());
                    myFile.Close();
                }

                await Task.Delay(10);

                Asr(() => "Returning True", m);
                return true;
            }
        }
    }
}
