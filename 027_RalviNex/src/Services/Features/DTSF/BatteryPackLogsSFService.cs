/*
 * Fills the battery pack log grid of a system-function screen with rows built from one
 * data-service parameter. PopulateGridInput lets the base class build the input from metadata.
 * When that input is a grid, BuildGridInputItems empties the shared row list and reads the log
 * parameter. AddParameterDataToGridItem then turns each two-part record into a name/value row.
 * BuildGridInputItems binds the fault code and value columns to those row properties and hands the
 * list to the input. Each method writes an entrance log when the logger allows it and an exit log
 * afterwards.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;

using Applications.Core;

using BaseServices.Models;
using BaseServices.Services;

using Common;
using Common.Models;
using RalviNex.Models;

using MetadataServices.Metadata;

using System;
using System.Collections.Generic;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// Class representing System Function to perform the battery pack logs extraction test.
    /// 
    /// DTR 7d.4 - Battery Pack Logs block which transfers log data from battery pack to the display unit.
    /// </summary>
    public class BatteryPackLogsSFService : OTISDTSFService
    {
        /// <summary>
        /// Class name written into every entrance and exit log message of this service.
        /// </summary>
        private readonly string _className;
        /// <summary>
        /// Rows shown in the grid. The list is created once per instance and is emptied each time
        /// BuildGridInputItems runs, before the log entries are added.
        /// </summary>
        private readonly List<GridItem> _gridItems;

        #region Constructors
        /// <summary>
        /// Passes the feature id and both services to the base class; the methods below read data
        /// and translations through the base members _dataService and _metadataService.
        /// </summary>
        public BatteryPackLogsSFService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _className = nameof(BatteryPackLogsSFService);
            _gridItems = new List<GridItem>();

        }
        #endregion

        /// <summary>
        /// Returns the input the base class builds for this metadata, adding log rows only when
        /// that input is a DTSFGRidInput.
        /// </summary>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string MethodName = nameof(PopulateGridInput);

            // The argument list is built only when entrance logging is enabled; the exit messages
            // below are built and written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entrance))
            {
                List<Argument> argCol = new List<Argument>();
                Argument arg = new Argument()
                {
                    Name = nameof(inputMetadata),
                    Value = inputMetadata,
                    Type = "EltaNia.Models.Metadata.DTSFInputMetadata"
                };
                argCol.Add(arg);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Entrance", _className, MethodName, argCol), LogLevel.Entrance);
            }

            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput input)
            {
                BuildGridInputItems(input);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, new ReturnValue() { Type = "EltaNia.Models.Feature.DTSF.DTSFInput", Value = input }), LogLevel.Entrance);
                return input;
            }
            else
            {
                // Not a grid input, so no rows are added: the base method is run again and its
                // result is logged and returned as built.
                DTSFInput result = base.PopulateGridInput(inputMetadata);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, new ReturnValue() { Type = "EltaNia.Models.Feature.DTSF.DTSFInput", Value = result }), LogLevel.Entrance);
                return result;
            }
        }

        /// <summary>
        /// Fills the rows and sets the column bindings of a grid input whose columns the base class
        /// has already created; called from PopulateGridInput.
        /// </summary>
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string MethodName = nameof(BuildGridInputItems);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entrance))
            {
                List<Argument> argCol = new List<Argument>();
                Argument arg = new Argument()
                {
                    Name = nameof(input),
                    Value = input,
                    Type = "EltaNia.Models.Feature.DTSF.DTSFGRidInput"
                };
                argCol.Add(arg);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Entrance", _className, MethodName, argCol), LogLevel.Entrance);
            }

            // Emptying the list first stops rows from an earlier call from showing up twice when
            // the screen is populated again.
            _gridItems.Clear();

            // The log records come from the TELMERIOConstants.PT_BATT_DEV_LOGS parameter, read
            // with the Verified flag.
            IParameter parameter = _dataService.Read(TELMERIOConstants.PT_BATT_DEV_LOGS, ReadWriteFlags.Verified, true);

            // A null result or any status other than OK adds no rows, so the grid keeps its
            // columns but gets an empty item list.
            if (parameter != null && parameter.ReadStatus.Status == Common.Status.OK)
            {
                AddParameterDataToGridItem(parameter);
            }

            // Headers are compared with the translated text of each key, so the binding depends on
            // the active translation; a column that matches neither key keeps its existing
            // binding.
            foreach (DTSFGridColumnInfo colInfo in input.Columns)
            {
                if (colInfo.Name == _metadataService.TranslationMetadata.Get("DTR_7d_FAULT_CODE", TargetMetadataType.Application))
                {
                    // The fault-code column shows GridItem.Name, the first part of each log
                    // record.
                    colInfo.BindingPropertyName = "Name";
                }
                else if (colInfo.Name == _metadataService.TranslationMetadata.Get("DTR_7d_FAULT_VALUE_1", TargetMetadataType.Application))
                {
                    // The value column shows GridItem.Value, the second part of each log record.
                    colInfo.BindingPropertyName = "Value";
                }
            }

            // The grid receives the service's own row list instance.
            input.Items = _gridItems;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, null), LogLevel.Entrance);
        }

        /// <summary>
        /// Turns the parameter's raw value into grid rows, one row for each element that has
        /// exactly two sub-elements.
        /// </summary>
        private void AddParameterDataToGridItem(IParameter parameter)
        {
            string MethodName = nameof(AddParameterDataToGridItem);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entrance))
            {
                List<Argument> argCol = new List<Argument>();
                Argument arg = new Argument()
                {
                    Name = nameof(parameter),
                    Value = parameter,
                    Type = "BaseServices.Models.IParameter"
                };
                argCol.Add(arg);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Entrance", _className, MethodName, argCol), LogLevel.Entrance);
            }

            // A missing raw value or element list adds no rows.
            ParameterValue rawValue = parameter.RawValue;
            if (rawValue != null && rawValue.Elements != null)
            {
                foreach (ParameterValue element in rawValue.Elements)
                {
                    // Elements with any other number of parts are skipped. Example: an element
                    // whose parts hold "A1" and 3 becomes a row with Name "A1" and Value "3".
                    if (element.Elements.Count == 2)
                    {
                        GridItem item = new GridItem()
                        {
                            Name = element.Elements[0].Value.ToString(),
                            Value = element.Elements[1].Value.ToString()
                        };

                        _gridItems.Add(item);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entrance, "Exit", _className, MethodName, null, null), LogLevel.Entrance);
        }
    }
}
