/*
 * Declares the enums that describe dynamic test screens: input control kinds, array orientation
 * and section kinds. Many members are aliases; for example, TextBoxInput, Text and TextBox all
 * equal TEXTBOX (6), so code may use any of these spellings.
 */
using BaseServices.Services;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DiagSession;
using BaseServices.Services.Connection;

namespace EltaNia.Models.Feature.DTSF
{                          
    public enum DTSFInputType {GRID, LABEL, CHECKBOX, ARRAY, TOGGLEBUTTON, BUTTON, TEXTBOX, DROPDOWN, SCMDATETIME, BP97HISTOGRAM, HYBRID, EVCCID, BOSCHCCU, CCU_Ixdalin = BOSCHCCU, TextBoxInput = TEXTBOX, DropdownInput = DROPDOWN, Text = TEXTBOX, Grid = GRID,
        Label = LABEL, Checkbox = CHECKBOX, ToggleButton = TOGGLEBUTTON, Button = BUTTON, Array = ARRAY, DropDown = DROPDOWN, TextBox = TEXTBOX, HybridGrid = HYBRID}

    public enum DTSFArrayOrientation {Horizontal, Vertical}

    /// <summary>
    /// The base sections run from 0 to 11, and StatusDisplay, CommandData and OperationStatus all
    /// equal Status (5). Routine starts at 100, so Action is 101 and DIAG_SECTION is 106, while
    /// Duplicate, Input and Info map back to Logs, Inputs and Title.
    /// </summary>
    public enum DTSFFeatureSectionType {Title, Instruction, Inputs, Monitors, Logs, Status, Footer, Outputs, DTSFOperation, Common, InputSection_DataGrid, PostDataGrid, STATUS = Status, StatusDisplay = Status,
        Monitor = Monitors, Log = Logs, CommandData = Status, OperationStatus = Status,
        // BMS sections, own values.
        Routine = 100, Action, TestStatusSection, TestInfo, OperatingStatus, MessageSection, DIAG_SECTION, Duplicate = Logs, FetTestElement = Inputs, Input = Inputs, Output = Outputs, Info = Title}
}
