/*
 * Declares a communication contract and a data contract that share signature support, superuser
 * and signature key index calls. Each of those calls returns a bool and takes an optional short
 * timeout in milliseconds.
 */
using EltaNia.Services.Comms;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.DataServices;
using CommServices.Services.Comms;
using Common.Models;

namespace RalviNex.Services
{
    /// <summary>
    /// Combines the UDS, Accelera UDS and base comm contracts, so one TELMERIO service can be passed
    /// wherever any of those is expected.
    /// </summary>
    public interface IOTISCommService : IAcceleraUDSCommsService, IUDSCommService, ICommService
    {
        bool IsDigitalSignatureSupported(short timeoutMilliSeconds = 500);

        bool SetSuperuser(short timeoutMilliSeconds = 500);

        /// <summary>
        /// Unlike the other calls, this one takes no timeout.
        /// </summary>
        bool ValidateWithDefaultPassword();

        bool IsLegacyTELMERIO { get; }

        /// <summary>
        /// The key index calls default to 800 ms rather than 500.
        /// </summary>
        bool SetDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800);

        bool CheckDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800);
    }
}
namespace RalviNex.Services
{
    /// <summary>
    /// Combines three data contracts so one TELMERIO service fits any of them.
    /// </summary>
    public interface IOTISDataService : IDataService, IUDSReflashDataService, IEcuCalibrationDataService
    {
        bool IsDigitalSignatureSupported(short timeoutMilliSeconds = 500);

        bool SetSuperuser(short timeoutMilliSeconds = 500);

        /// <summary>
        /// Returns a rule result for one parameter ID, not a bool.
        /// </summary>
        RuleEvaluationResult CheckWriteRules(string paramID);

        bool CheckDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800);

        bool SetDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800);
    }
}
