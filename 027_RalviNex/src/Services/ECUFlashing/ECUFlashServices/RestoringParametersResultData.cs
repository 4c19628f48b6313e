using System.Collections.Generic;
using EltaNia.Models;
using EltaNia.Models.Feature.ECUFlashing;
using BaseServices.Models;
using BaseServices.Models.Metadata;
using BaseServices.Services;
using BaseServices.Services.Attributes;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.IxdalinUDS.Common;
using BaseServices.Services.ECUFlashing.IxdalinUDS.DiagnosticSession;
using BaseServices.Services.ECUFlashing.IxdalinUDS.FlashSession;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using Newtonsoft.Json;
using RalviNex.States.ECUFlashServiceState;
using ArgumentFactory = EltaNia.Models.Feature.ReprogrammingSupport.ArgumentFactory;
using DiagnosticServices = DiagnosticFrameworkStateMachine.DiagnosticServices;
using LoggingLevel = Applications.Core.LogLevel;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices
{
    using Applications.Core;

    /// <summary>
    /// Result of a parameter restore that carries the error code together with the parameters that
    /// could not be restored.
    /// </summary>
    public class RestoringParametersResultData : ResultData
    {
        /// <summary>
        /// The list is stored as given, not copied, and may be null.
        /// </summary>
        internal RestoringParametersResultData(FlashServiceErrorCodes error, List<IParameter> failedToRestoreParameters) : base(error) { FailedToRestoreParameters = failedToRestoreParameters; }

        public List<IParameter> FailedToRestoreParameters { get; private set; }
    }
}
