/*
 * Result types that add lists of parameter IDs to the error code kept by ResultData: restore
 * results take their failed list at construction, while save results get mandatory and optional
 * failure lists assigned afterwards from within this assembly.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using System.Collections.Generic;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    ///     Restoring Parameters Result Data
    /// </summary>
    public class RestoringParametersResultData : ResultData
    {
        /// <summary>
        /// The list reference is stored as passed, so later changes by the caller show through this
        /// property.
        /// </summary>
        internal RestoringParametersResultData(FlashServiceErrorCodes error, List<string> failedToRestoreParamList) : base(error)
        {
            FailedToRestoreParamList = failedToRestoreParamList;
        }

        public List<string> FailedToRestoreParamList { get; private set; }
    }

    /// <summary>
    ///     Saving Parameters Result Data
    /// </summary>
    public class SavingParametersResultData : ResultData
    {
        internal SavingParametersResultData(FlashServiceErrorCodes error) : base(error)
        {
        }

        /// <summary>
        /// The constructor does not set either list, so both stay null until assigned.
        /// </summary>
        public List<string> FailedMandatorySnRParameterIDs { get; internal set; }

        public List<string> FailedOptionalSnRParametersIDs { get; internal set; }
    }
}
