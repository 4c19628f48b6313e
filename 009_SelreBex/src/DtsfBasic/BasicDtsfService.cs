/*
 * Reads a fixed block of 26 indexed parameters from the data service and shows them as rows of a
 * DTSF grid. The PopulateGridInput override drives the work. It asks the base service for the
 * input, and only when that input is a DTSFGRidInput does it refill the parameter list and then
 * build rows from it, so the two private steps must run in that order. Each row pairs a
 * parameter's display name with its display value. Two grid columns are bound to row properties by
 * matching their captions against translated GUI text, and both lists live as long as the service.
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
namespace DtsfBasic
{
    internal class BasicDtsfService : DTSFService
    {
        public const string SERVICENAME = "WriteSetParameters";
        /// <summary>
        /// Cleared before each grid build, which then reads the 26 parameters again.
        /// </summary>
        private readonly List<IParameter> parameters;
        /// <summary>
        /// Cleared before each grid build, so only the rows of the latest build stay in the list.
        /// </summary>
        private readonly List<GridItem> gridItems;
        private string className;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BasicDtsfService(string name, BaseServices.Services.IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(name, dataService, metadataService)
        {
            // The constructor uses the same string-table entry as both the class name and the
            // method name in its log lines.
            className = LocalizationHost.StringTable.GetString(6376);
            string methodName = LocalizationHost.StringTable.GetString(6376);
            // The argument list and its three entries are built only when verbose logging is on.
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
            // Both lists are created here and never reassigned, so every grid build clears and
            // refills these same list objects.
            parameters = new List<IParameter>();
            gridItems = new List<GridItem>();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className, methodName), LogLevel.Verbose);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildParameterValues()
        {
            string methodName = LocalizationHost.StringTable.GetString(6398);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286), className,
             methodName), LogLevel.Verbose);
            // Clearing first keeps the list at exactly 26 entries after the loop, however many
            // builds came before; without it a second build would leave 52 parameters and 52 rows.
            parameters.Clear();
            for (int index = 0; index < 26; index++)
            {
                // Each key is a fixed string-table prefix with the index appended, so index 0
                // reads the prefix plus "0" and index 25 the prefix plus "25". Reads go in index
                // order, so a parameter's list position equals its key's number.
                IParameter parameter = _dataService.Read(LocalizationHost.StringTable.GetString(6442) + index.ToString(), BaseServices.Models.ReadWriteFlags.None);
                parameters.Add(parameter);
            }

            MsgLogger.Instance.WriteLine(
             Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className, methodName), LogLevel.Verbose);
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
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286),
                 className, methodName, arguments), LogLevel.Verbose);
            }

            // Only a DTSFGRidInput gets rows. Parameters are read before the rows are built
            // because BuildGridInputItems takes its row count and contents from the parameters
            // list.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput gridInput)
            {
                BuildParameterValues();
                BuildGridInputItems(gridInput);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose,
                 LocalizationHost.StringTable.GetString(306), className, methodName, null,
                 new ReturnValue {Value = gridInput, Type = LocalizationHost.StringTable.GetString(6084)}), LogLevel.Verbose);
                return gridInput;
            }

            // For any other input kind, the base method is called again and its fresh result is
            // returned unchanged, with no parameter reads.
            DTSFInput result = base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className,
             methodName, null, new ReturnValue {Value = result, Type = LocalizationHost.StringTable.GetString(6114)}), LogLevel.Verbose);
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
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(286),
                 className, methodName, arguments), LogLevel.Verbose);
            }

            gridItems.Clear();
            // There is one row per read parameter, so 26 rows. The Id is the list position as
            // text, so the parameter read with index 7 gets Id "7".
            for (int index = 0; index < parameters.Count; index++)
            {
                GridItem item = new GridItem();
                item.Id = index.ToString();
                item.Name = parameters[index].DisplayName;
                item.Value = parameters[index].DisplayValue;
                gridItems.Add(item);
            }

            // A column is matched by comparing its Name with the GUI translation of a key. A
            // column matching neither key keeps the binding it already had, and because of the
            // else-if only the first branch applies if both translations are equal.
            foreach (DTSFGridColumnInfo column in input.Columns)
            {
                if (column.Name == _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(6150),
                 TargetMetadataType.GUI))
                {
                    column.BindingPropertyName = LocalizationHost.StringTable.GetString(6202);
                }
                else if (column.Name ==
                  _metadataService.TranslationMetadata.Get(LocalizationHost.StringTable.GetString(6456), TargetMetadataType.GUI))
                {
                    column.BindingPropertyName = LocalizationHost.StringTable.GetString(6270);
                }
            }

            // The grid holds a reference to this list, so the rows of the latest build are
            // visible in it.
            input.Items = gridItems;
            MsgLogger.Instance.WriteLine(
             Conversions.BuildLogMsg(LogLevel.Verbose, LocalizationHost.StringTable.GetString(306), className, methodName), LogLevel.Verbose);
        }
    }
}
