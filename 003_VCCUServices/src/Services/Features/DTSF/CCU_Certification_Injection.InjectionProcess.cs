/*
 * Injects a CCU's certificates and reports the outcome to the operator. It writes the Unix time,
 * runs InnerCertificateProcess for each item in certificateEntries (stopping at the first
 * failure), then runs PostChecks. On failure it records the failure statuses, shows error 15,
 * closes comms and returns false. On success it closes comms and shows a completion dialog.
 * RunCertificateProcess wraps the whole run and clears certificateEntries afterwards, so entries
 * must be loaded again before each run.
 */
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using System;
using System.Threading.Tasks;
using Applications.Core;

namespace VCCUServices.Services.Features.DTSF
{
    /// <seealso cref="EltaNia.Services.DTSF.DTSFService" />
    internal partial class CCU_Certification_Injection : DTSFService
    {
        /// <summary>
        /// Certificates the process.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CertificateProcess()
        {
            string methodName = "CertificateProcess";

            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Enter", componentName,
                    methodName), LogLevel.Verbose);
            }

            var injectionSucceeded = false;

            // The time write comes first, and if it fails the method returns before any
            // certificate entry is processed.
            if (!WriteUnixTime())
            {
                // Respond Back
                CloseDownComms();
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "WriteUnixTimeFailed", componentName, methodName,
                            null, new ReturnValue() { Type = "Error", Value = "0x00" }, null), LogLevel.Verbose);
                return false;
            }

            // retVal starts false, so an empty certificateEntries list skips the loop and is
            // treated as a failure below.
            var retVal = false;

            // certificateEntries must not be null here; once RunCertificateProcess has cleared it,
            // this count would throw.
            for (var i = 0; i < certificateEntries.Count; i++)
            {
                retVal = InnerCertificateProcess(i);

                if (!retVal)
                {
                    // With three entries where entry 1 fails, entry 2 is never attempted and
                    // retVal stays false.
                    break;
                }
            }

            // Because of the short-circuit ||, PostChecks runs only when every entry succeeded.
            if (!retVal || !PostChecks())
            {
                // Failed
                UpdateTestStatus(VWIMetaDataKeyDefs.CertInjFail);
                UpdateTestStatus(VWIMetaDataKeyDefs.InstallDTSFailure);

                ShowErrorDialog(new CertificateInjectionErrorMessage(15,
                    _metadataService.TranslationMetadata.Get("CertInjErr_CertVerificationFail")));

                // Respond Back
                CloseDownComms();
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "CertificateInjectionFailed", componentName, methodName,
                            null, new ReturnValue() { Type = "Error", Value = "0x00" }, null), LogLevel.Verbose);
                return false;
            }

            // The close result is itself checked, and on failure a second close is attempted
            // before returning false.
            if (!CloseDownComms())
            {
                // Failed
                CloseDownComms();
                Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "CloseDownCommsFailed", componentName, methodName,
                            null, new ReturnValue() { Type = "Error", Value = "0x00" }, null), LogLevel.Verbose);
                return false;
            }

            // Prompt for Test Complete
            IDialogService iDialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();

            var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get("CCUCertificateInject_TestComplete_DailogContent"),
                MessageType.Info, ResultSelectionOptions.OK, DialogResult.OK);
            dialogContext.Title = _metadataService.TranslationMetadata.Get("CCUCertificateInject_TestComplete_DailogTitle");

            // Display popup for operator
            iDialogService.CreateDialog(dialogContext).ShowDialog();

            // This short delay is the method's only await.
            await Task.Delay(10);
            Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exit", componentName, methodName,
                                null, new ReturnValue() { Type = "Error", Value = "0x00" }, null), LogLevel.Verbose);

            // Every step has succeeded, so injectionSucceeded is set and this path returns true.
            injectionSucceeded = true;
            return injectionSucceeded;
        }

        /// <summary>
        /// Checks the internet connection and reports when it is not available.
        /// </summary>
        private async void CheckInternetConnection()
        {
            // The check runs on a thread-pool task, and since this method is async void, callers
            // cannot await it or observe its exceptions.
            bool isConnected = await Task.Run(() => CheckInternetAsync());

            if (!isConnected)
            {
                ShowErrorDialog(new CertificateInjectionErrorMessage(31,
                    _metadataService.TranslationMetadata.Get("CertInjErr_NoInternetConnection")));
            }
        }

        /// <summary>
        /// Runs the certificate process and releases the certificate entries.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> RunCertificateProcess()
        {
            bool result = await CertificateProcess();
            // The entries are released whether the run succeeded or failed, but an exception
            // thrown from CertificateProcess skips this line.
            certificateEntries = null;
            return result;
        }
    }
}
