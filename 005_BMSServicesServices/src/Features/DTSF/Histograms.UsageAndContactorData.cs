namespace BMSServices.Services.Features.DTSF
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using EltaNia.Models.Feature.DTSF;
    using EltaNia.Services.DTSF;
    using Applications.Core;
    using BaseServices.Models;
    using Common;
    using Common.Models;
    using MetadataServices.Metadata;
    using IDialogService = Applications.Core.IDialogService;
    using SimServices;

    /// <inheritdoc />
    internal partial class Histograms : DTSFService
    {
        /// <summary>
        /// This method is used to create or update usage data depending on button click.
        /// </summary>
        /// <param name="dialogContext">The dialog context.</param>
        /// <returns>The dtsf result Success true if we were able to create or update usage data.   False otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ButtonWriteUsageData_Click(DialogContext dialogContext)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(dialogContext), Value = dialogContext, Type = nameof(DialogContext), }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };

            try
            {
                // Writing is allowed only once usage data is in memory, either read from the unit
                // or loaded from a file; an empty or null list is refused with a status message
                // instead of sending an empty write.
                if (this.ReadUsageData != null && this.ReadUsageData.Count > 0)
                {
                    // A null return means the write succeeded; any other value describes the
                    // failure and is added to the status text.
                    var genericFailure = ((BMSDataService)this._dataService).WriteBytes(MessageHelper.WRITE_USAGE_DATA_MSG, this.ReadUsageData.ToArray());

                    if (genericFailure == null)
                    {
                        dtsfResult.Success = true;
                        this.UpdateTestStatus(Strings.MessageReceived);
                    }
                    else
                    {
                        this.UpdateTestStatus(DTSFService.CANT_CREATE_OR_UPDATE_DATA);
                        this.UpdateTestStatus(GetTranslation(DTSF_GENERIC_ERROR_MESSAGE) + genericFailure);
                    }
                }
                else
                {
                    this.UpdateTestStatus(DTSFService.USAGE_DATA_MUST_BE_READ_FIRST);
                }
            }
            catch (Exception ex)
            {
                // The result is also set in the finally block below, so the dialog always ends as
                // Cancel whether the write succeeded or failed.
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }

                var dc = new DialogContext(_metadataService.TranslationMetadata.Get("ExceptionOccurred", TargetMetadataType.cpp), MessageType.Exclamation, ResultSelectionOptions.Close, DialogResult.Cancel);
                this.dialogService.CreateDialog(dc).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogType.MethodError, this.strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
            }
            finally
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }

        /// <summary>
        /// This method is used to load existing usage data.
        /// </summary>
        /// <returns>The <see cref="DTSFResult"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<DTSFResult> ButtonLoadUsageData_Click()
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, null, null, null), LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };

            try
            {
                // Any exception from loading or parsing the file is caught below, and the user
                // sees a dialog instead of the error spreading further.
                this.LoadUsageDataFromFile();
                dtsfResult.Success = true;
            }
            catch (Exception ex)
            {
                var dc = new DialogContext(this._metadataService.TranslationMetadata.Get("ExceptionOccurred", TargetMetadataType.cpp), MessageType.Exclamation, ResultSelectionOptions.Close, DialogResult.Cancel);
                this.dialogService.CreateDialog(dc).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogType.MethodError, this.strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }

        /// <summary>
        /// Extract the unit from the input data.
        /// </summary>
        /// <param name="collectedDataAsString">data collected from the DMS being tested as a string.</param>
        /// <returns>the extracted string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ExtractUnitFromData(string collectedDataAsString)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(collectedDataAsString), Value = collectedDataAsString, Type = VariableType.STRING.Value, }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            string retVal;
            // The checks run in this order and the first match wins, so a string holding several
            // unit names yields only the earliest one listed here. Matching is case-sensitive, and
            // an empty result means no known unit was found.
            if (collectedDataAsString.Contains("milliamp"))
            {
                retVal = "milliamp";
            }
            else if (collectedDataAsString.Contains("microamp"))
            {
                retVal = "microamp";
            }
            else if (collectedDataAsString.Contains("millivolt"))
            {
                retVal = "millivolt";
            }
            else if (collectedDataAsString.Contains("microvolt"))
            {
                retVal = "microvolt";
            }
            else if (collectedDataAsString.Contains("degree celsius"))
            {
                retVal = "degree celsius";
            }
            else if (collectedDataAsString.Contains("Kelvin"))
            {
                retVal = "Kelvin";
            }
            else if (collectedDataAsString.Contains("milliohm"))
            {
                retVal = "milliohm";
            }
            else
            {
                retVal = string.Empty;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = VariableType.STRING.Value, Value = retVal }, null), LogLevel.Trace);
            return retVal;
        }

        /// <summary>
        /// Parse a string containing current data and separate into a double.
        /// </summary>
        /// <param name="collectedDataAsString">string containing current with the unit at the front or the back.</param>
        /// <returns>array of the collected data.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double[] ExtractFloatsFromData(string collectedDataAsString)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(collectedDataAsString), Value = collectedDataAsString, Type = VariableType.STRING.Value, }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            List<double> retVal = new List<double>();
            var unitString = this.ExtractUnitFromData(collectedDataAsString);
            // An empty input string still gives one empty token, which Convert.ToSingle rejects
            // with an exception.
            var tokenCollection = collectedDataAsString.Split(',');
            for (var i = 0; i < tokenCollection.Length; ++i)
            {
                if (unitString == string.Empty)
                {
                    retVal.Add((double)Convert.ToSingle(tokenCollection[i]));
                }
                else
                {
                    // Only the one detected unit is removed from each token, so a token carrying a
                    // different unit name, or stray text, makes Convert.ToSingle throw. Each token
                    // is parsed as a float and then widened to double, so "12.5milliamp" gives
                    // 12.5.
                    retVal.Add((double)Convert.ToSingle(tokenCollection[i].Replace(unitString, string.Empty)));
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(Double), Value = retVal.ToArray() }, null), LogLevel.Trace);
            return retVal.ToArray();
        }

        /// <summary>
        /// Used to set the usage data held in memory.
        /// </summary>
        /// <param name="collectedData">input data from a saved file.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateUsageDataFromFile(string collectedData)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(collectedData), Value = collectedData, Type = VariableType.STRING.Value, }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            var data = collectedData.Split(',');
            if (data.Length != 0)
            {
                // Only data whose first token is exactly "0x000103" is loaded; anything else
                // leaves ReadUsageData as it was, but the axis data below is still rebuilt from
                // it.
                if (data[0] == "0x000103")
                {
                    // The loop starts at 1 to skip the leading tag token and stops before the last
                    // token, so the final entry is never read. For "0x000103,0x1A,0x2B," the
                    // tokens are the tag, "0x1A", "0x2B" and an empty last token, which gives the
                    // two bytes 0x1A and 0x2B.
                    for (var i = 1; i < data.Length - 1; ++i)
                    {
                        try
                        {
                            // Remove(0, 2) drops the first two characters on the assumption that
                            // each token starts with a "0x" prefix. A token shorter than two
                            // characters or one holding non-hex digits throws, is logged, and is
                            // skipped, so the following bytes shift down one position.
                            this.ReadUsageData.Add(Convert.ToByte(data[i].Remove(0, 2), 16));
                        }
                        catch (Exception ex)
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogType.MethodError, this.strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
                        }
                    }
                }
            }

            // The axis data is rebuilt from the whole list, including any bytes that were already
            // in it before this load.
            this._axisData = ConvertReadAxisData(this.ReadUsageData, 261);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, null, null), LogLevel.Trace);
        }

        /// <summary>
        /// Used to save the collected data if it's available.
        /// </summary>
        /// <returns>The <see cref="DTSFResult"/>.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<DTSFResult> ButtonSaveUsageData_Click()
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, null, null, null), LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };
            // Success depends only on whether the application service reports that the file was
            // saved; a cancelled or failed save leaves it false.
            if (await this._applicationService.SaveFile())
            {
                dtsfResult.Success = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }

        /// <summary>
        /// This method is used to read the data set.
        /// </summary>
        /// <param name="dialogContext">The dialog context.</param>
        /// <returns>Returns success true if we could read the data.  False otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ButtonReadContactorData_Click(DialogContext dialogContext)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(dialogContext), Value = dialogContext, Type = nameof(DialogContext), }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };

            try
            {
                // The raw histogram bytes must be read first, because the axis values, data values
                // and grid below are all derived from them. The length 779 must stay the same in
                // all three calls so they agree on the data size.
                this.ReadHistogramFinalData();

                // Starting from a new list discards any earlier entries before the grid is rebuilt
                // from the fresh data.
                this._histogramData = new List<(string Specifier, double[] values)>();

                this._axisData = ConvertReadAxisData(this.ReadContactorData, 779);

                this.readMetaDictionary = ConvertReadData(this.ReadContactorData, 779);

                this.UpdateHistogramDataGrid(this._gridItems, this.readContactor, 779);

                dtsfResult.Success = true;
            }
            catch (Exception ex)
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }

                var dc = new DialogContext(_metadataService.TranslationMetadata.Get("ExceptionOccurred", TargetMetadataType.cpp), MessageType.Exclamation, ResultSelectionOptions.Close, DialogResult.Cancel);
                this.dialogService.CreateDialog(dc).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogType.MethodError, this.strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
            }
            finally
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }

        /// <summary>
        /// This method is used to save the data set.
        /// </summary>
        /// <returns>Returns success true if we could save the data set.  False otherwise.</returns>
#if HISTOGRAMS_REPEAT // a repeat of Histograms.ContactorCsvExport.cs's ButtonSaveContactorData_Click (the DXC_<date>.csv export), left out of the build
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<DTSFResult> ButtonSaveContactorData_Click()
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, null, null, null), LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };

            // The save logic is the same as for usage data; which data ends up in the file depends
            // on the application service.
            if (await this._applicationService.SaveFile())
            {
                dtsfResult.Success = true;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }

        /// <summary>
        /// This method is used to reset the data set.
        /// </summary>
        /// <param name="dialogContext">The dialog context.</param>
        /// <returns>Returns success true if we could reset the data.  False otherwise.</returns>
#endif
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ButtonResetContactorData_Click(DialogContext dialogContext)
        {
            var methodName = MethodBase.GetCurrentMethod()!.GetFullName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                var inParams = new List<Argument> { new Argument { Name = nameof(dialogContext), Value = dialogContext, Type = nameof(DialogContext), }, };
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodEnter, this.strClassName_BMSService, methodName, inParams, null, null),
                        LogLevel.Trace);
            }

            DTSFResult dtsfResult = new DTSFResult { Success = false };

            try
            {
                // Forty zero bytes are written as the reset payload, so the histogram stored in
                // the unit is cleared to zeros. Changing this length changes what the unit
                // receives.
                var resetData = new byte[40];
                var genericFailure = ((BMSDataService)this._dataService).WriteBytes(MessageHelper.WRITE_HISTOGRAM_DATA_ID_MSG, resetData);

                if (genericFailure == null)
                {
                    dtsfResult.Success = true;
                    this.UpdateTestStatus(Strings.MessageReceived);
                }
                else
                {
                    this.UpdateTestStatus(DTSFService.CANT_CREATE_OR_UPDATE_DATA);
                    this.UpdateTestStatus(GetTranslation(DTSF_GENERIC_ERROR_MESSAGE) + genericFailure);
                }
            }
            catch (Exception ex)
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }

                var dc = new DialogContext(_metadataService.TranslationMetadata.Get("ExceptionOccurred", TargetMetadataType.cpp), MessageType.Exclamation, ResultSelectionOptions.Close, DialogResult.Cancel);
                this.dialogService.CreateDialog(dc).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, LogType.MethodError, this.strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
            }
            finally
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Cancel;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, LogType.MethodExit, this.strClassName_BMSService, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = dtsfResult }, null), LogLevel.Trace);
            return dtsfResult;
        }
    }
}
