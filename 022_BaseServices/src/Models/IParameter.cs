using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common;
using Common.Models;
using MetadataServices.Models;

namespace BaseServices.Models
{
    #region Parameter Read/Write

    /// <summary>
    /// Raised before a value change takes effect so handlers can validate it.
    /// </summary>
    public delegate void ParameterValueChangeHandler(object sender, ParameterValueValidationEventArgs e);
    /// <summary>
    /// Parameter
    /// </summary>
    public interface IParameter : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// Parameter ID
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Parameter name in user-intended language
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Parameter value for display context in string format
        /// </summary>
        string DisplayValue { get; }

        /// <summary>
        /// Parameter value unit for display context
        /// </summary>
        string DisplayUnit { get; }

        /// <summary>
        /// Limits are strings, so compare them only after converting to the data type.
        /// </summary>
        string MaxLimit { get; }

        string MinLimit { get; }

        /// <summary>
        /// The data type used for displaying & user interaction of this parameter's value.
        /// </summary>
        ValueDataType DataType { get; }

        /// <summary>
        /// Raised through ParameterValueChangeHandler while a new value is being validated.
        /// </summary>
        event ParameterValueChangeHandler ValueValidating;

        /// <summary>
        /// Parameter value in raw format for internal machine use in any preferred type
        /// </summary>
        T RawValueAs<T>();

        /// <summary>
        /// UnsavedValue value in any preferred type
        /// </summary>
        T UnsavedValueAs<T>();

        /// <summary>
        /// Parameter read status
        /// </summary>
        ReadWriteStatus ReadStatus { get; }

        /// <summary>
        /// Parameter write status
        /// </summary>
        ReadWriteStatus WriteStatus { get; }

        /// <summary>
        /// Parameter properties
        /// </summary>
        ParameterProperties Properties { get; }

        /// <summary>
        /// Copies state from another parameter into this instance so existing references and
        /// bindings stay valid.
        /// </summary>
        void UpdateSelfFrom(IParameter parameter);

        /// <summary>
        /// Has unsaved value
        /// </summary>
        bool HasUnsavedValue { get; }

        /// <summary>
        ///  Unsaved value from user interaction that is pending save.
        /// </summary>
        ParameterValue UnsavedValue { get; }
        
        /// <summary>
        /// Raw value from device .
        /// </summary>
        ParameterValue RawValue { get; }
        
        /// <summary>
        /// Clear Unsaved Value & set parameter state to saved state
        /// </summary>
        void ClearUnsavedValue();

        /// <summary>
        /// Set Unsaved Value && updates parameter to saving state 
        /// </summary>
        /// <param name="unsavedValue"></param>
        void SetUnsavedValue(ParameterValue unsavedValue);

        /// <summary>
        /// Maps raw integer values to their display text for enumerated parameters.
        /// </summary>
        Dictionary<int, string> PossibleEnumerations { get; }
    }

    #endregion
}
