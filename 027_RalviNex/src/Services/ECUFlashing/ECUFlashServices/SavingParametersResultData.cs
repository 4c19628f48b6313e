/*
 * Result object for saving parameters. It carries an error code from the base result and two maps
 * of parameters that failed, one for mandatory and one for optional parameters. The constructor
 * and setters are internal, so only code in this assembly can create the object and fill its maps.
 * Both maps stay null until they are set.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    public class SavingParametersResultData : ResultData
    {
        private Dictionary<string, object> failedMandatorySnRParameters;
        private Dictionary<string, object> failedOptionalSnRParameters;
        /// <summary>
        /// The error code goes to the base result; the maps are left unset here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SavingParametersResultData(FlashServiceErrorCodes error) : base(error)
        {
        }
        public Dictionary<string, object> FailedMandatorySnRParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return failedMandatorySnRParameters; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set { failedMandatorySnRParameters = value; }
        }

        public Dictionary<string, object> FailedOptionalSnRParameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return failedOptionalSnRParameters; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal set { failedOptionalSnRParameters = value; }
        }
    }
}
