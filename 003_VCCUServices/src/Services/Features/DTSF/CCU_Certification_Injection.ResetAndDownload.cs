/*
 * Resets and downloads certificates for a connected unit, as two asynchronous steps of a
 * certificate-injection service. ResetCertificates asks the user to confirm, opens communications,
 * runs a routine through the data service and checks its first output argument, closes
 * communications, resets the ECU, and then shows an information dialog. DownloadCertificates
 * generates a certificate file in a folder under the user's application-data directory and passes
 * it to the digital services download for the instance's SSN. It stores the returned entries in
 * the shared certificateEntries field and then deletes the file. Both methods write a trace entry
 * log and an exit log that carries the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO;

using EltaNia.Services.DigitalServices;
using EltaNia.Services.DTSF;

using Applications.Core;

using BaseServices.Services;

using CommServices.Services.Comms;

using Common;
using Common.Models;

using TorlalorCommonComponents;

using MetadataServices;
using MetadataServices.Metadata;


namespace VCCUServices.Services.Features.DTSF
{
    partial class CCU_Certification_Injection : DTSFService
    {
        public async Task<DTSFResult> ResetCertificates()
        {
            string operationName = ResourceStrings.StringTable.jaF3pdf1Vb(8268);
            WriteEntryLog(operationName);

            DTSFResult result = new DTSFResult();
            // The result starts as failed and is only set to success at the very end, so every
            // early return reports failure without further changes.
            result.Success = false;

            IDialogService dialogService = Applications.Core.ApplicationContext.ServiceLocator.GetInstance<IDialogService>("");
            DialogContext dialogContext = new DialogContext(
                string.Concat(
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8296), TargetMetadataType.Default),
                    Environment.NewLine,
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8366), TargetMetadataType.Default)),
                MessageType.Question,
                ResultSelectionOptions.YesNo,
                Applications.Core.DialogResult.No);
            dialogContext.Title = _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(5124), TargetMetadataType.Default);

            // No is the dialog's default answer; declining skips all device work and returns the
            // failed result.
            if (dialogService.CreateDialog(dialogContext).ShowDialog() == Applications.Core.DialogResult.Yes)
            {
                // Communications are closed even when setup fails, so a partly opened connection
                // is released before returning.
                if (!SetupComms(false))
                {
                    CloseDownComms();
                    WriteExitLog(operationName, result);
                    return result;
                }

                RoutineResponse response = _dataService.Execute(ResourceStrings.StringTable.jaF3pdf1Vb(8420), null, false);
                // Any non-zero return code counts as failure and is reported with error code 19.
                if (response.ReturnCode != 0)
                {
                    UpdateTestStatus(ResourceStrings.StringTable.jaF3pdf1Vb(8444));
                    ShowErrorDialog(new CertificateInjectionErrorMessage(19, _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8484), TargetMetadataType.Default)));
                    CloseDownComms();
                    WriteExitLog(operationName, result);
                    return result;
                }

                List<ParameterValue> outputArgs = response.OutputArg;
                string outputValue = outputArgs == null ? null : outputArgs[0].Value.ToString();
                // A null OutputArg list gives a null outputValue, which never equals the expected
                // string-table value, so it takes the error path with code 23.
                if (outputValue != ResourceStrings.StringTable.jaF3pdf1Vb(618))
                {
                    UpdateTestStatus(ResourceStrings.StringTable.jaF3pdf1Vb(8586));
                    ShowErrorDialog(new CertificateInjectionErrorMessage(23, _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8652), TargetMetadataType.Default)));
                    CloseDownComms();
                    WriteExitLog(operationName, result);
                    return result;
                }

                // Communications must be closed before the ECU reset is issued; if closing reports
                // failure, CloseDownComms is called a second time before returning.
                if (!CloseDownComms())
                {
                    CloseDownComms();
                    WriteExitLog(operationName, result);
                    return result;
                }

                // This path does not close communications, because they were already closed above.
                if (!(_dataService as VCCUDataService).ECUReset(500))
                {
                    UpdateTestStatus(ResourceStrings.StringTable.jaF3pdf1Vb(8770));
                    ShowErrorDialog(new CertificateInjectionErrorMessage(24, _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8802), TargetMetadataType.Default)));
                    WriteExitLog(operationName, result);
                    return result;
                }

                IDialogService infoDialogService = Applications.Core.ApplicationContext.ServiceLocator.GetInstance<IDialogService>("");
                dialogContext = new DialogContext(
                    _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(8864), TargetMetadataType.Default),
                    MessageType.Information,
                    ResultSelectionOptions.OK,
                    Applications.Core.DialogResult.OK);
                dialogContext.Title = _metadataService.TranslationMetadata.Get(ResourceStrings.StringTable.jaF3pdf1Vb(5124), TargetMetadataType.Default);
                infoDialogService.CreateDialog(dialogContext).ShowDialog();
                result.Success = true;
            }

            // This is the method's only await, so the dialogs and device calls before it run
            // synchronously on the calling thread.
            await Task.Delay(10);

            WriteExitLog(operationName, result);
            return result;
        }

        public async Task<DTSFResult> DownloadCertificates()
        {
            string stepName = ResourceStrings.StringTable.jaF3pdf1Vb(8908);
            WriteEntryLog(stepName);

            DTSFResult result = new DTSFResult();
            result.Success = false;

            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ResourceStrings.StringTable.jaF3pdf1Vb(8964));
            // The folder is created on first use so that certificate generation has a place to
            // write its file.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            string certificatePath = Path.Combine(folder, ResourceStrings.StringTable.jaF3pdf1Vb(9058));
            // If generation fails, no download is attempted and no file is deleted.
            if (await GenCertificateProcess(certificatePath))
            {
                // The shared field is overwritten even when the download returns null or an empty
                // list; only a list with at least one entry counts as success.
                certificateEntries = await (digitalServices as AcceleraDigitalServices).DownloadCertificate(ixdalinInstance.SSN, certificatePath);
                if (certificateEntries != null && certificateEntries.Count > 0)
                {
                    result.Success = true;
                }

                // The generated file is removed whether the download succeeded or not.
                if (File.Exists(certificatePath))
                {
                    File.Delete(certificatePath);
                }
            }

            WriteExitLog(stepName, result);
            return result;
        }

        private void WriteEntryLog(string methodName)
        {
            // Entry logging is skipped unless Trace level is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, ResourceStrings.StringTable.jaF3pdf1Vb(274), componentName, methodName, null, null, null), LogLevel.Trace);
            }
        }

        private void WriteExitLog(string methodName, DTSFResult result)
        {
            // The result is wrapped in a ReturnValue so that it appears in the exit log. Unlike
            // the entry log, this method writes without first checking CanLogMsg.
            ReturnValue returnValue = new ReturnValue();
            returnValue.Type = ResourceStrings.StringTable.jaF3pdf1Vb(5756);
            returnValue.Value = result;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, ResourceStrings.StringTable.jaF3pdf1Vb(598), componentName, methodName, null, returnValue, null), LogLevel.Trace);
        }
    }
}
