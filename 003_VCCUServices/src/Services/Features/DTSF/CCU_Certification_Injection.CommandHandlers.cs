/*
 * Command handlers for a DTSF service. Two factory-reset handlers each log their parameter at
 * debug level, await FactoryReset and log their end. The certificate handler builds a dialog with
 * an indeterminate progress bar and runs SendCertificateProcess on a background task. That task
 * shares the dialog's content object and sets its Result when the work finishes.
 */
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Conversions = Common.Models.Conversions;

namespace VCCUServices.Services.Features.DTSF
{
    internal partial class CCU_Certification_Injection : DTSFService
    {
        #region Methods

        /// <summary>
        /// Being async void, this returns to its caller at the first incomplete await, so the
        /// caller cannot await it or see its completion.
        /// </summary>
        public async void FactoryRes_Execute(object commandParameter)
        {
            const string MethodName = "FactoryRes_Execute";
            // The argument list is built only when debug logging is enabled, so nothing is
            // allocated otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "commandParameter", Value = commandParameter, Type = CommonMetadata.StringType });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, StartingMethod, componentName, MethodName, args), LogLevel.Debug);
            }

            await FactoryReset();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EndOfMethod, componentName, MethodName), LogLevel.Debug);
        }

        /// <summary>
        /// Follows the same steps as FactoryRes_Execute and differs only in the method name written
        /// to the log.
        /// </summary>
        public async void FactoryResSM_Execute(object commandParameter)
        {
            const string MethodName = "FactoryResSM_Execute";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "commandParameter", Value = commandParameter, Type = CommonMetadata.StringType });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, StartingMethod, componentName, MethodName, args), LogLevel.Debug);
            }

            await FactoryReset();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EndOfMethod, componentName, MethodName), LogLevel.Debug);
        }

        public async void SendCertificates3PP(object commandParameter)
        {
            const string MethodName = "SendCertificates3PP";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "commandParameter", Value = commandParameter, Type = CommonMetadata.StringType });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, StartingMethod, componentName, MethodName, args), LogLevel.Debug);
            }

            IDialog ThirdPPDia;

            // The OKCancel dialog shows an indeterminate progress bar because the process reports
            // no percentage; the background task reads this same content object.
            DialogContext content = new DialogContext(_metadataService.TranslationMetadata.Get("CertResetMaintenance"), MessageType.OKCancel)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            content.Title = (_metadataService.TranslationMetadata.Get("ThirdPartyProcess"));

            ThirdPPDia = dialogService.CreateDialog(content);

            // The work starts before ShowDialog is called, so it runs while the dialog is
            // displayed.
            var progressDialogTask = Task.Run(async () =>
            {
                DTSFResult result = new DTSFResult();
                // Defaults to failure, so if SendCertificateProcess throws, the logged exception
                // leaves Success false in the returned result.
                result.Success = false;

                try
                {
                    Task<DTSFResult> task1 = SendCertificateProcess();
                    DTSFResult ThirdPPStatus = await task1;
                    result = ThirdPPStatus;
                }
                catch(Exception e)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, string.Format(exception, e), componentName, MethodName, null, null, e), LogLevel.Error);
                }
                finally
                {
                    // Runs on both success and exception, so the content's Result becomes OK
                    // either way, whatever the outcome.
                    if(content != null)
                        content.Result = DialogResult.OK;
                }

                return result;
            });

            ThirdPPDia.ShowDialog();

            // The awaited DTSFResult is not read here; exceptions were already caught and logged
            // inside the task.
            await progressDialogTask;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, EndOfMethod, componentName, MethodName), LogLevel.Debug);
        }
        #endregion
    }
}
