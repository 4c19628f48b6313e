/*
 * Carries the names of parameters that could not be read and failed DTC elements keyed by a long.
 */
using EltaNia.Models.Feature;
using System.Collections.Generic;

namespace EltaNia.Models.Workorder
{
    public class CreateImageFailedData
    {
        #region Public Functions
        public List<string> FailedToReadParams { get; set; }
        public Dictionary<long, DTCElement> FFFailedDTC { get; set; }
        #endregion
    }
}
