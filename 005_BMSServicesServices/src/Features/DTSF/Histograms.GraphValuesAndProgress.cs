/*
 * Helpers of the Histograms partial class that build comma-separated axis strings from stored
 * histogram data, look up per-axis delta values, format raw numbers by a display-format name, and
 * start usage-data read and write work behind a progress dialog. GetAxisValuesFromGraphName and
 * GetDeltaValueForAxis log their entry only when detailed logging is enabled. They and FormatValue
 * write their exit log without that check. The read and write handlers start their work with
 * Task.Run before showing the dialog, then await it, and they hand the shared DialogContext to an
 * overload that does the work.
 */
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using EltaNia.Services.DTSF;
using System.Threading.Tasks;
using Applications.Core;
using System.Runtime.CompilerServices;

namespace BMSServices.Services.Features.DTSF
{
    internal partial class Histograms : DTSFService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAxisValuesFromGraphName(string mainTitle)
        {
            string methodName = nameof(GetAxisValuesFromGraphName);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = nameof(mainTitle), Value = mainTitle, Type = typeof(string).FullName }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, "Entering", strClassName_BMSService, methodName,
                    arguments, null, null), LogLevel.Detailed);
            }

            // Starts empty, so a title that matches no graph returns an empty string.
            string axisValues = string.Empty;
            // Each entry pairs a title (Item1) with an array of values (Item2). The first matching
            // title wins and the loop stops there.
            foreach (var graph in _histogramData)
            {
                if (mainTitle == graph.Item1)
                {
                    for (int index = 0; index < graph.Item2.Length; index++)
                    {
                        // Appends each value and a comma, so the values {1,2,3} build "1,2,3," at
                        // this point.
                        axisValues = axisValues + graph.Item2[index].ToString() + ",";
                    }
                    // Drops the trailing comma, turning "1,2,3," into "1,2,3".
                    axisValues = axisValues.Remove(axisValues.Length - 1, 1);
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, "Exiting", strClassName_BMSService, methodName,
                null, new ReturnValue { Type = typeof(string).FullName, Value = axisValues }, null), LogLevel.Detailed);
            return axisValues;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private float GetDeltaValueForAxis(string axisTitle)
        {
            string methodName = nameof(GetDeltaValueForAxis);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = nameof(axisTitle), Value = axisTitle, Type = typeof(string).FullName }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, "Entering", strClassName_BMSService, methodName,
                    arguments, null, null), LogLevel.Detailed);
            }

            // Stays 0 when no header equals axisTitle.
            float delta = 0f;
            // Headers and AxisDeltas are read as parallel lists: the delta at the same index as
            // the matching header is returned. GetAxisHeaders is called again on each pass and in
            // each comparison.
            for (int index = 0; index < GetAxisHeaders().Count; index++)
            {
                if (GetAxisHeaders()[index] == axisTitle)
                {
                    delta = AxisDeltas[index];
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, "Exiting", strClassName_BMSService, methodName,
                null, new ReturnValue { Type = typeof(float).FullName, Value = delta }, null), LogLevel.Detailed);
            return delta;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTranslation(string key)
        {
            // A missing translation becomes an empty string rather than null.
            return _metadataService.TranslationMetadata.Get(key) ?? "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string FormatValue(double? rawValue, string displayFormat)
        {
            string methodName = nameof(FormatValue);
            string formattedValue;
            TimeSpan span;

            // The time and Scaled1000 cases read rawValue.Value, so they need a non-null value.
            // The Number cases and the default format the nullable directly, and a null value
            // gives an empty string there.
            switch (displayFormat)
            {
                case "HoursMinutes":
                    // Hours come from TotalHours, so they can pass 24, and minutes are not
                    // zero-padded: 3725 seconds gives "1:2".
                    span = TimeSpan.FromSeconds(rawValue.Value);
                    formattedValue = string.Format("{0}:{1}", (long)span.TotalHours, span.Minutes);
                    break;
                case "Scaled1000":
                    // The value is multiplied and rounded before it is cast to ulong, so the
                    // fraction is scaled first: 2.7 gives 2700, and 1.001 gives 1001.
                    formattedValue = string.Format("{0}", (ulong)Math.Round(rawValue.Value * 1000d));
                    break;
                case "Hours":
                    // Integer division truncates, so 7199 seconds gives "1".
                    formattedValue = string.Format("{0}", (long)rawValue.Value / 3600L);
                    break;
                case "Minutes":
                    // Truncates as well: 119 seconds gives "1".
                    formattedValue = string.Format("{0}", (long)rawValue.Value / 60L);
                    break;
                case "Seconds":
                    formattedValue = string.Format("{0}", (long)rawValue.Value);
                    break;
                case "HoursMinutesSeconds":
                    span = TimeSpan.FromSeconds(rawValue.Value);
                    // 3725 seconds gives "1:2:5", and 90000 seconds gives "25:0:0" because whole
                    // days fold into the hours.
                    formattedValue = string.Format("{0}:{1}:{2}", (long)span.TotalHours, span.Minutes, span.Seconds);
                    break;
                case "HoursMinutesSecondsLong":
                    span = TimeSpan.FromSeconds(rawValue.Value);
                    formattedValue = string.Format("{0}:{1}:{2}", (long)span.TotalHours, span.Minutes, span.Seconds);
                    break;
                case "MinutesSeconds":
                    span = TimeSpan.FromSeconds(rawValue.Value);
                    // Minutes come from TotalMinutes, so they can pass 60: 3725 seconds gives
                    // "62:5".
                    formattedValue = string.Format("{0}:{1}", (long)span.TotalMinutes, span.Seconds);
                    break;
                case "Number1":
                    formattedValue = string.Format("{0}", rawValue);
                    break;
                case "Number2":
                    formattedValue = string.Format("{0}", rawValue);
                    break;
                case "Number3":
                    formattedValue = string.Format("{0}", rawValue);
                    break;
                default:
                    // Any format name not listed above falls back to the nullable's own ToString.
                    formattedValue = rawValue.ToString();
                    break;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detailed, "Exiting", strClassName_BMSService, methodName,
                null, new ReturnValue { Type = typeof(string).FullName, Value = formattedValue }, null), LogLevel.Detailed);
            return formattedValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void ButtonReadUsageData_Click()
        {
            string translation = _metadataService.TranslationMetadata.Get("ReadUsageDataProgress");

            // The translated text is the dialog message. The progress bar is indeterminate because
            // no step count is known.
            var dialogContext = new Applications.Core.DialogContext(translation, Applications.Core.MessageType.Info)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            var dialog = dialogService.CreateDialog(dialogContext);

            // The work is started before ShowDialog, so it runs on the thread pool while the
            // dialog is up. The dialogContext passed in is the work's only handle on the dialog.
            var readTask = Task.Run(() =>
            {
                ButtonReadUsageData_Click(dialogContext);
                return true;
            });
            dialog.ShowDialog();
            // Awaited after the dialog returns. Any exception from the work is rethrown here,
            // inside this async void method.
            await readTask;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void ButtonWriteUsageData_Click()
        {
            string translation = _metadataService.TranslationMetadata.Get("WriteUsageDataProgress");

            var dialogContext = new Applications.Core.DialogContext(translation, Applications.Core.MessageType.Info)
            {
                ShowProgress = true,
                IsProgressIndeterminate = true
            };

            var dialog = dialogService.CreateDialog(dialogContext);

            // Same pattern as the read handler, with the write overload and the write progress
            // text.
            var writeTask = Task.Run(() =>
            {
                ButtonWriteUsageData_Click(dialogContext);
                return true;
            });
            dialog.ShowDialog();
            await writeTask;

        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void ButtonLoadUsageData_Click(object sender, EventArgs e)
        {
            // Event-handler signature that only forwards to the parameterless overload and awaits
            // it.
            await ButtonLoadUsageData_Click();
        }
    }
}
