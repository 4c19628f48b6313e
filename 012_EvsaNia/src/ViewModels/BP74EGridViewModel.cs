/*
 * Turns a BP74EFeatureGridRow into the columns and rows a dynamic data grid binds to. Loading
 * rebuilds both from scratch: each source column becomes column metadata keyed by its display
 * order, and each source row becomes a BP74EGridRowViewModel. Column bindings use paths beginning
 * with Data., which resolve against the row view model's Data property. Setting the parameter cell
 * template selector triggers a load, because the selector is copied into column metadata only
 * while columns are built. Reset empties both collections.
 */
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;
using Common;
using Common.Models;
using BraviMex.Models;
using System.Collections.Generic;
using System;
using Applications.Core.Presentation.Behaviors;
using DynamicDataGridColumnMetadata = Applications.Core.Presentation.Behaviors.DynamicDataGridColumnMetadata;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class BP74EGridViewModel : BP74EDisplayElementViewModel
    {
        #region BP74E Fields

        /// <summary>
        /// Source of both columns and rows. It may be null, in which case a load leaves the grid
        /// empty.
        /// </summary>
        private BP74EFeatureGridRow _featureGridRow;

        private System.Windows.Controls.DataTemplateSelector _defaultParameterColumnCellTemplate;

        private string _className = nameof(BP74EGridViewModel);

        #endregion BP74E Fields

        #region BP74E Constructors

        public BP74EGridViewModel(BP74EFeatureGridRow featureGridRow, int displayOrder = 0)
            : base()
        {
            string commandName = nameof(BP74EGridViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, null, null, null), LogLevel.Debug);

            _featureGridRow = featureGridRow;
            DisplayOrder = displayOrder;

            // Keyed by display order, so the SortedList yields columns in ascending order whatever
            // their order in the source.
            Columns = new SortedList<int, DynamicDataGridColumnMetadata>();
            Rows = new ObservableCollection<BP74EGridRowViewModel>();
            ViewModelType = "BP74EGridViewModel";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        #endregion BP74E Constructors

        #region BP74E Properties

        public System.Windows.Controls.DataTemplateSelector DefaultParameterColumnCellTemplate
        {
            get
            {
                return _defaultParameterColumnCellTemplate;
            }
            set
            {
                _defaultParameterColumnCellTemplate = value;
                // The setter reloads so parameter columns are rebuilt with the new selector, and
                // it does so even when the same value is set again. Columns built earlier keep the
                // selector they were given until this runs.
                OnLoadRequested();
            }
        }

        public SortedList<int, DynamicDataGridColumnMetadata> Columns { get; private set; }

        public ObservableCollection<BP74EGridRowViewModel> Rows { get; private set; }

        #endregion BP74E Properties

        #region BP74EVelriVex Overrides

        protected override void OnLoadRequested()
        {
            // Command name
            string commandName = nameof(BP74EGridViewModel);
            // Entering command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, null, null, null), LogLevel.Debug);

            base.OnLoadRequested();

            // Clearing first means repeated loads replace the grid contents rather than append to
            // them.
            Rows.Clear();
            Columns.Clear();

            if (_featureGridRow != null)
            {
                if (0 < _featureGridRow.Columns.Count)
                {
                    for (int iterator = 0; iterator < _featureGridRow.Columns.Count; iterator++)
                    {
                        // Display order is the key, and SortedList.Add throws on a duplicate key,
                        // so only the first source column with a given order is kept. For example,
                        // orders 2, 1, 2 yield keys 1 and 2, and the second column with order 2 is
                        // dropped.
                        if (!Columns.ContainsKey(_featureGridRow.Columns[iterator].DisplayOrder))
                        {
                            DynamicDataGridColumnMetadata newColumn = null;

                            // Columns whose content is IParameter get typed metadata plus the
                            // default template selector. Every other content type is shown through
                            // string metadata with no selector.
                            if (_featureGridRow.Columns[iterator].ContentType == typeof(IParameter))
                            {
                                // The binding path is prefixed with Data. For a column whose
                                // BindablePropertyName is Value, each row binds to Data.Value on
                                // the BP74EGridRow held by its BP74EGridRowViewModel.
                                newColumn = new DynamicDataGridColumnMetadata<IParameter>(_featureGridRow.Columns[iterator].Name, $"Data.{_featureGridRow.Columns[iterator].BindablePropertyName}")
                                {
                                    ColumnDisplayOrder = _featureGridRow.Columns[iterator].DisplayOrder,
                                    ColumnHeader = _featureGridRow.Columns[iterator].Name,
                                    ColumnBindingPropertyName = $"Data.{_featureGridRow.Columns[iterator].BindablePropertyName}",
                                    DefaultTemplateSelector = DefaultParameterColumnCellTemplate,
                                };
                            }
                            else
                            {
                                newColumn = new DynamicDataGridColumnMetadata<string>(_featureGridRow.Columns[iterator].Name, $"Data.{_featureGridRow.Columns[iterator].BindablePropertyName}")
                                {
                                    ColumnDisplayOrder = _featureGridRow.Columns[iterator].DisplayOrder,
                                    ColumnHeader = _featureGridRow.Columns[iterator].Name,
                                    ColumnBindingPropertyName = $"Data.{_featureGridRow.Columns[iterator].BindablePropertyName}",
                                };
                            }

                            Columns.Add(newColumn.ColumnDisplayOrder, newColumn);
                        }
                    }
                }
                if (0 < _featureGridRow.Rows.Count)
                {
                    for (int iterator = 0; iterator < _featureGridRow.Rows.Count; iterator++)
                    {
                        // Rows keep their source order. Each view model takes its own display
                        // order and header from its source row.
                        BP74EGridRowViewModel row = new BP74EGridRowViewModel(_featureGridRow.Rows[iterator]);
                        Rows.Add(row);
                    }
                }
            }

            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        protected override void OnResetRequested()
        {
            // Command name
            string commandName = nameof(BP74EGridViewModel);
            // Entering command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, commandName, null, null, null), LogLevel.Debug);

            base.OnResetRequested();

            // Reset drops the built columns and rows but keeps the source row and the selector, so
            // a later load can rebuild them.
            Columns.Clear();
            Rows.Clear();

            // Exiting command
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, commandName, null, null, null), LogLevel.Debug);
        }

        #endregion BP74EVelriVex Overrides
    }
}
