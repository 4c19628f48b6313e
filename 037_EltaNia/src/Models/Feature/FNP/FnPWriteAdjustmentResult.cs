/*
 * Reports the outcome of writing adjustments: a status, failed entries keyed by string, and a flag
 * for a failed key cycle operation.
 */
using System;
using System.Collections.Generic;

namespace EltaNia.Models.Feature.FNP
{
    public class FnPWriteAdjustmentResult
    {
        public WriteAdjustmentStatus Status { get; set; }
        public Dictionary<string,object> FailedParameters { get; set; }
        public Boolean IsKeyCycleOperationFailed { get; set; }
        public FnPWriteAdjustmentResult()
        {
            // The dictionary starts empty, so callers can add failures without a null check.
            FailedParameters = new Dictionary<string,object>();
        }
    }
}
