/*
 * Fills a grid-type DTSF input with one row per controller parameter read from the data service.
 * PopulateGridInput lets the base class build the input. Only when that input is a DTSFGRidInput
 * does it clear the two instance lists, read the parameters, and turn each into a row whose value
 * text comes from a translation lookup. The lists are rebuilt on each grid call, so
 * BuildParameterValues must run before BuildGridInputItems.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using SelreBex.Services.Features;
using System.Collections.Generic;

internal partial class DtsfGridService : DTSFService
{
    /// <summary>
    /// MPCMDTSFContainerService.GetService compares requested ids against this constant to decide
    /// when to create this class, so changing it changes which id reaches this grid.
    /// </summary>
    public const string SERVICENAME = "SetControllerInformationService";
    /// <summary>
    /// Taken from GetType().Name, so log lines show the runtime type name, which is a subclass's
    /// name if this class is derived from.
    /// </summary>
    private string _className;
    /// <summary>
    /// Filled by BuildParameterValues and turned into rows by BuildGridInputItems. Both methods
    /// only append, and PopulateGridInput clears both lists before each fill.
    /// </summary>
    private readonly List<IParameter> _parameters;
    private readonly List<GridItem> _gridItems;

    /// <summary>
    /// Constructor for the controller information grid service
    /// </summary>
    /// <param name="id">The id of the feature</param>
    /// <param name="dataService">The data service</param>
    /// <param name="metadataService">The metadata services</param>
    public DtsfGridService(string id, IDataService dataService, IMetadataService metadataService) : base(id, dataService, metadataService)
    {
        _className = GetType().Name;
        const string methodName = nameof(DtsfGridService);

        // Argument details are built only when trace logging is enabled; the exit line at the end
        // of the constructor is written without that check.
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "id", Value = id, Type = "string" });
            arguments.Add(new Argument { Name = "dataService", Value = dataService });
            arguments.Add(new Argument { Name = "metadataService", Value = metadataService });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        // Both lists are created once per instance and reused by every PopulateGridInput call.
        _parameters = new List<IParameter>();
        _gridItems = new List<GridItem>();
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, null, null), LogLevel.Trace);
    }

    /// <summary>
    /// Builds the Parameters list
    /// </summary>
    private void BuildParameterValues()
    {
        // Reads keys 5403_130_0 through 5403_130_144 in order, so list position i always holds the
        // parameter whose key ends in i.
        for (int i = 0; i < 145; i++)
        {
            IParameter parameter = _dataService.Read($"5403_130_{i}", ReadWriteFlags.None, true);
            _parameters.Add(parameter);
        }
    }

    /// <summary>
    /// Translate the values from the SDEnumType to the values on the Translations metadata
    /// </summary>
    /// <param name="rawValue">Value received from the SDEnumType</param>
    /// <returns>The translated display text for the value</returns>
    private string GetEnumerationValue(string rawValue)
    {
        const string methodName = nameof(GetEnumerationValue);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument> { new Argument { Name = "rawValue", Value = rawValue, Type = "string" } };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
        }
        string toReturn;

        // Only the two exact, case-sensitive strings below get their own text. Any other value,
        // including null, which a C# string switch sends to default, falls back to the third
        // translation. For example, a DisplayValue of NOPARAMSWRITE becomes the display text for
        // key 55036.
        switch (rawValue)
        {
            case "NOPARAMSWRITE":
                toReturn = _metadataService.TranslationMetadata.Get("55036", TargetMetadataType.GetDisplayText);
                break;
            case "NOPARAMSCONSISTENT":
                toReturn = _metadataService.TranslationMetadata.Get("55037", TargetMetadataType.GetDisplayText);
                break;
            default:
                toReturn = _metadataService.TranslationMetadata.Get("55038", TargetMetadataType.GetDisplayText);
                break;
        }

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, new ReturnValue { Value = toReturn, Type = "string" }, null), LogLevel.Trace);
        return toReturn;
    }

    /// <inheritdoc />
    protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
    {
        const string methodName = nameof(PopulateGridInput);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument> { new Argument { Name = "inputMetadata", Value = inputMetadata } };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
        }


        // The base input is checked by type: only a DTSFGRidInput gets parameter rows, and that
        // same object is filled in place and returned.
        if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput dTSFGRidInput)
        {
            _parameters.Clear();
            _gridItems.Clear();
            // Order matters: BuildGridInputItems walks _parameters, so the parameters must be read
            // first or the grid gets no rows.
            BuildParameterValues();
            BuildGridInputItems(dTSFGRidInput);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, new ReturnValue { Value = dTSFGRidInput }, null), LogLevel.Trace);
            return dTSFGRidInput;
        }
        

        // For any other input type the base method is called again and its result is returned
        // as-is, with no parameter rows.
        DTSFInput resultDesride = base.PopulateGridInput(inputMetadata);
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, new ReturnValue { Value = resultDesride }, null), LogLevel.Trace);
        return resultDesride;
    }

    /// <summary>
    /// Build rows items on the grid
    /// </summary>
    /// <param name="input">The Grid to poulate</param>
    private void BuildGridInputItems(DTSFGRidInput input)
    {
        const string methodName = nameof(PopulateGridInput);
        if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
        {
            List<Argument> arguments = new List<Argument> { new Argument { Name = "input", Value = input } };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, arguments, null, null), LogLevel.Trace);
        }

        // Each parameter gives one row: its DisplayName as Name and its translated DisplayValue as
        // Value.
        for (int i = 0; i < _parameters.Count; i++)
        {
            GridItem gridItem = new GridItem();
            // The row id is the loop index, so row "7" shows parameter 5403_130_7.
            gridItem.Id = i.ToString();
            gridItem.Name = _parameters[i].DisplayName;
            gridItem.Value = GetEnumerationValue(_parameters[i].DisplayValue);
            _gridItems.Add(gridItem);
        }

        // Columns are found by comparing their header with translated text, so a binding is set
        // only while the column name matches that translation. Any other column keeps its existing
        // binding.
        foreach (DTSFGridColumnInfo column in input.Columns)
        {
            if (column.Name == _metadataService.TranslationMetadata.Get("55012", TargetMetadataType.GetDisplayText))
            {
                // These strings match the GridItem property names set above, which the grid uses
                // to pick each cell's text.
                column.BindingPropertyName = @"Name";
            }
            else if (column.Name == _metadataService.TranslationMetadata.Get("55035", TargetMetadataType.GetDisplayText))
            {
                column.BindingPropertyName = @"Value";
            }
        }

        // The rows are attached only after the column bindings are set, so the input carries both
        // together.
        input.Items = _gridItems;
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, null, _className, methodName, null, null, null), LogLevel.Trace);
    }
}
