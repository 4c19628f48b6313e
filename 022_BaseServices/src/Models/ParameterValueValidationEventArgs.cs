/*
 * Carries a proposed parameter value to validation handlers; ProposedValue is fixed at
 * construction, while any handler can assign Result.
 */
using System;
using Applications.Core;

namespace BaseServices.Models
{
    public class ParameterValueValidationEventArgs: EventArgs
    {
        public ValidationResult Result { get; set; }
        public object ProposedValue { get; private set; }

        public ParameterValueValidationEventArgs(object proposedValue, ValidationResult result = null)
        {
            ProposedValue = proposedValue;
            Result = result;
        }
    }
}
