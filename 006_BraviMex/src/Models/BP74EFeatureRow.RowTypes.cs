/*
 * Defines the row and item types that make up a feature section's display: each concrete row class
 * stamps its own BP74EFeatureRowType in its constructor, and array and grid rows create their
 * child collections up front. Array rows hold BP74EArrayItem entries, grid rows hold columns plus
 * BP74EGridRow rows of parameters, and the DTC and freeze-frame rows extend grid rows with their
 * decoded record. Most setters are internal, so only this assembly fills these objects after
 * construction.
 */
using System;
using System.Collections.ObjectModel;

using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;


namespace BraviMex.Models
{
    public enum BP74EFeatureRowType
    {
        NameValue,
        Array,
        Grid
    }

    public enum RowAlignment
    {
        LeftJustified,
        Distributed,
        RightJustified,
        /// <summary>
        /// The first three values spread items along a row, while the remaining five each name a
        /// single position.
        /// </summary>
        Left, Center, Right, Top, Bottom
    }

    public enum ArrayRowOrientation
    {
        Horizontal, // Each item in the array will display in a row arrangement, ex: [BT_0.5hr_Cnt][BT_1.0hr_Cnt][BT_8.0hr_Cnt]
        Vertical
    }

    public enum ArrayItemType
    {
        Label,
        TextInput,
        CheckBox,
        Button,
        // Parameter Types
        Parameter,
        ParameterInput,
        ParameterSelectOne
    }

    public class BP74ENameValueRow : BP74EFeatureRow
    {
        public BP74ENameValueRow() : base()
        {
            this.Type = BP74EFeatureRowType.NameValue;
        }

        public IParameter Parameter { get; internal set; }
    }

    public class BP74EFeatureArrayRow : BP74EFeatureRow
    {
        public BP74EFeatureArrayRow() : base()
        {
            this.Type = BP74EFeatureRowType.Array;
            // Items has a private setter and is created only here, so it is never null and bound
            // views keep seeing the same collection instance; content changes go through Add and
            // Remove.
            this.Items = new ObservableCollection<BP74EArrayItem>();
        }

        public RowAlignment Alignment { get; set; }

        public ArrayRowOrientation Orientation { get; internal set; }

        public ObservableCollection<BP74EArrayItem> Items { get; private set; }
    }

    public class BP74EFeatureGridRow : BP74EFeatureRow
    {
        /// <summary>
        /// ReadOnly, Enabled and DisplayOrder are inherited members set once here; Columns and Rows
        /// start empty.
        /// </summary>
        public BP74EFeatureGridRow(bool readOnly, bool enabled, int displayOrder) : base()
        {
            Type = BP74EFeatureRowType.Grid;
            Columns = new ObservableCollection<IBP74EGridColumn>();
            Rows = new ObservableCollection<BP74EGridRow>();
            ReadOnly = readOnly;
            Enabled = enabled;
            DisplayOrder = displayOrder;
        }

        public ObservableCollection<IBP74EGridColumn> Columns { get; private set; }

        public ObservableCollection<BP74EGridRow> Rows { get; private set; }
    }

    /// <summary>
    /// Wraps ColumnBindingMetadata&lt;T&gt; with the id and bindable property name and exposes it
    /// through IBP74EGridColumn, so one Columns collection can hold columns of differing T.
    /// </summary>
    public class BP74EGridColumn<T> : ColumnBindingMetadata<T>, IBP74EGridColumn, IColumnBindingMetadata
    {
        public BP74EGridColumn(string id, string bindablePropertyName) : base(id, bindablePropertyName)
        {
        }
        public byte NodeId { get; internal set; }
    }

    public class BP74EGridRow : ObservableObject
    {
        public BP74EGridRow() : base()
        {
            this.Items = new ObservableCollection<IParameter>();
        }

        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public int DisplayOrder { get; internal set; }

        public ObservableCollection<IParameter> Items { get; private set; }
    }

    public class BP74EGridRowItem : ObservableObject
    {
        public int DisplayOrder { get; internal set; }

        public IParameter Parameter { get; internal set; }
    }

    public class BP74EDTCRow : BP74EGridRow
    {
        public BP74EJ1939DTC DTC { get; internal set; }
    }

    public class BP74EDTCFreezeFrameRow : BP74EGridRow
    {
        public BP74EJ1939DTCFreezeFrame FreezeFrame { get; internal set; }
    }

    public class BP74EArrayItem : ObservableObject
    {
        public BP74EArrayItem() : base()
        {

        }

        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public int DisplayOrder { get; internal set; }

        /// <summary>
        /// Not set in this constructor, so a plain BP74EArrayItem reports Label, the enum's first
        /// value, unless a subclass assigns another type.
        /// </summary>
        public ArrayItemType Type { get; internal set; }
    }

    public class BP74EArrayCheckBoxItem : BP74EArrayItem
    {
        public BP74EArrayCheckBoxItem() : base()
        {
            this.Type = ArrayItemType.CheckBox;
        }

        public bool IsChecked { get; set; }
    }

    public class BP74EArrayButtonItem : BP74EArrayItem
    {
        public BP74EArrayButtonItem() : base()
        {
            this.Type = ArrayItemType.Button;
        }

        public IRelayCommand<object> PerformActionCommand { get; set; }

    }

    internal class PMUDataMigrationParameter
    {
        /// <summary>
        /// AccessType can only be given here because its setter is private, while Parameter stays
        /// replaceable by any caller.
        /// </summary>
        public PMUDataMigrationParameter(IParameter parameter, string accessType) : base()
        {
            this.Parameter = parameter;
            this.AccessType = accessType;
        }

        public IParameter Parameter { get; set; }

        public string AccessType { get; private set; }
    }
}
