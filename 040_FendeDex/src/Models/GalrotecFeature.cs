/*
 * Describes a screen layout as plain data with no logic. A feature holds sections, each section
 * holds rows, and each row is the base row type or one of its standard, graph, up/down or table
 * subclasses. Graph rows hold their own axis and series lists. Every property reads and writes its
 * backing field with no check. Lists start null and reference fields start null until a caller
 * assigns them.
 */
using System.Collections.Generic;
using BaseServices.Models;

namespace FendeDex.Models
{
    #region GalrotecFeatures
    /// <summary>
    /// Root of the hierarchy. Its ID and DisplayName are free strings that nothing here checks for
    /// uniqueness or emptiness.
    /// </summary>
    public class GalrotecFeature
    {
        private string _Id;
        private string _DisplayName;
        /// <summary>
        /// Null until assigned, so readers must guard before iterating.
        /// </summary>
        private List<GalrotecFeatureSection> _Sections;
        public string ID { get => _Id; set => _Id = value; }
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }
        public List<GalrotecFeatureSection> Sections { get => _Sections; set => _Sections = value; }
    }
    public class GalrotecFeatureSection
    {
        private string _Id;
        private string _DisplayName;
        /// <summary>
        /// Typed as the base row, so one list can mix every subclass. Callers tell them apart with
        /// a type test or with RowType.
        /// </summary>
        private List<GalrotecFeatureSectionRow> _Rows;
        public string ID { get => _Id; set => _Id = value; }
        public string DisplayName { get => _DisplayName; set => _DisplayName = value; }
        public List<GalrotecFeatureSectionRow> Rows { get => _Rows; set => _Rows = value; }
    }
    public class GalrotecFeatureSectionRow
    {
        /// <summary>
        /// The base row's single parameter. Subclasses add their own parameters next to it and do
        /// not replace it.
        /// </summary>
        private IParameter _Parameter;
        private string _RowType;
        private int _DisplayOrder;
        public IParameter Parameter{ get => _Parameter; set => _Parameter = value; }
        /// <summary>
        /// RowType is a free string, set apart from the CLR subclass. A GalrotecGraphRow can carry
        /// any RowType value, so code that checks the row kind must decide which of the two it
        /// trusts.
        /// </summary>
        public string RowType { get => _RowType; set => _RowType = value; }
        /// <summary>
        /// Only stored. Nothing here sorts Rows by it, so list order and DisplayOrder can disagree.
        /// </summary>
        public int DisplayOrder { get => _DisplayOrder; set => _DisplayOrder = value; }
    }
    #endregion
    #region GalrotecFeatureRows
    /// <summary>
    /// Standard row with a header and three parameters (button, value, status), each paired with
    /// its own visibility flag.
    /// </summary>
    public class GalrotecStdRow : GalrotecFeatureSectionRow
    {
        private string _Header;
        private IParameter _ButtonParameter;
        private IParameter _ValueParameter;
        private IParameter _StatusParameter;
        private string _Color;
        /// <summary>
        /// The three flags default to false, so a new row shows no button, value or status until
        /// each one is set to true.
        /// </summary>
        private bool _ButtonVisible;
        private bool _ValueVisible;
        private bool _StatusVisible;

        public string Header { get => _Header; set => _Header = value; }
        public IParameter ButtonParameter { get => _ButtonParameter; set => _ButtonParameter = value; }
        public IParameter ValueParameter { get => _ValueParameter; set => _ValueParameter = value; }
        public IParameter StatusParameter { get => _StatusParameter; set => _StatusParameter = value; }
        public string Color { get => _Color; set => _Color = value; }
        public bool ButtonVisible { get => _ButtonVisible; set => _ButtonVisible = value; }
        public bool ValueVisible { get => _ValueVisible; set => _ValueVisible = value; }
        public bool StatusVisible { get => _StatusVisible; set => _StatusVisible = value; }
    }
    /// <summary>
    /// Graph row whose axes and series are stored side by side in separate lists.
    /// </summary>
    public class GalrotecGraphRow : GalrotecFeatureSectionRow
    {
        private string _Color;
        private string _Title;
        private bool _LegendsVisible;
        private List<GraphAxis> _GraphAxis;
        private List<GraphSeries> _GraphSeries;
        public string Color { get => _Color; set => _Color = value; }
        public string Title { get => _Title; set => _Title = value; }
        public bool LegendsVisible { get => _LegendsVisible; set => _LegendsVisible = value; }
        public List<GraphAxis> GraphAxis { get => _GraphAxis; set => _GraphAxis = value; }
        /// <summary>
        /// Series refer to axes only through their XAxisID and YAxisID strings, not through object
        /// references.
        /// </summary>
        public List<GraphSeries> GraphSeries { get => _GraphSeries; set => _GraphSeries = value; }
    }
    /// <summary>
    /// Up/down row holding numeric bounds, a divider, label visibility flags and nested controls.
    /// </summary>
    public class CustomUpDownRow : GalrotecFeatureSectionRow
    {
        private bool _NameVisible;
        private bool _HeaderRowVisible;
        private bool _UnitVisible;
        /// <summary>
        /// MinValue and MaxValue are not compared, so Min greater than Max is stored as given. Both
        /// start at 0.0.
        /// </summary>
        private double _MinValue;
        private double _MaxValue;
        private int _Divider;
        /// <summary>
        /// The list holds the same type as its owner, so controls can nest to any depth with no
        /// limit applied here.
        /// </summary>
        private List<CustomUpDownRow> _OptionalControls;

        public bool NameVisible { get => _NameVisible; set => _NameVisible = value; }
        public bool HeaderRowVisible { get => _HeaderRowVisible; set => _HeaderRowVisible = value; }
        public bool UnitVisible { get => _UnitVisible; set => _UnitVisible = value; }
        public double MinValue { get => _MinValue; set => _MinValue = value; }
        public double MaxValue { get => _MaxValue; set => _MaxValue = value; }
        public int Divider { get => _Divider; set => _Divider = value; }
        public List<CustomUpDownRow> OptionalControls { get => _OptionalControls; set => _OptionalControls = value; }
    }
    /// <summary>
    /// Axis description used inside a graph row. It is not a row subclass even though it carries
    /// its own Parameter and RowType.
    /// </summary>
    public class GraphAxis
    {
        private string _Id;
        private IParameter _Parameter;
        private string _RowType;
        private string _Color;
        private string _Title;
        /// <summary>
        /// Min, Max, MinIntervalLength and MaximumRange all default to 0 and are not checked
        /// against each other.
        /// </summary>
        private double _Min;
        private double _Max;
        private double _MinIntervalLength;
        private double _MaximumRange;

        public string Id { get => _Id; set => _Id = value; }
        public IParameter Parameter { get => _Parameter; set => _Parameter = value; }
        public string RowType { get => _RowType; set => _RowType = value; }
        public string Color { get => _Color; set => _Color = value; }
        public string Title { get => _Title; set => _Title = value; }
        public double Min { get => _Min; set => _Min = value; }
        public double Max { get => _Max; set => _Max = value; }
        public double MinIntervalLength { get => _MinIntervalLength; set => _MinIntervalLength = value; }
        public double MaximumRange { get => _MaximumRange; set => _MaximumRange = value; }
    }
    public class GraphSeries
    {
        private IParameter _Parameter;
        private string _RowType;
        private string _Color;
        private string _Title;
        /// <summary>
        /// Plain strings. Any lookup of the matching GraphAxis by Id happens outside these classes,
        /// and a missing ID is not detected here.
        /// </summary>
        private string _XAxisID;
        private string _YAxisID;
        public IParameter Parameter { get => _Parameter; set => _Parameter = value; }
        public string RowType { get => _RowType; set => _RowType = value; }
        public string Color { get => _Color; set => _Color = value; }
        public string Title { get => _Title; set => _Title = value; }
        public string XAxisID { get => _XAxisID; set => _XAxisID = value; }
        public string YAxisID { get => _YAxisID; set => _YAxisID = value; }
    }

    public class GalrotecTableDataRow : GalrotecFeatureSectionRow
    {
        /// <summary>
        /// Two levels of string keys lead to one parameter. Reading TableRowData["a"]["b"] throws
        /// KeyNotFoundException if either key is absent, and throws NullReferenceException if the
        /// outer dictionary was never assigned.
        /// </summary>
        private Dictionary<string, Dictionary<string, IParameter>> _TableRowData;
        public Dictionary<string, Dictionary<string, IParameter>> TableRowData
        {
            get => _TableRowData;
            set => _TableRowData = value;
        }
    }
    #endregion
}
