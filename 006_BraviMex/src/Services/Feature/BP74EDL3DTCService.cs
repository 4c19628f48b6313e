/*
 * Builds and refreshes a diagnostic trouble code screen for a single J1939 node. ReadInitialState
 * creates the feature from metadata and adds four sections in order: a button bar, an active DTC
 * grid, an inactive DTC grid and a freeze-frame grid. It then fills the grids once and registers
 * OnMonitorHandler with the monitor service. Each later monitor callback runs RefreshFeatureData
 * again. That method finds each grid section by its Id, clears the rows under its first row and
 * rebuilds them from data service reads for the same node.
 */
namespace BraviMex.Services.Feature
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Applications.Core;
    using Applications.Core.DataModel;
    using BaseServices.Services;
    using BraviMex.Models;
    using MetadataServices.Metadata;
    
    /// <summary>
    /// This class implements functionality for DTC List of BP74EDL3DTCService.
    /// </summary>
    internal class BP74EDL3DTCService : BP74EFeatureService
    {
        /// <summary>
        /// Every grid column and every DTC or freeze-frame read in this class uses this one node
        /// id, so displayed columns and fetched data always refer to the same node.
        /// </summary>
        private const byte J1939NodeId = 243;

        private readonly IRelayCommand<object> _addFreezeFrameCommand;

        /// <summary>
        /// Command given to the freeze-frame button item that AddButtonSection builds.
        /// </summary>
        private IRelayCommand<object> AddFreezeFrameCommand
        {
            get { return _addFreezeFrameCommand; }
        }
        
        // Initializes a new instance of the BP74EDL3DTCService
        public BP74EDL3DTCService(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) :
            base(featureId, dataService, metadataService)
        {
        }
        
        /// <summary>
        /// Reads BP74EDL3DTCService initial state.
        /// </summary>
        /// <returns>Returns BP74EDL3DTCService read initial configuration.</returns>
        public override BP74EFeature ReadInitialState()
        {
            // Metadata is looked up by the feature type held in the base class. Without it the
            // method builds nothing.
            BP74EDTCFeatureProperties metadata = _metadataService.SystemMetadata.GetFeatureMetadata<BP74EDTCFeatureProperties>(_featureType);
            if (metadata == null)
            {
                // No metadata means no sections are built, no refresh runs and no monitor callback
                // is registered. The caller gets whatever _feature already held.
                return _feature;
            }
            _feature = new BP74EFeature()
            {
                Id = metadata.Id,
                Name =_metadataService.TranslationMetadata.Get(metadata.Mnemonic, TargetMetadataType.FrameworkResource),
            };
            
            // Sections must exist before the refresh. Each refresh method locates its section by
            // Id and does nothing when FirstOrDefault finds none, so swapping these two calls
            // would leave the grids empty.
            BuildSectionList();
            RefreshFeatureData();
            
            // Setup refresh grid values
            _monitorService.SetMonitorCallback(OnMonitorHandler);
            
            // The monitor callback is registered only after the first refresh. From then on every
            // callback repopulates the same sections built above.
            return _feature;
        }
        
        /// <summary>
        /// Builds list of the BP74EDL3DTCService sections.
        /// </summary>
        private void BuildSectionList()
        {
            // Post-increment hands out display orders in call order: buttons get 0, active DTCs 1
            // and inactive DTCs 2. The freeze-frame section receives the final value 3 without a
            // further increment.
            int sectionCount = 0;
            AddButtonSection(sectionCount++);
            AddGridSection(SectionIdConstants.SectionActiveDTC,sectionCount++);
            AddGridSection(SectionIdConstants.SectionInactiveDTC, sectionCount++);
            AddGridSectionFreezeFrame(sectionCount);
        }

        /// <summary>
        /// Adds a section containing a grid. The section is used for active and inactive DTC lists
        /// </summary>
        /// <param name="sectionId">Unique identifier for the section.</param>
        /// <param name="displayOrder">Display order of the section.</param>
        private void AddGridSection(string sectionId, int displayOrder)
        {
            // BuildSection translates the section name from the key featureType.sectionId.
            BP74EFeatureSection section = BuildSection(sectionId, displayOrder);
            
            // The refresh methods later read Rows[0] of this section and cast it to
            // BP74EFeatureGridRow, so this grid row must stay the first row added.
            BP74EFeatureGridRow gridRow = new BP74EFeatureGridRow(true, true, 0);
            // The five columns below get display orders 0 through 4. The last call skips the
            // increment because no column follows it.
            int columnDisplayOrder = 0;
            
            // The fourth argument is passed into BuildColumn's signalName parameter, which goes to
            // the column constructor together with the column id.
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.DTC, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Mnemonic, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_MNEMONIC_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Category, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_CATEGORY_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Spn, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_SPN_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Fmi, columnDisplayOrder, J1939NodeId, UidLiterals.UID_BP74E_DTC_FMI_COLUMN_TITLE));

            // The grid row starts with no data rows; RefreshActiveDTCValue or
            // RefreshInActiveDTCValue fills them later.
            section.Rows.Add(gridRow);
            _feature.Sections.Add(section);
        }
        
        /// <summary>
        /// Adds a section containing a grid. The section is used for DTC Freeze Frame list
        /// </summary>
        /// <param name="displayOrder">Display order of the section.</param>
        private void AddGridSectionFreezeFrame(int displayOrder)
        {
            // The freeze-frame grid has the same shape as the DTC grids: one grid row that holds
            // column definitions and later receives data rows from RefreshEventFreezeFrame.
            BP74EFeatureSection section = BuildSection(SectionIdConstants.SectionFreezeFrame, displayOrder);
            BP74EFeatureGridRow gridRow = new BP74EFeatureGridRow(true, true, 0);
            
            // The 24 columns below take display orders 0 through 23, in the order they are added.
            int columnDisplayOrder = 0;
            
            // The first two columns use the same column ids as the DTC grids, DTC and Mnemonic,
            // but each grid passes a different title constant.
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.DTC, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_FF_DTC_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Mnemonic, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_FF_MNEMONIC_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.ErrorFlag, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_RAW_ERROR_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Category, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_FF_CATEGORY_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.CategoryVersion, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_SOURCE_ID_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Diagnostic_Trouble_Code, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_DTC_VALUE_COLUMN_TITLE));

            // The remaining columns are snapshot values. Each column id is joined with the feature
            // type to form its translation key.
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Engine_Speed, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ENGINE_SPEED_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Coolant_Temp, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ENGINE_COOLANT_TEMPERATURE_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Control_Mode, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_GOVERNOR_CONTROL_MODE_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Engine_Torque_Percent, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ACTUAL_PERCENT_TORQUE_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Engine_Speed_Governor, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_GOVERNOR__ENGINE_SPEED_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.In_Managed_Derate, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ALTERNATE_OUTPUT_1_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Governor_Selected_Torque_Percent, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ALTERNATE_OUTPUT_2_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Engine_Rating_Governor, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_GOVERNOR_ENGINE_OUTPUT_POWER_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Outside_Air_Temperature, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_AMBIENT_AIR_TEMP_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Battery_Voltage, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_BATTERT_VOLTAGE_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.W_1_SD, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_ACTUAL_ENGINE_TIMING_ADVANCE_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.WT_Delta, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_NERNST_PUMPING_CELL_SHIFT_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Seg_Q_Sphi, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_EGR_DESIRED_POSITION_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Seg1_Lambda_Estimated, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_LAMBDA_SEG1_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Air_Delta_Cylinder_01, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_AIR_DELTA_CYLINDER_01_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Air_Delta_Cylinder_02, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_AIR_DELTA_CYLINDER_02_COLUMN_TITLE));
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Air_Delta_Cylinder_03, columnDisplayOrder++, J1939NodeId, UidLiterals.UID_BP74E_DTC_AIR_DELTA_CYLINDER_03_COLUMN_TITLE));
            // The last column passes columnDisplayOrder without incrementing it, so it gets 23.
            gridRow.Columns.Add(BuildColumn(ConfigSignalConstants.Air_Delta_Cylinder_04, columnDisplayOrder, J1939NodeId, UidLiterals.UID_BP74E_DTC_AIR_DELTA_CYLINDER_04_COLUMN_TITLE));
            
            section.Rows.Add(gridRow);
            _feature.Sections.Add(section);
        }
        
        /// <summary>
        /// Adds a section containing button.
        /// </summary>
        /// <param name="displayOrder">Display order of the section.</param>
        private void AddButtonSection(int displayOrder)
        {
            // The section name is translated here and then overwritten just below.
            BP74EFeatureSection section = BuildSection(SectionIdConstants.SectionButtons, displayOrder);
            // Clearing the name leaves the button bar with no title, unlike the grid sections.
            section.Name = String.Empty;
            // ReadOnly false and Enabled true keep the checkboxes and the button interactive. The
            // items are laid out horizontally and aligned to the right.
            BP74EFeatureArrayRow buttonRow = new BP74EFeatureArrayRow()
                                                 {Alignment = RowAlignment.Right, Orientation = ArrayRowOrientation.Horizontal, ReadOnly = false, DisplayOrder = 0, Enabled = true};
            
            // The items get display orders 0, 1 and 2: two checkboxes followed by the add
            // freeze-frame button.
            int columnDisplayOrder = 0;
            
            // Both checkboxes start unchecked. Their ids also serve as translation keys through
            // BuildArrayCheckBoxItem.
            buttonRow.Items.Add(BuildArrayCheckBoxItem(ConfigSignalConstants.SourceAddress250, columnDisplayOrder++, false));
            buttonRow.Items.Add(BuildArrayCheckBoxItem(ConfigSignalConstants.FFSourceAddress250, columnDisplayOrder++, false));
            // The button gets the command exposed by AddFreezeFrameCommand.
            buttonRow.Items.Add(BuildButtonItem(ConfigSignalConstants.ButtonAddFreezeFrame, columnDisplayOrder, AddFreezeFrameCommand));
            section.Rows.Add(buttonRow);
            _feature.Sections.Add(section);
        }
        
        /// <summary>
        /// Translation key is the feature type, a dot and the section id; for a feature type F and
        /// section id S, the lookup key is F.S.
        /// </summary>
        private BP74EFeatureSection BuildSection(string id, int displayOrder)
        {
            return new BP74EFeatureSection { Id = id, DisplayOrder = displayOrder, Name=_metadataService.TranslationMetadata.Get(_featureType+"."+id, TargetMetadataType.FrameworkResource)};
        }
        
        /// <summary>
        /// Uses the same featureType.id translation key scheme as BuildSection, and sets the
        /// initial checked state from the argument.
        /// </summary>
        private BP74EArrayCheckBoxItem BuildArrayCheckBoxItem(string id, int displayOrder,bool ischecked)
        {
            return new BP74EArrayCheckBoxItem {Id = id, DisplayOrder = displayOrder, Name = _metadataService.TranslationMetadata.Get(_featureType+"."+id, TargetMetadataType.FrameworkResource), IsChecked = ischecked};
        }
        
        /// <summary>
        /// Builds a grid column
        /// </summary>
        /// <param name="id">The column identifier</param>
        /// <param name="displayOrder">The column order</param>
        /// <param name="nodeId">The node to read the data from</param>
        /// <param name="signalName">The name of the signal to retreive data for</param>
        /// <returns>A grid column</returns>
        private IBP74EGridColumn BuildColumn(string id, int displayOrder, byte nodeId, string signalName)
        {
            // The column is typed as string and created from the id and signalName. The name,
            // order and node are set after construction.
            BP74EGridColumn<string> column = new BP74EGridColumn<string>(id, signalName);
            // The display name comes from the column id, not from signalName, through the same
            // featureType.id key scheme as sections and items.
            column.Name=_metadataService.TranslationMetadata.Get(_featureType + "." + id, TargetMetadataType.FrameworkResource);
            column.DisplayOrder = displayOrder;
            column.NodeId = nodeId;
            return column;
        }
        
        /// <summary>
        /// Refresh Active DTC Value
        /// </summary>
        private void RefreshActiveDTCValue()
        {
            if (this._feature != null)
            {
                // The section is found by Id rather than by position, so the display order of
                // sections can change without affecting this lookup.
                BP74EFeatureSection sectionActiveDTC = this._feature.Sections.FirstOrDefault(e => e.Id == SectionIdConstants.SectionActiveDTC);
                if (sectionActiveDTC != null)
                {
                    // Relies on the grid row that AddGridSection adds as the section's first row.
                    // The as-cast gives null, and so skips the update, if that row is not a grid
                    // row.
                    BP74EFeatureGridRow row = sectionActiveDTC.Rows[0] as BP74EFeatureGridRow;
                    if (row != null)
                    {
                        IDataService dataService = this._dataService;
                        // The data service is cast to IBP74EDataService to reach the J1939 read
                        // methods, which the base IDataService does not expose.
                        List<BP74EJ1939DTC> dtcs = (dataService as IBP74EDataService).ReadJ1939ActiveDTC(J1939NodeId);
                        // Clear displayed data
                        row.Rows.Clear();
                        // Update DTC values
                        int displayOrder = 0;
                        // Data rows are rebuilt from scratch on every refresh, with display orders
                        // restarting at 0. Three DTCs become rows with orders 0, 1 and 2, and an
                        // empty list leaves the grid empty.
                        foreach (BP74EJ1939DTC item in dtcs)
                        {
                            row.Rows.Add(new BP74EDTCRow()  {DTC = item, DisplayOrder = displayOrder++});
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Refresh Inactive DTC Value
        /// </summary>
        private void RefreshInActiveDTCValue()
        {
            if (this._feature != null)
            {
                // Same steps as RefreshActiveDTCValue, but it targets the inactive DTC section and
                // reads the inactive list. The local variable name is reused from that method.
                BP74EFeatureSection sectionActiveDTC = this._feature.Sections.FirstOrDefault(e => e.Id == SectionIdConstants.SectionInactiveDTC);
                if (sectionActiveDTC != null)
                {
                    // Assumes at least one row exists, which AddGridSection provides when the
                    // section is built.
                    BP74EFeatureGridRow row = sectionActiveDTC.Rows[0] as BP74EFeatureGridRow;
                    if (row != null)
                    {
                        IDataService dataService = this._dataService;
                        List<BP74EJ1939DTC> dtcs = (dataService as IBP74EDataService).ReadJ1939InactiveDTC(J1939NodeId);
                        // Clear displayed data
                        row.Rows.Clear();
                        // Update DTC values
                        int displayOrder = 0;
                        
                        // Replaces the previous contents rather than appending, so codes no longer
                        // reported disappear on the next refresh.
                        foreach (BP74EJ1939DTC item in dtcs)
                        {
                            row.Rows.Add(new BP74EDTCRow()
                            {
                                DTC = item,
                                DisplayOrder = displayOrder++
                            });
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Refresh Freeze-Frame values
        /// </summary>
        private void RefreshEventFreezeFrame()
        {
            if (this._feature != null)
            {
                // Finds the freeze-frame section by Id. As in the other refresh methods, a missing
                // section or a first row that is not a grid row means nothing is updated.
                BP74EFeatureSection sectionActiveDTC = this._feature.Sections.FirstOrDefault(e => e.Id == SectionIdConstants.SectionFreezeFrame);
                if (sectionActiveDTC != null)
                {
                    BP74EFeatureGridRow row = sectionActiveDTC.Rows[0] as BP74EFeatureGridRow;
                    if (row != null)
                    {
                        IDataService dataService = this._dataService;
                        // Freeze frames are read for the same node id as the DTC lists.
                        List<BP74EJ1939DTCFreezeFrame> dtcs = (dataService as IBP74EDataService).ReadJ1939FreezeFrame(J1939NodeId);
                        // Clear displayed data
                        row.Rows.Clear();
                        // Update DTC values
                        int displayOrder = 0;
                        // Each freeze frame becomes one data row, with display orders assigned
                        // from 0 in the order the data service returns them.
                        foreach (BP74EJ1939DTCFreezeFrame item in dtcs)
                        {
                            row.Rows.Add(new BP74EDTCFreezeFrameRow()
                            {
                                FreezeFrame = item,
                                DisplayOrder = displayOrder++
                            });
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Refreshes Feature Data
        /// </summary>
        protected virtual void RefreshFeatureData()
        {
            // The three refreshes are independent; each one checks _feature and its own section
            // before touching anything. The method is virtual so a derived class can change what
            // gets refreshed.
            RefreshActiveDTCValue();
            RefreshInActiveDTCValue();
            RefreshEventFreezeFrame();
        }
        
        /// <summary>
        /// Refreshes the feature data when the monitor reports new values.
        /// </summary>
        private void OnMonitorHandler()
        {
            // Runs on every monitor callback registered in ReadInitialState, so all three grids
            // are reread and rebuilt each time the monitor reports.
            RefreshFeatureData();
        }
    }
}
