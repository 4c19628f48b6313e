/*
 * Builds a feature description from product metadata and links every parameter it shows to a
 * monitor that belongs to this feature. The constructor creates a BP74EMonitorService for the
 * feature id and registers it in the service locator under the monitor's Id. ReadInitialState
 * looks up the feature's metadata and translates each mnemonic into a display name. It
 * deserializes each row's JSON according to its RowType into a simple row or a grid row. Both row
 * builders read parameters through the data service as IBP74EDataService and add each one that
 * reads successfully to the monitor. StartFeature and StopFeature hand on to that same monitor.
 */
using System.Linq;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BraviMex.Models;
using Newtonsoft.Json;
using MetadataServices.Metadata;
using Common;

namespace BraviMex.Services.Feature
{
    internal class BP74EFeatureService : FeatureService, IBP74EFeatureService
    {
        ///<summary>
        /// Feature definition.
        ///</summary>
        protected BP74EFeature _feature;
        /// <summary>
        /// Created in the constructor with the feature id and the shared data service, so the
        /// monitor and the rows read from the same data service.
        /// </summary>
        protected readonly IBP74EMonitorService _monitorService;

        /// <summary>
        /// The Monitor that has been allocated to this feature instance.
        /// </summary>
        public IReadOnlyMonitorService MonitorService => _monitorService;

        /// <summary>
        /// Constructor. Each feature has a unique id that identifies its location in the product metadata.
        /// </summary>
        public BP74EFeatureService(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(dataService, metadataService)
        {
            _featureType = featureId;
            _monitorService = new BP74EMonitorService(featureId, _dataService);

            // Registering under the monitor's Id lets other code find this feature's monitor
            // through the service locator.
            ApplicationContext.ServiceLocator.Register<IMonitorService>(_monitorService.Id, _monitorService);
        }

        public bool StartFeature()
        {
            return _monitorService.Start(1000);
        }

        public bool StopFeature()
        {
            return _monitorService.Stop();
        }

        /// <summary>
        /// Reads the product metadata to create this feature.
        ///
        /// The deserialized metadata needs to be converted into classes that implement the
        /// exposed interfaces, and these are displayed by the UI.
        /// 
        /// These classes may expose additional properties and be associated with C# classes for
        /// more complex functionality.
        /// </summary>
        public virtual BP74EFeature ReadInitialState()
        {
            var metadata = _metadataService.SystemMetadata.GetFeatureMetadata<BP74EFeatureProperties>(_featureType);

            // Returns without building anything: null on a first call, or the feature built by an
            // earlier call.
            if (metadata == null) { return _feature; }

            // Each successful call replaces the previously built feature with a new one.
            _feature = new BP74EFeature { Id = metadata.Id, Name = _metadataService.TranslationMetadata.Get(metadata.Mnemonic) };

            // Without sections, the feature has only its Id and Name set.
            if (metadata.Sections == null) { return _feature; }

            foreach (var section in metadata.Sections)
            {
                var s = new BP74EFeatureSection { Id = section.Id, Name = _metadataService.TranslationMetadata.Get(section.Mnemonic), DisplayOrder = section.DisplayOrder };

                foreach (var item in section.Rows)
                {
                    // Description of a UI View item
                    switch (item.RowType)
                    {
                        // The RowType string must match exactly; it decides which properties type
                        // the row's JSON is deserialized into.
                        case "IBP74EFeatureRow":
                            var rowData = JsonConvert.DeserializeObject<BP74EFeatureRowProperties>(item.Row);
                            s.Rows.Add(CreateSimpleRow(rowData));
                            break;

                        case "BP74EFeatureGridRow":
                            var gridRowData = JsonConvert.DeserializeObject<BP74EFeatureGridRowProperties>(item.Row);
                            s.Rows.Add(CreateGridRow(gridRowData));
                            break;

                        // Rows with any other RowType are skipped and add nothing to the section.
                        default:
                            break;
                    }
                }

                // Sections are added in metadata order; their DisplayOrder is copied but not
                // sorted here.
                _feature.Sections.Add(s);
            }

            return _feature;
        }

        protected BP74EArrayButtonItem BuildButtonItem(string id, int displayOrder, IRelayCommand<object> command)
        {
            // The translation key is built as featureType + ".button." + id. For example, feature
            // "F" and id "save" give the key "F.button.save".
            return new BP74EArrayButtonItem() { Id = id, DisplayOrder = displayOrder, Name = _metadataService.TranslationMetadata.Get(_featureType + ".button." + id), PerformActionCommand = command };
        }

        /// <summary>
        /// Create a Grid Row from Serializable Properties
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        private BP74EFeatureRow CreateGridRow(BP74EFeatureGridRowProperties grid)
        {
            var gridRow = new BP74EFeatureGridRow(grid.ReadOnly, grid.Enabled, grid.DisplayOrder);

            // Sorts the metadata list in place, so index c below is the sorted position. For
            // example, columns with DisplayOrder 2, 0, 1 end up with the DisplayOrder-0 column at
            // c = 0, whose header id is "repeater-value-0-header".
            grid.Columns.Sort((e, o) => e.DisplayOrder.CompareTo(o.DisplayOrder));

            for (int c = 0; c < grid.Columns.Count; c++)
            {
                var column = grid.Columns[c];
                var gridColumn = new BP74EGridColumn<string>(column.Id, $"repeater-value-{c}-header") { Name = _metadataService.TranslationMetadata.Get(column.Mnemonic), DisplayOrder = column.DisplayOrder, NodeId = column.NodeId };
                gridRow.Columns.Add(gridColumn);
            }

            foreach (var row in grid.Rows)
            {
                var gridRowItem = new BP74EGridRow() { Id = row.Id, Name = _metadataService.TranslationMetadata.Get(row.Mnemonic), DisplayOrder = row.DisplayOrder };
                // Cast again for each grid row so that reads go through the device-specific
                // interface.
                var d = _dataService as IBP74EDataService;

                row.Items.Sort((e, o) => e.DisplayOrder.CompareTo(o.DisplayOrder));
                foreach (var item in row.Items)
                {
                    // Items that have no parameter id add no cell to the row.
                    if (string.IsNullOrWhiteSpace(item.ParameterId)) { continue; }
                    // The item's DisplayOrder is used as an index into the sorted columns, so item
                    // orders must be 0-based column positions. An item with DisplayOrder 1 takes
                    // its node from the second column, and an order at or beyond the column count
                    // throws.
                    byte node = gridRow.Columns[item.DisplayOrder].NodeId;
                    var parameter = d.Read(item.ParameterId, node, ReadWriteFlags.UI);
                    // A parameter that fails to read is skipped, so a row can hold fewer items
                    // than there are columns.
                    if (parameter == null) { continue; }

                    gridRowItem.Items.Add(parameter);
                    // The monitor tracks each cell under its column's node.
                    _monitorService.AddParameter(parameter, node);
                }

                gridRow.Rows.Add(gridRowItem);
            }

            return gridRow;
        }

        /// <summary>
        /// Create a Row from Serializable Properties
        /// </summary>
        /// <param name="simpleRow"></param>
        /// <returns></returns>
        private BP74EFeatureRow CreateSimpleRow(BP74EFeatureRowProperties simpleRow)
        {
            // Simple rows are always built as NameValue rows.
            var row = new BP74ENameValueRow
            {
                DisplayOrder = simpleRow.DisplayOrder,
                Enabled = simpleRow.Enabled,
                ReadOnly = simpleRow.ReadOnly,
                Type = BP74EFeatureRowType.NameValue
            };
            var d = _dataService as IBP74EDataService;
            // If the data service is not an IBP74EDataService, or the read returns null, the row
            // is returned without a Parameter and nothing is monitored.
            if (d != null)
            {
                var parameter = d.Read(simpleRow.ParameterId, simpleRow.NodeId, ReadWriteFlags.UI);
                if (parameter != null)
                {
                    row.Parameter = parameter;
                    _monitorService.AddParameter(parameter, simpleRow.NodeId);
                }
            }

            return row;
        }
    }
}
