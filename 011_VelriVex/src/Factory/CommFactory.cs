/*
 * Builds and caches one communication service per pair of controller comm type and system type,
 * and hands callers the same instance on later calls unless they ask for a fresh one. Get drives
 * the flow. It first builds a list of comms configurations from the controller. It then picks a
 * concrete service class by comm type and system type, stores it in a two-level cache and, for
 * services that implement IUDSCommService, passes in tool details from the application settings.
 * Every call to Get that returns stamps the requested language code onto the service, and Close
 * tears down the cached services.
 */
using EltaNia.Services.Comms;
using EltaNia.Services.Security;
using BaseServices;
using BaseServices.Factory;
using CanY2Services.Services.Comms;
using CommServices.Services;
using CCU1Services.Services.Comms;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using TorveTro.Services.Comms;
using ELFA3Services.Services.Comms;
using GTIS5Services.Services.Comms;
using SelreBex.Services.Comms;
using CyvoDex.Services.Comms;
using RalviNex.Services.Comms;
using PelbeNor.Services.Comms;
using System;
using System.Collections.Generic;
using BMSServices.Services.Comms;
using BraviMex.Services.Comms;
using SimServices.Services.Comms;
using GEN45Services.Services.Comms;
using VCCUServices.Services.Comms;
using FendeDex.Services.Comms;
using CoolantHeaterServices.Services.Comms;
using NexusServices.Services.Comms;

namespace VelriVex.Factory
{
    /// <summary>
    /// Create Comm Object - illumiates the need for this for dynamic addition of more Comm
    /// </summary>
    internal class CommFactory : ICommFactory
    {
        /// <summary>
        /// Working set
        /// </summary>
        private readonly string _workingDir;

        /// <summary>
        /// Cached elements
        /// </summary>
        private readonly Dictionary<CommType, Dictionary<string, ICommService>> _commCine;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workingDir">Working mode</param>
        public CommFactory(string workingDir)
        {
            // Kept as given and handed to every service constructor and to
            // BP74ECommService.GetCommService.
            _workingDir = workingDir;
            // The outer key is the comm type and the inner key is the system type string. Inner
            // keys use the default ordinal, case-sensitive string comparison, matching the exact
            // string cases in the switches below.
            _commCine = new Dictionary<CommType, Dictionary<string, ICommService>>();
        }
        
        /// <summary>
        /// Return the correct ECU object
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="code"></param>
        /// <param name="useCached"></param>
        /// <returns></returns>
        public ICommService Get(Controller controller, LanguageCode code, bool useCached = true)
        {
            // Creates the inner dictionary on first use so the indexing below never hits a missing
            // outer key.
            if (!_commCine.ContainsKey(controller.CommType))
            {
                _commCine[controller.CommType] = new Dictionary<string, ICommService>();
            }

            // Rebuilds when nothing is cached for this system type or when the caller opts out of
            // caching. For example, a second call with the same controller and useCached true
            // skips this block and goes to the simulator check and the language update.
            if (!_commCine[controller.CommType].ContainsKey(controller.SystemType) || !useCached)
            {
                // In the event the user doesn't want cached communication or it was already there, get rid of it so they get a new one
                if (!useCached && _commCine[controller.CommType].ContainsKey(controller.SystemType))
                {
                    // The old instance is torn down before its replacement is built. If building
                    // the replacement throws, the torn-down instance remains stored under the key.
                    _commCine[controller.CommType][controller.SystemType].Teardown();
                }

                // Configuration is built first because the chosen service class receives it in its
                // constructor. Both this call and GetCommService throw for a comm type other than
                // CAN, UDS, Simulator or Simulated.
                var configurations = GetConfiguration(controller, code);
                var commService = GetCommService(controller, configurations);
                // Replaces any previous entry for the key, so the cache holds the same object that
                // is configured next.
                _commCine[controller.CommType][controller.SystemType] = commService;
                IUDSCommService _udsCommService = commService as IUDSCommService;
                // Tool details go only to services implementing IUDSCommService, and only when
                // freshly built. A cached instance keeps the values it received at creation even
                // if the settings change later.
                if (_udsCommService != null)
                {
                    _udsCommService.SetToolDetails(AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolInstance,
                        AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolID,
                        AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.ToolVersion);
                }
            }
            else if (controller.CommType == CommType.Simulator)
            {
                // In the event of the simulator, get the simulation file to determine what we're supposed to be doing
                (_commCine[controller.CommType][controller.SystemType] as SimCommService).OverrideSimulatorFile(controller.OverrideSimulatorFile);
            }
            // Runs on every call, so a cached service created under one language switches to the
            // code requested now.
            _commCine[controller.CommType][controller.SystemType].LanguageCode = code;
            
            return _commCine[controller.CommType][controller.SystemType];
        }

        /// <summary>
        /// Determines the current Comm Protocol
        /// </summary>
        private ICommService GetCommService(Controller controller, List<ICommsConfiguration> configs)
        {
            // Any CommType other than CAN, UDS, Simulator or Simulated is rejected here. GetConfiguration has
            // already rejected the same values before this point.
            switch (controller.CommType)
            {
                case CommType.CAN:
                    return GetCanCommService(controller, configs);
                case CommType.UDS:
                    return GetUDSCommService(controller, configs);
                // Both simulator comm types share one builder, which chooses the class by system
                // type alone.
                case CommType.Simulator:
                case CommType.Simulated:
                    return GetSimCommService(controller, configs);
                default:
                    throw new DiagnosticException(DiagnosticErrorCodes.GENERAL_ERROR,
                        $"Vehicle Type '{controller.CommType}' not recognized");
            }
        }

        /// <summary>
        /// Determines the current Comm Protocol
        /// </summary>
        private ICommService GetUDSCommService(Controller controller, List<ICommsConfiguration> configs)
        {
            // The choice depends only on the system type string. Several names share one class,
            // and any name not listed throws a DiagnosticException.
            switch (controller.SystemType)
            {
                case "TELMERIO":
                    {
                        return new TELMERIOSimCommService(_workingDir, configs);                        
                    }
                case "Galrotec":
                case "CANY2":
                case "Norledor":
                case "CYLADOR":
                case "MSCM":
                case "BMS":
                case "ZENVAZA":
                case "ELFA3":
                case "GEN45":
                case "VCCU":
                case "GTIS5":
                    {
                        return new GTIS5SimCommService(_workingDir, configs);
                    }
                case "CCU2":
                case "CCU1 (ZENVAZA)":
                case "Coolant Heater (PWM)":
                    {
                        // The third constructor argument is passed as null for these three system
                        // types.
                        return new SimCommService(_workingDir, configs, null);
                    }
                default:
                    throw new DiagnosticException(DiagnosticErrorCodes.GENERAL_ERROR, "UDS Protocol specified does not correspond with a known system type: " + controller.SystemType);
            }
        }

        /// <summary>
        /// Determines the current Comm Protocol
        /// </summary>
        private ICommService GetCanCommService(Controller controller, List<ICommsConfiguration> configs)
        {
            // Each system type maps to its own class through an exact, case-sensitive match. Names
            // outside this list throw a DiagnosticException after the configuration has already
            // been built.
            switch (controller.SystemType)
            {
                case "Galrotec":
                    {
                        return new GalrotecCommService(_workingDir, configs);
                    }
                case "TELMERIO":
                    {
                        return new TELMERIOCommService(_workingDir, configs);
                    }
                case "BMS":
                    {
                        return new BMSCommService(_workingDir, configs);
                    }
                case "MSCM":
                    {
                        return new MSCMCommService(_workingDir, configs);
                    }
                case "GTIS5":
                    {
                        return new GTIS5CommService(_workingDir, configs);
                    }
                case "CYLADOR Raw CAN":
                // Two system type strings share the raw CAN service class.
                case "MSCMFLASHING":
                    {
                        return new MSCMRawCANCommService(_workingDir, configs);
                    }
                case "CYLADOR":
                    {
                        return new CYLADORCommService(_workingDir, configs);
                    }
                case "BP 74E":
                    {
                        // Unlike the other cases, this one goes through a static factory method
                        // that also receives the controller itself.
                        return BP74ECommService.GetCommService(controller, _workingDir, configs);
                    }
                case "Norledor":
                    {
                        return new NorledorCommService(_workingDir, configs);
                    }
                case "ZENVAZA":
                    {
                        return new ZENVAZACommService(_workingDir, configs);
                    }
                case "ELFA3":
                    {
                        // SystemId must equal "3.1" exactly. Any other value, such as "3.0", falls
                        // through to ELFA3CommService. The separate "ELFA3 V3.1 Raw CAN" system
                        // type is handled by its own case below.
                        if (controller.SystemId.Equals("3.1"))
                        {
                            return new ELFA3_V3_1CommService(_workingDir, configs);
                        }
                        return new ELFA3CommService(_workingDir, configs);
                    }
                case "ELFA3 V3.1 Raw CAN":
                    {
                        return new ELFA3_V3_1RawCANCommService(_workingDir, configs);
                    }
                case "CANY2":
                    {
                        return new CanY2CommService(_workingDir, configs);
                    }
                case "GEN45":
                    {
                        return new GEN45CommService(_workingDir, configs);
                    }
                case "VCCU":
                    {
                        return new VCCUCommService(_workingDir, configs);
                    }
                case "CCU2":
                    {
                        return new ZenvivanUDSCommsService(_workingDir, configs);
                    }
                case "CCU1 (ZENVAZA)":
                    {
                        return new CCU1CommService(_workingDir, configs);
                    }
                case "Coolant Heater (PWM)":
                    {
                        return new CoolantHeaterCommService(_workingDir, configs);
                    }
                case "Coolant Heater (J1939)":
                    {
                        return new CoolantHeaterJ1939CommService(_workingDir, configs);
                    }
                case "Nexus":
                    {
                        return new NexusCommService(_workingDir, configs);
                    }
                default:
                    throw new DiagnosticException(DiagnosticErrorCodes.GENERAL_ERROR, "CAN Protocol specified does not correspond with a known system type: " + controller.SystemType);
            }
        }

        /// <summary>
        /// Determines the current Comm Protocol
        /// </summary>
        private ICommService GetSimCommService(Controller controller, List<ICommsConfiguration> configs)
        {
            switch (controller.SystemType)
            {
                case "TELMERIO":
                case "BMS":
                case "MSCM":
                case "MSCMFLASHING":
                case "ADU":
                case "CYLADOR Raw CAN":
                case "CYLADOR":
                case "ZENVAZA":
                case "ELFA3":
                case "CANY2":
                case "GEN45":
                case "VCCU":
                case "GTIS5":
                case "CCU2":
                    {
                        // One class serves every listed system type. The system type only decides
                        // whether a service is created at all.
                        UDSSimCommService udsSimCommService = new UDSSimCommService(_workingDir, configs);
                        // The simulator file is applied at creation. For the Simulator comm type,
                        // Get applies it again on each later cached call, while a cached Simulated
                        // instance keeps the file it was given here.
                        udsSimCommService.OverrideSimulatorFile(controller.OverrideSimulatorFile);
                        return udsSimCommService;
                    }
                default:
                    throw new DiagnosticException(DiagnosticErrorCodes.GENERAL_ERROR, "Cannot determine the SIM CommService to use because the SystemType does not correspond with a known system type: " + controller.SystemType);
            }
        }

        /// <summary>
        /// Close out
        /// </summary>
        public void Close()
        {
            // Walks both cache levels and calls Teardown once on each non-null service. The
            // dictionaries themselves are left as they are.
            if (_commCine != null && _commCine.Count > 0)
            {
                foreach (var kvp in _commCine)
                {
                    if (kvp.Value != null)
                    {
                        foreach (var comm in kvp.Value)
                        {
                            if (comm.Value != null)
                            {
                                comm.Value.Teardown();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deta configuration
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private List<ICommsConfiguration> GetConfiguration(Controller controller, LanguageCode code)
        {
            // Order of the result: any protocol-specific J1939 override entries come first, and
            // the Standard configuration is always appended last.
            List<ICommsConfiguration> configs = new List<ICommsConfiguration>();
            Dictionary<string, object> configuration = new Dictionary<string, object>();

            switch (controller.CommType)
            {
                case CommType.CAN:

                    // Assigned in every CAN case before its use after the switch. The default case
                    // throws, so the variable is definitely assigned where it is read.
                    string protocol;
                    switch (controller.SystemType)
                    {
                        case "TELMERIO":
                            // This case also adds a J1939 override carrying two library paths read
                            // from the application settings.
                            protocol = "J1939";
                            // Make sure we add our overrides
                            configs.Add(new CommsConfiguration(CommsConfigurationType.J1939, new Dictionary<string, object> { { "TransportLib", ApplicationSettingsDataProvider.Instance.GetTorlalorOTISTK() }, { "DatalinkLib", ApplicationSettingsDataProvider.Instance.GetTorlalorOTISA1K() } }));
                            break;

                        case "GTIS5":
                            protocol = "J1939";
                            break;
                        case "Norledor":
                            protocol = "PCAN-Raw";
                            break;
                        case "Galrotec":
                            {
                                protocol = "PCAN-Raw";
                                break;
                            }
                        case "CYLADOR Raw CAN":
                        case "MSCMFLASHING":
                            {
                                protocol = "PCAN-Raw";
                                break;
                            }
                        case "CYLADOR":
                        case "MSCM":
                        case "ADU":
                            protocol = "J1939";
                            break;
                        case "BP 74E":
                            protocol = "PCAN-Raw";
                            // The protocol is PCAN-Raw, yet a J1939-typed override is still added
                            // here, carrying only a TransportLib entry.
                            configs.Add(new CommsConfiguration(CommsConfigurationType.J1939, new Dictionary<string, object> { { "TransportLib", ApplicationSettingsDataProvider.Instance.GetTorlalorBP74TK() } }));
                            break;
                        case "ZENVAZA":
                            {
                                protocol = "J1939";

                                // Supplies both TransportLib and DatalinkLib from two different
                                // settings getters.
                                configs.Add(new CommsConfiguration(CommsConfigurationType.J1939, new Dictionary<string, object>
                                {
                                    {"TransportLib", ApplicationSettingsDataProvider.Instance.GetDANATractionInverterPDDITK()},
                                    {"DatalinkLib", ApplicationSettingsDataProvider.Instance.GetTerzoPowerPDDITK()}
                                }));
                                break;
                            }
                        case "ELFA3":
                            {
                                // Traced for ELFA3, the result holds two entries. The first is a
                                // J1939 config with TransportLib. The second is a Standard config
                                // with ExtendedAddressing false, ResponseTimeoutMs 1000,
                                // RequestTimeoutMs 2000, CommType "ELFA3V31" and the language
                                // code. The timeouts are boxed as uint, so a reader must unbox
                                // them as uint.
                                configuration.Add("ExtendedAddressing", false);
                                configuration.Add("ResponseTimeoutMs", 1000u);
                                configuration.Add("RequestTimeoutMs", 2000u);

                                configs.Add(new CommsConfiguration(CommsConfigurationType.J1939,
                                    new Dictionary<string, object>
                                    {
                                        {"TransportLib", ApplicationSettingsDataProvider.Instance.GetTorlalorELFA3V31()}
                                    }));

                                // This is the only CAN case whose protocol is neither "J1939" nor
                                // "PCAN-Raw".
                                protocol = "ELFA3V31";
                                break;
                            }
                        case "ELFA3 V3.1 Raw CAN":
                            {
                                protocol = "PCAN-Raw";
                                break;
                            }
                        case "CANY2":
                            {
                                protocol = "PCAN-Raw";
                                break;
                            }
                        case "GEN45":
                            {
                                protocol = "J1939";
                                break;
                            }
                        case "VCCU":
                            {
                                // VCCU and CCU1 (ZENVAZA) are the two cases that set AppendCrc to
                                // true.
                                configuration.Add("AppendCrc", true);
                                protocol = "J1939";
                                break;
                            }
                        case "BMS":
                        case "Nexus":
                            {
                                // Traced for BMS or Nexus, the result holds two entries. The first
                                // is a J1939 override with TransportLib and DatalinkLib. The
                                // second is a Standard config with MaximumPacketSizeInBytes 2
                                // boxed as byte, PollingTimeMs 100 boxed as uint, CommType "J1939"
                                // and the language code.
                                configuration.Add("MaximumPacketSizeInBytes", (byte)2);
                                configuration.Add("PollingTimeMs", 100u);
                                protocol = "J1939";

                                // Make sure we add our overrides
                                configs.Add(new CommsConfiguration(CommsConfigurationType.J1939,
                                    new Dictionary<string, object>
                                    {
                                        {"TransportLib", ApplicationSettingsDataProvider.Instance.GetMunichZENVAZABmsTK()},
                                        {"DatalinkLib", ApplicationSettingsDataProvider.Instance.GetMunichZENVAZABmsA1K()}
                                    }));
                                break;
                            }
                        case "CCU2":
                            {
                                protocol = "J1939";
                                break;
                            }
                        case "CCU1 (ZENVAZA)":
                            {
                                protocol = "J1939";
                                configuration.Add("AppendCrc", true);
                                // Adds a J1939 override with only a TransportLib entry, next to
                                // the AppendCrc flag added to the standard settings.
                                configs.Add(new CommsConfiguration(CommsConfigurationType.J1939, new Dictionary<string, object> { { "TransportLib", ApplicationSettingsDataProvider.Instance.GetTorlalorCCU1K() } }));
                                break;
                            }
                        case "Coolant Heater (PWM)":
                            {
                                protocol = "J1939";
                                break;
                            }
                        case "Coolant Heater (J1939)":
                            {
                                protocol = "PCAN-Raw";
                                break;
                            }
                        default:
                            // Unlike the other failure paths in this class, this throws
                            // ArgumentException rather than DiagnosticException. A caller catching
                            // only DiagnosticException will not handle it.
                            throw new ArgumentException("Unrecognized Controller SystemType on determining CAN configuration when using a CANFactory");
                    }
                    // Dictionary.Add throws on a duplicate key, so no case above may add
                    // "CommType" or "LanguageCode" itself.
                    configuration.Add("CommType", protocol);
                    configuration.Add("LanguageCode", code);
                    break;

                // UDS and simulator links only receive the language code. Any other settings they
                // use come from the link classes themselves.
                case CommType.UDS:
                case CommType.Simulator:
                case CommType.Simulated:
                    // For these comm types the Standard config carries only the language code, and
                    // no override entries are added.
                    configuration.Add("LanguageCode", code);
                    break;
                default:
                    // Repeats the check GetCommService makes later. Throwing here means no
                    // configuration is built for an unknown comm type.
                    throw new DiagnosticException(DiagnosticErrorCodes.GENERAL_ERROR,
                        $"Vehicle Type '{controller.CommType}' not recognized");
            }

            // Appended after every override, so the Standard config is always the last element of
            // the list.
            configs.Add(new CommsConfiguration(CommsConfigurationType.Standard, configuration));
            return configs;
        }
    }
}
