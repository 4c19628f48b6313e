using System.Collections.Generic;

using EltaNia.Services.Comms;

using Common;
using Common.Models;

using CommServices.Services;
using CommServices.Services.Comms;

using RalviNex.Services.Comms;

namespace RalviNex.Services.Comms
{
    /// <summary>
    /// An TELMERIO specific service used to provide access to a TELMERIO system.
    /// </summary>
    public class TELMERIOSimCommService : ZenvivanUDSSimCommsService, IOTISCommService, IZenvivanUDSCommsService
    {
        /// <summary>
        /// Set once in the constructor and used as the class name in log messages.
        /// </summary>
        protected string _className;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workingDir">The service working directory.</param>
        /// <param name="commsConfigurations">The configuration object containing the details about supported TELMERIO module IDs.</param>
        public TELMERIOSimCommService(string workingDir, List<ICommsConfiguration> commsConfigurations) : base(workingDir, commsConfigurations)
        {
            _className = nameof(TELMERIOSimCommService);
            // The simulator always reports the legacy variant. Callers that branch on IsLegacyTELMERIO
            // will follow the legacy path while this service is in use.
            IsLegacyTELMERIO = true;
        }

        /// <summary>
        /// Reads freeze frame value for specific DTC
        /// </summary>
        /// <param name="dTCValue">DTC to get freeze frame data</param>
        /// <param name="occurenceCounter">occurence counter of the DTC for PID_ZZ_OC_CT_DTC_FIRST or PID_ZZ_OC_CT_DTC_LAST used to collect freeze frame data</param>
        /// <returns>Dictionary of PID number as key and List of Parameter Values</returns>
        public override Dictionary<int, List<ParameterValue>> ReadFreezeFrameData(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            // Fixed sample freeze-frame set. The same five values come back for every DTC and
            // occurrence counter, so occurenceCounter has no effect here.
            List<ParameterValue> commaLinkStatus = new List<ParameterValue>
            {
                new ParameterValue("DTC_COMPONENT_FLAGS_CN_Engine_Control", ValueDataType.Bool, 1, null),
                new ParameterValue("ZZ_TIME_IN_MEM", ValueDataType.Int, 100, null),
                new ParameterValue("DTC_COMPONENT_FLAGS_CN_Type_1_Cluster", ValueDataType.Bool, 1, null),
                new ParameterValue("DTC_COMPONENT_FLAGS_CN_Transmission", ValueDataType.Bool, 0, null),
                new ParameterValue("ZZ_PER_SEV", ValueDataType.Int, 50, null)
            };

            // The dictionary holds exactly one entry, the fault's snapshot record 1 (its first
            // occurrence, as the fault readers number records).
            return new Dictionary<int, List<ParameterValue>>
            {
                {1, commaLinkStatus }
            };
        }


        /// <summary>
        /// Reads all active or stored DTCs.
        /// </summary>
        /// <param name="statusMask">DTC status mask to determine which DTCs to read. 0x00 in this case, for a simulator.</param>
        /// <returns>List of DTCs.</returns>
        public override List<DTCValue> ReadDTCs(byte statusMask)
        {
            // statusMask is ignored, and each call builds a new list of the same eight sample DTCs
            // in the same order. Callers may change the returned list without affecting later
            // calls.
            return new List<DTCValue>
            {
                new DTCValue()
                {
                    // The codes mix small and large values, such as 3234 and 167872, so code paths
                    // that use Code as an int key or display it get varied input.
                    Code = 3524,
                    SPN = 1,
                    FMI = 1
                },
                new DTCValue()
                {
                    Code = 5394,
                    SPN = 3,
                    FMI = 0
                },
                new DTCValue()
                {
                    Code = 3267,
                    SPN = 300,
                    FMI = 0
                }
                ,
                new DTCValue()
                {
                    Code = 167872,
                    SPN = 5,
                    FMI = 1
                }
                ,
                new DTCValue()
                {
                    Code = 50239,
                    SPN = 4,
                    FMI = 1
                }
                ,
                new DTCValue()
                {
                    Code = 107615,
                    SPN = 2,
                    FMI = 1
                }
                ,
                new DTCValue()
                {
                    Code = 3234,
                    SPN = 2,
                    FMI = 1
                }
                ,
                new DTCValue()
                {
                    Code = 139666,
                    SPN = 2,
                    FMI = 1
                }
            };
        }

        /// <summary>
        /// Sets to superuser mode
        /// </summary>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>True if successful, false otherwise</returns>
        public bool SetSuperuser(short timeoutMilliSeconds = 500)
        {
            // Simulated login step that always succeeds without contacting a controller. The
            // timeout is never used.
            return true;
        }

        /// <summary>
        /// sets the key types used for login.
        /// </summary>
        /// <param name="ToolInstance">tool instance id</param>
        /// <param name="ToolID">tool id</param>
        /// <param name="ToolAppVersion">app version</param>
        /// <param name="SecurityKeyType">security key type</param>
        public void SetToolDetails(string ToolInstance, byte[] ToolID, byte[] ToolAppVersion, SecurityKeyType SecurityKeyType)
        {
        }

        /// <summary>
        /// Checks if digital signature is supported
        /// </summary>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>true if yes, false otherwise</returns>
        public bool IsDigitalSignatureSupported(short timeoutMilliSeconds = 500)
        {
            // Always reports support, so callers go down the digital-signature path when running
            // against the simulator.
            return true;
        }

        /// <summary>
        /// Validates if passwords match with vehicle
        /// </summary>
        /// <returns>true if passwords match, false otherwise </returns>
        public bool ValidateWithDefaultPassword()
        {
            // Always reports a match, so password-validation flows never fail in simulation.
            return true;
        }

        /// <summary>
        /// TELMERIO version detail
        /// </summary>
        public bool IsLegacyTELMERIO { get; private set; }

        /// <summary>
        /// set the digital signature key index.
        /// </summary>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>true if the key index is set, otherwise false</returns>
        public bool SetDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800)
        {
            // Always reports success, and the timeout is ignored.
            return true;
        }

        /// <summary>
        /// check if digital signature key index is set
        /// </summary>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>true if the key index is already set, otherwise false</returns>
        public bool CheckDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800)
        {
            // Always reports the key index as already set.
            return true;
        }
    }
}
