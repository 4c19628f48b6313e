/*
 * Maps a system type string to the system service for that kind of controller. Each service
 * receives the comm service, the unit group and the directories read from the app configuration.
 * Most systems are matched under two strings that lead to the same service class. Unlike the flash
 * factory, an unrecognised type throws ArgumentException instead of returning null. Every type the
 * flash factory handles is also handled here, but not the reverse, so some systems have a system
 * service and no flashing service.
 */
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using CoolantHeaterServices.Services;
using TorveTro.Services;
using BraviMex.Services;
using GTIS5Services.Services.Features;
using SelreBex.Services;
using RalviNex.Services;
using System;
using BMSServices.Services;
using ELFA3Services.Services;
using VCCUServices.Services;
using PelbeNor.Services;
using FendeDex.Services;
using CanY2Services.Services;
using GEN45Services.Services;
using CyvoDex.Services;
using AccessoryInvertorServices.Services.Feature;
using NexusServices.Services;
using CCU1Services.Services;

namespace VelriVex.Factory
{
    class SystemFactory : ISystemFactory
    {
        /// <summary>
        /// Read once from the configuration. The base directory below goes only to the TELMERIO,
        /// BMS, GEN45, ELFA3, GTIS5, coolant heater and Nexus services.
        /// </summary>
        private readonly string _workingDirectory;
        private readonly string _baseDirectory;

        public SystemFactory(AppConfiguration appConfiguration)
        {
            _workingDirectory = appConfiguration.WorkingDir;
            _baseDirectory = appConfiguration.BaseDir;
        }
       
        /// <summary>
        /// Builds a new service on every call; nothing is cached here, unlike
        /// OfflineFeatureFactory.
        /// </summary>
        public ISystemService Get(string systemType, ICommService commService, UnitGroup unitGroup)
        {
            // Labels match exactly and case-sensitively. A null systemType matches no case and
            // reaches the throw after the switch.
            switch (systemType)
            {
                case "Telmerio DCP/SCP":
                case "TELMERIO":
                    return new TELMERIOSystemService(commService, _workingDirectory, _baseDirectory,unitGroup);
                case "ADOBE-M2":
                case "Norledor":
                    return new NorledorSystemService(commService, _workingDirectory, unitGroup);
                // "ADOBE-M3" maps to a different service class than "ADOBE-M2" above, so the two
                // are not interchangeable.
                case "ADOBE-M3":
                case "Galrotec":
                    return new GalrotecSystemService(commService, _workingDirectory, unitGroup);
                case "BMS":
                    return new BMSSystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
                case "MSCM":
                case "MSCMFLASHING":
                    return new MSCMSystemService(commService, _workingDirectory, unitGroup);
                case "CYLADOR1":
                case "CYLADOR":
                    return new CYLADORSystemService(commService, _workingDirectory, unitGroup);
                case "Tesla GEN4.5":
                case "GEN45":
                    return new GEN45SystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
                case "ADUCMTG":
                case "ZENVAZA":
                    return new ZENVAZASystemService(commService, _workingDirectory, unitGroup);
                case "Tesla AM03":
                case "ELFA3":
                    return new ELFA3SystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
                case "Can2.0B":
                case "CANY2":
                    // The class name is fully qualified here even though its namespace is also
                    // imported.
                    return new CanY2Services.Services.CanY2SystemService(commService, _workingDirectory, unitGroup);
                case "E2EVA 2.0":
                case "BP 74E":
                    return new BP74ESystemService(commService, _workingDirectory, unitGroup);
                case "VCCU":
                    return new VCCUSystemService(commService, _workingDirectory, unitGroup);
                case "CMU Invertor":
                case "CCU2":
                    return new AccessoryInvertorSystemService(commService, _workingDirectory, unitGroup);
                // "CCU1 (ZENVAZA)" selects the CCU1 service, not the ZENVAZA service matched
                // earlier by "ZENVAZA".
                case "CCU1":
                case "CCU1 (ZENVAZA)":
                    return new CCU1SystemService(commService, _workingDirectory, unitGroup);
                case "GTIS 5.0":
                case "GTIS5":
                    return new GTIS5SystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
                case "CoolantHeater":
                case "Coolant Heater (PWM)":
                    return new CoolantHeaterSystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
                case "Nexus":
                    return new NexusSystemService(commService, _workingDirectory, _baseDirectory, unitGroup);
            }
            // Reached only when no case returned. For a null type the concatenation yields just
            // "Unsupported system: ".
            throw new ArgumentException("Unsupported system: " + systemType);
        }
    }
}
