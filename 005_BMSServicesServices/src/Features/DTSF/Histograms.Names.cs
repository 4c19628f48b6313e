using Applications.Core;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BMSServices.Services.Features.DTSF
{
    /// <summary>
    /// Joins the Histograms partials: the other partial files name the fields of Histograms.cs
    /// under other names (and a few helpers and texts), which stand here.
    /// </summary>
    internal partial class Histograms : DTSFService
    {
        private string ClassName => strClassName_BMSService;
        private string Name => strClassName_BMSService;
        private string _codeBase => strClassName_BMSService;
        private IDialogService DialogService => dialogService;
        private IDialogService _dialogFactory => dialogService;
        private Histograms _applicationService => this;
        private ObservableCollection<GridItem> GridItems => _gridItems;
        private ObservableCollection<DTSFGridColumnInfo> HeaderItems => _gridColumnInfos;
        private List<string> NPS_PH5H_titles => _xAxisItems;

        /// <summary>Axis names (with their units) of the usage histogram, in the order of its byte ranges.</summary>
        private List<string> _axisHeaders = new List<string>();
        private List<string> GetAxisHeaders() => _axisHeaders;
        private void SetAxisHeaders(List<string> axisHeaders) => _axisHeaders = axisHeaders;

        /// <summary>X-axis values and rows of a histogram loaded from a file.</summary>
        private List<string> XAxisValues { get; set; } = new List<string>();
        private List<(string, double[])> NplusOneData { get; set; } = new List<(string, double[])>();

        private void LoadXAxisNameForBan() => InitializeAxisIndicators();
        private void LoadYAxisNameForBan() => InitializeMatchedAxes();
        private void ReadHistogramFinalData() => LoadingContactorData();
        private void LoadUsageDataFromFile() => _ = GetSpecificHistoDataFromFile();
        /// <summary>Graph images are made only from selected rows.</summary>
        private bool DisableFeature(object commandParameter) => CanExecute_CmdLoadGraphs(commandParameter);

        /// <summary>The bytes from start up to (not including) end.</summary>
        private static List<byte> ExtractDataBytesByRange(List<byte> data, int start, int end) => data.Skip(start).Take(end - start).ToList();

        /// <summary>Big-endian 16-bit counts of the bytes.</summary>
        private int[] TwoByteValueConversion(List<byte> data) => ToWordValues(data, 0, data.Count).Select(v => (int)v).ToArray();

        /// <summary>
        /// Saves the usage data in the form UpdateUsageDataFromFile reads back: "0x000103", then each byte as "0x..".
        /// </summary>
        private async Task<bool> SaveFile()
        {
            var file = new FileDialogContext
            {
                FileDialogType = FileDialogType.Save,
                FileMode = DialogFileMode.Create,
                FileName = "UsageData.csv",
                Filter = ".csv|*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
            };
            if (ReadUsageData.Count == 0 || dialogService?.CreateDialog(file).ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            var text = string.Join(",", new[] { "0x000103" }.Concat(ReadUsageData.Select(b => "0x" + b.ToString("X2")))) + ",";
            await Task.Run(() => File.WriteAllText(file.FileName, text));
            return true;
        }

        private static class LogType
        {
            public const string MethodEnter = "Entering", MethodExit = "Exiting", MethodError = "Exception";
        }

        private static class Helpers
        {
            public const string EnteringMethodText = LogType.MethodEnter, ExitingMethodText = LogType.MethodExit;
        }

        private static class LoggingLib
        {
            public static class LogEventId
            {
                public const string FnctEntry = LogType.MethodEnter, FnctExit = LogType.MethodExit;
            }
        }

        private static class CoreMsgCode
        {
            public const string CALL_ENTRY = LogType.MethodEnter, RETURN_VALUE = LogType.MethodExit;
        }

        private static class FormVersion
        {
            public const string FormVersionRev1 = "Histograms";
        }

        private sealed class VariableType
        {
            public static readonly VariableType STRING = new VariableType { Value = "string" };
            public string Value { get; private set; }
        }

        /// <summary>Translation keys of the histogram grid and its messages.</summary>
        private static class TranslationKeys
        {
            public const string HistogramColumnName = "HistogramColumnName", HistogramColumnValue = "HistogramColumnValue", HistogramColumnUnit = "HistogramColumnUnit";
            public const string HistogramAxisDelMsg = "HistogramAxisDelMsg", HistogramContactorModeError = "HistogramContactorModeError", NoHisData = "NoHisData";
        }

        /// <summary>Status mnemonics of the histogram test.</summary>
        private static class Strings
        {
            public const string MessageReceived = "DT_STATUS_MESSAGE_RECEIVED";
        }

        private const string DTSF_GENERIC_ERROR_MESSAGE = "DTSF_GENERIC_ERROR_MESSAGE";

        /// <summary>The records the histogram test writes back with WriteBytes (usage data; contactor data, reset).</summary>
        private static class MessageHelper
        {
            public const string WRITE_USAGE_DATA_MSG = Constants.NodeElementName_BMSHistogram1_Configuration, WRITE_HISTOGRAM_DATA_ID_MSG = Constants.NodeElementName_BMSHistogram2_Contactor_Configuration;
        }

        /// <summary>The contactor histogram's PID (its data length) and the status values of the usage rows.</summary>
        private enum PidValue
        {
            ContactorStatusPower = 0x01, ContactorStatusPEDAL = 0x02, ContactorStatusAccessory = 0x03, ContactorStatusBraking = 0x04,
            MajorAlarm = 0x05, CautionAlarm = 0x06, ReadContactorHistogramPidConfigure = 779 & 0xFF
        }

        private enum DTSFStatus { Error }

        /// <summary>The histogram test's last error status and its details.</summary>
        private sealed class Status
        {
            public static readonly Status Instance = new Status();
            public DTSFStatus? Last { get; private set; }
            public Dictionary<string, object> Details { get; private set; }

            public void Update(DTSFStatus status, Dictionary<string, object> details = null)
            {
                Last = status;
                Details = details;
            }
        }
    }

    internal static class MethodBaseExtensions
    {
        /// <summary>The method's name with its declaring type.</summary>
        public static string GetFullName(this MethodBase method) => method.DeclaringType?.Name + "." + method.Name;
    }
}
