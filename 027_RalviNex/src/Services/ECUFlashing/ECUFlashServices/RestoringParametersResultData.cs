/*
 * Flash-service result that carries an error code through the base ResultData together with the
 * parameters that could not be restored.
 */
using System.Collections.Generic;
using EltaNia.Models;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using Newtonsoft.Json;
using DiagnosticServices = DiagnosticFrameworkStateMachine.DiagnosticServices;
using LoggingLevel = Applications.Core.LogLevel;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    using Applications.Core;

    public class RestoringParametersResultData : ResultData
    {
        /// <summary>
        /// Stores the caller's list reference as given; only code in this assembly can create it.
        /// </summary>
        internal RestoringParametersResultData(FlashServiceErrorCodes error, List<IParameter> failedToRestoreParameters) : base(error) { FailedToRestoreParameters = failedToRestoreParameters; }

        public List<IParameter> FailedToRestoreParameters { get; private set; }
    }
}
