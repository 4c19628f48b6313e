/*
 * Builds a custom grid for a DTSF feature. When the base class produces a grid input, three fixed
 * parameter rows are made from data-service reads and translation metadata, registered with a
 * monitor, and bound to the grid's columns. PopulateGridInput is the entry point and hands the row
 * building to BuildGridInputItems, which fills the _boundParameters list and gives that list to
 * the grid as its items. Column bindings are chosen by comparing each column's display name with
 * translated text, so they depend on the same translation metadata that names the rows.
 */
#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Models;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using Common;
using Common.Models;
using BaseServices.Models;
using BaseServices.Services;
using MetadataServices.Metadata;

#endregion

namespace CanY2Services.Services.Feature
{
    internal class CanY2SpecialFeatureService : DTSFService
    {
        #region Members

        private readonly string _className;
        /// <summary>
        /// Rows built by BuildGridInputItems. This same list instance becomes the grid's Items, so
        /// the grid shows whatever this field holds.
        /// </summary>
        private readonly List<GridItem> _boundParameters;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="CanY2SpecialFeatureService" /> class.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanY2SpecialFeatureService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _className = GetType().FullName;
            _boundParameters = new List<GridItem>();
        }

        /// <summary>
        /// Populates the grid input.
        /// </summary>
        /// <param name="inputMetadata">The input metadata.</param>
        /// <returns>
        /// A DTSFInput object.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            var methodName = "PopulateGridInput";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument> { new Argument { Name = "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, methodArgs));
            }

            // Only a grid-shaped result gets the custom rows. The pattern match both tests and
            // casts, so the rows are added to the very object that is returned.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput gridInput)
            {
                BuildGridInputItems(gridInput);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, returnValue: new ReturnValue() { Type = "DTSFGRidInput*", Value = gridInput }));
                return gridInput;
            }
            else
            {
                // Any other input type comes from the base class without custom rows.
                var input = base.PopulateGridInput(inputMetadata);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, returnValue: new ReturnValue() { Type = "DTSFInput*", Value = input }));
                return input;
            }
        }

        /// <summary>
        /// Builds the grid input items.
        /// </summary>
        /// <param name="input">The input.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            var methodName = "BuildGridInputItems";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument> { new Argument { Name = "input", Value = input, Type = "DTSFGRidInput*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, methodArgs));
            }

            // A new monitor is created on each call. Each parameter read below is also registered
            // with it under the same id, so the rows and the monitor track the same values.
            IMonitorService monitorService = new MonitorService("CanY2SpecialFeatureMonitor", this._dataService);

            // Each row takes its display name from translation metadata and gets three attached
            // properties. VarValueObject and FixedRangeObject hold the parameters read from the
            // data service, and UnitStrObject holds the unit text looked up for the VAR parameter.
            var param1Row = new GridItem
            {
                Id = "PE_parameterCustomGrid_GP_param1_I",
                Name = this._metadataService.TranslationMetadata.Get("PE_parameterCustomGrid_GP_param1_NA"),
            };
            param1Row.AttachProperty<IParameter>("VarValueObject", this._dataService.Read("PE_parameterCustomGrid_GP_param1_VAR"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param1_VAR");

            param1Row.AttachProperty<IParameter>("FixedRangeObject", this._dataService.Read("PE_parameterCustomGrid_GP_param1_I_fixed_range"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param1_I_fixed_range");
            param1Row.AttachProperty<string>("UnitStrObject", this._metadataService.UnitTranslationMetadata.Get("PE_parameterCustomGrid_GP_param1_VAR"));
            this._boundParameters.Add(param1Row);

            // Rows two and three are GridItemAddOnProperties, while row one is a GridItem. Apart
            // from that, each row is built with the same steps.
            var param2Row = new GridItemAddOnProperties
            {
                Id = "PE_parameterCustomGrid_GP_param2_I",
                Name = this._metadataService.TranslationMetadata.Get("PE_parameterCustomGrid_GP_param2_NA"),
            };
            param2Row.AttachProperty<IParameter>("VarValueObject", this._dataService.Read("PE_parameterCustomGrid_GP_param2_VAR"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param2_VAR");

            param2Row.AttachProperty<IParameter>("FixedRangeObject", this._dataService.Read("PE_parameterCustomGrid_GP_param2_I_fixed_range"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param2_I_fixed_range");
            param2Row.AttachProperty<string>("UnitStrObject", this._metadataService.UnitTranslationMetadata.Get("PE_parameterCustomGrid_GP_param2_VAR"));
            this._boundParameters.Add(param2Row);

            var param3Row = new GridItemAddOnProperties
            {
                Id = "PE_parameterCustomGrid_GP_param3_I",
                Name = this._metadataService.TranslationMetadata.Get("PE_parameterCustomGrid_GP_param3_NA"),
            };
            param3Row.AttachProperty<IParameter>("VarValueObject", this._dataService.Read("PE_parameterCustomGrid_GP_param3_VAR"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param3_VAR");

            param3Row.AttachProperty<IParameter>("FixedRangeObject", this._dataService.Read("PE_parameterCustomGrid_GP_param3_I_fixed_range"));
            monitorService.AddParameter("PE_parameterCustomGrid_GP_param3_I_fixed_range");
            param3Row.AttachProperty<string>("UnitStrObject", this._metadataService.UnitTranslationMetadata.Get("PE_parameterCustomGrid_GP_param3_VAR"));
            this._boundParameters.Add(param3Row);

            // The monitor is started only after all six parameter ids have been added to it.
            if (!monitorService.IsRunning)
            {
                monitorService.Start(1000);
            }

            // Columns are matched by translated display text. The binding names set here are the
            // property names attached to the rows above, except IntColumnValueObject, which none
            // of these rows attach. A column whose name matches none of the four texts keeps its
            // existing binding.
            foreach (var column in input.Columns)
            {
                if (column.Name == this._metadataService.TranslationMetadata.Get("PE_parameterCustomGrid_GP_NA"))
                {
                    column.BindingPropertyName = "IntColumnValueObject";
                }
                else if (column.Name == this._metadataService.TranslationMetadata.Get("PE_parameterCustomGrid_GP_current_NA"))
                {
                    column.BindingPropertyName = "UnitStrObject";
                }
                else if (column.Name == this._metadataService.TranslationMetadata.Get("PE_parameterGridCustom_GP_fixedRange_CW"))
                {
                    column.BindingPropertyName = "FixedRangeObject";
                }
                else if (column.Name == this._metadataService.TranslationMetadata.Get("PE_parameterGridCustom_GP_runRange_NA"))
                {
                    column.BindingPropertyName = "VarValueObject";
                }
            }

            // This is assigned after all three rows are built and after the column bindings are
            // set.
            input.Items = _boundParameters;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName));
        }
    }
}
