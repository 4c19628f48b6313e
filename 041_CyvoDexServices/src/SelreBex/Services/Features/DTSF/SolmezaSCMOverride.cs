/*
 * Lets the user override a fixed set of SCM parameters from a grid and send the changes out in one
 * step. Each row pairs a parameter read from the data service with a status dropdown (Auto, On,
 * Off) and a new-value cell. Pending edits collect in a dictionary keyed by parameter ID.
 * PopulateGridInput reads the parameters and builds the rows, ReadInitialState wires the send
 * button and starts the monitor service, and parameter change events refresh each row's shown
 * value. The status and value handlers add, update or drop pending entries, and a value is
 * accepted only while its row's status is On and within its limits. Sending stops the monitor,
 * rescales some values by override DID, writes them on a worker task behind a progress dialog,
 * reports the outcome, then clears all pending state and restarts the monitor.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Helper.UOM;
using Common.Models;
using MetadataServices.Metadata;
using CyvoDex.Services;
using CyvoDex.Services.Features.DTSF;
using CyvoDex.Services.Features.DTSF.CellValidation;
using CyvoDex.Services.Features.DTSF.ValueMapping;
using CyvoDex.Services.MSCMDataServiceHelper;
using CyvoDex.Services.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SelreBex.Services.Features.DTSF
{
    /// <summary>
    /// Solmeza SCM Override DTSF service.
    /// </summary>
    internal partial class SolmezaSCMOverride : DTSFService
    {
        /// <summary>
        /// Bound to the SEND_TO_SCM_BUTTON element in ReadInitialState. CanExecute_SendToScmCommand
        /// enables it only while pending entries exist. It stays null if creating it in the
        /// constructor throws.
        /// </summary>
        private readonly IRelayCommand<object> _sendToScmCommand;

        /// <summary>
        /// Parameters read by ReadOverrideParameterValues, in the order of _overrideParameterIds.
        /// PrepareGrid builds one row per entry. ReadInitialState clears this list because the
        /// reader only appends.
        /// </summary>
        private readonly List<IParameter> _parameters;

        /// <summary>
        /// Pending edits keyed by BindedParameter.ID. The values are the same ModifiedOverrideValue
        /// instances that are attached to the grid rows, so a change to DesiredValue or
        /// _DesiredStatus made through either path is seen by both. The send command writes every
        /// entry here and then empties it.
        /// </summary>
        private readonly Dictionary<string, ModifiedOverrideValue> _modifiedParametersCollection;

        /// <summary>
        /// Base IDs of the override parameters. ReadOverrideParameterValues appends ".1.1" to each
        /// before reading it.
        /// </summary>
        private readonly List<string> _overrideParameterIds;

        /// <summary>
        /// The grid last prepared by PopulateGridInput. It stays null until a grid input arrives.
        /// The parameter refresh handler skips its work while this is null, and the send command
        /// walks its rows to reset them.
        /// </summary>
        private DTSFGRidInput _grid;

        /// <summary>
        /// Source name passed to every log call in this class.
        /// </summary>
        private readonly string _sourceFile;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolmezaSCMOverride"/> class.
        /// </summary>
        /// <param name="featureId">Feature id of feature.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        public SolmezaSCMOverride(string featureId, IDataService dataService,
            MetadataServices.Metadata.IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _parameters = new List<IParameter>();
            _modifiedParametersCollection = new Dictionary<string, ModifiedOverrideValue>();
            // Thirty-six IDs: 01 to 04, then 25 to 56. The numbers 05 to 24 are not in the list.
            _overrideParameterIds = new List<string>
            {
                "S4910-01",
                "S4910-02",
                "S4910-03",
                "S4910-04",
                "S4910-25",
                "S4910-26",
                "S4910-27",
                "S4910-28",
                "S4910-29",
                "S4910-30",
                "S4910-31",
                "S4910-32",
                "S4910-33",
                "S4910-34",
                "S4910-35",
                "S4910-36",
                "S4910-37",
                "S4910-38",
                "S4910-39",
                "S4910-40",
                "S4910-41",
                "S4910-42",
                "S4910-43",
                "S4910-44",
                "S4910-45",
                "S4910-46",
                "S4910-47",
                "S4910-48",
                "S4910-49",
                "S4910-50",
                "S4910-51",
                "S4910-52",
                "S4910-53",
                "S4910-54",
                "S4910-55",
                "S4910-56"
            };

            _sourceFile = nameof(SolmezaSCMOverride);
            var sourceMethod = nameof(SolmezaSCMOverride);
            // The argument list is built only when DEBUG logging is enabled, so nothing is
            // allocated for it otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "Feature Id", Value = featureId, Type = "string" });
                args.Add(new Argument { Name = "Data Service", Value = dataService, Type = "IDataService" });
                args.Add(new Argument { Name = "Metadata Service", Value = metadataService, Type = "IMetadataService" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }
            try
            {
                // The command calls the execute and can-execute methods below. If creating it
                // throws, the exception is only logged and the field remains null.
                _sendToScmCommand = new RelayCommandBase<object>(Execute_SendToScmCommand, CanExecute_SendToScmCommand);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred", _sourceFile, sourceMethod, null, null, e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <inheritdoc/>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "Input Metadata", Value = inputMetadata, Type = nameof(DTSFInputMetadata) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }
            // The base builds the input from metadata. Override rows are added only when that
            // input is a DTSFGRidInput.
            var grid = base.PopulateGridInput(inputMetadata) as DTSFGRidInput;
            if (grid != null)
            {
                // The parameters must be read before PrepareGrid runs, because PrepareGrid builds
                // its rows from _parameters.
                ReadOverrideParameterValues();
                PrepareGrid(grid);
                // The grid is stored after its rows exist, so the refresh handler and the send
                // command find rows carrying ModifiedOverrideValue attachments.
                _grid = grid;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, new ReturnValue { Value = grid, Type = nameof(DTSFGRidInput) }, null), LogLevel.DEBUG);
                return grid;
            }
            // A non-grid input gets no override handling and is returned from a second base call.
            var retVal =  base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, new ReturnValue { Value = retVal, Type = "DTSFInput" }, null), LogLevel.DEBUG);
            return retVal;
        }

        /// <inheritdoc/>
        public override DTSFFeature ReadInitialState()
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            try
            {
                // ReadOverrideParameterValues only appends. Clearing the list and the rows here
                // keeps a repeated read from duplicating every parameter when the base read
                // rebuilds the grid.
                _parameters.Clear();
                _grid?.Items?.Clear();
                var result = base.ReadInitialState();
                // Searches every array input of every input section for the element with Id
                // SEND_TO_SCM_BUTTON. If no element has that Id, First throws, and the catch below
                // logs the exception and the method returns null.
                var sendToScmButton = _feature.Sections.OfType<DTSFInputSection>().SelectMany(e => e.Inputs)
                   .OfType<DTSFArrayInput>().SelectMany(e => e.Elements)
                   .First(e => e.Id == "SEND_TO_SCM_BUTTON");
                if (sendToScmButton != null)
                {
                    // Clicking the button runs Execute_SendToScmCommand.
                    sendToScmButton.PerformActionCommand = _sendToScmCommand;
                }

                // Startup and the send command also start the monitor, so each start is guarded by
                // IsRunning to avoid starting it twice.
                if (!_monitorService.IsRunning)
                {
                    _monitorService.Start(1000);
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, new ReturnValue { Value = result, Type = nameof(DTSFFeature) }, null), LogLevel.DEBUG);
                return result;
            }
            catch (Exception e)
            {
                // Any failure, including a missing send button, is logged here, and the caller
                // then receives null instead of a feature.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred", _sourceFile, sourceMethod, null, null, e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            return null;
        }

        /// <inheritdoc/>
        public override void Shutdown()
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            // The monitor is stopped only if it is running, so calling Shutdown twice is harmless.
            if (_monitorService.IsRunning)
            {
                _monitorService.Stop();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <inheritdoc/>
        public override void Startup()
        {
            // Uses the same guarded start as ReadInitialState, so whichever of the two runs first
            // starts the monitor.
            if (!_monitorService.IsRunning)
            {
                _monitorService.Start(1000);
            }
        }

        /// <summary>
        /// Reads each override parameter with the SCM flag and the cache update requested. Each
        /// result is kept for row building and also registered with the monitor service.
        /// </summary>
        private void ReadOverrideParameterValues()
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            foreach (var parameter in _overrideParameterIds)
            {
                // For example, "S4910-25" is read as "S4910-25.1.1".
                var refreshedParam = _dataService.Read(parameter + ".1.1", ReadWriteFlags.SCM, updateCache: true);
                // A read that returns null is skipped, so the grid can have fewer than 36 rows.
                if (refreshedParam != null)
                {
                    _parameters.Add(refreshedParam);
                    _monitorService.AddParameter(refreshedParam);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Rebuilds the grid rows from _parameters. Each row gets a status dropdown and a
        /// ModifiedOverrideValue, with event handlers wired according to the parameter's data type.
        /// Afterwards the method sets the column bindings and shows a modal notice.
        /// </summary>
        private void PrepareGrid(DTSFGRidInput grid)
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "Grid", Value = grid, Type = nameof(DTSFGRidInput) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }
            // The rows are replaced on every call, so the list is created if it is missing and
            // emptied if it already has rows.
            if (grid.Items == null)
            {
                grid.Items = new List<GridItem>();
            }
            grid.Items.Clear();

            foreach (var parameter in _parameters)
            {
                // A failure while building one row is logged and only that row is left out. The
                // remaining parameters still get rows.
                try
                {
                    var item = new GridItem();
                    var overrideStatusCellDropdown = new DTSFDropdownInput();
                    // The option indices are what the handlers test: 0 is Auto, 1 is On and 2 is
                    // Off.
                    overrideStatusCellDropdown.Options.Add(new DTSFDropdownItem { Index = 0, Text = _metadataService.TranslationMetadata.Get(CommandStrings.OverrideStatus_Auto_Text) });
                    overrideStatusCellDropdown.Options.Add(new DTSFDropdownItem { Index = 1, Text = _metadataService.TranslationMetadata.Get(CommandStrings.OverrideStatus_On_Text) });
                    overrideStatusCellDropdown.Options.Add(new DTSFDropdownItem { Index = 2, Text = _metadataService.TranslationMetadata.Get(CommandStrings.OverrideStatus_Off_Text) });
                    // Every row starts with the status Off. Off makes ValidateValueAgainstLimit
                    // refuse value entry until the user picks On.
                    overrideStatusCellDropdown.SelectedOption = overrideStatusCellDropdown.Options[2];
                    // Selecting a status in this dropdown is handled by
                    // OverrideStatusCellDropdown_PropertyChanged.
                    overrideStatusCellDropdown.PropertyChanged += OverrideStatusCellDropdown_PropertyChanged;

                    item.AttachProperty(ATTACHED_PROPERTY_OVERRIDE_STATUS, overrideStatusCellDropdown);

                    // The ModifiedOverrideValue holds the parameter, its status dropdown and the
                    // services. It is the object stored in _modifiedParametersCollection when the
                    // row has a pending edit.
                    var modifiedValue = new ModifiedOverrideValue(parameter, overrideStatusCellDropdown, _metadataService, _dataService);
                    // An ENUM parameter is edited through the Items dropdown. Any other type is
                    // edited through typed text, which raises NewValueChanged.
                    if (parameter.DataType == ValueDataType.ENUM)
                    {
                        modifiedValue.Items.PropertyChanged += NewValueDropdownCell_PropertyChanged;
                        // NewValueDropdownCell_PropertyChanged looks up this attachment on the
                        // dropdown to find its row's ModifiedOverrideValue. A dropdown without it
                        // is ignored.
                        modifiedValue.Items.AttachProperty(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, modifiedValue);
                    }
                    else
                    {
                        modifiedValue.NewValueChanged += ModifiedValue_NewValueChanged;
                    }

                    // Sets the shown current value once at build time. Later refreshes arrive
                    // through Parameter_PropertyChanged.
                    SetModifiedOverrideDisplayValue(modifiedValue, parameter);
                    // Subscribes to the parameter so that a refreshed DisplayValue updates this
                    // row.
                    parameter.PropertyChanged += Parameter_PropertyChanged;

                    // The dropdown and the row both carry the ModifiedOverrideValue (an attached
                    // property is never overwritten, so nothing else is attached to the row under
                    // this key), and lookups by this key on a row yield the ModifiedOverrideValue.
                    overrideStatusCellDropdown.AttachProperty(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, modifiedValue);
                    item.AttachProperty(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, modifiedValue);

                    // The row is labeled with the parameter's display name.
                    item.Name = parameter.DisplayName;
                    grid.Items.Add(item);
                }
                catch (Exception e)
                {
                    // The row is skipped and the loop goes on to the next parameter.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred", _sourceFile, sourceMethod, null, null, e), LogLevel.ERROR);
                }
            }

            // Column bindings are chosen by DisplayOrder. Orders 1 to 4 bind to the Desired and
            // Current paths, and order 5 binds to ComboBox as a text column. Columns with any
            // other order keep their metadata bindings.
            foreach (var column in grid.Columns)
            {
                switch (column.DisplayOrder)
                {
                    case 1:
                        {
                            column.BindingPropertyName = "Desired.RawValue.DisplayName";
                        }
                        break;
                    case 2:
                        {
                            column.BindingPropertyName = "Desired.Units";

                            break;
                        }
                    case 3:
                        {
                            column.BindingPropertyName = "Current.RawValue.DisplayValue";
                            break;
                        }
                    case 4:
                        {
                            column.BindingPropertyName = "Current.Units";
                            break;
                        }

                    case 5:
                        {
                            // The fifth column is bound to ComboBox and forced to the Text input
                            // type.
                            column.BindingPropertyName = "ComboBox";
                            column.Type = DTSFInputType.Text;
                            break;
                        }

                }
            }

            // Every time the grid is prepared, this modal notice with a single OK button is shown
            // before the method returns.
            var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
            var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get(DataServiceHelperStrings.MDF_NOT_DOWNLOADED_TOINVERTER), MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
            dialogContext.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
            dialogService.CreateDialog(dialogContext).ShowDialog();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Updates parameter value text on instance of refresh.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Parameter_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A parameter raises its refreshed value as DisplayValue. It updates the first grid row
            // bound to the same parameter ID and then stops.
            if (sender is IParameter parameter && _grid != null && e.PropertyName.Equals(nameof(IParameter.DisplayValue)))
            {
                // Walks every row. A row without a ModifiedOverrideValue attachment, or one bound
                // to another parameter ID, is passed over.
                foreach (var item in _grid.Items)
                {
                    if (item.TryGetAttachedPropertyValue(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, out ModifiedOverrideValue modifiedOverrideValue) &&
                        modifiedOverrideValue.ParameterValue1.ID == parameter.ID)
                    {
                        SetModifiedOverrideDisplayValue(modifiedOverrideValue, parameter);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the modified override value display data based on incoming
        /// parameter and its data type.
        /// </summary>
        /// <param name="modifiedValue">The modified value.</param>
        /// <param name="parameter">The parameter.</param>
        private void SetModifiedOverrideDisplayValue(ModifiedOverrideValue modifiedValue, IParameter parameter)
        {
            // Logs the entry with both arguments when DEBUG logging is enabled.
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = "modifiedValue", Value = modifiedValue, Type = nameof(ModifiedOverrideValue) });
                args.Add(new Argument { Name = "parameter", Value = parameter, Type = nameof(IParameter) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }

            // A parameter with no display value is shown with the translated Off text.
            if (parameter.DisplayValue != null)
            {
                // An ENUM value is shown unchanged and skips the range check.
                if (parameter.DataType == ValueDataType.ENUM)
                {
                    modifiedValue.DisplayValue = parameter.DisplayValue;
                }
                else if (double.TryParse(parameter.DisplayValue, out var value))
                {
                    // A numeric value is checked against the parameter's Min and Max after both
                    // are converted to the current unit. A missing unit family is passed as an
                    // empty string. A display value that does not parse as a double leaves the
                    // shown value unchanged.
                    var unitFamily = parameter.Properties.UnitFamily != null
                       ? parameter.Properties.UnitFamily
                       : string.Empty;
                    _dataService.UoMService.ConvertToCurrent(parameter.Properties.Max, parameter.Properties.UnitMnemonic, unitFamily, out var unit, out object max);
                    _dataService.UoMService.ConvertToCurrent(parameter.Properties.Min, parameter.Properties.UnitMnemonic, unitFamily,out var temp, out object min);

                    var minValue = Convert.ToDouble(min);
                    var maxValue = Convert.ToDouble(max);

                    // For example, with limits converted to 0 and 100, a display value of 150 is
                    // shown as the Off text, while 100 is inside the range and shown as is.
                    if (value < minValue || value > maxValue)
                    {
                        modifiedValue.DisplayValue = _metadataService.TranslationMetadata.Get(CommandStrings.OverrideStatus_Off_Text);
                    }
                    else
                    {
                        modifiedValue.DisplayValue = parameter.DisplayValue;
                    }
                }
            }
            else
            {
                modifiedValue.DisplayValue = _metadataService.TranslationMetadata.Get(CommandStrings.OverrideStatus_Off_Text);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Handles a new selection in an ENUM row's value dropdown. The selected option index is
        /// treated as the desired value: it is validated, compared with the module's raw value, and
        /// the row's pending entry is added, replaced or dropped to match.
        /// </summary>
        private void NewValueDropdownCell_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only SelectedOption changes on a dropdown that carries a ModifiedOverrideValue
            // attachment are handled. Other property changes are ignored.
            if (sender is DTSFDropdownInput newValueCellDropdown && e.PropertyName.Equals("SelectedOption") &&
                newValueCellDropdown.TryGetAttachedPropertyValue(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, out ModifiedOverrideValue modifiedOverrideValue))
            {
                // The method name is written out as text for the log entries.
                var sourceMethod = "NewValueDropdownCell_PropertyChanged";
                if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                {
                    var args = new List<Argument>();
                    args.Add(new Argument { Name = nameof(sender), Value = sender, Type = "object" });
                    args.Add(new Argument { Name = nameof(e), Value = e, Type = "string" });
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
                }
                if (modifiedOverrideValue != null)
                {
                    // The option index is validated as text. For example, index 3 is checked as
                    // "3" against the parameter's MinLimit and MaxLimit, and the check also
                    // requires the row's status to be On.
                    if (!ValidateValueAgainstLimit(modifiedOverrideValue, newValueCellDropdown.SelectedOption.Index.ToString()))
                    {
                        // The entry failed validation. If the status was also changed, the pending
                        // entry is kept and its value reset to the module's value (as for a typed
                        // value). If only the value was changed, the pending entry is dropped.
                        if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && modifiedOverrideValue.DesiredStatusIsDirty)
                        {
                            _modifiedParametersCollection[modifiedOverrideValue.BindedParameter.ID].DesiredValue = Convert.ToDouble(modifiedOverrideValue.ParameterValue1.RawValue.Value);
                        }
                        else if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID))
                        {
                            _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                        }
                    }
                    else if (newValueCellDropdown.SelectedOption.Index != Convert.ToDouble(modifiedOverrideValue.ParameterValue1.RawValue.Value))
                    {
                        // The selection differs from the module's value. Any earlier entry for
                        // this ID is removed first, so Add below cannot throw on a duplicate key.
                        if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID))
                        {
                            _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                        }

                        // The entry added is the row's own ModifiedOverrideValue, so the status
                        // already stored on it is kept.
                        _modifiedParametersCollection.Add(modifiedOverrideValue.BindedParameter.ID, modifiedOverrideValue);

                        modifiedOverrideValue.DesiredValueIsDirty = true;
                        // The index always parses, so DesiredValue becomes the option index. For
                        // example, option 2 gives 2.0.
                        if (double.TryParse(newValueCellDropdown.SelectedOption.Index.ToString(), out var desired))
                        {
                            _modifiedParametersCollection[modifiedOverrideValue.BindedParameter.ID].DesiredValue = desired;
                        }
                    }
                    else
                    {
                        // The selection matches the module's value again. The entry is dropped
                        // unless a status change is still pending on it.
                        if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && !modifiedOverrideValue.DesiredStatusIsDirty)
                        {
                            _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                        }
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            }
        }

        /// <summary>
        /// Handles a status change in a row's status dropdown. It sets which value cells can be
        /// edited, stores the chosen status on the row, and adds, keeps or drops the row's pending
        /// entry.
        /// </summary>
        private void OverrideStatusCellDropdown_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = nameof(sender), Value = sender, Type = "object" });
                args.Add(new Argument { Name = nameof(e), Value = e, Type = nameof(EventArgs) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }

            // Only SelectedOption changes on a dropdown carrying a ModifiedOverrideValue are
            // handled. The attachment is added after the handler is subscribed in PrepareGrid.
            if (sender is DTSFDropdownInput overrideStatusCellDropdown &&
                e.PropertyName.Equals("SelectedOption") &&
                overrideStatusCellDropdown.TryGetAttachedPropertyValue(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, out ModifiedOverrideValue modifiedOverrideValue))
            {
                // Index 0 (Auto) or 1 (On). Index 2 (Off) goes to the else branch.
                if (overrideStatusCellDropdown.SelectedOption.Index != 2)
                {
                    if (modifiedOverrideValue.ParameterValue1.DataType == ValueDataType.ENUM)
                    {
                        // An ENUM row's value dropdown is enabled only for On. Auto keeps it
                        // disabled.
                        modifiedOverrideValue.Items.IsEnabled = overrideStatusCellDropdown.SelectedOption.Index == 1;
                    }
                    else
                    {
                        // A typed-value row can be edited only for On. Auto keeps it read-only.
                        modifiedOverrideValue.IsReadOnly = overrideStatusCellDropdown.SelectedOption.Index != 1;
                    }

                    // The status must be stored before any value is entered, because
                    // ValidateValueAgainstLimit reads _DesiredStatus and accepts values only when
                    // it equals 1.
                    modifiedOverrideValue._DesiredStatus = (uint)overrideStatusCellDropdown.SelectedOption.Index;

                    // A value change is already pending, so the status is written onto that same
                    // entry and its desired value is kept.
                    if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && modifiedOverrideValue.DesiredValueIsDirty)
                    {
                        _modifiedParametersCollection[modifiedOverrideValue.BindedParameter.ID]._DesiredStatus = (uint)overrideStatusCellDropdown.SelectedOption.Index;
                    }
                    else if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID))
                    {
                        // No value change is pending, so the stored entry is replaced with this
                        // row's object, which carries the new status.
                        _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                        _modifiedParametersCollection.Add(modifiedOverrideValue.BindedParameter.ID, modifiedOverrideValue);
                    }
                    else
                    {
                        // First change for this row: the status alone makes it pending.
                        _modifiedParametersCollection.Add(modifiedOverrideValue.BindedParameter.ID, modifiedOverrideValue);
                    }

                    // Marks the status as changed. The value handlers check this flag before
                    // dropping an entry whose value was reverted or rejected.
                    modifiedOverrideValue.DesiredStatusIsDirty = true;
                }
                else
                {
                    // With the status set to Off, the entry is dropped only if no value change is
                    // pending; a pending value goes out with the Off status. The value cells are
                    // locked either way.
                    modifiedOverrideValue._DesiredStatus = (uint)overrideStatusCellDropdown.SelectedOption.Index;
                    if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && !modifiedOverrideValue.DesiredValueIsDirty)
                    {
                        _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                    }

                    modifiedOverrideValue.Items.IsEnabled = false;
                    modifiedOverrideValue.IsReadOnly = true;
                }

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Handles text typed into a numeric row. The text is validated and compared with the
        /// module's display value, and the row's pending entry is added, replaced or dropped to
        /// match.
        /// </summary>
        private void ModifiedValue_NewValueChanged(object sender, string newValue)
        {
            var sourceMethod = nameof(OverrideStatusCellDropdown_PropertyChanged);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = nameof(sender), Value = sender, Type = "object" });
                args.Add(new Argument { Name = "e", Value = newValue, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }

            // Only events raised by a ModifiedOverrideValue are handled.
            if (sender is ModifiedOverrideValue modifiedOverrideValue)
            {
                // A rejected entry has already shown its own message dialog inside
                // ValidateValueAgainstLimit.
                if (!ValidateValueAgainstLimit(modifiedOverrideValue, newValue))
                {
                    // The rejected text is cleared from the cell.
                    modifiedOverrideValue.Text = string.Empty;
                    if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && modifiedOverrideValue.DesiredStatusIsDirty)
                    {
                        // A status change is still pending, so the entry stays, with its value
                        // reset to the module's current display value.
                        _modifiedParametersCollection[modifiedOverrideValue.BindedParameter.ID].DesiredValue = Convert.ToDouble(modifiedOverrideValue.ParameterValue1.DisplayValue);
                    }
                    else if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID))
                    {
                        _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                    }
                }
                else if (Convert.ToDouble(newValue) != Convert.ToDouble(modifiedOverrideValue.ParameterValue1.DisplayValue))
                {
                    // The typed value differs from the module's value. Any earlier entry for this
                    // ID is removed first, so Add below cannot throw on a duplicate key.
                    if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID))
                    {
                        _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                    }

                    // The row's own object is stored, so any status already chosen on it goes out
                    // with the value.
                    _modifiedParametersCollection.Add(modifiedOverrideValue.BindedParameter.ID, modifiedOverrideValue);

                    modifiedOverrideValue.DesiredValueIsDirty = true;
                    // The text already parsed during validation, so DesiredValue becomes the typed
                    // number.
                    if(double.TryParse(newValue, out var desired))
                    {
                        _modifiedParametersCollection[modifiedOverrideValue.BindedParameter.ID].DesiredValue = desired;
                    }
                }
                else
                {
                    // The typed value equals the module's value. The entry is dropped unless a
                    // status change is still pending.
                    if (_modifiedParametersCollection.ContainsKey(modifiedOverrideValue.BindedParameter.ID) && !modifiedOverrideValue.DesiredStatusIsDirty)
                    {
                        _modifiedParametersCollection.Remove(modifiedOverrideValue.BindedParameter.ID);
                    }
                    // The cell text is cleared whether or not the entry is dropped.
                    modifiedOverrideValue.Text = string.Empty;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Rescales the desired value in place for entries whose OverrideDID is in the switch.
        /// Entries with any other DID, or with a null DID, are left unchanged. Because the
        /// dictionary holds the row objects, the rescaled values also replace what those rows held.
        /// Math.Round uses the default midpoint-to-even rounding.
        /// </summary>
        private void UpdateModifiedSCMParameterValues()
        {
            var sourceMethod = MethodBase.GetCurrentMethod()?.Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
            try
            {
                foreach (var modifiedParameter in _modifiedParametersCollection)
                {
                    // Each step in the chain is null-conditional. A null anywhere gives a null
                    // DID, which matches no case.
                    var overrideDid = modifiedParameter.Value?.BindedParameter?.Properties?.OverrideDID;
                    switch (overrideDid)
                    {
                        case "63654":
                            // For example, a DesiredValue of 315 becomes Math.Round(315 /
                            // 31.497568627451), which is about 10.0008, so 10 is stored.
                            modifiedParameter.Value.DesiredValue = Math.Round(modifiedParameter.Value.DesiredValue / 31.497568627451);
                            break;
                        case "63655":
                            modifiedParameter.Value.DesiredValue = Math.Round(modifiedParameter.Value.DesiredValue / 39.21568627);
                            break;
                        case "63650":
                            // For example, a DesiredValue of 1020 becomes Math.Round((1020 - 510)
                            // / 7.8039216), which is about 65.35, so 65 is stored.
                            modifiedParameter.Value.DesiredValue = Math.Round((modifiedParameter.Value.DesiredValue - 510) / 7.8039216);
                            break;
                        case "63653":
                            modifiedParameter.Value.DesiredValue = Math.Round((modifiedParameter.Value.DesiredValue - 135.00) / 2.13725490);
                            break;
                        case "4875":
                        case "5057":
                        case "5069":
                            // These three DIDs are inverted against 100. For example, 30 becomes
                            // 70.
                            modifiedParameter.Value.DesiredValue = 100.0 - modifiedParameter.Value.DesiredValue;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and stops the loop. Entries already rescaled keep their new
                // values.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred", _sourceFile, sourceMethod, null, null, e), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", _sourceFile, sourceMethod, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// The send button is enabled only while at least one edit is pending.
        /// </summary>
        private bool CanExecute_SendToScmCommand(object e)
        {
            return _modifiedParametersCollection.Count > 0;
        }

        /// <summary>
        /// Sends all pending edits. It stops the monitor, writes the values on a worker task while
        /// a progress dialog is shown, and then reports failure or success. Finally it clears every
        /// row's text and dirty flags, empties the pending collection and restarts the monitor.
        /// </summary>
        private async void Execute_SendToScmCommand(object obj)
        {
            var operationName = "Execute_SendToScmCommand";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, operationName, null, null, null), LogLevel.DEBUG);
            // The monitor is stopped so that parameters are not polled while the writes run. It is
            // restarted at the end.
            if (_monitorService.IsRunning)
            {
                _monitorService.Stop();
            }
            var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
            // An indeterminate progress dialog with no result buttons.
            var progressDialog = new DialogContext(_metadataService.TranslationMetadata.Get(CommandStrings.SCMOverride_UpdateInProgress), MessageType.NonSpecific, ResultSelectionOptions.None, DialogResult.None);
            progressDialog.ShowProgress = true;
            progressDialog.IsProgressIndeterminate = true;
            progressDialog.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
            var dialog = dialogService.CreateDialog(progressDialog);
            // Filled by the write task. It is read only after the task has been awaited.
            List<string> failedParameters = new List<string>();

            // The task is started before ShowDialog is called, so the write runs while the
            // progress dialog is up.
            var writingTask = Task.Run(() =>
            {
                try
                {
                    // Rescaling runs inside the task, before the key/value map is built, so the
                    // values written are the rescaled ones.
                    UpdateModifiedSCMParameterValues();
                    // The key is OverrideDID when it is set, and the plain DID otherwise.
                    // ToDictionary throws on duplicate keys. The catch below then logs the throw
                    // and lists every pending change as failed.
                    var statusValueToWrite = _modifiedParametersCollection.ToDictionary(k => k.Value.BindedParameter.Properties.OverrideDID ?? k.Value.BindedParameter.Properties.DID,
                               w => w.Value.FinalValueToWrite);

                    // The data service is cast to MSCMDataService, and its write returns the list
                    // of parameters that failed.
                    failedParameters = (_dataService as MSCMDataService).WriteStatusValueParameter(statusValueToWrite);
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred", _sourceFile, operationName, null, null, ex), LogLevel.ERROR);
                    // Any exception in the task marks every pending key as failed, so the failure
                    // dialog is shown.
                    failedParameters = _modifiedParametersCollection.Keys.ToList();
                }
                finally
                {
                    // The progress dialog's result is set to OK whether the write succeeded or
                    // threw.
                    progressDialog.Result = DialogResult.OK;
                }

                return true;
            });

            // The modal progress dialog is shown first, and the write task is awaited after it
            // returns.
            dialog.ShowDialog();
            await writingTask;

            // A failure dialog is shown when the service reports failed parameters or the write
            // threw inside the task.
            if (failedParameters?.Count > 0)
            {
                // One failure message covers any number of failed parameters. No parameter names
                // are shown.
                progressDialog = new DialogContext(_metadataService.TranslationMetadata.Get("RSC_MessageBox3072"), MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                progressDialog.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                dialog = dialogService.CreateDialog(progressDialog);
                dialog.ShowDialog();
            }
            else
            {
                // Success is reported only when the failure list is null or empty.
                progressDialog = new DialogContext(_metadataService.TranslationMetadata.Get(CommandStrings.SCMOverride_UpdateInProgress_SendToSCMSuccessful), MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                progressDialog.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                dialog = dialogService.CreateDialog(progressDialog);
                dialog.ShowDialog();
            }

            // Every row is reset whatever the outcome: its text is cleared and both dirty flags
            // are turned off. The status dropdowns keep their selections.
            foreach (var item in _grid.Items)
            {
                if (item.TryGetAttachedPropertyValue(ATTACHED_PROPERTY_OVERRIDE_PARAMETER, out ModifiedOverrideValue modifiedOverrideValue))
                {
                    modifiedOverrideValue.Text = null;
                    modifiedOverrideValue.DesiredValueIsDirty = false;
                    modifiedOverrideValue.DesiredStatusIsDirty = false;
                }
            }

            // Failed edits are dropped together with the successful ones and must be entered again
            // to be retried.
            _modifiedParametersCollection.Clear();
            // Restarts the monitor that was stopped at the start, unless something else has
            // already started it.
            if (!_monitorService.IsRunning)
            {
                _monitorService.Start(1000);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, operationName, null, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Returns true only if the row's status is On and the new value parses as a double within
        /// BindedParameter.MinLimit and MaxLimit, both limits included. Each rejection shows its
        /// own message dialog before false is returned.
        /// </summary>
        private bool ValidateValueAgainstLimit(ModifiedOverrideValue modifiedOverrideValue, string newValue)
        {
            var sourceMethod = "ValidateValueAgainstLimit";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>();
                args.Add(new Argument { Name = nameof(modifiedOverrideValue), Value = modifiedOverrideValue, Type = nameof(ModifiedOverrideValue) });
                args.Add(new Argument { Name = nameof(newValue), Value = newValue, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered", _sourceFile, sourceMethod, args, null, null), LogLevel.DEBUG);
            }

            // Any status other than 1 (On) rejects the value. That includes the initial Off and
            // Auto.
            if (modifiedOverrideValue._DesiredStatus != 1)
            {
                var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                var dialogContext = new DialogContext (_metadataService.TranslationMetadata.Get(C620DTSFStrings.MLResource_0015), MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                dialogContext.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting - override status is not On", _sourceFile, sourceMethod, null, new ReturnValue { Value = false, Type = "bool" }, null), LogLevel.DEBUG);
                return false;
            }

            // A limit that does not parse is read as 0. For example, limits "10" and "50" accept
            // 10 to 50, while a MaxLimit that fails to parse rejects every value above 0.
            double.TryParse(modifiedOverrideValue.BindedParameter.MinLimit, out var min);
            double.TryParse(modifiedOverrideValue.BindedParameter.MaxLimit, out var max);
            // The value is compared only after it has parsed. Text that fails to parse, such as an
            // empty string, is rejected in the else branch.
            if (double.TryParse(newValue, out var desired))
            {
                // The message shows the raw MinLimit text on a second line.
                if (desired < min)
                {
                    var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                    var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get(C620DTSFStrings.MLResource_0006) + Environment.NewLine + modifiedOverrideValue.BindedParameter.MinLimit, MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                    dialogContext.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                    dialogService.CreateDialog(dialogContext).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting - value is below the minimum limit", _sourceFile, sourceMethod, null, new ReturnValue { Value = false, Type = "bool" }, null), LogLevel.DEBUG);
                    return false;
                }
                else if (desired > max)
                {
                    // The message shows the raw MaxLimit text on a second line.
                    var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                    var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get(C620DTSFStrings.MLResource_0030) + Environment.NewLine + modifiedOverrideValue.BindedParameter.MaxLimit, MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                    dialogContext.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                    dialogService.CreateDialog(dialogContext).ShowDialog();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting - value is above the maximum limit", _sourceFile, sourceMethod, null, new ReturnValue { Value = false, Type = "bool" }, null), LogLevel.DEBUG);
                    return false;
                }
            }
            else
            {
                // Text that is not a number gets its own message.
                var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get(C620DTSFStrings.MLResource_0025), MessageType.NonSpecific, ResultSelectionOptions.OK, DialogResult.OK);
                dialogContext.Title = _metadataService.TranslationMetadata.Get("RSC_DialogTitle0005", TargetMetadataType.RESOURCE);
                dialogService.CreateDialog(dialogContext).ShowDialog();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting - value is not a number", _sourceFile, sourceMethod, null, new ReturnValue { Value = false, Type = "bool" }, null), LogLevel.DEBUG);
                return false;
            }

            // The value passed every check.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", _sourceFile, sourceMethod, null, new ReturnValue { Value = true, Type = "bool" }, null), LogLevel.DEBUG);
            return true;
        }
    }
}
