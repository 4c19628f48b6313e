/*
 * Models a grid input and its rows. DTSFGRidInput holds column definitions and a list of GridItem
 * rows, and each column names the row property it binds to and carries a DisplayOrder. GridItem is
 * a wide row record. Some of its setters go through SetPropertyValue and others assign the field
 * directly. Subclasses add IParameter values, a status, a dropdown input and a custom parameter.
 * GridItemCheckChangedEventArgs pairs a row Id with its checked state, and DTSFCheckBoxInput is a
 * standalone input with a single Checked flag.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using BaseServices;
using BaseServices.Models;

namespace EltaNia.Models.Feature.DTSF
{
    public class DTSFGRidInput : DTSFInput
    {
        private bool _isVisible;
        private List<DTSFGridColumnInfo> _columns;
        private List<GridItem> _items;

        /// <summary>
        /// The constructor sets IsVisible through the property rather than the field, so a new grid
        /// starts visible by way of the same SetPropertyValue path later changes use.
        /// </summary>
        public DTSFGRidInput():base()
        {
            IsVisible = true;
        }


        public bool IsVisible { get => _isVisible; set => SetPropertyValue(ref _isVisible, value); }
        /// <summary>
        /// Columns and Items are never initialised here and stay null until assigned, so code must
        /// set them before iterating. Replacing either list is a plain field write, not a
        /// SetPropertyValue call.
        /// </summary>
        public List<DTSFGridColumnInfo> Columns { get => _columns; set => _columns = value; }
        public List<GridItem> Items { get => _items; set => _items = value; }
    }

    public class DTSFGridColumnInfo
    {
        private string _id;
        private string _name;
        private string _bindingPropertyName;
        private DTSFInputType _type;
        private int _displayOrder;

        public string Id { get => _id; set => _id = value; }
        public string Name { get => _name; set => _name = value; }
        /// <summary>
        /// Holds a property name as a plain string. Nothing here checks that it matches a real
        /// member, so a typo binds to nothing rather than failing.
        /// </summary>
        public string BindingPropertyName { get => _bindingPropertyName; set => _bindingPropertyName = value; }
        public DTSFInputType Type { get => _type; set => _type = value; }
        /// <summary>
        /// Nothing in these classes sorts by DisplayOrder, so any ordering depends on the code that
        /// reads the columns.
        /// </summary>
        public int DisplayOrder { get => _displayOrder; set => _displayOrder = value; }
    }

    /// <summary>
    /// Rows mix two kinds of setters. Name, Value, Unit, Checked and the event and time fields go
    /// through SetPropertyValue, while Action, Id, Status and the charge-history fields assign
    /// directly and bypass it.
    /// </summary>
    public class GridItem : ObservableObject
    {
        private string _value;
        private string _unit;
        private bool _checked;
        private string _action;
        private string _id;
        private string _name;



        private string _event;
        private string _source;
        private string _destination;
        private string _mode;
        private string _keyOnTime;
        private string _ecmRealTime;
        private string _duration; 
        /// <summary>
        /// The raw-value fields sit beside the displayed KeyOnTime and EcmRealTime strings, so a
        /// row can hold a display text and its source value separately.
        /// </summary>
        private string _keyOnTimeRawValue;
        private string _ecmRealTimeRawValue;
        private string _muxComponentOrDataParam;
        private string _status;
        private string _energyDelivered;
        private string _connectionDuration;
        private string _type;
        private string _endReason;
        private string _netStateChargeChange;
        private string _activeChargeDuration;
        private string _number;
        private string _dischargeDuration;
        private string _DelayedChargeDuration;
        public string Action { get => _action; set => _action = value; }
        public string Id { get => _id; set => _id = value; }
        public string Name { get => _name; set => SetPropertyValue(ref _name, value); }
        public string Value { get => _value; set => SetPropertyValue(ref _value, value); }
        public string Unit { get => _unit; set => SetPropertyValue(ref _unit, value); }
        public bool Checked { get => _checked; set => SetPropertyValue(ref _checked, value); }
        public string Event { get => _event; set => SetPropertyValue(ref _event, value); }
        public string Source { get => _source; set => SetPropertyValue(ref _source, value); }
        public string Destination { get => _destination; set => SetPropertyValue(ref _destination, value); }
        public string Mode { get => _mode; set => SetPropertyValue(ref _mode, value); }
        public string KeyOnTime { get => _keyOnTime; set => SetPropertyValue(ref _keyOnTime, value); }
        public string EcmRealTime { get => _ecmRealTime; set => SetPropertyValue(ref _ecmRealTime, value); }
        public string Duration { get => _duration; set => SetPropertyValue(ref _duration, value); }
        public string KeyOnTimeRawValue { get => _keyOnTimeRawValue; set => SetPropertyValue(ref _keyOnTimeRawValue, value); }
        /// <summary>
        /// Any binding by name must use the property name exactly as spelled here, which differs
        /// from its backing field's name.
        /// </summary>
        public string ECMRealTimRawValue { get => _ecmRealTimeRawValue; set => SetPropertyValue(ref _ecmRealTimeRawValue, value); }
        public string MuxComponentOrDataParam { get => _muxComponentOrDataParam; set => _muxComponentOrDataParam = value; }
        public string Status { get => _status; set => _status = value; }
        public string EnergyDelivered { get => _energyDelivered; set => _energyDelivered = value; }
        public string ConnectionDuration { get => _connectionDuration; set => _connectionDuration = value; }
        // Row number, row text and greying of the BMS histogram grid.
        public int Index { get; set; }
        public string Metadata { get; set; }
        /// <summary>
        /// Index, Metadata and IsGrayedOut are auto-properties, so setting them never goes through
        /// SetPropertyValue.
        /// </summary>
        public bool IsGrayedOut { get; set; }
        public string Type { get => _type; set => _type = value; }
        public string EndReason { get => _endReason; set => _endReason = value; }
        public string NetStateChargeChange { get => _netStateChargeChange; set => _netStateChargeChange = value; }
        public string ActiveChargeDuration { get => _activeChargeDuration; set => _activeChargeDuration = value; }
        public string Number { get => _number; set => _number = value; }
        public string DischargeDuration { get => _dischargeDuration; set => _dischargeDuration = value; }
        public string DelayedChargeDuration { get => _DelayedChargeDuration; set => _DelayedChargeDuration = value; }
    }

    public class GridItemAddOnProperties : GridItem
    {
        private IParameter _parameterValue1;
        private IParameter _parameterValue2;
        private string _unit;
        private string _parameterStatus;
        public IParameter ParameterValue1 { get => _parameterValue1; set => SetPropertyValue(ref _parameterValue1, value); }
        public IParameter ParameterValue2 { get => _parameterValue2; set => SetPropertyValue(ref _parameterValue2, value); }
        /// <summary>
        /// The new modifier hides GridItem.Unit behind a second backing field, so which value is
        /// read depends on the reference type. For example, setting Unit to "V" through a
        /// GridItemAddOnProperties reference leaves ((GridItem)item).Unit null.
        /// </summary>
        public new string Unit { get => _unit; set => SetPropertyValue(ref _unit, value); }
        public string ParameterStatus { get => _parameterStatus; set => SetPropertyValue(ref _parameterStatus, value); }
    }

    public class GridDropDownItemAddOnProperties : GridItemAddOnProperties
    {
        private DTSFDropdownInput _dropDownGridInput;
        private CustomGridParameter _customGridParameter;

        /// <summary>
        /// The dropdown and custom parameter are stored per row, so each row can carry its own
        /// DTSFDropdownInput.
        /// </summary>
        public DTSFDropdownInput DropDownGridInput { get => _dropDownGridInput; set => SetPropertyValue(ref _dropDownGridInput, value); }
        public CustomGridParameter CustomGridParameter { get => _customGridParameter; set => SetPropertyValue(ref _customGridParameter, value); }
    }

    /// <summary>
    /// Pairs one IParameter with an IsReadOnly flag, and both setters go through SetPropertyValue.
    /// </summary>
    public class CustomGridParameter : ObservableObject
    {
        private IParameter _parameterValue1;
        private bool _isreadonly;

        public IParameter ParameterValue1 { get => _parameterValue1; set => SetPropertyValue(ref _parameterValue1, value); }

        public bool IsReadOnly { get => _isreadonly; set => SetPropertyValue(ref _isreadonly, value); }
    }
    /// <summary>
    /// A plain class, not derived from EventArgs, with writable Id and Checked that are set
    /// directly.
    /// </summary>
    public class GridItemCheckChangedEventArgs
    {
        private string _id;
        private bool _checked;

        public string Id { get => _id; set => _id = value; }
        public bool Checked { get => _checked; set => _checked = value; }
    }

    public class DTSFCheckBoxInput : DTSFInput
    {
        private bool _checked;
        public bool Checked { get => _checked; set => SetPropertyValue(ref _checked, value); }
    }
}
