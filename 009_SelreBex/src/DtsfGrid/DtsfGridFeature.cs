/*
 * Reads two driver adapter setting parameters through the data service and shows them as grid
 * rows, each with the parameter's display name and a translated state text. When the grid input is
 * populated, the base class builds the input first, then BuildParameterValues reads the parameters
 * and BuildGridInputItems turns each one into a GridItem whose Id is its list index. A later
 * PerformAction call with "BuildParameters" reads the values again and updates the existing items
 * in place by matching those Ids. The _parameters and _gridItems lists hold this state between
 * calls, and the same _gridItems list object is assigned to the grid input's Items.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Metadata;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DtsfGrid
{
    internal class DtsfGridFeature : DTSFService
    {
        public const string SERVICENAME = "RetrieveControllerParamatersSettingError";
        #region Constants & Data Members

        /// <summary>
        /// Set once in the constructor and passed as the class argument of every log message this
        /// class writes.
        /// </summary>
        private string _className;
        /// <summary>
        /// Filled in a fixed order by BuildParameterValues: the charge setting at index 0 and the
        /// duty setting at index 1. BuildGridInputItems derives item Ids from these indexes.
        /// </summary>
        private readonly List<BaseServices.Models.IParameter> _parameters;
        /// <summary>
        /// Rebuilt by BuildGridInputItems and updated in place by BuildParameterValues. It stays
        /// empty until the grid input has been populated once.
        /// </summary>
        private readonly List<GridItem> _gridItems;

        #endregion

        #region Public Member Functions
        /// <summary>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DtsfGridFeature(string name, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService)
            : base(name, dataService, metadataService)
        {
            _className = "ChargeDutyDriverAdapterSetting";
            string method = "ChargeDutyDriverAdapterSetting";
            // The argument list is only built when debug logging is enabled, so no list is
            // allocated otherwise.
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Debug)) {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument() { Name = "name", Value = name, Type = "String" });
                args.Add(new Common.Models.Argument() { Name = "dataService", Value = dataService, Type = "IDataService" });
                args.Add(new Common.Models.Argument() { Name = "metadataService", Value = metadataService, Type = "IMetadataService" });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, method, args, null, null),
                    LogLevel.Debug);
            }

            // Both lists are created once here and are readonly, so later refreshes empty them
            // with Clear instead of replacing them.
            _parameters = new List<BaseServices.Models.IParameter>();
            _gridItems = new List<GridItem>();

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, method, null, null, null),
                LogLevel.Debug);
        }

        /// <summary>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DTSFResult PerformAction(DTSFInput input)
        {
            // Only the "BuildParameters" action is handled. Any other action string, including
            // null, returns an unsuccessful result and leaves the parameters and grid items
            // untouched.
            if (input.Action == "BuildParameters") {
                // Read the current value for each parameter...
                BuildParameterValues();

                return new DTSFResult()
                {
                    Success = true
                };
            }

            return new DTSFResult() { Success = false };
        }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildParameterValues()
        {
            const string e = "BuildParameterValues: ENTER";
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, e, null, null, null),
                LogLevel.Debug);

            // Load the current values of all our parameters...
            _parameters.Clear();
            // The two reads are added in this order so the charge setting lands at index 0 and the
            // duty setting at index 1. These indexes match the Ids "0" and "1" that the grid loop
            // below updates.
            var chargeSetting = _dataService.Read("Charge_Driver_Adapter_Setting", ReadWriteFlags.None, true);
            _parameters.Add(chargeSetting);

            // In the loop that follows, items with any other Id keep their value. If _gridItems is
            // still empty because the grid was never populated, the parameters are read but no
            // item changes.
            var dutySetting = _dataService.Read("Duty_Driver_Adapter_Setting", ReadWriteFlags.None, true);
            _parameters.Add(dutySetting);

            // Update the grid contents
            foreach (var item in _gridItems)
                if (item.Id == "0")
                    item.Value = GetEnumerationValue(chargeSetting.DisplayValue);
                else if (item.Id == "1")
                    item.Value = GetEnumerationValue(dutySetting.DisplayValue);

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, e, null, null, null),
                LogLevel.Debug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetEnumerationValue(string rawValue)
        {
            const string s = "GetEnumerationValue: ENTER";
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Debug)) {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument() { Name = "rawValue", Value = rawValue, Type = "String" });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, args, null, null),
                    LogLevel.Debug);
            }

            string ret;
            // Maps a raw display value to a translation key and returns that key's translated
            // text. For example, "TLE" yields the translation of "TENPAS_LM70EXT". Three codes are
            // recognised, and any other value, including null, falls to the default key
            // "ROBOT_INHIBIT".
            switch (rawValue) {
                case "TMC":
                    ret = _metadataService.TranslationMetadata.Get("TENPAS_MOCO", TargetMetadataType.None);
                    break;
                case "AB_TDW":
                    ret = _metadataService.TranslationMetadata.Get("ANGLOBURN_TIEDOWNRD", TargetMetadataType.None);
                    break;
                case "TLE":
                    ret = _metadataService.TranslationMetadata.Get("TENPAS_LM70EXT", TargetMetadataType.None);
                    break;
                default:
                    ret = _metadataService.TranslationMetadata.Get("ROBOT_INHIBIT", TargetMetadataType.None);
                    break;
            }

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, null, null, null), LogLevel.Debug);

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            const string s = "PopulateGridInput: ENTER";
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Debug)) {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument() { Name = "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata" });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, args, null, null),
                    LogLevel.Debug);
            }

            // The parameters must be read before the items are built, because BuildGridInputItems
            // creates one item per entry in _parameters. Reversing the two calls would build the
            // rows from an empty or stale list.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput dtsfGRidInput) {
                // Load the parameter values...
                BuildParameterValues();

                // Build the grid input items...
                BuildGridInputItems(dtsfGRidInput);

                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, null, new Common.Models.ReturnValue() { Value = dtsfGRidInput, Type = "DTSFGRidInput" }, null),
                    LogLevel.Debug);
                return dtsfGRidInput;
            }

            // Reached when the base result is not a DTSFGRidInput. The base method is called again
            // here, so the object returned comes from this second call, not from the one tested
            // above.
            var ret = base.PopulateGridInput(inputMetadata);
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, null, new Common.Models.ReturnValue() { Value = ret, Type = "DTSFInput" }, null),
                LogLevel.Debug);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            const string s = "BuildGridInputItems: ENTER";
            if (Common.MsgLogger.Instance.CanLogMsg(LogLevel.Debug)) {
                List<Common.Models.Argument> args = new List<Common.Models.Argument>();
                args.Add(new Common.Models.Argument() { Name = "input", Value = input, Type = "DTSFGRidInput" });
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, args, null, null),
                    LogLevel.Debug);
            }

            // Build the grid input items...
            _gridItems.Clear();
            // Each item's Id is its loop index as a string, so the second parameter gets "1". This
            // is the Id that BuildParameterValues later matches when it refreshes values. The item
            // count equals _parameters.Count, which is two after a read.
            for (var i = 0; i < _parameters.Count; i++) {
                var item = new GridItem();
                item.Id = i.ToString();
                item.Name = _parameters[i].DisplayName;
                item.Value = GetEnumerationValue(_parameters[i].DisplayValue);

                _gridItems.Add(item);
            }

            // Fix the binding properties...
            foreach (var col in input.Columns)
                if (col.Name == _metadataService.TranslationMetadata.Get("T_Name", TargetMetadataType.None))
                    col.BindingPropertyName = "Name";
                else if (col.Name == _metadataService.TranslationMetadata.Get("State", TargetMetadataType.None))
                    col.BindingPropertyName = "Value";

            // Before this assignment, columns whose names equal the translated "T_Name" or "State"
            // text are bound to the item's Name and Value properties, and other columns keep their
            // binding. The list assigned here is the same object that later refreshes update in
            // place.
            input.Items = _gridItems;

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.Debug, "Demo.Log.Source", _className, s, null, null, null),
                LogLevel.Debug);
        }
        #endregion
    }
}
