/*
 * Builds a display-ready GalrotecFeature tree from feature metadata and registers every parameter
 * it reads with a monitor service, so that the parameter values can be sampled while the feature
 * is shown. The constructor creates that monitor for the feature id, registers it with the
 * application service locator, and keeps the id as the metadata key. ReadInitialState walks the
 * metadata's sections and rows, deserializes each row's JSON payload into a metadata type chosen
 * by the row's RowType string, and passes it to the matching BuildRow overload. Each overload
 * copies display settings, reads its parameters through the inherited data service and adds their
 * IDs to the monitor. Parameters reach the monitor only through this row building, while
 * StartMonitoring and StopMonitoring just forward to the same monitor instance.
 */
using Applications.Core;
using FendeDex.Models;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using Common.Parameters;
using MetadataServices.Metadata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace FendeDex.Services.Feature
{
    /// <summary>
    /// This is a Galrotec Feature Service
    /// </summary>
    public class GalrotecFeatureService : FeatureService, IGalrotecFeatureService
    {
        #region Private Properties
        /// <summary>
        /// Holds the feature tree from the most recent ReadInitialState call; it is null until that
        /// method runs and is replaced, not merged, on every later call.
        /// </summary>
        protected GalrotecFeature _feature;
        #endregion Private Properties
        #region Public Properties
        /// <summary>
        /// Gets the <see cref="IMonitorService"/> for this service
        /// </summary>
        protected IMonitorService InternalMonitorService { get; private set; }
        /// <summary>
        /// Gets the <see cref="IReadOnlyMonitorService"/> for this service
        /// </summary>
        public IReadOnlyMonitorService MonitoringService { get; private set; }
        #endregion Public Properties
        #region Private and/or Internal Members
        /// <summary>
        /// Fixed class label passed as the class field of every log message; the constructor sets
        /// it before its first log call.
        /// </summary>
        private string _className;
        #endregion Private and/or Internal Members
        #region Construction and Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GalrotecFeatureService"/> class.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="dataService"></param>
        /// <param name="metadataService"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GalrotecFeatureService(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService)
                        : base(dataService, metadataService)
        {
            // Assigned first because the entry log just below reads _className.
            _className = "GalrotecFeatureService [2826]";
            string methodName = "GalrotecFeatureService [2826]";
            // The argument list is built only when DEBUG logging is enabled, so the allocations
            // and boxing are skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "featureId", Value = featureId, Type = "string" }); logArguments.Add(new Argument { Name = "dataService", Value = dataService, Type = "dataService" }); logArguments.Add(new Argument { Name = "metadataService", Value = metadataService, Type = "metadataService" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }

            // The base constructor has already run at this point, so the inherited _dataService
            // field is used together with featureId to build the monitor.
            InternalMonitorService = new MonitorService(featureId, _dataService);
            // Registered under the monitor's own Id, so other components can fetch this feature's
            // monitor from the service locator by that key.
            ApplicationContext.ServiceLocator.Register<IMonitorService>(InternalMonitorService.Id, InternalMonitorService);

            // Both properties refer to one object: InternalMonitorService is used here to add
            // parameters, and MonitoringService exposes the same monitor to callers through the
            // read-only interface.
            MonitoringService = InternalMonitorService;
            // _featureType is the key ReadInitialState later passes to GetFeatureMetadata, so it
            // must hold the feature id given to the constructor.
            _featureType = featureId;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, null, null, null), LogLevel.DEBUG);
        }

        #endregion Construction and Destructor
        #region Public and/or Overriden Methods
        /// <summary>
        /// Reads the initial state and gui representation of the feature
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GalrotecFeature ReadInitialState()
        {
            string methodName = "ReadInitialState() : GalrotecFeature [2870]"; MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, null, null, null), LogLevel.DEBUG);
            // Looks up the typed metadata for the id stored by the constructor; everything built
            // below comes from this object.
            var GalrotecFeatureMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<GalrotecFeatureMetadata>(_featureType);
            // A new feature object replaces any earlier _feature; its display name is the
            // translation of the metadata mnemonic for the default target.
            _feature = new GalrotecFeature
            {
                ID = GalrotecFeatureMetadata.Id,
                DisplayName = _metadataService.TranslationMetadata.Get(GalrotecFeatureMetadata.Mnemonic, TargetMetadataType.DEFAULT),
                Sections = new List<GalrotecFeatureSection>()
            };
            // Sections and their rows are added in metadata order, so the output keeps the same
            // order as the metadata lists.
            foreach (var Section in GalrotecFeatureMetadata.Sections)
            {
                GalrotecFeatureSection featureSection = new GalrotecFeatureSection();
                featureSection.ID = Section.Id;
                featureSection.DisplayName = _metadataService.TranslationMetadata.Get(Section.Mnemonic, TargetMetadataType.DEFAULT);
                featureSection.Rows = new List<GalrotecFeatureSectionRow>();
                foreach (var Row in Section.Rows)
                {
                    // string.Equals is ordinal and case-sensitive, so a value such as "table" does
                    // not match and falls through to the standard-row branch; a null RowType
                    // throws a NullReferenceException here.
                    if (Row.RowType.Equals("Table"))
                    {
                        // Row.Row is a JSON string, and its shape must match the type picked from
                        // RowType or the deserialized fields come out with default values.
                        TableRowMetadata TableRowMetadata = JsonConvert.DeserializeObject<TableRowMetadata>(Row.Row);
                        featureSection.Rows.Add(BuildRow(TableRowMetadata));
                    }
                    else if (Row.RowType.Equals("Graph"))
                    {
                        // Graph rows also build their series and axes, each of which may read and
                        // register its own parameter.
                        GalrotecGraphRowMetadata GalrotecGraphRowMetadata = JsonConvert.DeserializeObject<GalrotecGraphRowMetadata>(Row.Row);
                        featureSection.Rows.Add(BuildRow(GalrotecGraphRowMetadata));
                    }
                    else if (Row.RowType.Equals("CustomUpDown"))
                    {
                        // Up/down rows may contain nested optional controls, which are built
                        // recursively.
                        CustomUpDownRowMetadata CustomUpDownRowMetadata = JsonConvert.DeserializeObject<CustomUpDownRowMetadata>(Row.Row);
                        featureSection.Rows.Add(BuildRow(CustomUpDownRowMetadata));
                    }
                    else
                    {
                        // Any RowType that matched none of the three names above, including an
                        // empty string or "Table " with a trailing space, is treated as a standard
                        // row.
                        GalrotecStdRowMetadata GalrotecStdRowMetadata = JsonConvert.DeserializeObject<GalrotecStdRowMetadata>(Row.Row);
                        featureSection.Rows.Add(BuildRow(GalrotecStdRowMetadata));
                    }
                }

                // A section is added only after all its rows have been built, so a throw inside a
                // row leaves _feature without that section.
                _feature.Sections.Add(featureSection);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, null, new ReturnValue { Value = _feature, Type = "GalrotecFeature [2978]" }, null), LogLevel.DEBUG);
            // Returns the same instance that is stored in _feature, not a copy.
            return _feature;
        }
        /// <summary>
        /// Starts monitoring
        /// </summary>
        /// <param name="samplingRate"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartMonitoring(int samplingRate)
        {
            // samplingRate is passed on unchanged; its unit and allowed range are whatever the
            // monitor's Start accepts.
            string methodName = "StartMonitoring(int) [3008]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "samplingRate", Value = samplingRate, Type = "int" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // The property has a private setter and is set only in the constructor, so this check
            // guards the call against a null monitor.
            if (MonitoringService != null)
            {
                MonitoringService.Start(samplingRate);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, null, null), LogLevel.DEBUG);
        }
        /// <summary>
        /// Stop monitoring
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopMonitoring()
        {
            string methodName = "StopMonitoring() [3042]"; MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, null, null, null), LogLevel.DEBUG);
            // Stopping forwards to the same monitor that StartMonitoring started.
            if (MonitoringService != null)
            {
                MonitoringService.Stop();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, null, null), LogLevel.DEBUG);
        }
        /// <summary>
        /// Builds Gui row data from row metadata
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private CustomUpDownRow BuildRow(CustomUpDownRowMetadata metadata)
        {
            string methodName = "BuildRow(CustomUpDownRowMetadata) : CustomUpDownRow [3074]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "metadata", Value = metadata, Type = "metadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // Display flags, limits and order are copied one-to-one from the metadata without
            // range checks, so a MinValue above MaxValue passes through.
            CustomUpDownRow Row = new CustomUpDownRow();
            Row.Divider = metadata.Divider;
            Row.HeaderRowVisible = metadata.HeaderRowVisible;
            Row.MaxValue = metadata.MaxValue;
            Row.MinValue = metadata.MinValue;
            Row.NameVisible = metadata.NameVisible;
            Row.RowType = metadata.RowType;
            Row.UnitVisible = metadata.UnitVisible;
            Row.DisplayOrder = metadata.DisplayOrder;

            // A blank or missing ParameterID leaves Row.Parameter unset, and nothing is read or
            // registered for it.
            if (!string.IsNullOrWhiteSpace(metadata.ParameterID))
            {
                var parameterIds = new List<string> { metadata.ParameterID };
                List<string> failedParameterList = null;
                // Uses the list-based Read with a single ID; failedParameterList is passed by ref
                // and not examined afterwards, so a failed read simply leaves the parameter unset.
                var parameterGroup = _dataService.Read(parameterIds, ref failedParameterList, ReadWriteFlags.None, true, CancellationToken.None);
                if (parameterGroup != null && parameterGroup.Count > 0)
                {
                    // Only the first element of the returned group is used.
                    Row.Parameter = parameterGroup[0];
                    if (InternalMonitorService != null && Row.Parameter != null)
                    {
                        // Registering the ID lets the monitor sample this parameter once
                        // monitoring starts.
                        InternalMonitorService.AddParameter(Row.Parameter.ID);
                    }
                }
            }

            // When OptionalControls is null, Row.OptionalControls stays unset rather than becoming
            // an empty list.
            if (metadata.OptionalControls != null)
            {
                Row.OptionalControls = new List<CustomUpDownRow>();
                foreach (var optionalControl in metadata.OptionalControls)
                {
                    // Each nested control goes through this same overload, so its parameter is
                    // read and registered too, to whatever depth the metadata nests.
                    Row.OptionalControls.Add(BuildRow(optionalControl));
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = Row, Type = "CustomUpDownRow [3390]" }, null), LogLevel.DEBUG);
            return Row;
        }

        /// <summary>
        /// Builds Gui row data from row metadata
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private GalrotecGraphRow BuildRow(GalrotecGraphRowMetadata metadata)
        {
            string methodName = "BuildRow(CustomUpDownRowMetadata) : CustomUpDownRow [3074]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "metadata", Value = metadata, Type = "GalrotecGraphRowMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // Color, legend flag, type and order are copied directly; only the title goes through
            // translation.
            GalrotecGraphRow Row = new GalrotecGraphRow();
            Row.Color = metadata.Color;
            Row.LegendsVisible = metadata.LegendsVisible;
            Row.RowType = metadata.RowType;
            Row.DisplayOrder = metadata.DisplayOrder;
            Row.Title = _metadataService.TranslationMetadata.Get(metadata.Title, TargetMetadataType.DEFAULT);
            // Both lists start empty so the series and axes loops below can append to them.
            Row.GraphAxis = new List<GraphAxis>();
            Row.GraphSeries = new List<GraphSeries>();
            // Same single-parameter read and register pattern as in the up/down row: only the
            // first result is used and a failed read leaves Parameter unset.
            if (!string.IsNullOrWhiteSpace(metadata.ParameterID))
            {
                var parameterIds = new List<string> { metadata.ParameterID };
                List<string> failedParameterList = null;
                var parameterGroup = _dataService.Read(parameterIds, ref failedParameterList, ReadWriteFlags.None, true, CancellationToken.None);
                if (parameterGroup != null && parameterGroup.Count > 0)
                {
                    Row.Parameter = parameterGroup[0];
                    if (InternalMonitorService != null && Row.Parameter != null)
                    {
                        InternalMonitorService.AddParameter(Row.Parameter.ID);
                    }
                }
            }
            // metadata.Series and metadata.Axes must not be null, because foreach over a null
            // collection throws; series are built before axes.
            foreach (GraphSeriesMetadata graphseries in metadata.Series)
            {
                Row.GraphSeries.Add(BuildGraphSeries(graphseries));
            }
            foreach (GraphAxisMetadata axis in metadata.Axes)
            {
                Row.GraphAxis.Add(BuildGraphAxis(axis));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = Row, Type = "GalrotecGraphRow [3706]" }, null), LogLevel.DEBUG);
            return Row;
        }

        /// <summary>
        /// Builds Gui row data from row metadata
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private GalrotecTableDataRow BuildRow(TableRowMetadata metadata)
        {
            string methodName = "BuildRow(CustomUpDownRowMetadata) : CustomUpDownRow [3074]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "metadata", Value = metadata, Type = "TableRowMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // Table rows carry no Parameter of their own; all their values live in the nested
            // TableRowData dictionaries.
            GalrotecTableDataRow Row = new GalrotecTableDataRow();
            Row.RowType = metadata.RowType;
            Row.DisplayOrder = metadata.DisplayOrder;
            // The outer key is the column key from the metadata, and the inner dictionary maps
            // each cell key to the parameter read for it.
            Row.TableRowData = new Dictionary<string, Dictionary<string, IParameter>>();
            // For example, a column "0" holding {"value":"P1","unit":"P2"} becomes
            // TableRowData["0"]["value"] = parameter P1 and TableRowData["0"]["unit"] = parameter
            // P2.
            foreach (KeyValuePair<string, Dictionary<string, string>> column in metadata.TableRowData)
            {
                string columnIndex = column.Key;
                Dictionary<string, IParameter> columnDatasDictionary = new Dictionary<string, IParameter>();
                foreach (KeyValuePair<string, string> columnData in column.Value)
                {
                    // Each cell ID is read separately; ReadParameter returns an empty dictionary
                    // when nothing is read, so that cell key is simply absent from the column.
                    foreach (KeyValuePair<string, IParameter> readParameter in ReadParameter(columnData.Key, columnData.Value))
                    {
                        columnDatasDictionary[readParameter.Key] = readParameter.Value;
                    }
                }
                // The indexer assignment overwrites instead of throwing, so a column key seen
                // again would replace the earlier entry.
                Row.TableRowData[columnIndex] = columnDatasDictionary;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = Row, Type = "GalrotecTableDataRow [3930]" }, null), LogLevel.DEBUG);
            return Row;
        }

        /// <summary>
        /// Reads one parameter ID and returns a dictionary in which everything that was read is
        /// stored under the caller's key, registering each result with the monitor as a side
        /// effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, IParameter> ReadParameter(string key, string parameterId)
        {
            string methodName = "ReadParameter(string, string) : Dictionary<string, IParameter> [3934]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "key", Value = key, Type = "string" }); logArguments.Add(new Argument { Name = "parameterId", Value = parameterId, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            Dictionary<string, IParameter> Parameters = new Dictionary<string, IParameter>();
            var parameterIds = new List<string> { parameterId };
            List<string> failedParameterList = null;
            // ReadWriteFlags.None and the list-based Read match the reads in the BuildRow
            // overloads; failedParameterList is not examined.
            var parameterGroup = _dataService.Read(parameterIds, ref failedParameterList, ReadWriteFlags.None, true, CancellationToken.None);
            // A null or empty group yields an empty dictionary and nothing is registered.
            if (parameterGroup != null && parameterGroup.Count > 0)
            {
                foreach (IParameter param in parameterGroup)
                {
                    // Every element is written under the same key, so if Read returned two
                    // parameters the dictionary keeps only the last, while both IDs are still
                    // added to the monitor.
                    Parameters[key] = param;
                    AddParameterToInternalMonitor(param);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, null, new ReturnValue { Value = Parameters, Type = "Dictionary<string, IParameter> [4008]" }, null), LogLevel.DEBUG);
            return Parameters;
        }

        /// <summary>
        /// Shared helper for adding one parameter to the monitor; it accepts null and then does
        /// nothing, which lets callers pass the raw result of a read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddParameterToInternalMonitor(IParameter parameter)
        {
            string methodName = "AddParameterToInternalMonitor(IParameter) : void [4072]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "parameter", Value = parameter, Type = "IParameter" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // Both checks are needed: a null parameter would throw on .ID, and the monitor
            // reference is checked before use.
            if (InternalMonitorService != null && parameter != null)
            {
                InternalMonitorService.AddParameter(parameter.ID);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, null, null), LogLevel.DEBUG);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private GalrotecStdRow BuildRow(GalrotecStdRowMetadata metadata)
        {
            string methodName = "BuildRow(CustomUpDownRowMetadata) : CustomUpDownRow [3074]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "metadata", Value = metadata, Type = "GalrotecStdRowMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // Flags, header, color and order are copied as-is; unlike the other row types, none of
            // these values is translated.
            GalrotecStdRow Row = new GalrotecStdRow();
            Row.Color = metadata.Color;
            Row.Header = metadata.Header;
            Row.ButtonVisible = metadata.ButtonVisible;
            Row.RowType = metadata.RowType;
            Row.StatusVisible = metadata.StatusVisible;
            Row.ValueVisible = metadata.ValueVisible;
            Row.DisplayOrder = metadata.DisplayOrder;
            if (!string.IsNullOrWhiteSpace(metadata.ParameterID))
            {
                // Standard rows use the single-ID Read overload with ReadWriteFlags.Read, and its
                // result goes straight to the helper, which ignores a null result.
                Row.Parameter = _dataService.Read(metadata.ParameterID, ReadWriteFlags.Read, true);
                AddParameterToInternalMonitor(Row.Parameter);
            }
            // The value, button and status parameters are each optional and independent, so a row
            // can have any combination of the four slots filled.
            if (!string.IsNullOrWhiteSpace(metadata.ValueParamID))
            {
                Row.ValueParameter = _dataService.Read(metadata.ValueParamID, ReadWriteFlags.Read, true);
                AddParameterToInternalMonitor(Row.ValueParameter);
            }
            if (!string.IsNullOrWhiteSpace(metadata.ButtonParamID))
            {
                Row.ButtonParameter = _dataService.Read(metadata.ButtonParamID, ReadWriteFlags.Read, true);
                AddParameterToInternalMonitor(Row.ButtonParameter);
            }
            if (!string.IsNullOrWhiteSpace(metadata.StatusParamID))
            {
                Row.StatusParameter = _dataService.Read(metadata.StatusParamID, ReadWriteFlags.Read, true);
                AddParameterToInternalMonitor(Row.StatusParameter);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = Row, Type = "GalrotecStdRow [3734]" }, null), LogLevel.DEBUG);
            return Row;
        }

        /// <summary>
        /// Builds Gui row data from row metadata
        /// </summary>
        /// <param name="seriesMetadata"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private GraphSeries BuildGraphSeries(GraphSeriesMetadata seriesMetadata)
        {
            string methodName = "BuildGraphSeries(GraphSeriesMetadata) : GraphSeries [3788]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "seriesMetadata", Value = seriesMetadata, Type = "GraphSeriesMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // XAxisID and YAxisID are copied without checking them against the Id values that
            // BuildGraphAxis sets on the axes of the same graph row.
            GraphSeries graphSeries = new GraphSeries();
            graphSeries.Color = seriesMetadata.Color;
            graphSeries.RowType = seriesMetadata.RowType;
            // The title is translated from the metadata key, the same way as the graph row title.
            graphSeries.Title = _metadataService.TranslationMetadata.Get(seriesMetadata.Title, TargetMetadataType.DEFAULT);
            graphSeries.XAxisID = seriesMetadata.XAxisID;
            graphSeries.YAxisID = seriesMetadata.YAxisID;
            // Same read pattern as the row builders: a blank ID skips the read, and only the first
            // result is kept and registered.
            if (!string.IsNullOrWhiteSpace(seriesMetadata.ParameterID))
            {
                var parameterIds = new List<string> { seriesMetadata.ParameterID };
                List<string> failedParameterList = null;
                var parameterGroup = _dataService.Read(parameterIds, ref failedParameterList, ReadWriteFlags.None, true, CancellationToken.None);
                if (parameterGroup != null && parameterGroup.Count > 0)
                {
                    graphSeries.Parameter = parameterGroup[0];
                    if (InternalMonitorService != null && graphSeries.Parameter != null)
                    {
                        InternalMonitorService.AddParameter(graphSeries.Parameter.ID);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = graphSeries, Type = "GraphSeries [3890]" }, null), LogLevel.DEBUG);
            return graphSeries;

        }

        /// <summary>
        /// Builds Gui row data from row metadata
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private GraphAxis BuildGraphAxis(GraphAxisMetadata metadata)
        {
            string methodName = "BuildGraphSeries(GraphSeriesMetadata) : GraphSeries [3788]"; if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> logArguments = new List<Argument>();
                logArguments.Add(new Argument { Name = "metadata", Value = metadata, Type = "GraphAxisMetadata" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.ENTRY, _className, methodName, logArguments, null, null), LogLevel.DEBUG);
            }
            // The axis Id copied here is the value that series refer to through XAxisID and
            // YAxisID.
            GraphAxis graphAxis = new GraphAxis();
            graphAxis.Color = metadata.Color;
            graphAxis.Id = metadata.Id;
            // Max, MaximumRange, Min and MinIntervalLength pass through unvalidated, so any range
            // checks are left to whatever consumes the axis.
            graphAxis.Max = metadata.Max;
            graphAxis.MaximumRange = metadata.MaximumRange;
            graphAxis.Min = metadata.Min;
            graphAxis.MinIntervalLength = metadata.MinIntervalLength;
            graphAxis.RowType = metadata.RowType;
            graphAxis.Title = _metadataService.TranslationMetadata.Get(metadata.Title, TargetMetadataType.DEFAULT);
            // The axis gets at most one parameter, read and registered exactly as for a series.
            if (!string.IsNullOrWhiteSpace(metadata.ParameterID))
            {
                var parameterIds = new List<string> { metadata.ParameterID };
                List<string> failedParameterList = null;
                var parameterGroup = _dataService.Read(parameterIds, ref failedParameterList, ReadWriteFlags.None, true, CancellationToken.None);
                if (parameterGroup != null && parameterGroup.Count > 0)
                {
                    graphAxis.Parameter = parameterGroup[0];
                    if (InternalMonitorService != null && graphAxis.Parameter != null)
                    {
                        InternalMonitorService.AddParameter(graphAxis.Parameter.ID);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, UsageEnum.EXIT, _className, methodName, null, new ReturnValue { Value = graphAxis, Type = "GraphAxis [3890]" }, null), LogLevel.DEBUG);
            return graphAxis;

        }
        #endregion Public and/or Overriden Methods
    }
}
