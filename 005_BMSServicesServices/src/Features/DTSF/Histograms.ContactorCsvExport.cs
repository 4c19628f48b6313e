/*
 * Lets the user pick a save path and writes the contactor grid there as CSV, with a progress
 * dialog shown while the file is written. The click handler builds a default file name from the
 * local time and shows a save dialog. On OK it starts SaveCSV on a worker task, and that task's
 * completion closes the progress dialog. Other than a cancel, the result reports whether the write
 * finished.
 */
using System;
using System.Threading.Tasks;
using Applications.Core;
using EltaNia.Services.DTSF;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace BMSServices.Services.Features.DTSF
{

    internal partial class Histograms : DTSFService
    {
        public async Task<DTSFResult> ButtonSaveContactorData_Click()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, CoreMsgCode.CALL_ENTRY, _codeBase, "ButtonSaveContactorData_Click"));

            var currentDateTime = DateTime.Now;

            // Time parts are not zero-padded, so month 3 and minute 5 appear as "3" and "5".
            var filename = "DXC_" + 
                           currentDateTime.Year + "-" + currentDateTime.Month + "-" + currentDateTime.Day + "-" + 
                           currentDateTime.Hour+ "+" + currentDateTime.Minute + "+" + currentDateTime.Second + 
                           ".csv";

            var dialogct = new FileDialogContext
            {
                CheckFileExists = false,
                FileDialogType = FileDialogType.Save,
                FileMode = DialogFileMode.Create,
                FileName = filename,
                Filter =  ".csv|*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Message = _metadataService.TranslationMetadata.Get("SaveMCData",TargetMetadataType.PRT)                
            };
            

            var dialog = _dialogFactory.CreateDialog(dialogct);
            var result = dialog.ShowDialog();
            // Stays false when the save dialog is not confirmed.
            var returnValue = new DTSFResult() { Success = false };

            if (DialogResult.OK == result)
            {
                // The path is read back from the context object rather than from the dialog, so
                // the user's chosen name must be written into that context.
                var savepath = dialogct.FileName;
                var content = _metadataService.TranslationMetadata.Get("SaveMCWait",TargetMetadataType.PRT);
                var diagCtx = new DialogContext(content, MessageType.None, ResultSelectionOptions.None)
                {
                    ShowProgress = true, IsProgressIndeterminate = true
                };

                dialog = _dialogFactory.CreateDialog(diagCtx);
                // Started before the waiting dialog is shown, so the export runs while the
                // indicator is up; its end, failed or not, releases the indicator.
                var saveProcess = Task.Run(() => SaveCSV(savepath));
                _ = saveProcess.ContinueWith(t => diagCtx.Result = DialogResult.OK);
                dialog.ShowDialog();
                // If the write threw, awaiting rethrows it here, so the log and return below are
                // skipped.
                returnValue.Success = await saveProcess;
            }
            await Task.Delay(10);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, CoreMsgCode.RETURN_VALUE, _codeBase, "ButtonSaveContactorData_Click", null, new ReturnValue { Type = "DTSFResult", Value = returnValue }));
            return returnValue;
        }

        /// <summary>
        /// Fields are joined with bare commas and are not quoted. A row uses Metadata when it is
        /// non-null, otherwise Value.
        /// </summary>
        public async Task<bool> SaveCSV(string path)
        {
            // Writes the contactor grid: a header line, then one line a row.
            await Task.Run(() => System.IO.File.WriteAllLines(path, System.Linq.Enumerable.Concat(new[] { string.Join(",", System.Linq.Enumerable.Select(HeaderItems, h => h.Name)) },
                System.Linq.Enumerable.Select(GridItems, g => string.Join(",", g.Id, g.Metadata ?? g.Value, g.Unit)))));
            // Reached only after the write completes; a failed write throws instead of returning
            // false.
            return true;
        }

    }
}
