/*
 * Builds a NorledorFeature, a tree of sections and rows, from the feature's metadata. Each row's
 * parameters are read through the data service and attached to the row. Every parameter id read
 * this way is added to a monitor service, which the constructor creates and registers.
 * ReadInitialState drives the build through AddFeatureSection, ReadFeatureSectionData and
 * AddSectionRows. StartMonitoring and StopMonitoring then control that monitor, so parameters only
 * join monitoring after ReadInitialState has run.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using Applications.Core;

using BaseServices.Models;
using BaseServices.Services;

using Common;
using Common.Models;

using TorveTro.Models;

using MetadataServices.Metadata;

namespace TorveTro.Services.Feature
{
    /// <summary>
    /// Feature service for one feature type, fixed at construction. It owns a single monitor
    /// service that collects the parameter ids found while building rows.
    /// </summary>
    public class NorledorFeatureService : FeatureService, INorledorFeatureService
    {
        #region Fields

        /// <summary>
        /// Monitoring service.
        /// </summary>
        private IReadOnlyMonitorService monitoringService;

        /// <summary>
        /// Name of this class. 
        /// </summary>
        private readonly string className;

        /// <summary>
        /// Monitor service.
        /// </summary>
        private readonly IMonitorService monitorService;

        #endregion

        #region Properties

        /// <summary>
        /// Monitoring service.  Public accessor.
        /// </summary>
        public IReadOnlyMonitorService MonitoringService
        {
            // Returns the same instance held in monitorService, but only through its read-only
            // interface.
            get => monitoringService;
            // Only the constructor assigns this, so both fields refer to one monitor for the
            // service's lifetime.
            private set => monitoringService = value;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="featureId">Feature type of the feature service: pump etc.</param>
        /// <param name="dataService">Data service needed for config service.</param>
        /// <param name="metadataService">Metadata service.</param>

        public NorledorFeatureService(string featureId, IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // Stored in the base class field and used later as the key for looking up this
            // feature's metadata.
            _featureType = featureId;

            // Used as the class name in every log message built by this service.
            className = nameof(NorledorFeatureService);

            //Monitor service to check values.
            monitorService = new MonitorService(featureId, _dataService);
            // Registered under the monitor's own Id, so other code can resolve this monitor from
            // the service locator as well as through MonitoringService.
            ApplicationContext.ServiceLocator.Register<IMonitorService>(monitorService.Id, monitorService);
            MonitoringService = monitorService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Read initial state of the service.
        /// </summary>
        public NorledorFeature ReadInitialState()
        {
            var loggingMethodName = nameof(ReadInitialState);
            MsgLogger.Instance.WriteLine( // Debugging Low
                Conversions.BuildLogMsg( // Debugging Low
                LogLevel.APP_DBG_LOW, "Start", className, loggingMethodName, null, null, null), LogLevel.APP_DBG_LOW); // Debugging Low

            // Created before the try block, so the caller always gets an object back, even when
            // metadata lookup or building fails.
            var result = new NorledorFeature();
            try
            {
                // Looks up the metadata for the feature type given to the constructor.
                var featureMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<NorledorFeatureMetadata>(_featureType);
                MsgLogger.Instance.LogMeassage("[NorledorFeatureService:ReadInitialState] featureMetadata: " + featureMetadata.ToString(), LogLevel.APP_DBG_MED);

                result.FeatureId = featureMetadata.Id;
                result.DisplayName = _metadataService.TranslationMetadata.Get(featureMetadata.Mnemonic, TargetMetadataType.NONE);
                // Set before the loop, so a feature whose metadata has no sections gets an empty
                // list.
                result.Sections = new List<NorledorFeatureSection>();
                if (featureMetadata != null && featureMetadata.Sections != null)
                {
                    foreach (var section in featureMetadata.Sections)
                    {
                        // Each section is built in full, with its rows read from the data service,
                        // before the next one starts.
                        result.Sections.Add(AddFeatureSection(section));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged here and not rethrown. The partly filled result built so
                // far is still returned.
                MsgLogger.Instance.WriteLine( // Error High 
                    Conversions.BuildLogMsg( // Error High 
                    LogLevel.APP_ERROR_HIGH, "Error", className, loggingMethodName, null, null, ex), LogLevel.APP_ERROR_HIGH); // Error High 

                MsgLogger.Instance.LogMeassage("[NorledorFeaetureService:ReadInitialState] featureType " + _featureType, LogLevel.APP_DBG_MED);
            }

            MsgLogger.Instance.WriteLine( // Debugging Low
               Conversions.BuildLogMsg( // Debugging Low
               LogLevel.APP_DBG_LOW, "End", className, loggingMethodName, null, new ReturnValue
               {
                   Type = "NorledorFeature",
                   Value = result
               }, null), LogLevel.APP_DBG_LOW);

            return result;


        }

        /// <summary>
        /// Adds a feature section to the feature.
        /// </summary>
        /// <param name="sectionMetadata"></param>
        private NorledorFeatureSection AddFeatureSection(NorledorSectionMetadata sectionMetadata)
        {
            var loggingMethodName = nameof(AddFeatureSection);
            // The argument list is only built when low-level debug logging is on, which avoids its
            // cost otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.APP_DBG_LOW)) // Debugging Low
            { // Debugging Low
                var loggingHelperArgs = new List<Argument>();
                loggingHelperArgs.Add(new Argument { Name = "sectionMetadata", Value = sectionMetadata, Type = "NorledorSectionMetadata" });
                MsgLogger.Instance.WriteLine( // Debugging Low
                   Conversions.BuildLogMsg( // Debugging Low
                   LogLevel.APP_DBG_LOW, "Start", className, loggingMethodName, loggingHelperArgs, null, null), LogLevel.APP_DBG_LOW); // Debugging Low
            }
            // Copies the section id and translates its mnemonic; the rows are filled in below.
            var result = new NorledorFeatureSection();
            result.SectionId = sectionMetadata.Id;
            result.DisplayName = _metadataService.TranslationMetadata.Get(sectionMetadata.Mnemonic, TargetMetadataType.NONE);
            result.Rows = new List<NorledorSectionRow>();

            // Rows keep their metadata order; DisplayOrder is copied and is not used here to sort
            // them.
            foreach (var rowMetadata in sectionMetadata.Rows)
            {
                var sectionRow = new NorledorSectionRow();
                sectionRow.RowType = rowMetadata.RowType;
                sectionRow.ButtonVisible = rowMetadata.ButtonVisible;
                sectionRow.ValueVisible = rowMetadata.ValueVisible;
                sectionRow.Color = rowMetadata.Color;
                sectionRow.DisplayOrder = rowMetadata.DisplayOrder;
                // Reads values for this row's own parameter ids only, so the data service is
                // called once per row.
                var rowParameters = ReadFeatureSectionData(rowMetadata);
                result.Rows.Add(AddSectionRows(sectionRow, rowParameters, rowMetadata));
            }

            MsgLogger.Instance.WriteLine( // Debugging Low
                Conversions.BuildLogMsg( // Debugging Low
                LogLevel.APP_DBG_LOW, "End", className, loggingMethodName, null, new ReturnValue
                {
                    Type = "NorledorFeatureSection",
                    Value = result
                }, null), LogLevel.APP_DBG_LOW);
            return result;
        }



        /// <summary>
        /// Adds a rows to the feature section.
        /// </summary>
        /// <param name="sectionRow"></param>
        private NorledorSectionRow AddSectionRows(NorledorSectionRow sectionRow, IParameterGroup result, NorledorRowMetadata rowMetadata)
        {
            var loggingMethodName = nameof(AddSectionRows);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.APP_DBG_LOW)) // Debugging Low
            { // Debugging Low
                var loggingHelperArgs = new List<Argument>();
                loggingHelperArgs.Add(new Argument { Name = "sectionRow", Value = sectionRow, Type = "NorledorSectionRow" });
                loggingHelperArgs.Add(new Argument { Name = "result", Value = result, Type = "IParameterGroup" });
                loggingHelperArgs.Add(new Argument { Name = "rowMetadata", Value = rowMetadata, Type = "NorledorRowMetadata" });
                MsgLogger.Instance.WriteLine( // Debugging Low
                    Conversions.BuildLogMsg( // Debugging Low
                    LogLevel.APP_DBG_LOW, "Start", className, loggingMethodName, loggingHelperArgs, null, null), LogLevel.APP_DBG_LOW); // Debugging Low
            }

            // With a null or empty group, the row comes back with only its display properties set.
            if (result != null && result.Count > 0)
            {
                // Each parameter in the group is checked against all three ids, so one parameter
                // can fill several slots. For example, if ParameterId and ValueParameterId are
                // both "P1", the single "P1" entry becomes both Parameter and ValueParameter.
                foreach (var parm in result)
                {
                    if (monitorService != null)
                    {
                        // Every parameter read for the row is added to the monitor, whether or not
                        // it matches one of the row's ids.
                        monitorService.AddParameter(parm.ID);
                    }

                    if (parm != null && parm.ID.Equals(rowMetadata.ParameterId))
                    {
                        // If the group holds several entries with the same id, the last match
                        // wins.
                        sectionRow.Parameter = parm;
                    }

                    if (parm != null && parm.ID.Equals(rowMetadata.ButtonParameterId))
                    {
                        sectionRow.ButtonParameter = parm;
                    }

                    if (parm != null && parm.ID.Equals(rowMetadata.ValueParameterId))
                    {
                        sectionRow.ValueParameter = parm;
                    }
                }
            }

            MsgLogger.Instance.WriteLine( // Debugging Low
                Conversions.BuildLogMsg( // Debugging Low
                LogLevel.APP_DBG_LOW, "End", className, loggingMethodName, null, new ReturnValue
                {
                    Type = "NorledorSectionRow",
                    Value = sectionRow
                }, null), LogLevel.APP_DBG_LOW);
            return sectionRow;
        }

        /// <summary>
        /// Collects the row's non-blank parameter ids in the order parameter, value, button, then
        /// reads them in one call.
        /// </summary>
        private IParameterGroup ReadFeatureSectionData(NorledorRowMetadata rowMetadata)
        {
            var paramIds = new List<string>();
            if
            (
                !string.IsNullOrWhiteSpace(rowMetadata.ParameterId)
            )
            {
                // Null, empty or whitespace-only ids are skipped. For example, ParameterId "A",
                // ValueParameterId " " and ButtonParameterId "B" give the list ["A", "B"].
                paramIds.Add(rowMetadata.ParameterId);
            }

            if
            (
                !string.IsNullOrWhiteSpace(rowMetadata.ValueParameterId)
            )
            {
                paramIds.Add(rowMetadata.ValueParameterId);
            }

            if
            (
                !string.IsNullOrWhiteSpace(rowMetadata.ButtonParameterId)
            )
            {
                paramIds.Add(rowMetadata.ButtonParameterId);
            }

            // Passed by ref to the data service, which may fill it, but it is dropped after the
            // call.
            List<string> invalidParmIds = null;
            // A new CancellationToken() is the default token, which can never be cancelled, so
            // this read cannot be cancelled from here.
            return _dataService.Read(paramIds, ref invalidParmIds, BaseServices.Models.ReadWriteFlags.Read, true, new CancellationToken());
        }

        public void StartMonitoring()
        {
            // Guards against a missing monitor; the constructor normally sets it.
            if (MonitoringService != null)
            {
                // Passes 1000 to Start; the monitor only knows about the parameters added while
                // rows were built.
                MonitoringService.Start(1000);
            }
        }

        public void StopMonitoring()
        {
            if (MonitoringService != null)
            {
                // Stops the same monitor that StartMonitoring started.
                MonitoringService.Stop();
            }
        }

        #endregion
    }
}
