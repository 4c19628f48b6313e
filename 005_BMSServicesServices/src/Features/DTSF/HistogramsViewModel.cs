/*
 * Command handlers for the histogram feature. Saving awaits its worker directly. Reading contactor
 * data, resetting it and extracting graph images share one pattern: build an indeterminate
 * progress dialog titled with the translated "please wait" text, start the work on a thread-pool
 * task that is handed that same DialogContext, show the dialog, then await the task. Only the
 * image extraction logs, guards on DisableFeature and sets the dialog result itself.
 */
using Applications.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Common;
using Common.Models;
using BMSServices.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using DiagnosticFrameworkStateMachine;
using BaseServices.Services;
using EventArgs = System.EventArgs;
using BaseServices.Models;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using System.Windows.Controls;
using System.Drawing.Printing;
using MetadataServices.Metadata;

namespace BMSServices.Services.Features.DTSF
{
    internal partial class Histograms : DTSFService
    {
        #region Command Event Handlers

        private async void SaveUsageData_Click(object commandParameter)
        {
            await ButtonSaveUsageData_Click();
        }
        private async void ReadContactorData_Click(DialogContext message)
        {
            // The title is looked up by key at each click, so it follows the current translation
            // metadata.
            var title = _metadataService.TranslationMetadata.Get("Feature.DTSF.Histograms.PleaseWait", TargetMetadataType.Client);
            DialogContext _dialogContext = new DialogContext(title, MessageType.MSG_NONE, ResultSelectionOptions.Default, DialogResult.NONE)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            // Each click builds its own context and dialog, and the worker gets the same context
            // instance, so it can change what this dialog shows or its result.
            IDialog _waitingDialog = _dialogFactory.CreateDialog(_dialogContext);
            Task<bool> task = Task.Run(() =>
            {
                // The read has no try/catch here, so how failures reach the dialog depends on
                // ButtonReadContactorData_Click.
                ButtonReadContactorData_Click(_dialogContext);
                return true;
            });
            _waitingDialog.ShowDialog();  // Show after it opens "Please Wait"
            // Awaited only after ShowDialog returns, so the handler's continuation runs once both
            // the dialog call and the work have finished.
            await task;
        }
        private async void ResetContactorData_Click(DialogContext message)
        {
            // Same dialog setup as the read handler; only the worker call differs.
            var title = _metadataService.TranslationMetadata.Get("Feature.DTSF.Histograms.PleaseWait", TargetMetadataType.Client);
            DialogContext _dialogContext = new DialogContext(title, MessageType.MSG_NONE, ResultSelectionOptions.Default, DialogResult.NONE)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            IDialog _waitingDialog = _dialogFactory.CreateDialog(_dialogContext);
            Task<bool> task = Task.Run(() =>
            {
                ButtonResetContactorData_Click(_dialogContext);
                return true;
            });
            _waitingDialog.ShowDialog();  // Show after it opens "Please Wait"
            await task;
        }
        private async void ExtractGraphImages_Click(object commandParameter)
        {
            string sMethodName = "ExtractGraphImages_Click";
            // Entry arguments are built and logged only when method-level logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LogMethods)) // Log Entry
            {
                List<Common.Models.Argument> Arguments = new List<Common.Models.Argument>();
                Arguments.Add(new Common.Models.Argument() { Name = "commandParameter", Value = commandParameter, Type = "Object" });
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.LogMethods, FormVersion.FormVersionRev1, this.Name, sMethodName, Arguments, null, null), LogLevel.LogMethods);
            }
            // When DisableFeature returns false, the handler stops before any dialog or task is
            // created.
            if (!DisableFeature(commandParameter)) return;
            var title = _metadataService.TranslationMetadata.Get("Feature.DTSF.Histograms.PleaseWait", TargetMetadataType.Client);
            DialogContext _dialogContext = new DialogContext(title, MessageType.MSG_NONE, ResultSelectionOptions.Default, DialogResult.NONE)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };
            IDialog _waitingDialog = _dialogFactory.CreateDialog(_dialogContext);
            Task<bool> task = Task.Run(() =>
            {
                try
                {
                    // Any exception is caught and logged at exception level, so the task still
                    // completes and returns true.
                    ProcessGraphImagesFromHistogramSelectedRows(_dialogContext);
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Exception, FormVersion.FormVersionRev1, this.Name, sMethodName, (List<Common.Models.Argument>)null, (Common.Models.ReturnValue)null, ex), LogLevel.Exception);
                }
                finally
                {
                    // Setting OK in finally gives the waiting dialog's context the same result
                    // whether processing succeeded or threw.
                    _dialogContext.Result = DialogResult.OK;
                }
                // The exit entry is written without checking CanLogMsg, and it is also written
                // after an exception was logged.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.LogMethods, FormVersion.FormVersionRev1, this.Name, sMethodName, (List<Common.Models.Argument>)null, (Common.Models.ReturnValue)null, (Exception)null), LogLevel.LogMethods);
                return true;
            });
            _waitingDialog.ShowDialog();  // Show after it opens "Please Wait" so that the inital call shows it instead of hiding the dialog.
            await task;
        }
        #endregion

    }
}
