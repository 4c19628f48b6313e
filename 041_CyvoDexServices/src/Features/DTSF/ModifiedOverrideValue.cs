/*
 * Holds one pending override for a parameter value. It takes the parameter, the chosen action and
 * the metadata and data services, then sets a desired value in one of two ways: from an
 * enumeration dropdown, or by parsing the parameter's displayed text. The desired value and a
 * status byte, taken from the action's selected index, stay in plain fields until
 * FinalValueToWrite is read. That property converts the value to base units and packs it, most
 * significant byte first, through ConvertUlongVToByteList, with the status byte appended. Bindable
 * properties notify through SetPropertyValue, and setting Text to a non-empty string also raises
 * NewValueChanged.
 */
using EltaNia.Models.Feature.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CyvoDex.Services.Features.DTSF
{
    /// <summary>
    /// Provides the ability to perform DTSF component override commands.
    /// </summary>
    public class ModifiedOverrideValue : ObservableObject
    {
        #region _fields
        #region private
        /// <summary>
        /// Class name passed to every log message built in this class, alongside the method name.
        /// </summary>
        private string MethodsClass = "CyvoDex.Services.Features.DTSF.ModifiedOverrideValue";
        private string _text = "";
        /// <summary>
        /// Action dropdown supplied by the caller; only its selected option's index is read, to
        /// seed the status byte.
        /// </summary>
        private readonly DTSFDropdownInput _dtsfDropdownInput;
        private IMetadataService _metadataService;
        private IDataService _dataservice;
        private DTSFInputType _inputType;
        /// <summary>
        /// Value-selection dropdown, separate from the action dropdown; it is filled only for
        /// enumerated parameters.
        /// </summary>
        private DTSFDropdownInput _Items;
        private string _displayValue;
        private double _desiredValue;
        private bool _desiredValueIsDirty;
        /// <summary>
        /// Status appended after the value bytes on write; FinalValueToWrite casts it to byte, so
        /// only its low 8 bits are sent.
        /// </summary>
        private uint _DViStatus;
        private bool _desiredStatusIsDirty;
        private bool _isReadOnly;
        private IParameter _bindedParameter;
        #endregion private
        #endregion _fields

        #region Events
        /// <summary>
        /// Starts with an empty handler so Text can invoke it without a null check even when nobody
        /// subscribes.
        /// </summary>
        internal event EventHandler<string> NewValueChanged = delegate { };
        #endregion Events

        #region Public methods
        /// <summary>
        /// Initializes a new ModifiedOverrideValue class instance.
        /// </summary>
        /// <param name="bindedParameter">The binded parameter this value refrence to.</param>
        /// <param name="dtsfDropdownInput">The selected action to apply to the parameter value.</param>
        /// <param name="metadataService">The current metadata service.</param>
        /// <param name="dataservice">The current data service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ModifiedOverrideValue(IParameter bindedParameter, DTSFDropdownInput dtsfDropdownInput, IMetadataService metadataService, IDataService dataservice)
        {
            // Default to textbox value input
            this._inputType = DTSFInputType.TextBoxInput;
            // An empty dropdown is created even for textbox input, so Items is not null after
            // construction.
            this._Items = new DTSFDropdownInput();

            // Written to the field directly, so no change notification is raised during
            // construction.
            this._isReadOnly = true;

            // Keep track of our data service reference
            this._dataservice = dataservice;
            this._metadataService = metadataService;

            this.BindedParameter = bindedParameter;
            // Must be assigned before the next line, which dereferences its SelectedOption; a null
            // dropdown or selection throws there.
            this._dtsfDropdownInput = dtsfDropdownInput;
            // Grap our desired status (reason code) from our selected action parameter
            this._DViStatus = (uint)this._dtsfDropdownInput.SelectedOption.Index;

            // Enumerated parameters are edited through a dropdown list
            if (bindedParameter.DataType == ValueDataType.Enumeration)
            {
                // Going through the property raises the change notification for the switched input
                // type.
                this.InPutType = DTSFInputType.DropdownInput;
                foreach (KeyValuePair<int, string> enumeration in this.BindedParameter.PossibleEnumerations)
                {
                    // Option indexes keep the enumeration keys, so an option's Index is the raw
                    // value to write, not its list position.
                    this.Items.Options.Add(new DTSFDropdownItem() { Index = enumeration.Key, Text = enumeration.Value });
                }
                // When the displayed value equals the translated text for the lookup key, the
                // first option is selected; otherwise the option whose text matches the display
                // string is selected, and Find gives null if none matches.
                this.Items.SelectedOption = this.BindedParameter.DisplayValue == this._metadataService.TranslationMetadata.Get("TranslationKey", TargetMetadataType.Default) ? this.Items.Options[0] : this.Items.Options.Find(e => e.Text == this.BindedParameter.DisplayValue);
                // Same rule as the line above for the numeric value; if no option text matches,
                // the module's value is kept.
                this.DesiredValue = this.BindedParameter.DisplayValue == this._metadataService.TranslationMetadata.Get("TranslationKey", TargetMetadataType.Default) ? this.Items.Options[0].Index : (this.Items.Options.Find(e => e.Text == this.BindedParameter.DisplayValue)?.Index ?? Convert.ToDouble(this.BindedParameter.RawValue?.Value));
                this.Items.IsEnabled = false;
                // Returning here skips the textbox parse below, so an enumeration's desired value
                // comes only from the option lookup.
                return;
            }

            // Default editable textbox value input setup
            {
                // Non-numeric display text falls back to 0: "12.5" gives 12.5, "abc" gives 0.
                // double.TryParse uses the current culture, so a comma decimal separator parses
                // only under a culture that uses one.
                this.DesiredValue = double.TryParse(this.BindedParameter.DisplayValue, out double parsedValue) ? parsedValue : default;
            }
        }
        #endregion Public methods

        #region _properties
        #region public

        public DTSFInputType InPutType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._inputType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetPropertyValue(ref this._inputType, value, true, "DTSFOverrideModel.InputType", false);
            }
        }

        public DTSFDropdownInput Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._Items;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetPropertyValue(ref this._Items, value, true, "DTSFOverrideModel.Items", false);
            }
        }

        /// <summary>
        /// Exposes the bound parameter publicly, since the BindedParameter property itself is
        /// internal.
        /// </summary>
        public IParameter ParameterValue1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.BindedParameter;
            }
        }

        public string DisplayValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._displayValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetPropertyValue(ref this._displayValue, value, true, "propertyPathSampleInput735076633", false);
            }
        }

        public string Text
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._text;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetPropertyValue(ref this._text, value, true, "ULabel1370403140", false);

                // Null or empty text is still stored and notified, but it does not raise
                // NewValueChanged.
                if (!string.IsNullOrEmpty(value))
                {
                    this.NewValueChanged.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Holds the value in the parameter's display unit without change notification;
        /// FinalValueToWrite converts it to base units on each read.
        /// </summary>
        internal double DesiredValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._desiredValue;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._desiredValue = value;
            }
        }

        internal bool DesiredValueIsDirty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._desiredValueIsDirty;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._desiredValueIsDirty = value;
            }
        }

        /// <summary>
        /// Wraps the status field; changing it changes the trailing byte of the next
        /// FinalValueToWrite result.
        /// </summary>
        internal uint _DesiredStatus
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._DViStatus;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._DViStatus = value;
            }
        }

        internal bool DesiredStatusIsDirty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._desiredStatusIsDirty;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this._desiredStatusIsDirty = value;
            }
        }

        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._isReadOnly;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.SetPropertyValue(ref this._isReadOnly, value, true, "devicesModel82147191", false);
            }
        }
        #endregion public
        #endregion _properties

        #region _methods
        #region private
        /// <summary>
        /// Builds the value bytes most significant first, followed by the status byte. The loop
        /// takes the low byte and shifts right count times, then the list is reversed: count 2,
        /// value 0x0ABC, status 3 gives [0x0A, 0xBC, 0x03]. Bytes above count are dropped, so
        /// 0x12345 with count 2 gives [0x23, 0x45, status].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<byte> ConvertUlongVToByteList(int count, ulong ulongDesiredValue, byte DesiredStatusByteVal)
        {
            string MethodName = "CyvoDex.Services.Features.DTSF.ModifiedOverrideValue.ConvertUlongVToByteList";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.LFEATURE))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.DTSF.ModifiedOverrideValue", MethodsClass, MethodName, new List<Argument>() { new Argument() { Name = "Feature.DTSF.count", Value = count, Type = "ST" }, new Argument() { Name = "Feature.DTSF.ulongDesiredValue", Value = ulongDesiredValue, Type = "ulong" }, new Argument() { Name = "Feature.DTSF.DesiredStatusByteVal", Value = DesiredStatusByteVal, Type = "byte" } }, null, null), LogLevel.LFEATURE);
            }

            List<byte> dataList = new List<byte>();

            try
            {
                // A count of zero or less still yields one value byte, the lowest, and the loop
                // below adds none: count 0, value 0x1F5 gives [0xF5, status].
                if (count <= 0)
                {
                    dataList.Add((byte)(ulongDesiredValue & 0xFF));
                }

                for (int i = 0; i < count; i++)
                {
                    dataList.Add((byte)(ulongDesiredValue & 0xFF));

                    ulongDesiredValue >>= 8;
                }

                // Reverse runs before the status byte is added, so the status stays last.
                dataList.Reverse();
                dataList.Add(DesiredStatusByteVal);
            }
            catch (System.Exception e)
            {
                // After an exception the list built so far is returned, which may lack the status
                // byte or be in unreversed order.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.DTSF.ModifiedOverrideValue", MethodsClass, MethodName, null, null, e), LogLevel.LFEATURE);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.LFEATURE, "CyvoDex.Services.Features.DTSF.ModifiedOverrideValue", MethodsClass, MethodName, null, null, null), LogLevel.LFEATURE);

            return dataList;
        }

        #endregion private
        #endregion _methods

        #region _properties
        #region internal
        
        internal byte[] FinalValueToWrite
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A null unit family is passed to the converter as an empty string.
                string UnitFamily = BindedParameter.Properties.UnitFamily != null ? BindedParameter.Properties.UnitFamily : string.Empty;
                // Conversion reruns on every read, so each result reflects the current
                // DesiredValue and status. The out value is unboxed as double on the next line, so
                // the converter must box a double or an InvalidCastException follows; the ulong
                // cast then drops any fraction, so 12.7 becomes 12.
                _dataservice.UoMService.ConvertToBase(DesiredValue, BindedParameter.Properties.UnitMnemonic, UnitFamily, out object myValueObj);
                // cast the converted value back to ulong
                ulong DesiredValueuInt64 = (ulong)(double)myValueObj;

                // The byte count is the parameter bit length divided by 8, rounded up; a 12-bit
                // parameter gives 2 value bytes, and under 8 bits gives 1.
                byte[] FinalValToReturn = this.ConvertUlongVToByteList(((BindedParameter.Properties.BitLength + 7) / 8), DesiredValueuInt64, (byte)_DViStatus).ToArray();

                return FinalValToReturn;
            }
        }

        /// <summary>
        /// Set once in the constructor; the private setter keeps code outside the class from
        /// rebinding it.
        /// </summary>
        internal IParameter BindedParameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this._bindedParameter;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this._bindedParameter = value;
            }
        }

        #endregion internal
        #endregion _properties
    }
}
