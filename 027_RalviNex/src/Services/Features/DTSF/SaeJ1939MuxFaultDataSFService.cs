/*
 * Builds the rows of two fault-log grids, one for timeout faults and one for data faults, from log
 * parameters read through the data service. PopulateGridInput gets the grid input from the base
 * class, and when it is a DTSFGRidInput, BuildGridInputItems does the rest in order. It reads the
 * log that matches the input Id, cuts the raw elements into rows of four and turns each kept row
 * into a GridItem. If no row was kept it adds a placeholder, then binds the column headers to
 * GridItem properties and hands the tab's list to the grid. The two lists are instance fields, so
 * their rows last between calls and are replaced only when a read succeeds. Any input Id other
 * than the timeout-log constant is treated as the data-fault log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using EltaNia.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using Applications.Core;
using MetadataServices;
using MetadataServices.Metadata;
using Newtonsoft.Json;
using RalviNex.Models;

namespace RalviNex.Services.Features.DTSF
{
    public class SaeJ1939MuxFaultDataSFService : OTISDTSFService
    {
        /// <summary>
        /// These lists hold the rows for the timeout-fault tab and the data-fault tab. They are
        /// filled by LoadRowItem and EnsurePlaceholderRowForEmptyGrid, and BuildGridInputItems
        /// clears the tab's list before each successful reload.
        /// </summary>
        private readonly List<GridItem> J1939MuxTimeoutFaultDataLogItemList;
        private readonly List<GridItem> J1939MuxDataFaultDataLogItemList;
        /// <summary>
        /// Prefix for every log message this class writes: a translated format text followed by the
        /// class name. It is set once in the constructor.
        /// </summary>
        private string _classNameFormat;

        #region Constructor

        public SaeJ1939MuxFaultDataSFService(string featureId,
                                            IDataService dataService,
                                            MetadataServices.Metadata.IMetadataService metadataService) : base(featureId,
                                                                                                               dataService,
                                                                                                               metadataService)
        {
            // The prefix is looked up once here rather than on every log call, so each method only
            // passes this string to BuildLogMsg.
            _classNameFormat = string.Concat(metadataService.TranslationMetadata.Get("ClassFormatCSharpFile"), nameof(SaeJ1939MuxFaultDataSFService));
            J1939MuxTimeoutFaultDataLogItemList = new List<GridItem>();
            J1939MuxDataFaultDataLogItemList = new List<GridItem>();
        }

        #endregion  

        #region Implementation

        /// <summary>
        /// Returns the base class's grid input, filled with fault-log rows when it is a
        /// DTSFGRidInput. Any other kind of input is returned without rows.
        /// </summary>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = GeneralConstants.InputMetadata,
                        Value = inputMetadata,
                        Type = GeneralConstants.DTSFInputMetadataType
                    },
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            // Only a DTSFGRidInput carries Columns and Items, so only that kind of input gets rows
            // loaded and columns bound.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput input)
            {
                BuildGridInputItems(input);
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null, new ReturnValue() { Type = GeneralConstants.DTSFGRidInputType, Value = input }), LogLevel.Detailed);
                return input;
            }

            // When the first base result is not a grid input, the base method is called a second
            // time, and that second result is returned unchanged.
            DTSFInput defaultInput = base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null, new ReturnValue() { Type = GeneralConstants.DTSFInputType, Value = defaultInput }), LogLevel.Detailed);
            return defaultInput;
        }

        /// <summary>
        /// Runs the whole reload for one tab: read, split into rows, fill the list, add a
        /// placeholder if needed, bind columns, assign items. Nothing changes unless the read
        /// reports SUCCESS.
        /// </summary>
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    }
                };

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            IParameter logParameter = GetParamMuxTimeoutFaultDataLog(input.Id);
            // The split into rows runs before the status check below. Its result is used only when
            // the read succeeded and returned elements.
            Dictionary<int, List<ParameterValue>> rowParametervalue = GetRowParametervalue(logParameter);

            // On a failed or null read, the tab's list keeps its earlier rows and input.Items is
            // not assigned here. The grid then shows whatever the base input already held.
            if (logParameter != null && logParameter.ReadStatus.Status == Status.SUCCESS)
            {
                (input.Id == constants.J1939MuxTimeoutFaultDataLog ? J1939MuxTimeoutFaultDataLogItemList : J1939MuxDataFaultDataLogItemList).Clear();
                ParameterValue parameterValue = logParameter.RawValue;
                // An empty element list skips row loading. The placeholder step that follows then
                // adds the "no record" row.
                if (parameterValue != null && parameterValue.Elements.Count > 0)
                {
                    LoadRowItems(rowParametervalue, logParameter, input);
                }

                // The placeholder check must run after LoadRowItems. It looks at the tab's list,
                // and that list is only empty when every row was filtered out or none existed.
                EnsurePlaceholderRowForEmptyGrid(input);
                ConfigureGridInputItems(input);
                // input.Items is given the field list itself, not a copy. The next successful
                // reload of the same tab clears and refills the list that this input shows.
                SetGridItems(input);
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }
        /// <summary>
        /// Reads the timeout-fault log when inputId equals the timeout-log constant. For any other
        /// Id it reads the data-fault log. Both reads use the Silent and AbortIfLessThanMinPollRate
        /// flags, and the result is returned as is, including a null result.
        /// </summary>
        private IParameter GetParamMuxTimeoutFaultDataLog(string inputId)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = TELMERIOConstants.Input_Id,
                        Value = inputId,
                        Type = GeneralConstants.StringType
                    },
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            IParameter paramMux_Timeout_Fault_Data_Log = null;
            if (inputId == constants.J1939MuxTimeoutFaultDataLog)
            {
                paramMux_Timeout_Fault_Data_Log = _dataService.Read(J1939MuxConstants.J1939MuxTimeoutFaultDataLog, ReadWriteFlags.Silent | ReadWriteFlags.AbortIfLessThanMinPollRate, true);
            }
            else
            {
                paramMux_Timeout_Fault_Data_Log = _dataService.Read(J1939MuxConstants.J1939MuxDataFaultDataLog, ReadWriteFlags.Silent | ReadWriteFlags.AbortIfLessThanMinPollRate, true);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null, new ReturnValue() { Type = GeneralConstants.IParameterType, Value = paramMux_Timeout_Fault_Data_Log }), LogLevel.Detailed);
            return paramMux_Timeout_Fault_Data_Log;
        }

        /// <summary>
        /// Splits the parameter's raw elements, in order, into consecutive groups of four, keyed by
        /// row numbers that start at 1. For example, 10 elements give row 1 (elements 0 to 3) and
        /// row 2 (elements 4 to 7). Elements 8 and 9 form an incomplete group and are dropped. A
        /// null RawValue or zero elements gives an empty dictionary.
        /// </summary>
        private Dictionary<int, List<ParameterValue>> GetRowParametervalue(IParameter paramMux_Timeout_Fault_Data_Log)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = ParameterConstants.Param_Mux_Timeout_Fault_Data_Log,
                        Value = paramMux_Timeout_Fault_Data_Log,
                        Type = GeneralConstants.IParameterType
                    },
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            Dictionary<int, List<ParameterValue>> rowParametervalue = new Dictionary<int, List<ParameterValue>>();
            ParameterValue parameterValue = paramMux_Timeout_Fault_Data_Log.RawValue;

            if (parameterValue != null && parameterValue.Elements.Count > 0)
            {
                int row_id = 1;
                // Reused buffer for the group being filled. It is copied into a new list before
                // Clear, so each dictionary entry keeps its own four values.
                List<ParameterValue> parameterValues = new List<ParameterValue>();
                for (int i = 0; i < (parameterValue.Elements.Count); i++)
                {
                    parameterValues.Add(parameterValue.Elements[i]);
                    // The fixed count of four matches the four cases in LoadRowItem. Every stored
                    // row therefore has exactly indexes 0 to 3.
                    if (parameterValues.Count == 4)
                    {
                        List<ParameterValue> row_paramvalue = new List<ParameterValue>();
                        row_paramvalue.AddRange(parameterValues);
                        rowParametervalue.Add(row_id, row_paramvalue);
                        row_id++;
                        parameterValues.Clear();
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null, new ReturnValue() { Type = GeneralConstants.Dictionary_String_ListParameterValue, Value = rowParametervalue }), LogLevel.Detailed);
            return rowParametervalue;
        }

        /// <summary>
        /// Binds grid columns to GridItem properties by comparing each column's Name with
        /// translated header texts. Key-on time, ECM real time, component or data parameter, and
        /// status each get their binding property name. Columns whose name matches none of the four
        /// headers keep their existing binding.
        /// </summary>
        private void ConfigureGridInputItems(DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    },
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            foreach (DTSFGridColumnInfo item in input.Columns)
            {
                // The comparison uses the translated text. A header shown in the grid must
                // therefore be the same string that TranslationMetadata returns for the key, or
                // the column stays unbound.
                if (item.Name == _metadataService.TranslationMetadata.Get(TranslationConstants.KeyOnTimeGridHeader))
                {
                    item.BindingPropertyName = J1939MuxConstants.KeyOnTime;
                }
                else if (item.Name == _metadataService.TranslationMetadata.Get(TranslationConstants.EcmRealtimeGridHeader))
                {
                    item.BindingPropertyName = TELMERIOConstants.EcmRealTime;
                }
                else if (item.Name == _metadataService.TranslationMetadata.Get(TranslationConstants.MuxComponentOrDataParamGridHeader))
                {
                    item.BindingPropertyName = TELMERIOConstants.MuxComponentOrDataParam;
                }
                else if (item.Name == _metadataService.TranslationMetadata.Get(TranslationConstants.StatusGridHeader))
                {
                    item.BindingPropertyName = J1939MuxConstants.Status;
                }
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }
        /// <summary>
        /// Walks the rows in dictionary order and builds a GridItem for each row that is not
        /// filtered out. Each kept row is appended to the tab's list inside LoadRowItem.
        /// </summary>
        private void LoadRowItems(Dictionary<int, List<ParameterValue>> rowParametervalue, IParameter paramMux_Timeout_Fault_Data_Log, DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = J1939MuxConstants.rowParametervalue,
                        Value = rowParametervalue,
                        Type = GeneralConstants.Dictionary_String_ListParameterValue
                    },
                    new Argument()
                    {
                        Name = ParameterConstants.Param_Mux_Timeout_Fault_Data_Log,
                        Value = paramMux_Timeout_Fault_Data_Log,
                        Type = GeneralConstants.IParameterType
                    },
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    },
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            foreach (KeyValuePair<int, List<ParameterValue>> item in rowParametervalue)
            {
                List<ParameterValue> parameters = item.Value;

                // A row whose third element converts to 255 is skipped and adds nothing to the
                // list. If every row is skipped, the grid ends up with only the placeholder row.
                if (Convert.ToInt32(parameters[2].Value) != 255)
                {
                    LoadRowItem(parameters, paramMux_Timeout_Fault_Data_Log, input);
                }
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }

        /// <summary>
        /// If no records were loaded, add a placeholder row for the correct tab with default status text.
        /// This ensures the grid always shows a row instead of being empty.
        /// </summary>
        /// <param name="input">The grid input containing the Id identifying the log (Timeout or Data).</param>
        private void EnsurePlaceholderRowForEmptyGrid(DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    }
                };

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            // Checks only the list for this input's tab. A row in the other tab's list does not
            // stop the placeholder from being added here.
            if ((input.Id == constants.J1939MuxTimeoutFaultDataLog)
                    ? J1939MuxTimeoutFaultDataLogItemList.Count > 0
                    : J1939MuxDataFaultDataLogItemList.Count > 0)
            {
                // This early return also skips the exit log message at the end of the method.
                return;
            }

            // Besides Status, the placeholder leaves every GridItem property at its default. The
            // status text is a translated message that differs for the timeout tab and the data
            // tab.
            GridItem placeholderItem = new GridItem();
            if (input.Id == constants.J1939MuxTimeoutFaultDataLog)
            {
                placeholderItem.Status = _metadataService.TranslationMetadata.Get(ParameterConstants.NoRecordOnTimeOut);
                J1939MuxTimeoutFaultDataLogItemList.Add(placeholderItem);
            }
            else
            {
                placeholderItem.Status = _metadataService.TranslationMetadata.Get(ParameterConstants.NoRecordOnData);
                J1939MuxDataFaultDataLogItemList.Add(placeholderItem);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }

        /// <summary>
        /// Sets the grid items of the datagrid with the loaded data.
        /// </summary>
        /// <param name="input">The grid input.</param>
        private void SetGridItems(DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    }
                };

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            if (input.Id == constants.J1939MuxTimeoutFaultDataLog)
            {
                input.Items = J1939MuxTimeoutFaultDataLogItemList;
            }
            else
            {
                input.Items = J1939MuxDataFaultDataLogItemList;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }

        /// <summary>
        /// Turns one four-element row into a GridItem and appends it to the tab's list. Element 0
        /// is the key-on time and element 1 is the ECM real time, both formatted through the data
        /// service's display formats. Elements 2 and 3 are turned into enumeration texts using the
        /// element's own Id and its integer value.
        /// </summary>
        private void LoadRowItem(List<ParameterValue> parameters, IParameter logParameter, DTSFGRidInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detailed))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = ParameterConstants.ParameterValue,
                        Value = parameters,
                        Type = GeneralConstants.ListParameterValueType
                    },
                    new Argument()
                    {
                        Name = SerialNumberConstants.LogParameter,
                        Value = logParameter,
                        Type = GeneralConstants.IParameterType
                    },
                    new Argument()
                    {
                        Name = TranslationConstants.GridInput,
                        Value = input,
                        Type = GeneralConstants.DTSFGRidInputType
                    }
                };

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.EnterMethod, _classNameFormat, methodName, arguments), LogLevel.Detailed);
            }

            GridItem item = new GridItem();
            // The loop and switch assign each property from its position in the row. A row shorter
            // than four leaves the later properties unset, and indexes above 3 are ignored.
            for (int k = 0; k < parameters.Count; k++)
            {
                switch (k)
                {
                    case 0:
                        // The raw value is converted to a string and formatted with the key-on
                        // time display format of the data service. This needs _dataService to be a
                        // DataService.
                        item.KeyOnTime = (_dataService as DataService).GetDisplayValueFromDisplayFormat(ParameterConstants.Param_Mux_Key_On_Time, Convert.ToString(parameters[k].Value), null);
                        break;
                    case 1:
                        // A zero ECM real time is not formatted as a time. Instead it shows the
                        // translated text stored under the "SpecialCharacterCrossOutZero" key.
                        if (Convert.ToDouble(parameters[k].Value) != 0)
                        {
                            item.EcmRealTime = (_dataService as DataService).GetDisplayValueFromDisplayFormat(ParameterConstants.Param_Mux_ECM_Real_Time, Convert.ToString(parameters[k].Value), null);
                        }
                        else
                        {
                            item.EcmRealTime = _metadataService.TranslationMetadata.Get("SpecialCharacterCrossOutZero");
                        }
                        break;
                    case 2:
                        // The element's Id selects the enumeration in the log parameter, and the
                        // integer value selects the entry. This gives the component or data
                        // parameter text.
                        item.MuxComponentOrDataParam = GetElementEnumerationValue(logParameter, parameters[k].Id, Convert.ToInt32(parameters[k].Value));
                        break;
                    case 3:
                        // Status uses the same enumeration lookup as index 2, but on the fourth
                        // element.
                        item.Status = GetElementEnumerationValue(logParameter, parameters[k].Id, Convert.ToInt32(parameters[k].Value));
                        break;
                }
            }

            // The row goes to the list for the tab being built. That same list is later assigned
            // to input.Items by SetGridItems.
            if (input.Id == constants.J1939MuxTimeoutFaultDataLog)
            {
                J1939MuxTimeoutFaultDataLogItemList.Add(item);
            }
            else
            {
                J1939MuxDataFaultDataLogItemList.Add(item);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Detailed, GeneralConstants.AtReturnOf, _classNameFormat, methodName, null), LogLevel.Detailed);
        }
        #endregion
    }
}
