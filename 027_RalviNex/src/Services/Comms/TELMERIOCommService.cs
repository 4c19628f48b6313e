using System;
using System.Collections.Generic;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using EltaNia.Services.Comms;

namespace RalviNex.Services.Comms
{
    /// <summary>
    /// The TELMERIO comm service over the vehicle link (CommFactory creates it for "TELMERIO" on CAN):
    /// UDS services of the Accelera comm service, and the TELMERIO unit queries run as the routines
    /// and reads of the controller's metadata named below.
    /// </summary>
    public class TELMERIOCommService : AcceleraUDSCommsService, IOTISCommService
    {
        internal const string DigitalSignatureSupportId = "TELMERIO_DIGITAL_SIGNATURE_SUPPORTED";
        internal const string DigitalSignatureKeyIndexId = "TELMERIO_DIGITAL_SIGNATURE_KEY_INDEX";
        internal const string SetDigitalSignatureKeyIndexRoutine = "TELMERIO_SET_DIGITAL_SIGNATURE_KEY_INDEX";
        internal const string SetSuperuserRoutine = "TELMERIO_SET_SUPERUSER";
        internal const string ValidateDefaultPasswordRoutine = "TELMERIO_VALIDATE_DEFAULT_PASSWORD";

        public TELMERIOCommService(string workingDir, List<ICommsConfiguration> commsConfigurations) : base(workingDir, commsConfigurations)
        {
        }

        /// <summary>Units of this service are the current (not legacy) TELMERIO.</summary>
        public bool IsLegacyTELMERIO => false;

        public bool IsDigitalSignatureSupported(short timeoutMilliSeconds = 500) => ReadFlag(DigitalSignatureSupportId);

        public bool CheckDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800) => ReadFlag(DigitalSignatureKeyIndexId);

        public bool SetDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800) => Run(SetDigitalSignatureKeyIndexRoutine);

        public bool SetSuperuser(short timeoutMilliSeconds = 500) => Run(SetSuperuserRoutine);

        public bool ValidateWithDefaultPassword() => Run(ValidateDefaultPasswordRoutine);

        /// <summary>Switches the unit to the extended diagnostic session (the base service refuses it).</summary>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000) => SetSession(SessionType.ExtendedDiagnosticSession, timeoutMilliSeconds);

        private bool ReadFlag(string id)
        {
            try
            {
                object value = Read(id, false)?.Value;
                return value != null && Convert.ToInt64(value) != 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Run(string routineId)
        {
            try
            {
                return Execute(routineId, new Dictionary<string, ParameterValue>())?.IsSuccesful == true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
