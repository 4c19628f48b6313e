/*
 * Holds a parameter's id, declared type, value and optional raw bytes, with nested Elements for
 * composite values. Clone copies the element tree, and ValueAs converts the value to a requested
 * type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Common.Models
{
    /// <summary>
    /// Represent a parameter value.
    /// </summary>
    public class ParameterValue : ICloneable
    {
        #region Properties

        public string Id { get; set; }
        public object Value { get; set; }
        public byte[] RawBytes { get; private set; }
        public ValueDataType Type { get; set; }
        public List<ParameterValue> Elements { get; set; }

        #endregion

        #region Constructor(s)

        /// <inheritdoc />
        public ParameterValue(byte[] rawBytes = null)
        {
            // This constructor leaves Id, Type, Value and Elements unset, so Elements is null, a
            // case Clone checks for.
            RawBytes = rawBytes;
        }

        /// <inheritdoc />
        public ParameterValue(string Id, ValueDataType Type, object Value, byte[] rawBytes = null)
        {
            this.Id = Id;
            this.Type = Type;
            this.Value = Value;
            Elements = new List<ParameterValue>();
            RawBytes = rawBytes;
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            // The clone gets Id, Type and the same Value reference but no RawBytes. Its Elements
            // list starts empty even when the source list is null.
            ParameterValue retVal = new ParameterValue(Id, Type, Value);
            if (Elements != null)
            {
                foreach (var element in Elements)
                {
                    if (element != null)
                    {
                        // Each non-null element is cloned recursively, so nesting is copied to any
                        // depth, and null entries are dropped.
                        ParameterValue val = element.Clone() as ParameterValue;
                        if (val != null)
                        {
                            retVal.Elements.Add(val);
                        }
                    }
                }
            }
            return retVal;
        }

        #endregion

        #region Methods

        public T ValueAs<T>()
        {
            // With the invariant culture, a string Value of "1.5" becomes 1.5 as a double under
            // any locale. A value that cannot convert makes Convert.ChangeType throw.
            return (T)Convert.ChangeType(Value, typeof(T), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
