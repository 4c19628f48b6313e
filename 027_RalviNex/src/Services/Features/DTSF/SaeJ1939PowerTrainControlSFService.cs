/*
 * Builds and refreshes a grid of log rows for a DTSF screen. PopulateGridInput passes a grid input
 * to BuildGridInputItems, which loads the rows through LoadGridData, binds the grid's columns to
 * GridItem properties and hands the row list to the grid. LoadGridData reads the log only when
 * CheckFeatureSupported is true. It turns each log entry into a GridItem, sorts the rows, labels
 * their events and appends a key-on-time row. The first load also records every row in
 * _grandgridData by its Id. A later "RefreshGridData" action, reached through PerformAction,
 * reloads the log and copies the new values into those recorded rows, which are the objects the
 * grid already shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using BaseServices.Models;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using BaseServices.Services;
using Applications.Core;
using Common.Exceptions;



namespace RalviNex.Services.Features.DTSF
{
    public class SaeJ1939PowerTrainControlSFService : OTISDTSFService
    {
        private readonly string _className = nameof(SaeJ1939PowerTrainControlSFService);
        /// <summary>
        /// Rows of the first load, keyed by their Id as an int. RefreshGridData writes new values
        /// into these same objects, and they are also the items the grid was given.
        /// </summary>
        readonly Dictionary<int, GridItem> _grandgridData = new Dictionary<int, GridItem>();

        /// <summary>
        /// Rows of the latest load in display order. Each sort and each refresh replaces this with
        /// a new list, so anything holding an earlier list keeps that list.
        /// </summary>
        List<GridItem> _grid;
        /// <summary>
        /// Set once at construction by CheckRtcEnable. It decides whether rows sort by ECM real
        /// time or by key-on time, and whether the real time is formatted or shown as not
        /// supported.
        /// </summary>
        readonly bool _homeTest;
        readonly string _srcFileName;

        public SaeJ1939PowerTrainControlSFService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            // Set before CheckRtcEnable runs, because that method's log calls include this file
            // name.
            _srcFileName = $"{nameof(SaeJ1939PowerTrainControlSFService)}.cs";
            _grid = new List<GridItem>();
            _grandgridData = new Dictionary<int, GridItem>();
            _homeTest = CheckRtcEnable();

        }
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string methodName = "PopulateGridInput";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }

            // Only a grid input gets rows; any other input type is passed through. In that case
            // the base method is called a second time and its second result is returned.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput gridInput)
            {
                BuildGridInputItems(gridInput);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, null, new ReturnValue { Type = "DTSFInput", Value = gridInput }), LogLevel.DEBUG);
                return gridInput;
            }
            var val = base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, null, new ReturnValue { Type = "DTSFInput", Value = val }), LogLevel.DEBUG);

            return val;
        }

        void BuildGridInputItems(DTSFGRidInput input)
        {
            string methodName = "BuildGridInputItems";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "input", Value = input, Type = "DTSFGRidInput"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            // The load must run before input.Items is set below, because the sort inside it
            // replaces _grid with a new list.
            LoadGridData(true);

            foreach (var col in input.Columns)
            {
                // This test stands apart from the else-if chain below, so the chain still runs for
                // every column. The Key On Time, Data and Last Trip Duration columns all bind to
                // KeyOnTimeRawValue. A column matching none of the names keeps its binding.
                if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Key On Time [3.4.1 - 161]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "KeyOnTimeRawValue";
                }
                if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Mode [3.4.1 - 63]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "Mode";
                }
                else if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Data [3.4.1 - 70]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "KeyOnTimeRawValue";
                }
                else if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Trip Duration [3.4.1 - 69]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "Duration";
                }
                else if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Last Trip Duration [3.4.1 - 90]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "KeyOnTimeRawValue";
                }
                else if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_Source Address [3.4.1 - 35]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "Source";
                }
                else if (col.Name == _metadataService.TranslationMetadata.Get("D1 - ECM - Power-Train Control_ECM Real-Time [3.4.1 - 84]", TargetMetadataType.Mnemonic))
                {
                    col.BindingPropertyName = "ECMRealTimRawValue";
                }
            }
            // The grid gets this list itself. The GridItem objects in it are the ones
            // RefreshGridData later updates through _grandgridData.
            input.Items = _grid;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void LoadGridData(bool initialLoad)
        {
            string methodName = "LoadGridData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "initialLoad", Value = initialLoad, Type = "Boolean"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            // When the feature is unsupported, the log read fails or the log has no entries, _grid
            // is left as it was and no key-on-time row is added.
            if (CheckFeatureSupported())
            {
                var logParameter = _dataService.Read("LogParameter_SaeJ1939PowerTrainControl", ReadWriteFlags.Submit, true);


                if (logParameter != null && logParameter.ReadStatus.Status == Common.Status.NORMAL && logParameter.RawValue.Elements.Count > 0)
                {

                    LoadGridItems(logParameter, initialLoad);

                    // Events are numbered after sorting, so Start and End of Test mark the first
                    // and last sorted rows. The key-on-time row is added after both, so it comes
                    // last and gets no Event.
                    SortGridItems();
                    UpdateGridItemEvents();

                    AddKeyOnTimeGridItem(initialLoad);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void AddKeyOnTimeGridItem(bool initialLoad)
        {
            string methodName = "AddKeyOnTimeGridItem";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "initialLoad", Value = initialLoad, Type = "Boolean"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            var keyOnTimeParameter = _dataService.Read("KeyOnTime", ReadWriteFlags.Submit, true);

            if (keyOnTimeParameter != null && keyOnTimeParameter.ReadStatus.Status == Common.Status.NORMAL)
            {
                var mdlKeyon = new GridItem();
                // The Id is the count of log rows before this one is added. For example, 5 log
                // rows give Id "5", one past the last log row's Id.
                mdlKeyon.Id = _grid.Count.ToString();
                // This row puts the key-on-time parameter's display name in Mode and its display
                // value in KeyOnTime. Its raw values stay unset, and it takes no part in the sort.
                mdlKeyon.Mode = keyOnTimeParameter.DisplayName;
                mdlKeyon.KeyOnTime = keyOnTimeParameter.DisplayValue;

                _grid.Add(mdlKeyon);

                if (initialLoad)
                {
                    // The key is the Id just set, so a refresh finds this item by its row's Id.
                    _grandgridData.Add(_grid.Count - 1, mdlKeyon);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void UpdateGridItemEvents()
        {
            string methodName = "UpdateGridItemEvents";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
            // sno is the 1-based row number and index the matching list position. With four rows
            // the events are Start, "2", "3", End. A single row gets only Start, since the first
            // test wins. An empty list is left alone.
            var sno = 1;
            var index = 0;
            while (sno <= _grid.Count)
            {
                if (sno == 1)
                {
                    _grid[index].Event = _metadataService.TranslationMetadata.Get("Mark Start of Test", TargetMetadataType.Mnemonic);
                }
                else if (sno == _grid.Count)
                {
                    _grid[index].Event = _metadataService.TranslationMetadata.Get("Mark End of Test", TargetMetadataType.Mnemonic);
                }
                else
                {
                    _grid[index].Event = sno.ToString();
                }
                sno++;
                index++;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void SortGridItems()
        {
            string methodName = "SortGridItems";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);

            if (_homeTest)
            {
                // The raw values are compared as numbers: "1200" sorts above "900" in descending
                // order.
                _grid = _grid.OrderByDescending(e => double.TryParse(e.ECMRealTimRawValue, out double realTime) ? realTime : double.MinValue).ToList();
            }
            else
            {
                // Rows whose raw key-on time is missing or not numeric get double.MinValue and go
                // last. OrderByDescending is stable, so equal values keep their load order.
                _grid = _grid.OrderByDescending(e => double.TryParse(e.KeyOnTimeRawValue, out double keyOnTime) ? keyOnTime : double.MinValue).ToList();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void LoadGridItems(IParameter logParameter, bool initialLoad)
        {
            string methodName = "LoadGridItems";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "logParameter", Value = logParameter, Type = "IParameter"},
                    new Argument{ Name = "initialLoad", Value = initialLoad, Type = "Boolean"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            // index counts log entries in the order the log returns them, before any sort. A row's
            // Id therefore stays its log position, and RefreshGridData can match rows across loads
            // even after the sort changes their order.
            var index = 0;

            foreach (var param in logParameter.RawValue.Elements)
            {
                var logParamData = new GridItem();
                // Each sub-element fills one field. A failing sub-element is logged inside
                // GetRowData, and the rest of the row is still filled.
                foreach (var param1 in param.Elements)
                {
                    GetRowData(logParameter, param1, ref logParamData);
                }
                logParamData.Id = index.ToString();
                _grid.Add(logParamData);


                if (initialLoad)
                {
                    // Dictionary.Add throws on a key already present, and keys start at 0 on each
                    // load, so an initial load is expected only once per instance. Refreshes pass
                    // false and skip this.
                    _grandgridData.Add(index, logParamData);
                }

                index++;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private void GetRowData(IParameter logParameter, ParameterValue parameterValue, ref GridItem structdata)
        {
            string methodName = "GetRowData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{ Name = "logParameter", Value = logParameter, Type = "IParameter"},
                    new Argument{ Name = "parameterValue", Value = parameterValue, Type = "ParameterValue"},
                    new Argument{ Name = "structdata", Value = structdata, Type = "GridItem"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            // Any exception here is caught below and logged, leaving the field it was filling
            // unchanged. This includes the default case's DiagnosticException and a failed
            // Convert.ToInt32 for a mode.
            try
            {
                string mappedValue = string.Empty;
                switch (parameterValue.Id)
                {
                    case "ECM_SA_Real_Time": 

                
                        structdata.ECMRealTimRawValue = parameterValue.Value.ToString();
                        // The raw value is kept in both cases for sorting. The formatted time is
                        // shown only when the real-time check at construction passed.
                        if (_homeTest)
                        {
                            structdata.EcmRealTime = _dataService.GetDisplayValueFromDisplayFormat("HH,mm,ss", parameterValue.Value.ToString(), null);
                        }
                        else
                        {
                            structdata.EcmRealTime = _metadataService.TranslationMetadata.Get("Not Supported", TargetMetadataType.Mnemonic);
                        }
                        break;
                    case "ECM_SA_Key_On_Time":
                        structdata.KeyOnTimeRawValue =parameterValue.Value.ToString();
                        // Both the raw text, used for sorting, and the formatted time are stored.
                        structdata.KeyOnTime = _dataService.GetDisplayValueFromDisplayFormat("HH,mm,ss", parameterValue.Value.ToString(), null);
                        break;
                    case "ECM_SA_Trip_Duration":
                        // Trip duration keeps no raw copy, so it plays no part in sorting.
                        structdata.Duration = _dataService.GetDisplayValueFromDisplayFormat("HH,mm,ss", parameterValue.Value.ToString(), null);
                        break;
                    case "ECM_SA_Mode":
                    case "ECM_SA_Mode_2":
                    case "ECM_SA_Mode_3":
                    case "ECM_SA_Mode_4":
                    case "ECM_SA_Mode_5":

                        // Up to five mode entries can feed one row, and each mapped text is
                        // appended after a comma. For example, mapped texts A then B give "A, B".
                        mappedValue = GetEnumerationValue(logParameter, parameterValue.Id, Convert.ToInt32(parameterValue.Value));
                        structdata.Mode += !string.IsNullOrEmpty(structdata.Mode) ? ", " + mappedValue : mappedValue;

                        break;
                    case "ECM_SA_Source_Address":

                        // The hex form of the address is joined to the key text before the lookup,
                        // so the whole combined string is what gets looked up.
                        structdata.Source = _metadataService.TranslationMetadata.Get("Unknown J1939 Address: ~PARAM1" + Conversions.ConvertNumericStringToHexString(parameterValue.Value.ToString()), TargetMetadataType.Mnemonic);
                        break;
                    case "ECM_SA_Destination_Address":
                        structdata.Destination = _metadataService.TranslationMetadata.Get("Unknown J1939 Address: ~PARAM1" + Conversions.ConvertNumericStringToHexString(parameterValue.Value.ToString()), TargetMetadataType.Mnemonic);
                        break;
                    // An unknown Id throws only to reach the catch below, which logs it. The row
                    // keeps its other fields.
                    default: throw new DiagnosticException { ErrorCode = 0, ErrorDesc = "Error: Not Hndled !!!" };
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, _className, _srcFileName, methodName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
        }

        private string GetEnumerationValue(IParameter logParameter, string id, int Displayvalue)
        {
            var methodName = nameof(GetEnumerationValue);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                   {
                       new Argument{ Name = "logParameter", Value = logParameter, Type = "IParameter"},
                       new Argument{ Name = "id", Value = id, Type = "String"},
                       new Argument{ Name = "Displayvalue", Value = Displayvalue, Type = "int"},
                   };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            var MappedEnum = string.Empty;
            // Only the first properties element is searched: first for the entry with the given
            // Id, then for the enumeration whose Key equals the value.
            if (logParameter.Properties.Elements != null)
            {
                var elements = logParameter.Properties.Elements;
                if (elements != null && elements[0].Elements != null)
                {
                    var properties = elements[0].Elements.Find(e => e.Id == id);
                    if (properties != null)
                    {
                        var property = properties.Enumerations?.Find(e => e.Key == Displayvalue);
                        if (property != null)
                        {
                            MappedEnum = _metadataService.TranslationMetadata.Get(property.Mnemonic, TargetMetadataType.Mnemonic);
                        }
                        else
                        {
                            // The result is the translated "Invalid" text when the entry exists
                            // but no key matches or it has no enumerations. It is an empty string
                            // when there are no properties or no entry with this Id. An empty
                            // properties list makes elements[0] throw, which GetRowData catches.
                            MappedEnum = _metadataService.TranslationMetadata.Get("Invalid", TargetMetadataType.Mnemonic);
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName,methodName,null, new ReturnValue { Type = "String",Value = MappedEnum }), LogLevel.DEBUG);

            return MappedEnum;
        }

        public bool CheckFeatureSupported()
        {
            var methodName = nameof(CheckFeatureSupported);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);

            bool isFeatureSupported = false;

            try
            {               
                IParameter parameter = _dataService.Read("ECM_SA_J1939_Control_See_Mode", ReadWriteFlags.Submit, true);

                if (parameter != null && parameter.ReadStatus.Status == Common.Status.NORMAL)
                {
                    // The feature counts as supported only when the read status is NORMAL and the
                    // raw value equals 1. Any other value, a failed read or an exception gives
                    // false.
                    isFeatureSupported = parameter.RawValueAs<uint>() == 1;
                }
            }
            catch (Exception e)
            {

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, _className, _srcFileName, methodName, exception: e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName,null,new ReturnValue {Type = "Boolean",Value = isFeatureSupported}), LogLevel.DEBUG);

            return isFeatureSupported;
        }

        private bool CheckRtcEnable()
        {
            var methodName = nameof(CheckRtcEnable);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
            bool isRtcEnable = false;
            // This read uses the Standard flag and has no status check. Any exception here reaches
            // the constructor.
            IParameter parameter = _dataService.Read("ECM_SA_Real_Time", ReadWriteFlags.Standard, true);
            if (parameter != null)
            {
                // A value of 0, or of 4294967295 (uint.MaxValue) or more, gives false; 3600, for
                // example, gives true. A null raw value converts to 0 and so gives false.
                if (Convert.ToDouble(parameter.RawValue.Value) != 0 && Convert.ToDouble(parameter.RawValue.Value) < 4294967295)
                {
                    isRtcEnable = true;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, null, new ReturnValue { Type = "Boolean", Value = isRtcEnable }), LogLevel.DEBUG);
            return isRtcEnable;
        }
        private DTSFResult RefreshGridData()
        {
            var methodName = nameof(RefreshGridData);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName), LogLevel.DEBUG);
            // A new list is loaded, so refreshed rows are not appended after the old ones and the
            // list the screen shows keeps the rows of the first load, updated below.
            _grid = new List<GridItem>();
            // Passing false keeps LoadGridData from adding to _grandgridData, whose keys already
            // exist from the first load.
            LoadGridData(false);

            // Rows are matched by Id, which is the log position, not the sorted position. Each
            // stored row therefore gets the values of the same log entry even if the new sort
            // moves it. Event is copied too, so a stored row takes the label its entry got in the
            // new order.
            foreach (var manGridItem in _grid)
            {
                // A row whose Id does not match a key from the first load is skipped, for example
                // a row added to the log since then.
                if (int.TryParse(manGridItem.Id, out var gridKey) && _grandgridData.ContainsKey(gridKey))
                {                    
                    _grandgridData[gridKey].Event = manGridItem.Event;
                    _grandgridData[gridKey].Duration = manGridItem.Duration;
                    _grandgridData[gridKey].Source = manGridItem.Source;                   
                    _grandgridData[gridKey].Mode = manGridItem.Mode;
                    _grandgridData[gridKey].KeyOnTime = manGridItem.KeyOnTime;
                    _grandgridData[gridKey].KeyOnTimeRawValue = manGridItem.KeyOnTimeRawValue;
                    _grandgridData[gridKey].EcmRealTime = manGridItem.EcmRealTime;
                    _grandgridData[gridKey].ECMRealTimRawValue = manGridItem.ECMRealTimRawValue;
                }
            }
            // Success is true even when the new load found nothing, for example when the feature
            // check fails. Only an exception, caught in PerformAction, gives false.
            var dTSFResult = new DTSFResult { Success = true };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG,_className,_srcFileName,methodName,null,new ReturnValue { Type = "DTSFResult",Value = dTSFResult }),LogLevel.DEBUG);
            return dTSFResult;
        }
        public override DTSFResult PerformAction(DTSFInput input)
        {
            var methodName = nameof(PerformAction);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
               {
                   new Argument{ Name = "input", Value = input, Type = "DTSFInput"},
               };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, arguments), LogLevel.DEBUG);
            }
            DTSFResult result = new DTSFResult { Success = false };
            try
            {
                // Any other action name is not handled and returns the Success = false result set
                // above.
                if (input.Action == "RefreshGridData")
                {
                    result =  RefreshGridData();
                }               
            }
            catch (Exception ex)
            {
                // A failed refresh leaves any rows already updated in _grandgridData as they are.
                result = new DTSFResult { Success = false };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, _className, _srcFileName, methodName, exception: ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, _className, _srcFileName, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
            return result;
        }
    }
}
