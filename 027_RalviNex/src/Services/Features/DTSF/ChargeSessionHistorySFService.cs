/*
 * Builds the rows and columns of a recent charge session history grid for a DTSF view. The
 * PopulateGridInput override calls LoadGrid. LoadGrid reads a configuration parameter whose
 * elements name the column parameters, turns each into a DID and reads them as one group. For each
 * parameter read without error, it adds a column definition to the input metadata and fills that
 * column's values into 30 GridItem rows kept in _items. The base class then builds the grid input
 * from the enriched metadata, and BuildGridInputItems binds each column to a GridItem property by
 * its translated header text before attaching the rows. Rows are rebuilt on every LoadGrid call,
 * so row building, column loading and binding must run in that order within one call.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// This class represents a ChargeSessionHistory view feature service
    /// </summary>
    /// <seealso cref="RalviNex.Services.Features.DTSF.OTISDTSFService" />
    public class ChargeSessionHistorySFService : OTISDTSFService
    {
        /// <summary>
        /// ARG_INDEX and ARG_TYPE_INT label the row index argument in the entry logs of the
        /// per-column Load methods; EMPTY_STRING is only prefixed to nameof results when column
        /// bindings are set.
        /// </summary>
        private const string EMPTY_STRING = "", EMPTY_SPACE = " ", ARG_INDEX = "index", ARG_TYPE_INT = "int";
        /// <summary>
        /// Prefix for each log message written by this service: the runtime type name followed by a
        /// space. It is set once in the constructor and never changed afterwards.
        /// </summary>
        private string _message;
        /// <summary>
        /// Grid rows shared by LoadGrid, the Load methods and BuildGridInputItems. The field is
        /// never reassigned; BuildRows clears and refills its contents, the Load methods write into
        /// entries by index, and BuildGridInputItems hands it to the grid input.
        /// </summary>
        private readonly List<GridItem> _items;

        /// <summary>
        /// ChargeSessionHistorySFService class constructor
        /// </summary>
        /// <param name="featureId">Feature id</param>
        /// <param name="metadataService">Metadata service</param>
        /// <param name="dataService">Data service</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChargeSessionHistorySFService(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            // GetType() returns the runtime type, so a derived service logs under its own name;
            // for this class the prefix is "ChargeSessionHistorySFService ".
            _message = GetType().Name + EMPTY_SPACE;
            // Starts empty; rows exist only after BuildRows has run inside LoadGrid.
            _items = new List<GridItem>();
        }

        /// <summary>
        /// Populate of the grid input.
        /// </summary>
        /// <param name="inputMetadata">The input converted from metadata</param>
        /// <returns>The EltaNia.Models.Feature.DTSF.DTSFInput object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            // The method name is captured for the entering and exiting log messages; with
            // NoInlining on the method, GetCurrentMethod reports this method rather than the one
            // it would otherwise be inlined into.
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            // The argument list is only built when debug logging is enabled, which skips the
            // allocations otherwise; the exiting messages further down are written at DEBUG level
            // without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "inputMetadata",
                        Value = inputMetadata,
                        Type = "EltaNia.Models.Metadata.DTSFInput"
                    }
                };
                // The entering message combines the level, the "Entering" tag, the type name
                // prefix, the method name and the argument list.
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName, entering_arguments), LogLevel.DEBUG);
            }

            // LoadGrid returns null on any read failure. The as cast also yields null when the
            // base class returns a DTSFInput that is not a DTSFGRidInput, and both cases end in
            // the error branch below.
            var input = LoadGrid(inputMetadata) as DTSFGRidInput;
            if (input != null)
            {
                // Bindings and rows can only be attached here, after LoadGrid has filled _items
                // and the base class has produced input.Columns, because BuildGridInputItems reads
                // both.
                BuildGridInputItems(input);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName,
                    null, new ReturnValue { Type = "EltaNia.Models.Feature.DTSF.DTSFGRidInput", Value = input }), LogLevel.DEBUG);
                // The same object returned by LoadGrid is returned, now carrying bindings and
                // rows.
                return input;
            }
            else
            {
                // The error message carries no argument details, so the log does not show which
                // step failed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", _message, currentMethodName), LogLevel.ERROR);
                // Callers receive null instead of a partly built input.
                return null;
            }
        }

        /// <summary>
        /// Populate the input for the grid.
        /// </summary>
        /// <param name="inputMetadata">The input converted from metadata</param>
        /// <returns>EltaNia.Models.Feature.DTSF.DTSFGRidInput object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DTSFInput LoadGrid(DTSFInputMetadata inputMetadata)
        {
            // LoadGrid logs its own entry and exit separately from PopulateGridInput, so a
            // successful call writes two nested pairs of messages.
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "inputMetadata",
                        Value = inputMetadata,
                        Type = "EltaNia.Models.Metadata.DTSFInput"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName, entering_arguments), LogLevel.DEBUG);
            }

            // Reads the parameter whose raw value lists the column parameters, using the RW_CACHE
            // flag. A null result or any status other than NoError returns null before _items is
            // touched, so rows from an earlier call stay in the list.
            BaseServices.Models.IParameter parameter = _dataService.Read(ConfigParameter.CFGRecentChargeSessionSize, ReadWriteFlags.RW_CACHE,true);
            // The status check goes through ReadStatus.Status; only NoError lets the load
            // continue.
            if (parameter == null || parameter.ReadStatus.Status != Common.Status.NoError)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", _message, currentMethodName), LogLevel.ERROR);
                return null;
            }

            // The raw value's elements hold the configuration IDs of the parameters that become
            // grid columns.
            var parameters = parameter.RawValue;
            // A raw value without an element collection is treated as a failure. An empty
            // collection is not: it produces a grid with the 30 numbered rows and no added
            // columns.
            if ((parameters != null) && (parameters.Elements != null))
            {
                // Rows must exist before PopulateGridColumns runs, because the Load methods index
                // _items directly from 0 to 29.
                BuildRows();

                // One DID per listed element, in element order.
                var parameterIds = GetParameterIds(parameters);
                // With an empty list, the group read is skipped and the base call below still runs
                // with the metadata unchanged.
                if(parameterIds.Count > 0)
                {
                    // The whole list is read in one group request with the same cache flag as the
                    // first read.
                    var parameterGroup = _dataService.Read(parameterIds, ReadWriteFlags.RW_CACHE,true);
                    // A null group leaves the metadata without added columns, but the load still
                    // succeeds; parameters that fail individually are filtered inside
                    // PopulateGridColumns.
                    if (parameterGroup != null)
                    {
                        // Columns are appended to inputMetadata itself, so the base call below
                        // sees them.
                        PopulateGridColumns(inputMetadata, parameterGroup);
                    }
                }

                // The base implementation builds the input from the metadata, which now includes
                // the columns added above; its result may still be null or of another DTSFInput
                // type.
                DTSFInput input = base.PopulateGridInput(inputMetadata);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName,
                    null, new ReturnValue { Type = "EltaNia.Models.Feature.DTSF.DTSFGRidInput", Value = input }), LogLevel.DEBUG);

                // The rows in _items are not yet attached at this point; PopulateGridInput does
                // that after binding the columns.
                return input;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", _message, currentMethodName), LogLevel.ERROR);
                // Reached only when the raw value or its element collection is null; BuildRows has
                // not run in this case.
                return null;
            }
        }

        /// <summary>
        /// Resets _items to exactly 30 rows that carry only their Id; all other GridItem properties
        /// are filled later, column by column, by the Load methods.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildRows()
        {
            // Clearing first keeps repeated loads from appending to earlier rows, so the list
            // always holds exactly 30 entries when this method returns.
            _items.Clear();
            // The count 30 must match numberOfRows in LoadGridColumndata, or the Load methods
            // would index past the end of _items. Ids are 1-based text: index 0 holds Id "1" and
            // index 29 holds Id "30".
            for (int i = 1; i <= 30; i++)
            {
                var item = new GridItem()
                {
                    Id = i.ToString(),
                };
                _items.Add(item);
            }
        }

        /// <summary>
        /// Get the DIDs list for the filtered rows
        /// </summary>
        /// <param name="parameters">The Configparameter</param>
        /// <returns>DID list</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<string> GetParameterIds(ParameterValue parameters)
        {
            // The conversion below handles only the element values; the parameter container itself
            // is assumed non-null, as LoadGrid has already checked it.
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "parameters",
                        Value = parameters,
                        Type = "Common.Models.ParameterValue"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName, entering_arguments), LogLevel.DEBUG);
            }

            // The list may be empty, in which case LoadGrid skips the group read.
            var dids = new List<string>();

            // Duplicates are kept, so a parameter listed twice is requested twice and can yield
            // two columns.
            foreach (var element in parameters.Elements)
            {
                // Each element value is turned into text and treated as a configuration parameter
                // ID, then converted into the DID used by the data service read.
                dids.Add(Conversions.ConvertConfigParamIDToDID(element.Value.ToString()));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName,
                           null, new ReturnValue { Type = "List<string>", Value = dids }), LogLevel.DEBUG);

            return dids;
        }

        /// <summary>
        /// Adds the columns to metadata with all details.
        /// This is needed because column specific details are missing in drive features YAML 
        /// </summary>
        /// <param name="inputMetadata">The input converted from metadata</param>
        /// <param name="parameterGroup">Grid column parameters values group</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateGridColumns(DTSFInputMetadata inputMetadata, BaseServices.Models.IParameterGroup parameterGroup)
        {
            // Adds one column definition per parameter read without error and loads that
            // parameter's values into all rows at the same time.
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "inputMetadata",
                        Value = inputMetadata,
                        Type = "EltaNia.Models.Metadata.DTSFInput"
                    },
                    new Argument
                    {
                        Name = "parameterGroup",
                        Value = parameterGroup,
                        Type = "BaseServices.Models.ParameterGroup"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            // Display order counts only parameters read without error. For example, if the group
            // holds three parameters and the second failed, the two columns get orders 1 and 2
            // with no gap.
            int displayOrder = 1;
            // Column order follows the order in which the parameter group enumerates its
            // parameters.
            foreach (var parameter in parameterGroup)
            {
                // A null or failed parameter contributes neither a column nor row values, so the
                // matching GridItem property stays unset on every row.
                if (parameter != null && parameter.ReadStatus.Status == Common.Status.NoError)
                {
                    var column = new DTSFGridColumnInfoMetadata();
                    // The mnemonic is "header_col", then the parameter ID, then the unit mnemonic
                    // that GetElementUnitMnemonic returns for the Id of the parameter's first raw
                    // element.
                    column.Mnemonic = @"header_col" + parameter.ID + GetElementUnitMnemonic(parameter, parameter.RawValue.Elements[0].Id.ToString());
                    column.DisplayOrder = displayOrder;
                    // Appending to the caller's metadata means a second call with the same
                    // metadata object would add the columns again.
                    inputMetadata.Columns.Add(column);
                    // Values are loaded right after the column is added, filling all 30 rows of
                    // _items for this parameter.
                    LoadGridColumndata(parameter);
                    // Incremented only after a column has been added, which keeps the display
                    // order gap-free.
                    displayOrder++;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Load grid column
        /// </summary>
        /// <param name="parameterElement">parameterElement to load</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadGridColumndata(BaseServices.Models.IParameter parameterElement)
        {
            // Writes one GridItem property on each of the 30 rows, chosen by the parameter's ID.
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            // Must equal the row count built in BuildRows. Each index selects both the row in
            // _items and the element of the parameter's raw value.
            var numberOfRows = 30;
            for (int index = 0; index < numberOfRows; index++)
            {
                // The same ID is matched again on every row, so all 30 rows receive values for one
                // property. A parameter whose ID matches none of the cases still got a column in
                // PopulateGridColumns but fills no row values.
                switch (parameterElement.ID)
                {
                    // Energy delivered is copied as the element value's text.
                    case ConfigParameter.CFGRecentChargeSessionHistory_EnergyDelivered:
                        {
                            LoadEnergyDelivered(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_ConnectionDuration:
                        {
                            LoadConnectionDuration(index, parameterElement);
                        }
                        break;
                    // Type and end reason are the two cases whose values go through enumeration
                    // lookup; the other cases copy text.
                    case ConfigParameter.CFGRecentChargeSessionHistory_Type:
                        {
                            LoadType(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_EndReason:
                        {
                            LoadEndReason(index, parameterElement);
                        }
                        break;
                    // The Duration property is filled here; BuildGridInputItems binds it to the
                    // ACTIVSESN header.
                    case ConfigParameter.CFGRecentChargeSessionHistory_Duration:
                        {
                            LoadDuration(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_NetStateChargeChange:
                        {
                            LoadNetStateChargeChange(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_ActiveChargeDuration:
                        {
                            LoadActiveChargeDuration(index, parameterElement);
                        }
                        break;
                    // Number fills a separate property from the row Id that BuildRows set.
                    case ConfigParameter.CFGRecentChargeSessionHistory_Number:
                        {
                            LoadNumber(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_DischargeDuration:
                        {
                            LoadDischargeDuration(index, parameterElement);
                        }
                        break;
                    case ConfigParameter.CFGRecentChargeSessionHistory_DelayedChargeDuration:
                        {
                            LoadDelayedChargeDuration(index, parameterElement);
                        }
                        break;
               }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills EnergyDelivered of one row from the element at the same index, or with the blank
        /// translation when the parameter has fewer elements than rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadEnergyDelivered(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            // Elements beyond the row count are never read, because index stops at 29.
            var elementValues = parameterElement.RawValue;
            // For example, with 12 elements, rows 0 to 11 show element values as text and rows 12
            // to 29 show the translated blank text.
            if (elementValues.Elements.Count > index)
            {
                _items[index].EnergyDelivered = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                // CFGBlank is looked up as an optional translation for every missing row, so the
                // blank text follows the current translation metadata.
                _items[index].EnergyDelivered = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills ConnectionDuration of one row from the element at the same index, following the
        /// same value-or-blank rule as LoadEnergyDelivered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadConnectionDuration(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                // The value is stored as text without unit conversion or formatting.
                _items[index].ConnectionDuration = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].ConnectionDuration = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills Type of one row. Unlike the text columns, the stored value is the text that
        /// enumeration lookup returns for the raw number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadType(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                // The raw value is converted to int and passed with the element Id to
                // GetElementEnumerationValue, so the row shows the returned text rather than the
                // number.
                _items[index].Type = GetElementEnumerationValue(parameterElement, elementValues.Elements[index].Id, Convert.ToInt32(elementValues.Elements[index].Value));
            }
            else
            {
                // Rows without a matching element show the blank text instead of an enumeration
                // entry.
                _items[index].Type = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills EndReason of one row through the same enumeration lookup as LoadType.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadEndReason(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                // The element Id passed here decides which enumeration the int value is looked up
                // in.
                _items[index].EndReason = GetElementEnumerationValue(parameterElement, elementValues.Elements[index].Id, Convert.ToInt32(elementValues.Elements[index].Value));
            }
            else
            {
                _items[index].EndReason = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills Duration of one row with the element value's text or the blank translation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadDuration(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                _items[index].Duration = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].Duration = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills NetStateChargeChange of one row with the element value's text or the blank
        /// translation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadNetStateChargeChange(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                // The value's text is stored as it is, with no sign or unit handling here.
                _items[index].NetStateChargeChange = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].NetStateChargeChange = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills ActiveChargeDuration of one row with the element value's text or the blank
        /// translation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadActiveChargeDuration(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                _items[index].ActiveChargeDuration = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].ActiveChargeDuration = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills Number of one row. This is separate from the Id that BuildRows assigned, which
        /// stays 1 to 30 whatever this value is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadNumber(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                _items[index].Number = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].Number = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills DischargeDuration of one row with the element value's text or the blank
        /// translation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadDischargeDuration(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                _items[index].DischargeDuration = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].DischargeDuration = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Fills DelayedChargeDuration of one row with the element value's text or the blank
        /// translation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadDelayedChargeDuration(int index, BaseServices.Models.IParameter parameterElement)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = ARG_INDEX,
                        Value = index,
                        Type = ARG_TYPE_INT
                    },
                    new Argument
                    {
                        Name = "parameterElement",
                        Value = parameterElement,
                        Type = "BaseServices.Models.IParameter"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            var elementValues = parameterElement.RawValue;
            if (elementValues.Elements.Count > index)
            {
                // This is the last of the per-column Load methods; each one writes only its own
                // GridItem property, so the loading order of columns does not affect the others.
                _items[index].DelayedChargeDuration = elementValues.Elements[index].Value.ToString();
            }
            else
            {
                _items[index].DelayedChargeDuration = _metadataService.TranslationMetadata.Get(ConfigParameterValue.CFGBlank, TargetMetadataType.OPTIONAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Sets the binding property of each grid column and attaches the rows. It runs only on a
        /// DTSFGRidInput whose columns the base class has already built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string currentMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> entering_arguments = new List<Argument>
                {
                    new Argument
                    {
                        Name = "input",
                        Value = input,
                        Type = "EltaNia.Models.Feature.DTSF.DTSFGRidInput"
                    }
                };
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", _message, currentMethodName,
                    entering_arguments), LogLevel.DEBUG);
            }

            // Each column name is compared with translated header texts in a fixed order, and the
            // first match sets the GridItem property the column binds to. A column matching none
            // keeps its existing binding. Every comparison performs a fresh translation lookup, so
            // a column near the end of the chain costs up to eleven lookups.
            foreach (DTSFGridColumnInfo column in input.Columns)
            {
                // The Id header binds to the row number text from BuildRows, not to any loaded
                // parameter.
                if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ID", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.Id);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ENRGYDLVRD", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.EnergyDelivered);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_CONCTDUR", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.ConnectionDuration);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_STATE", TargetMetadataType.OPTIONAL))
                {
                    // The STATE header binds to the Type property, which shows enumeration text.
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.Type);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ENDRSN", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.EndReason);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ACTIVECHRG", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.ActiveChargeDuration);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_NETSTATECHG", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.NetStateChargeChange);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_ACTIVSESN", TargetMetadataType.OPTIONAL))
                {
                    // The ACTIVSESN header binds to the Duration property that LoadDuration fills.
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.Duration);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_NUM", TargetMetadataType.OPTIONAL))
                {
                    // The NUM header binds to Number, which is separate from Id.
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.Number);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_DISCHRGDUR", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.DischargeDuration);
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("TIDE_FSE_CHG_SESSN_HISTRY_HEAD_DELAYCHRGDUR", TargetMetadataType.OPTIONAL))
                {
                    column.BindingPropertyName = EMPTY_STRING + nameof(GridItem.DelayedChargeDuration);
                }                
            }

            // Attaches the rows filled during LoadGrid. _items is an instance field, and the next
            // LoadGrid call on this service clears and refills it.
            input.Items = _items;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _message, currentMethodName), LogLevel.DEBUG);
        }
    }
}
