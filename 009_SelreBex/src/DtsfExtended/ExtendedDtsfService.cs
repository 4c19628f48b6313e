/*
 * Reads a fixed block of 72 indexed parameters from the data service and shows them in a DTSF
 * grid, with each raw value turned into one of three translated texts. The PopulateGridInput
 * override asks the base service for the input. Only when that input is a DTSFGRidInput does it
 * refill the parameter list and then build rows from it, and the rows depend on the list, so that
 * order must hold. Row values go through GetEnumerationValue, which sends any raw value it does
 * not recognize to a fallback text. Two grid columns are bound to row properties by matching their
 * captions against translated GUI text, and both lists are reused on every build.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using MetadataServices.Metadata;
namespace DtsfExtended
{
    internal class ExtendedDtsfService : DTSFService
    {
        public const string SERVICENAME = "SetFDBAIParametersService";
        /// <summary>
        /// Filled by BuildParameterValues, which clears it first, so each grid build holds only its
        /// own 72 reads.
        /// </summary>
        private readonly List<IParameter> parameters;
        /// <summary>
        /// Cleared at the start of each row build, so only the rows of the latest build are handed
        /// to the grid.
        /// </summary>
        private readonly List<GridItem> gridItems;
        private string className;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExtendedDtsfService(string name, BaseServices.Services.IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(name, dataService, metadataService)
        {
            // The same string-table entry serves as the class name and as the constructor's method
            // name in the log lines.
            className = LocalizationHost.StringTable.GetString(6284);
            string methodName = LocalizationHost.StringTable.GetString(6284);
            // The argument entries are assembled only when verbose logging is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = LocalizationHost.StringTable.GetString(5642), Value = name, Type    = LocalizationHost.StringTable.GetString(4976) });
                arguments.Add(new Argument { Name    = LocalizationHost.StringTable.GetString(5664), Value = dataService, Type            = LocalizationHost.StringTable.GetString(5690) });
                arguments.Add(new Argument
                 {Name = LocalizationHost.StringTable.GetString(5718), Value = metadataService, Type = LocalizationHost.StringTable.GetString(5752)});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose,
                 LocalizationHost.StringTable.GetString(286), className, methodName, arguments), LogLevel.Verbose);
            }
            // Both lists are created once and never reassigned, so later builds clear and refill
            // these same list objects.
            parameters = new List<IParameter>();
            gridItems = new List<GridItem>();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className, methodName), LogLevel.Verbose);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildParameterValues()
        {
            // Clearing first holds the list at 72 entries after each build; without it a second
            // build would leave 144 parameters and double the rows.
            parameters.Clear();
            // Reads 72 keys, each the fixed prefix with the index appended, from "0" through "71"
            // in order, so a parameter's list position matches its key's number.
            for (int index = 0; index < 72; index++)
            {
                IParameter parameter = _dataService.Read(LocalizationHost.StringTable.GetString(6320) + index.ToString(), BaseServices.Models.ReadWriteFlags.None);
                parameters.Add(parameter);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetEnumerationValue(string rawValue)
        {
            string methodName = LocalizationHost.StringTable.GetString(5802);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument
                 {Name = LocalizationHost.StringTable.GetString(5844), Value = rawValue, Type = LocalizationHost.StringTable.GetString(4976)});
                MsgLogger.Instance.WriteLine(
                 Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286), className, methodName,
                 arguments), LogLevel.Verbose);
            }

            string result;
            // The first matching branch wins, and each branch looks its translation up at call
            // time, since nothing is cached in this class.
            if (rawValue == LocalizationHost.StringTable.GetString(5864))
            {
                result = _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(5876),
                 TargetMetadataType.GUI);
            }
            else if (rawValue == LocalizationHost.StringTable.GetString(5870))
            {
                result = _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(5918),
                 TargetMetadataType.GUI);
            }
            else
            {
                result = _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(5956),
                 TargetMetadataType.GUI);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose,
             LocalizationHost.StringTable.GetString(306), className, methodName, null,
             new ReturnValue
              {Value = result, Type = LocalizationHost.StringTable.GetString(4976)}), LogLevel.Verbose);
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string methodName = LocalizationHost.StringTable.GetString(5978);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument
                 {Name = LocalizationHost.StringTable.GetString(6016), Value = inputMetadata, Type = LocalizationHost.StringTable.GetString(6046)});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286), className,
                 methodName, arguments), LogLevel.Verbose);
            }

            // Only grid inputs get rows. Parameters are read before rows are built because the row
            // step reads its count and values from the parameters list.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput gridInput)
            {
                BuildParameterValues();
                BuildGridInputItems(gridInput);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose,
                 LocalizationHost.StringTable.GetString(306), className, methodName, null,
                 new ReturnValue {Value = gridInput, Type = LocalizationHost.StringTable.GetString(6084)}), LogLevel.Verbose);
                return gridInput;
            }

            // Other input kinds come from a second base call and are returned unchanged, with no
            // parameter reads.
            DTSFInput result = base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306),
             className, methodName, null, new ReturnValue {Value = result, Type = LocalizationHost.StringTable.GetString(6114)}), LogLevel.Verbose);
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string methodName = LocalizationHost.StringTable.GetString(6334);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument
                 {Name = LocalizationHost.StringTable.GetString(6136), Value = input, Type = LocalizationHost.StringTable.GetString(6084)});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286), className,
                 methodName, arguments), LogLevel.Verbose);
            }

            gridItems.Clear();
            // There is one row per parameter, 72 in all. The name is shown as given, while the
            // value is passed through GetEnumerationValue, so a value other than the two known
            // ones shows the fallback text.
            for (int index = 0; index < parameters.Count; index++)
            {
                GridItem item = new GridItem();
                // Id is the position in the list.
                item.Id = index.ToString();
                item.Name = parameters[index].DisplayName;
                item.Value = GetEnumerationValue(parameters[index].DisplayValue);
                gridItems.Add(item);
            }

            // A column is bound when its Name equals the GUI translation of a key. A column
            // matching neither keeps its earlier binding, and the else-if means no column is bound
            // twice.
            foreach (DTSFGridColumnInfo column in input.Columns)
            {
                if (column.Name == _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(6150),
                 TargetMetadataType.GUI))
                {
                    column.BindingPropertyName = LocalizationHost.StringTable.GetString(6202);
                }
                else if (column.Name ==
                  _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(6214), TargetMetadataType.GUI))
                {
                    column.BindingPropertyName = LocalizationHost.StringTable.GetString(6270);
                }
            }

            // The field itself is handed over, not a copy, so the next build's Clear and refill
            // also changes the rows seen through this input.
            input.Items = gridItems;
            MsgLogger.Instance.WriteLine(
             Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className, methodName), LogLevel.Verbose);
        }
    }
}
