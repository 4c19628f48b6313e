/*
 * Turns feature section rows into per-row view models that a panel binds to, and defines those
 * view models. The builder methods sort rows by display order and pick a view model class from
 * each row's RowType string. They preset display state from the row, such as colour, field
 * visibility or button state, and store the row itself in DataRow. The row view models later cast
 * DataRow back to a concrete row class, so a row and its view model must match in type. Their
 * commands send changed values through the Mediator singleton, keyed by a parameter ID taken from
 * the row.
 */
using Applications.Core;
using TorveTro.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// All members are static and keep no state between calls.
    /// </summary>
    public static class DataModelBuilder
    {
        /// <summary>
        /// Appends to the caller's collection in DisplayOrder. A row type not listed gets a plain
        /// base view model. Header rows are skipped.
        /// </summary>
        public static void GetDataModelPanelData(List<FendeDex.Models.GalrotecFeatureSectionRow> rows, ObservableCollection<DataModelPanel> dataModelPanels)
        {
            // One variable serves every iteration, but each path through the switch assigns a new
            // instance before it is used, so no view model is shared between rows.
            DataModelPanel dataModel = null;
            // OrderBy is stable, so rows with equal DisplayOrder keep their input order. The
            // target collection is never cleared here, so calling again with the same rows adds a
            // second set after the first.
            foreach (var row in rows.OrderBy(x => x.DisplayOrder))
            {
                // RowType is compared as an exact, case-sensitive string; "nameValue" or a
                // trailing space falls to the default case.
                switch (row.RowType)
                {
                    case "NameValue":
                        dataModel = new NameValueRowModelVM();
                        break;
                    // NameStatus and NameButtonStatus rows are cast to GalrotecStdRow to copy
                    // Color; a row of any other runtime class throws InvalidCastException here.
                    case "NameStatus":
                        dataModel = new NameStatusRowModelVM();
                        ((NameStatusRowModelVM)dataModel).Color = ((FendeDex.Models.GalrotecStdRow)row).Color;
                        break;
                    case "NameValueUnit":
                        dataModel = new NameValueUnitRowModelVM();
                        break;
                    case "NameValueStatus":
                        dataModel = new NameValueStatusRowModelVM();
                        break;
                    case "CustomUpDown":
                        // The spinner starts from the parameter's display value. The row's
                        // OptionalControls list is replaced by a copy sorted by DisplayOrder, so
                        // the caller's row object is changed.
                        dataModel = new CustomUpDownRowModelVM();
                        // A row with null OptionalControls counts as having no controls.
                        int controlsCount = ((FendeDex.Models.CustomUpDownRow)row).OptionalControls?.Count() ?? 0;
                        (dataModel as CustomUpDownRowModelVM).NumericDisplayValueText = row.Parameter.DisplayValue;
                        ((FendeDex.Models.CustomUpDownRow)row).OptionalControls = ((FendeDex.Models.CustomUpDownRow)row).OptionalControls?.OrderBy(x => x.DisplayOrder).ToList();
                        // Visibility is set only for 1, 2 or 3 controls. Visibility fields start
                        // at their default, Visible, so a null list or any other count leaves all
                        // six fields Visible. The first unit is collapsed in every handled count.
                        if(((FendeDex.Models.CustomUpDownRow)row).OptionalControls != null)
                        {
                            if (controlsCount == 1)
                            {
                                (dataModel as CustomUpDownRowModelVM).FirstParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).FirstParameterValueVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterValueVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterValueVisible = Visibility.Collapsed;
                            }
                            // Example: two controls show the first value, the second value and the
                            // second unit, while the third pair stays collapsed.
                            if (controlsCount == 2)
                            {
                                (dataModel as CustomUpDownRowModelVM).FirstParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).FirstParameterValueVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterUnitVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterValueVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterValueVisible = Visibility.Collapsed;
                            }
                            // Three controls show every value field and the second and third
                            // units.
                            if (controlsCount == 3)
                            {
                                (dataModel as CustomUpDownRowModelVM).FirstParameterUnitVisible = Visibility.Collapsed;
                                (dataModel as CustomUpDownRowModelVM).FirstParameterValueVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterUnitVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).SecondParameterValueVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterUnitVisible = Visibility.Visible;
                                (dataModel as CustomUpDownRowModelVM).ThirdParameterValueVisible = Visibility.Visible;
                            }
                        }

                        // This runs after the count-based settings, so a hidden header row
                        // collapses all three unit fields whatever the count; value fields are
                        // left as set above. Only a value equal to false triggers it.
                        if (((FendeDex.Models.CustomUpDownRow)row).HeaderRowVisible == false)
                        {
                            (dataModel as CustomUpDownRowModelVM).FirstParameterUnitVisible = Visibility.Collapsed;
                            (dataModel as CustomUpDownRowModelVM).SecondParameterUnitVisible = Visibility.Collapsed;
                            (dataModel as CustomUpDownRowModelVM).ThirdParameterUnitVisible = Visibility.Collapsed;
                        }

                        break;
                    // The NameButtonStatus type maps to NameButtonLableRowModelVM, whose send
                    // command later reads the row's status and button parameters.
                    case "NameButtonStatus":
                        dataModel = new NameButtonLableRowModelVM();
                        ((NameButtonLableRowModelVM)dataModel).Color = ((FendeDex.Models.GalrotecStdRow)row).Color;
                        break;
                    // Any other RowType, Header included, gets a plain DataModelPanel.
                    default:
                        dataModel = new DataModelPanel();
                        break;
                }
                // DataRow is assigned only after the switch, so the per-type setup above reads the
                // row directly and not through the view model.
                if (row.RowType != "Header")
                {
                    // A list entry is added for each non-header row.
                    dataModel.DataRow = row;
                    dataModelPanels.Add(dataModel);
                }
            }
        }

        /// <summary>
        /// Groups are formed by Header rows. Each row, Header or not, gets its own view model with
        /// that row as DataRow.
        /// </summary>
        public static ObservableCollection<DataModelPanel> GetDataModelPanelDataForHeader(List<FendeDex.Models.GalrotecFeatureSectionRow> rows)
        {
            // A new collection is returned on each call instead of appending to one the caller
            // owns.
            ObservableCollection<DataModelPanel> dataModelPanels = new ObservableCollection<DataModelPanel>();
            DataModelPanel dataModel = null;
            // No RowType is examined: typed rows also become plain DataModelPanel instances, so
            // none of the type-specific state or commands are set up.
            foreach (var row in rows.OrderBy(x => x.DisplayOrder))
            {
                dataModel = new DataModelPanel();

                dataModel.DataRow = row;
                dataModelPanels.Add(dataModel);
            }
            return dataModelPanels;
        }

        /// <summary>
        /// Builds the collection for rows whose DisplayOrder is text. Every row is added and none
        /// is filtered. The button state of toggle rows is derived from parameter values.
        /// </summary>
        public static ObservableCollection<DataModelPanel> GetDataModelPanelDataForNorledor(List<NorledorSectionRow> norledorFeatureSectionRow)
        {
            ObservableCollection<DataModelPanel> dataModelPanels = new ObservableCollection<DataModelPanel>();

            // DisplayOrder is parsed as an integer, so "2" sorts before "10", unlike string order.
            // Text that does not parse sorts last as int.MaxValue and keeps its input order.
            // Example: "10", "x", "2" gives "2", "10", "x".
            foreach (var row in norledorFeatureSectionRow.OrderBy(x =>
            {
                int displayOrder;
                return int.TryParse(x.DisplayOrder, out displayOrder) ? displayOrder : int.MaxValue;
            }))
            {
                // Starts as a plain DataModelPanel. The switch has no default, so a RowType not
                // listed keeps this instance.
                DataModelPanel dataModel = new DataModelPanel();
                switch (row.RowType)
                {
                    case "NameValue":
                        dataModel = new NameValueRowModelVM();
                        break;
                    case "NameStatus":
                        dataModel = new NameStatusRowModelVM();
                        ((NameStatusRowModelVM)dataModel).Color = row.Color;
                        break;
                    case "NameValueStatus":
                        dataModel = new NameValueStatusRowModelVM();
                        break;
                    case "NameVersion":
                        dataModel = new NameVersionRowModelVM();
                        break;
                    case "NameValueUnit":
                        dataModel = new NameValueUnitRowModelVM();
                        break;
                    case "NameValueButton":
                        dataModel = new NameValueButtonRowModelVM();
                        break;
                    case "NameValueButtonToggle":
                        dataModel = new NameValueButtonToggleRowModelVM();
                        break;
                    case "NameValueTextButtonToggle":
                        dataModel = new NameValueTextButtonToggleRowModel();
                        break;

                }

                // When the value field is visible, the value parameter decides, even if the button
                // is also visible. When only the button is visible, the button parameter decides,
                // and when both are hidden the state is off. A parameter on a hidden side is never
                // read. On means IsInterValue returns exactly 1, so "1.7" is on while "2" and
                // "0.9" are off. NameValueButtonToggle rows always start off.
                if (row.RowType == "NameValueButton")
                {
                    if (row.ValueVisible && !row.ButtonVisible && IsInterValue(row.ValueParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueButtonRowModelVM).IsButtonOn = true;
                    }
                    else if (!row.ValueVisible && row.ButtonVisible && IsInterValue(row.ButtonParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueButtonRowModelVM).IsButtonOn = true;
                    }
                    else if (row.ValueVisible && row.ButtonVisible && IsInterValue(row.ValueParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueButtonRowModelVM).IsButtonOn = true;
                    }
                    else
                    {
                        (dataModel as NameValueButtonRowModelVM).IsButtonOn = false;
                    }
                }
                else if (row.RowType == "NameValueTextButtonToggle")
                {
                    // The same rules apply as above. The as-cast cannot give null, because the
                    // same RowType value chose this class in the switch.
                    if (row.ValueVisible && !row.ButtonVisible && IsInterValue(row.ValueParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueTextButtonToggleRowModel).IsButtonOn = true;
                    }
                    else if (!row.ValueVisible && row.ButtonVisible && IsInterValue(row.ButtonParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueTextButtonToggleRowModel).IsButtonOn = true;
                    }
                    else if (row.ValueVisible && row.ButtonVisible && IsInterValue(row.ValueParameter.DisplayValue) == 1)
                    {
                        (dataModel as NameValueTextButtonToggleRowModel).IsButtonOn = true;
                    }
                    else
                    {
                        (dataModel as NameValueTextButtonToggleRowModel).IsButtonOn = false;
                    }
                }


                else if (row.RowType == "NameValueButtonToggle")
                {
                    (dataModel as NameValueButtonToggleRowModelVM).IsButtonOn = false;
                }
                // Every row is added whatever its RowType, including Header rows, which
                // GetDataModelPanelData leaves out.
                dataModel.DataRow = row;
                dataModelPanels.Add(dataModel);
            }
            return dataModelPanels;
        }

        /// <summary>
        /// Returns the integer part of a numeric string, truncated toward zero, or 0 when the text
        /// does not parse as a double, null included. Examples: "1.9" gives 1, "-1.5" gives -1,
        /// "abc" gives 0. Both parses use the current culture, and a result of 0 cannot tell "0"
        /// apart from unreadable text.
        /// </summary>
        public static int IsInterValue(string displayValue )
        {
            double intvalue;  
            if( double.TryParse ( displayValue, out intvalue ) )
            {
                return (int)Convert.ToDouble(displayValue);
            }
            else
            {
                return 0;
            }   
        }
    }

    /// <summary>
    /// This is the base for every row view model. DataRow keeps the source row as object, and the
    /// derived command handlers cast it back to the concrete row class they expect.
    /// </summary>
    public class DataModelPanel : ViewModel
    {
        private object dataRow;
        public object DataRow
        {
            get { return dataRow; }
            set { SetPropertyValue(ref dataRow, value); }
        }
    }

    /// <summary>
    /// Carries the status colour string that both builders copy from a NameStatus row.
    /// </summary>
    public class NameStatusRowModelVM : DataModelPanel
    {
        private string color;
        public string Color
        {
            get { return color; }
            set { color = value; SetPropertyValue(ref color, value); }
        }
    }

    public class NameValueRowModelVM : DataModelPanel
    { }

    public class NameValueUnitRowModelVM : DataModelPanel
    { }

    /// <summary>
    /// Editable value row: a key down marks the field as being edited and records the value seen at
    /// the first edit. Losing focus restores the normal background and sends the row's current
    /// value to the Mediator.
    /// </summary>
    public class NameValueStatusRowModelVM : DataModelPanel
    {
        #region Constructor & Proprties
        /// <summary>
        /// The pattern allows one or more characters drawn only from digits, '.', '/' and '-'.
        /// </summary>
        private string textValidationValue = "^[0-9./-]+$";
        public NameValueStatusRowModelVM()
         {
            NotifyValueOnLostFocusCommand = new RelayCommand(Execute_NotifyValueOnLostFocusCommand, CanExecute_NotifyValueOnLostFocusCommand);
            NotifyValueOnKeyDownCommand = new RelayCommand(Execute_NotifyValueOnKeyDownCommand, CanExecute_NotifyValueOnKeyDownCommand);
            // The flag starts false so that the first key down can record the original value.
            OrignalValueUpdated = false;
        }

        public string TextValidationValue 
        {
            get { return textValidationValue; }
            set { SetPropertyValue(ref textValidationValue, value); }
        }
        #endregion Constructor & Proprties

        #region Commands
        public ICommand NotifyValueOnLostFocusCommand { get; set; }
        public ICommand NotifyValueOnKeyDownCommand { get; set; }
        /// <summary>
        /// Field initializers run before the constructor body, so this brush is read from
        /// Application.Current resources when the view model is created, which needs
        /// Application.Current to be set.
        /// </summary>
        private System.Windows.Media.Brush backGroundColor = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(Convert.ToString(Application.Current.Resources["UI.TextElement.TextBox.BackGround"]));
        public System.Windows.Media.Brush BackGroundColor
        {
            get { return backGroundColor; }
            set { SetPropertyValue(ref backGroundColor, value); }
        }

        private string orignalValue;
        public string OrignalValue
        {
            get { return orignalValue; }
            set { SetPropertyValue(ref orignalValue, value); }
        }

        private bool orignalValueUpdated;
        public bool OrignalValueUpdated
        {
            get { return orignalValueUpdated; }
            set { SetPropertyValue(ref orignalValueUpdated, value); }
        }

        private string modifiedValue;
        public string ModifiedValue
        {
            get { return modifiedValue; }
            set { SetPropertyValue(ref modifiedValue, value); }
        }

        private string status;
        public string Status
        {
            get { return status; }
            set { SetPropertyValue(ref status, value); }
        }

        private bool CanExecute_NotifyValueOnLostFocusCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// The value sent is read from the row's ValueParameter, not from the text box. It goes to
        /// the Mediator with that parameter's ID. DataRow must be a GalrotecStdRow, or the cast
        /// throws.
        /// </summary>
        private void Execute_NotifyValueOnLostFocusCommand(object obj)
        {
            BackGroundColor = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(
                Convert.ToString(Application.Current.Resources["UI.TextElement.TextBox.BackGround"]));

            FendeDex.Models.GalrotecStdRow galrotecStdRow = (FendeDex.Models.GalrotecStdRow)DataRow;
            ModifiedValue = galrotecStdRow.ValueParameter.DisplayValue;

            Mediator.Instance.OnModifyValueFCCCOnfiguration(galrotecStdRow.ValueParameter.ID, ModifiedValue);
            
        }

        private bool CanExecute_NotifyValueOnKeyDownCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// The pre-edit value is captured only while OrignalValueUpdated is false and the stored
        /// value differs from the display value. The flag then stays true, as this class never
        /// clears it, so later key presses keep the first capture.
        /// </summary>
        private void Execute_NotifyValueOnKeyDownCommand(object obj)
        {
            BackGroundColor = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(
                Convert.ToString(Application.Current.Resources["UI.ColorPalette.RectangleFill"]));

            FendeDex.Models.GalrotecStdRow galrotecStdRow = (FendeDex.Models.GalrotecStdRow)DataRow;
            
            if (OrignalValue != galrotecStdRow.ValueParameter.DisplayValue && !OrignalValueUpdated)
            {
                OrignalValue = galrotecStdRow.ValueParameter.DisplayValue;
                OrignalValueUpdated = true;
            }
        }

        #endregion Commands
    }

    public class NameVersionRowModelVM : DataModelPanel
    { }

    /// <summary>
    /// Integer spinner row: the two commands change NumericDisplayValueText by one and send the new
    /// text with the row parameter's ID to the Mediator. The builder presets the six visibility
    /// properties from the control count.
    /// </summary>
    public class CustomUpDownRowModelVM : DataModelPanel
    {

        #region Commands
        public ICommand NumericDecreaseButtonCommand { get; set; }
        public ICommand NumericIncreaseButtonCommand { get; set; }
        #endregion Commands
        /// <summary>
        /// Digits, '/' and '-' only, one or more; unlike the status row, '.' is not allowed.
        /// </summary>
        private string textValidationValue = "^[0-9/-]+$";
        /// <summary>
        /// Starts at "0"; GetDataModelPanelData overwrites it with the row parameter's display
        /// value.
        /// </summary>
        private string numericDisplayValueText = "0";
        private Visibility firstParameterUnitVisible;
        private Visibility secondParameterUnitVisible;
        private Visibility thirdParameterUnitVisible;
        private Visibility firstParameterValueVisible;
        private Visibility secondParameterValueVisible;
        private Visibility thirdParameterValueVisible;
        private string parameterUnitText;

        #region Constructor & Propeties
        public CustomUpDownRowModelVM()
        {
            NumericDecreaseButtonCommand = new RelayCommand(Execute_NumericDecreaseButtonCommand, CanExecute_NumericDecreaseButtonCommand);
            NumericIncreaseButtonCommand = new RelayCommand(Execute_NumericIncreaseButtonCommand, CanExecute_NumericIncreaseButtonCommand);

        }

        public string TextValidationValue
        {
            get { return textValidationValue; }
            set { SetPropertyValue(ref textValidationValue, value); }
        }

        public string NumericDisplayValueText
        {
            get { return numericDisplayValueText; }
            set { SetPropertyValue(ref numericDisplayValueText, value); }
        }

        public Visibility FirstParameterUnitVisible
        {
            get { return firstParameterUnitVisible; }
            set { SetPropertyValue(ref firstParameterUnitVisible, value); }
        }

        public Visibility SecondParameterUnitVisible
        {
            get { return secondParameterUnitVisible; }
            set { SetPropertyValue(ref secondParameterUnitVisible, value); }
        }
        public Visibility ThirdParameterUnitVisible
        {
            get { return thirdParameterUnitVisible; }
            set { SetPropertyValue(ref thirdParameterUnitVisible, value); }
        }

        public Visibility FirstParameterValueVisible
        {
            get { return firstParameterValueVisible; }
            set { SetPropertyValue(ref firstParameterValueVisible, value); }
        }

        public Visibility SecondParameterValueVisible
        {
            get { return secondParameterValueVisible; }
            set { SetPropertyValue(ref secondParameterValueVisible, value); }
        }
        public Visibility ThirdParameterValueVisible
        {
            get { return thirdParameterValueVisible; }
            set { SetPropertyValue(ref thirdParameterValueVisible, value); }
        }

        public string ParameterUnitText
        {
            get { return parameterUnitText; }
            set { SetPropertyValue(ref parameterUnitText, value); }
        }


        #endregion Constructor & Proprties

        /// <summary>
        /// The decrease stops at zero: from "0" or a negative value such as "-3", nothing changes
        /// and nothing is sent. The text is parsed as a 16-bit integer, so text that is not a whole
        /// number from -32768 to 32767 throws FormatException or OverflowException.
        /// </summary>
        private void Execute_NumericDecreaseButtonCommand(object obj)
        {
            if (Convert.ToInt16(NumericDisplayValueText) > 0)
            {
                NumericDisplayValueText = (Convert.ToInt16(NumericDisplayValueText) - 1).ToString();
                FendeDex.Models.CustomUpDownRow galrotecStdRow = (FendeDex.Models.CustomUpDownRow)DataRow;
                Mediator.Instance.OnNumericIncreaseButtonClicked(galrotecStdRow.Parameter.ID, NumericDisplayValueText);
            }
        }

        private bool CanExecute_NumericDecreaseButtonCommand(object obj)
        {
            return true;
        }

        private bool CanExecute_NumericIncreaseButtonCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// There is no upper bound check. Int16 plus 1 is computed as int, so "32767" becomes
        /// "32768", and the next click throws OverflowException when that text is parsed. Example:
        /// "4" becomes "5", and "5" is sent with the parameter ID.
        /// </summary>
        private void Execute_NumericIncreaseButtonCommand(object obj)
        {
            NumericDisplayValueText = (Convert.ToInt16(NumericDisplayValueText) + 1).ToString();
            FendeDex.Models.CustomUpDownRow galrotecStdRow = (FendeDex.Models.CustomUpDownRow)DataRow;
            Mediator.Instance.OnNumericIncreaseButtonClicked(galrotecStdRow.Parameter.ID, NumericDisplayValueText);
        }
    }

    /// <summary>
    /// Send-button row: each click asks for the opposite of the current status. It writes 1 to the
    /// button parameter when the status parameter reads 0, and 0 otherwise.
    /// </summary>
    public class NameButtonLableRowModelVM : DataModelPanel
    {
        public ICommand SendButtonClickCommand { get; set; }

        /// <summary>
        /// The caption is read once from the BTN_SEND application resource when the view model is
        /// created.
        /// </summary>
        private string buttonValue = Application.Current.Resources["BTN_SEND"].ToString();
        private string color;

        public NameButtonLableRowModelVM()
        {
            SendButtonClickCommand = new RelayCommand(Execute_SendButtonClickCommand, CanExecute_SendButtonClickCommand);
        }

        private bool CanExecute_SendButtonClickCommand(object obj)
        {
            return true;
        }

        private void Execute_SendButtonClickCommand(object obj)
        {
            FendeDex.Models.GalrotecStdRow galrotecStdRow = (FendeDex.Models.GalrotecStdRow)DataRow;
            if(Convert.ToDouble(galrotecStdRow.StatusParameter.DisplayValue) == 0)
            {
                Mediator.Instance.OnNumericIncreaseButtonClicked(galrotecStdRow.ButtonParameter.ID, 1);
            }
            else
            {
                Mediator.Instance.OnNumericIncreaseButtonClicked(galrotecStdRow.ButtonParameter.ID, 0);
            }
        }

        public string ButtonValue
        {
            get { return buttonValue; }
            set { SetPropertyValue(ref buttonValue, value); }
        }

        public string Color
        {
            get { return color; }
            set { SetPropertyValue(ref color, value); }
        }
    }
}
