/*
 * Reads histogram parameters and raw configuration bytes through the data service and turns them
 * into rows of a three-column grid for a DTSF feature. PopulateInput wraps a Grid input in a
 * BP97Histogram that holds this class's grid collections and relay commands bound to the handlers
 * below. The read-usage command runs ButtonReadUsageData_Click, which calls LoadingUsageData to
 * fill readHistogram and the axis byte list, converts those bytes, and then passes the parameters
 * to UpdateHistogramDataGrid. That method rebuilds the shared grid items, picking a lookup table
 * for each value and adding either one row per parameter or, in contactor mode, eight bit rows per
 * parameter. The BP97Histogram holds the same collection instances, so rows rebuilt here can be
 * seen through it without handing it new objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using BMSServices.Models;

namespace BMSServices.Services.Features.DTSF
{
    /// <summary>
    /// DTSF Implementation for Histograms.
    /// </summary>
    /// <seealso cref="EltaNia.Services.DTSF.DTSFService" />
    internal partial class Histograms : DTSFService
    {
        #region Field(s)

        /// <summary>
        /// Name of this class.
        /// </summary>
        private readonly string strClassName_BMSService = nameof(Histograms);

        /// <summary>
        /// Dialog Handler From The Service Locator 
        /// </summary>
        private readonly IDialogService dialogService;
        /// <summary>
        /// Grid rows. The same instance is given to BP97Histogram in PopulateInput and is refilled
        /// in place by UpdateHistogramDataGrid, so it must never be replaced with a new collection.
        /// </summary>
        private readonly ObservableCollection<GridItem> _gridItems;
        /// <summary>
        /// Column definitions for the grid. They are rebuilt in PopulateInput and shared with
        /// BP97Histogram by reference.
        /// </summary>
        private readonly ObservableCollection<DTSFGridColumnInfo> _gridColumnInfos;
        /// <summary>
        /// The 75 usage parameters read by LoadingUsageData. UpdateHistogramDataGrid takes each
        /// usage row's name and unit from this list by position.
        /// </summary>
        private readonly List<IParameter> readHistogram;
        /// <summary>
        /// The 13 contactor parameters read by LoadingContactorData. Contactor-mode rows take their
        /// names from this list by position.
        /// </summary>
        private readonly List<IParameter> readContactor;
        /// <summary>
        /// Replaced on each usage read with the result of ConvertReadData over the current axis
        /// bytes.
        /// </summary>
        private Dictionary<string, string> readMetaDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Set only when PopulateInput receives a Grid input. Until then it is null, and
        /// CanExecute_CmdLoadGraphs reports false.
        /// </summary>
        private BP97Histogram _histogram;
        private List<(string Type, int[] Data)> _axisData = new List<(string Type, int[] Data)>();
        private List<(string Type, double[] Data)> _histogramData = new List<(string Type, double[] Data)>();
        #endregion Field(s)

        #region Property(s)
        /// <summary>
        /// ReadContactorData
        /// </summary>
        public List<byte> ReadContactorData { get; set; } = new List<byte>();
        /// <summary>
        /// ReadUsageData
        /// </summary>
        public List<byte> ReadUsageData { get; set; } = new List<byte>();

        /// <summary>
        /// List Of Axis.
        /// </summary>
        private List<byte> _axisList = new List<byte>();
        /// <summary>
        /// XAxis AxisName
        /// </summary>
        private List<string> _xAxisItems { get; set; } = new List<string>();
        /// <summary>
        /// YAxis AxisName
        /// </summary>
        private List<string> _yAxisItems { get; set; } = new List<string>();

        /// <summary>
        /// Matched Axes for 3d Histogram
        /// </summary>
        public List<(string Type, string Data, string UnitText)> MatchedAxes3D { get; set; } = new List<(string Type, string Data, string UnitText)>();

        /// <summary>
        /// Matched Axes for 2d Histogram
        /// </summary>
        public List<(string Type, string Data)> MatchedAxes2D { get; set; } = new List<(string Type, string Data)>();

        /// <summary>
        /// Axis Increment
        /// </summary>
        public List<float> AxisDeltas { get; set; } = new List<float>();

        /// <summary>
        /// Z-Axis Units
        /// </summary>
        public List<string> ZAxisUnits { get; set; } = new List<string>();
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Creates empty grid collections and parameter lists, loads the axis names, and resolves
        /// the dialog service. No device data is read until a read command runs.
        /// </summary>
        public Histograms(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            const string methodName = nameof(Histograms);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, new List<Argument>
                {
                    new Argument { Name = nameof(featureId), Value = featureId, Type = typeof(string).ToString() }
                }, null, null), LogLevel.Info);
            }

            strClassName_BMSService = nameof(Histograms);
            readHistogram = new List<IParameter>();
            readContactor = new List<IParameter>();
            _gridItems = new ObservableCollection<GridItem>();
            _gridColumnInfos = new ObservableCollection<DTSFGridColumnInfo>();

            LoadXAxisNameForBan();
            LoadYAxisNameForBan();

            // If the locator has no IDialogService registered under the empty key, dialogService
            // stays null.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService service, ""))
            {
                dialogService = service;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, null, null, null), LogLevel.Info);
        }
        #endregion Constructor(s)

        #region Local Events

        private bool CanExecute_CmdReadUsageData(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// Runs the usage read with no dialog context, so the handler's dialogContext branches are
        /// skipped.
        /// </summary>
        private async void Execute_CmdReadUsageData(object e)
        {
            ButtonReadUsageData_Click(null);
        }

        private bool CanExecute_CmdReadContactorData(object commandParameter)
        {
            return true;
        }
        /// <summary>
        /// Runs the contactor read the same way, with a null dialog context.
        /// </summary>
        private async void Execute_CmdReadContactorData(object e)
        {
            ButtonReadContactorData_Click(null);
        }
        private bool CanExecute_CmdUpdateData(object commandParameter)
        {
            return true;
        }
        private async void Execute_CmdUpdateData(object commandParameter)
        {
        }


        private bool CanExecute_Clear(object commandParameter)
        {
            return true;
        }
        private async void Execute_Clear(object commandParameter)
        {
        }

        private bool CanExecute_dataSourceChanged(object commandParameter)
        {
            return true;
        }

        private async void Execute_DataSourceChanged(object commandParameter)
        {
        }

        private bool CanExecute_CmdAction6(object commandParameter)
        {
            return true;
        }
        private async void Execute_CmdAction6(object commandParameter)
        {
        }

        private bool CanExecute_CmdAction7(object commandParameter)
        {
            return true;
        }
        private async void Execute_CmdAction7(object commandParameter)
        {
        }

        private bool CanExecute_CmdLoadGraphs(object commandParameter)
        {
            // Load Graphs can run only after PopulateInput has created the histogram and at least
            // one of its rows is selected.
            return (_histogram != null && _histogram.SelectedRows != null && _histogram.SelectedRows.Count > 0);
        }
        private async void Execute_LoadGraphs(object commandParameter)
        {
        }

        #endregion Local Event(s)

        #region Local Method(s)
        /// <summary>
        /// Lets the base class build the input, then replaces a Grid-type input with a
        /// BP97Histogram. Inputs of any other type are returned unchanged.
        /// </summary>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            const string methodName = nameof(PopulateInput);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, null, null, null), LogLevel.Info);

            DTSFInput input = base.PopulateInput(inputMetadata, sectionMetadata);
            // Only grid inputs get the histogram columns and commands. Other input types skip all
            // of this.
            if (input.Type == DTSFInputType.Grid)
            {
                // Clearing first means a repeated call does not add the three columns a second
                // time.
                _gridColumnInfos.Clear();
                // The columns map to GridItem.Id, Metadata and Unit, with display orders 10, 20
                // and 30. Their headers are translated and upper-cased.
                _gridColumnInfos.Add(new DTSFGridColumnInfo
                {
                    Name = _metadataService.TranslationMetadata.Get(TranslationKeys.HistogramColumnName).ToUpper(),
                    DisplayOrder = 10,
                    Type = DTSFInputType.Text,
                    BindingPropertyName = nameof(GridItem.Id)
                });
                _gridColumnInfos.Add(new DTSFGridColumnInfo
                {
                    Name = _metadataService.TranslationMetadata.Get(TranslationKeys.HistogramColumnValue).ToUpper(),
                    DisplayOrder = 20,
                    Type = DTSFInputType.Text,
                    BindingPropertyName = nameof(GridItem.Metadata)
                });
                _gridColumnInfos.Add(new DTSFGridColumnInfo
                {
                    Name = _metadataService.TranslationMetadata.Get(TranslationKeys.HistogramColumnUnit).ToUpper(),
                    DisplayOrder = 30,
                    Type = DTSFInputType.Text,
                    BindingPropertyName = nameof(GridItem.Unit)
                });

                // The eight commands are passed by position, so their order here decides which
                // handler runs for each command slot of BP97Histogram. The base input is passed
                // last.
                _histogram = new BP97Histogram(
                    new RelayCommandBase<object>(Execute_CmdReadUsageData, CanExecute_CmdReadUsageData),
                    new RelayCommandBase<object>(Execute_CmdReadContactorData, CanExecute_CmdReadContactorData),
                    new RelayCommandBase<object>(Execute_CmdUpdateData, CanExecute_CmdUpdateData),
                    new RelayCommandBase<object>(Execute_Clear, CanExecute_Clear),
                    new RelayCommandBase<object>(Execute_DataSourceChanged, CanExecute_dataSourceChanged),
                    new RelayCommandBase<object>(Execute_CmdAction6, CanExecute_CmdAction6),
                    new RelayCommandBase<object>(Execute_CmdAction7, CanExecute_CmdAction7),
                    new RelayCommandBase<object>(Execute_LoadGraphs, CanExecute_CmdLoadGraphs),
                    _gridItems, _gridColumnInfos, input);
                _histogram.Text = _metadataService.TranslationMetadata.Get(inputMetadata.TextMnemonic);
                // From here on the caller works with the histogram wrapper, not the plain base
                // input.
                input = _histogram;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, null, new ReturnValue
            {
                Type = typeof(DTSFInput).ToString(),
                Value = input
            }, null), LogLevel.Info);
            return input;
        }

        /// <summary>
        /// ReadUsageData GridData Loading
        /// </summary>
        private void LoadingUsageData()
        {
            // New lists are made on every read, so a repeated read does not append to values left
            // over from an earlier one.
            ReadUsageData = new List<byte>();
            _axisList = new List<byte>();
            _xAxisItems = new List<string>();
            ZAxisUnits = new List<string>();

            readHistogram.Clear();
            // Reads parameters whose names are the usage-axis prefix followed by 0 through 74,
            // storing each one's display unit and display name in matching order.
            for (int i = 0; i < 75; i++)
            {
                var parameter = _dataService.Read(Constants.NodeElementName_BMSHistogram1_Usage_Axes + i.ToString(), ReadWriteFlags.Default, true);
                readHistogram.Add(parameter);
                ZAxisUnits.Add(parameter.DisplayUnit);
                _xAxisItems.Add(parameter.DisplayName);
            }
            // The cast assumes the data service is a BMSDataService. Any exception thrown here
            // reaches the catch in ButtonReadUsageData_Click.
            byte[] rawData = (_dataService as BMSDataService).ReadRawValue(Constants.NodeElementName_BMSHistogram1_Configuration, ReadWriteFlags.Default);
            if (rawData.Length != 0)
            {
                // The first three raw bytes are skipped. For a 10-byte reply, i runs from 0 to 6
                // and bytes 3 through 9 are copied. Replies of 1 to 3 bytes copy nothing.
                for (int i = 0; i < rawData.Length - 3; i++)
                {
                    _axisList.Add(rawData[i + 3]);
                    ReadUsageData.Add(rawData[i + 3]);
                }
            }
        }

        /// <summary>
        /// ReadContactorData GridData Loading
        /// </summary>
        private void LoadingContactorData()
        {
            // Same sequence as LoadingUsageData, but for the contactor histogram: 13 parameters
            // and its own configuration node. The contactor axis names and units are not
            // collected.
            ReadContactorData = new List<byte>();
            _axisList = new List<byte>();

            readContactor.Clear();
            for (int i = 0; i < 13; i++)
            {
                var parameter = _dataService.Read(Constants.NodeElementName_BMSHistogram2_Contactor_Axes + i.ToString(), ReadWriteFlags.Default, true);
                readContactor.Add(parameter);
            }

            byte[] rawData = (_dataService as BMSDataService).ReadRawValue(Constants.NodeElementName_BMSHistogram2_Contactor_Configuration, ReadWriteFlags.Default);
            if (rawData.Length != 0)
            {
                // Drops the first three bytes of the reply, as LoadingUsageData does, and copies
                // the rest into the axis list and ReadContactorData.
                for (int i = 0; i < rawData.Length - 3; i++)
                {
                    _axisList.Add(rawData[i + 3]);
                    ReadContactorData.Add(rawData[i + 3]);
                }
            }
        }

        /// <summary>
        /// button_ReadUsageData_Click
        /// </summary>
        private DTSFResult ButtonReadUsageData_Click(DialogContext dialogContext)
        {
            const string methodName = nameof(ButtonReadUsageData_Click);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, new List<Argument>
                {
                    new Argument{ Name = "dialogContext", Value = dialogContext, Type = typeof(DialogContext).ToString() }
                }, null, null), LogLevel.Info);
            }
            // Success starts false and becomes true only if every step in the try block finishes.
            DTSFResult result = new DTSFResult { Success = false };
            try
            {
                // Must run first, because the conversions below read the _axisList that it fills.
                LoadingUsageData();

                _histogramData = new List<(string Type, double[] Data)>();

                // Both conversions take the same axis bytes and the value 261, which is also
                // passed to UpdateHistogramDataGrid below.
                _axisData = ConvertReadAxisData(_axisList, 261);
                readMetaDictionary = ConvertReadData(_axisList, 261);

                UpdateHistogramDataGrid(_gridItems, readHistogram, 261);
                result.Success = true;
            }
            catch (Exception ex)
            {
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Ok;
                }

                // On any failure, an error dialog with the translated no-data message is shown and
                // the exception is logged. The exception is not rethrown, so the result reports
                // Success false.
                DialogContext dialog = new DialogContext(
                    _metadataService.TranslationMetadata.Get(TranslationKeys.NoHisData),
                    MessageType.Error, ResultSelectionOptions.Ok, DialogResult.Ok);
                dialogService.CreateDialog(dialog).ShowDialog();

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Conversions.GetDebugString(), strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);

            }
            finally
            {
                // Runs on both the success and failure paths, so a caller-supplied dialog always
                // ends with an Ok result.
                if (dialogContext != null)
                {
                    dialogContext.Result = DialogResult.Ok;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, null, new ReturnValue
            {
                Type = typeof(DTSFResult).ToString(),
                Value = result
            }, null), LogLevel.Info);
            return result;
        }

        /// <summary>
        /// 주어진 파라미터를 통해 계산 결과를 해당 화면에 업데이트합니다.
        /// </summary>
        /// <param name="gridItems">1번째 항목</param>
        /// <param name="parameters">2번째 항목</param>
        private void UpdateHistogramDataGrid(ObservableCollection<GridItem> gridItems, IEnumerable<IParameter> parameters, int pidId)
        {
            // Rebuilds gridItems from parameters. pidId selects contactor mode, which adds bit
            // rows, or per-value mode, which adds one row per parameter. In per-value mode, row
            // names and units come from readHistogram by position, whatever list is passed in.
            const string methodName = nameof(UpdateHistogramDataGrid);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, Conversions.GetDebugString(), strClassName_BMSService, methodName, new List<Argument>
                {
                    new Argument { Name = nameof(gridItems), Value = gridItems, Type = typeof(ObservableCollection<GridItem>).ToString() },
                    new Argument { Name = nameof(parameters), Value = parameters, Type = typeof(IEnumerable<IParameter>).ToString() },
                    new Argument { Name = nameof(pidId), Value = pidId, Type = typeof(int).ToString() }
                }, null, null), LogLevel.Info);
            }

            // All grid changes are made inside the action handed to TryInvokeActiveDispatcher.
            TryInvokeActiveDispatcher(() =>
            {
                // The grid is emptied first, so it holds only the rows from this call. If the
                // zero-sum check below returns early, the grid stays empty.
                gridItems.Clear();

                int valueString = 0;

                Dictionary<byte, string> dtc = null;

                // With the 261 passed from ButtonReadUsageData_Click this test is false, because a
                // byte value is at most 255, so usage data always takes the per-value branch.
                if (pidId.Equals((byte)PidValue.ReadContactorHistogramPidConfigure))
                {
                    dtc = Constants.HistogramPowerDTCConstants;
                    foreach (var datum in parameters)
                    {
                        // Sums the raw values of all parameters. A sum of zero means every
                        // parameter is zero.
                        valueString += datum.RawValueAs<int>();
                    }

                    // When every parameter is zero, only the status is set to Error with a reason,
                    // and no rows are added.
                    if (valueString == 0)
                    {
                        Status.Instance.Update(DTSFStatus.Error, new Dictionary<string, object>()
                        {
                             {  "Reason", _metadataService.TranslationMetadata.Get(TranslationKeys.HistogramContactorModeError)}
                        });
                        return;
                    }
                }

                // index tracks the position used to pick row names, and each row's Index is index
                // plus one.
                int index = 0;
                foreach (var datum in parameters)
                {
                    int value = datum.RawValueAs<int>();

                    // Only values from 0 to 255 get a decoded row. Any other value gets a row
                    // carrying the translated axis-deleted message, and the status is set to
                    // Error.
                    if (value >= 0 && value <= byte.MaxValue)
                    {
                        if (pidId.Equals((byte)PidValue.ReadContactorHistogramPidConfigure))
                        {
                            var upper = 0x01;
                            var lower = 0x00;
                            // In contactor mode, each in-range parameter adds eight rows, one per
                            // loop pass, showing its bits from the lowest up. Each row takes its
                            // name from readContactor at the current index.
                            for (var i = 0; i < 8; i++)
                            {
                                // upper << lower is always 1, so the key is bit i of value. For
                                // value 5 (binary 101), the keys for i = 0 to 7 are 1, 0, 1, 0, 0,
                                // 0, 0, 0. A missing key leaves the Metadata empty.
                                dtc.TryGetValue((byte)((upper << lower) & (value >> i)), out string dtcValue);
                                gridItems.Add(new GridItem
                                {
                                    Index = index + 1,
                                    Id = readContactor[index].DisplayName,
                                    Unit = " ",
                                    Metadata = dtcValue ?? "",
                                    IsGrayedOut = false,
                                });
                                index++;
                            }
                        }
                        else
                        {

                            // Chooses the lookup table from the value itself. Power and
                            // major-alarm values use the power table, and pedal and caution values
                            // use the pedal table. Any other value gets an empty table, so the
                            // lookup misses.
                            switch (value)
                            {
                                case (byte)PidValue.ContactorStatusPower:
                                case (byte)PidValue.MajorAlarm:
                                    dtc = Constants.HistogramPowerDTCConstants;
                                    break;
                                case (byte)PidValue.ContactorStatusPEDAL:
                                case (byte)PidValue.CautionAlarm:
                                    dtc = Constants.HistogramPedalDTCConstants;
                                    break;
                                case (byte)PidValue.ContactorStatusAccessory:
                                case (byte)PidValue.ContactorStatusBraking:
                                default:
                                    dtc = new Dictionary<byte, string>();
                                    break;
                            }

                            // On a miss, dtcValue is null, and the row below falls back to the
                            // translated display value of the parameter.
                            dtc.TryGetValue((byte)value, out string dtcValue);
                            bool isGrayedOut = false;
                            var parameterArray = System.Linq.Enumerable.ToArray(parameters);

                            // Rows whose parameter ID text is 0xEE, 0xEF or 0xF0 are shown greyed
                            // out. All other rows are not.
                            switch (parameterArray[index].ID.ToString())
                            {
                                case "0xEE":
                                case "0xEF":
                                case "0xF0":
                                    isGrayedOut = true;
                                    break;
                            }

                            gridItems.Add(new GridItem
                            {
                                Index = index + 1,
                                Id = readHistogram[index].DisplayName,
                                Unit = readHistogram[index].DisplayUnit,
                                Metadata = dtcValue ?? _metadataService.TranslationMetadata.Get(datum.DisplayValue),
                                IsGrayedOut = isGrayedOut,
                            });
                        }
                    }
                    else
                    {
                        // No Metadata is set on this row. The message goes into Value, and the
                        // loop continues with the next parameter.
                        gridItems.Add(new GridItem
                        {
                            Index = index + 1,
                            Id = readHistogram[index].DisplayName,
                            Unit = readHistogram[index].DisplayUnit,
                            Value = _metadataService.TranslationMetadata.Get(TranslationKeys.HistogramAxisDelMsg)
                        });
                        Status.Instance.Update(DTSFStatus.Error);
                    }

                    // Moves to the next parameter's position. In contactor mode this adds to the
                    // eight steps the bit loop already took.
                    index++;
                }

            });
        }
        #endregion Local Method(s)
    }
}
