/*
 * Models one observable parameter whose identity and limits come from a ParameterProperties
 * object. Raw and unsaved values are held as ParameterValue objects, and display strings are
 * stored through the base class's SetPropertyValue. Setting Properties also fills MinLimit and
 * MaxLimit. Each change to DisplayValue is validated by raising ValueValidating and returning the
 * result its handlers set. Equality and hashing use only the ID, and Clone and UpdateSelfFrom copy
 * the same fields through one shared helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using MetadataServices.Models;
using Common.Models;
using Common;
using ParameterValue = Common.Models.ParameterValue;

using Applications.Core;

namespace BaseServices.Models
{
    public class Parameter : ObservableObject, IParameter
    {
        /// <summary>
        /// Starts with an empty handler, so OnValidateProperty can raise it without a null check.
        /// </summary>
        public event ParameterValueChangeHandler ValueValidating = (sender, args) => { };

        public Parameter(ParameterProperties properties)
        {
            Properties = properties;
        }

        #region Fields & Properties
        private string _displayValue;
        private string _maxLimit;
        private string _minLimit;
        private string _displayUnit;
        private string _displayName;
        private ParameterProperties PParameterProperties;

        /// <summary>
        /// This is empty while no properties are set, which is what lets the Properties setter
        /// accept the first properties object given.
        /// </summary>
        public string ID => Properties != null ? Properties.Id : string.Empty;
        public bool HasUnsavedValue { get; set; } = false;
        public ParameterValue UnsavedValue { get; set; }
        public ParameterValue RawValue { get; set; }
        public ParameterValue RawMin { get; set; }
        public ParameterValue RawMax { get; set; }
        public ReadWriteStatus ReadStatus { get; set; }
        public ReadWriteStatus WriteStatus { get; set; }
        public Dictionary<int, string> PossibleEnumerations { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName
        {
            get => _displayName;
            set
            {
                SetPropertyValue(ref _displayName, value, true, nameof(DisplayName), false);
            }
        }

        /// <summary>
        /// Gets or sets the display value.
        /// </summary>
        /// <value>The display value.</value>
        public string DisplayValue
        {
            get => _displayValue;
            set
            {
                SetPropertyValue(ref _displayValue, value, true, nameof(DisplayValue), true);
            }
        }

        /// <summary>
        /// Gets or sets the display unit.
        /// </summary>
        /// <value>The display unit.</value>
        public string DisplayUnit
        {
            get => _displayUnit;
            set
            {
                SetPropertyValue(ref _displayUnit, value, true, nameof(DisplayUnit), false);
            }
        }

        public string MaxLimit
        {
            get => _maxLimit;
            set
            {
                SetPropertyValue(ref _maxLimit, value, true, nameof(MaxLimit), false);
            }
        }

        public string MinLimit
        {
            get => _minLimit;
            set
            {
                SetPropertyValue(ref _minLimit, value, true, nameof(MinLimit), false);
            }
        }

        /// <summary>
        /// Gets the parameter properties.
        /// </summary>
        /// <value>The parameter properties.</value>
        public ParameterProperties Properties
        {
            get => PParameterProperties;
            private set
            {
                // Null is ignored. A new value is accepted only when no ID is set yet or its Id
                // matches, so the identity cannot change. For example, a parameter with ID "A"
                // keeps its old properties if it is given properties with Id "B".
                if (value != null && (string.IsNullOrEmpty(ID) || value.Id == ID))
                {
                    PParameterProperties = value;
                    // Each time properties are accepted, both limits are refreshed from them as
                    // strings.
                    MaxLimit = PParameterProperties.Max.ToString();
                    MinLimit = PParameterProperties.Min.ToString();
                }
            }
        }

        public ValueDataType DataType
        {
            get => Properties != null ? Properties.DataType : default(ValueDataType);
        }
        #endregion

        public T RawValueAs<T>()
        {
            try
            {
                // For array types the whole ParameterValue goes to Convert.ChangeType, and for
                // other types only its Value. For example, a stored 3 read as double gives 3.0.
                if (RawValue.Type == ValueDataType.FloatArray || RawValue.Type == ValueDataType.UInt32Array)
                {
                    return (T)Convert.ChangeType(RawValue, typeof(T), CultureInfo.InvariantCulture);
                }

                return (T)Convert.ChangeType(RawValue.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                // Any failure, including one caused by a null RawValue, is logged and then
                // rethrown with its original stack.
                MsgLogger.Instance.Log(e);
                throw;
            }

        }

        public T UnsavedValueAs<T>()
        {
            // Unlike RawValueAs, this has no array branch and no logging, and it throws when no
            // unsaved value is set.
            return (T)Convert.ChangeType(UnsavedValue.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public override int GetHashCode()
        {
            // The hash follows ID so that it agrees with Equals.
            return ID != null ? ID.GetHashCode() : -1; // Base this on unique id primerily
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            var op = obj as Parameter;
            // Only another Parameter with the same ID counts as equal, and other IParameter
            // implementations never do.
            return op != null && op.ID == ID;
        }

        public object Clone()
        {
            // The clone shares the Properties, RawValue and PossibleEnumerations objects, and the
            // unsaved state is not copied.
            var clone = new Parameter(Properties);
            UpdateCloneProperties(clone, this);
            return clone;
        }

        public void UpdateSelfFrom(IParameter parameter)
        {
            // Does nothing if the source is not a Parameter. When the IDs differ, the Properties
            // setter rejects the source's properties, but the other fields are still copied.
            UpdateCloneProperties(this, parameter);
        }

        public void ClearUnsavedValue()
        {
            HasUnsavedValue = false;
            UnsavedValue = null;
            MarkClean();
        }

        public void SetUnsavedValue(ParameterValue unsavedValue)
        {
            // RawValue and DisplayValue are left untouched, so the value stays pending until
            // ClearUnsavedValue runs.
            HasUnsavedValue = true;
            UnsavedValue = unsavedValue;
        }

        protected override ValidationResult OnValidateProperty(string propertyName, object currentValue, object proposedValue)
        {
            // Only DisplayValue changes reach the ValueValidating subscribers. The handlers share
            // one event args object, so the Result set last is the one returned.
            if (nameof(DisplayValue) == propertyName)
            {
                var ev = new ParameterValueValidationEventArgs(proposedValue);
                ValueValidating(this, ev);
                return ev.Result;
            }

            return base.OnValidateProperty(propertyName, currentValue, proposedValue);
        }

        #region Private
        void UpdateCloneProperties(IParameter destination, IParameter source)
        {
            // Properties is assigned first, so the limits it derives are then overwritten by the
            // source's own MinLimit and MaxLimit strings.
            if (destination is Parameter d && source is Parameter s)
            {
                d.Properties = s.Properties;
                d.RawValue = s.RawValue;
                d.DisplayValue = s.DisplayValue;
                d.DisplayName = s.DisplayName;
                d.ReadStatus = s.ReadStatus;
                d.WriteStatus = s.WriteStatus;
                d.DisplayUnit = s.DisplayUnit;
                d.MinLimit = s.MinLimit;
                d.MaxLimit = s.MaxLimit;
                d.PossibleEnumerations = s.PossibleEnumerations;
            }
        }
        #endregion
    }
}
