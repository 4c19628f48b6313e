/*
 * Picks and builds the ECU flashing service for a vehicle system, using the controller's system
 * type string. Each call wraps the vehicle system, comm service, stored working directory and
 * factory provider in a new context object. It then passes that context and the unit group to the
 * matching flash service class. Most supported systems are matched under two strings, BMS under
 * one. Unrecognised types return null rather than throwing, so callers must check the result.
 */
using BaseServices.Factory;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using CommServices.Services.Comms;
using ELFA3Services.Services.ECUFlashing.ECUFlashServices;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices;
using SelreBex.Services.ECUFlashing.ECUFlashServices;
using CyvoDex.Services.ECUFlashing.ECUFlashServices;
using RalviNex.Services.ECUFlashing.ECUFlashServices;
using PelbeNor.Services.ECUFlashing.ECUFlashServices;
using BMSServices.Services.ECUFlashing.ECUFlashServices;

namespace VelriVex.Factory
{
    class EcuFlashFactory : IEcuFlashFactory
    {

        /// <summary>
        /// Set once at construction and passed into every context this factory builds.
        /// </summary>
        private readonly string _workingDirectory;
        public EcuFlashFactory(string workingDir)
        {
            _workingDirectory = workingDir;
        }

        public IECUFlashService Get(IVehicleSystem vehicleSystem, ICommService commService, IFactoryProvider factoryProvider, UnitGroup unitGroup)
        {
            IECUFlashService ecuFlashService;

            // A new context is built on each call, so services from separate calls don't share
            // context state. The context is created before the type is checked, so it is built
            // even when the result is null.
            IECUFlashServiceContext stateContext =
                new ECUFlashServiceContext(vehicleSystem, commService, _workingDirectory, factoryProvider);

            // String case labels compare exactly and case-sensitively, so "gtis5" or "GTIS5 " with
            // a trailing space falls through to default.
            switch (vehicleSystem.Controller.SystemType)                
            {
                case "Telmerio DCP/SCP":
                case "TELMERIO":
                    ecuFlashService = new OTISECUFlashService(stateContext, unitGroup);
                    break;                
                case "CYLADOR1":
                case "CYLADOR":
                    ecuFlashService = new MPCMECUFlashService(stateContext, unitGroup);
                    break;
                case "MSCM":
                case "MSCMFLASHING":
                    ecuFlashService = new MSCMECUFlashService(stateContext, unitGroup);
                    break;
                case "GTIS 5.0":
                case "GTIS5":
                    ecuFlashService = new GTIS5FlashService(stateContext, unitGroup);
                    break;
                case "ADUCMTG":
                case "ZENVAZA":
                    ecuFlashService = new PDDIECUFlashService(stateContext, unitGroup);
                    break;
                case "BMS":
                    ecuFlashService = new BMSECUFlashService(stateContext, unitGroup);
                    break;
                case "Tesla GEN4.5":
                case "GEN45":
                    // This one class name is fully qualified, unlike the other services, which are
                    // reached through using directives.
                    ecuFlashService = new GEN45Services.Services.ECUFlashing.ECUFlashServices.GEN45ECUFlashService(stateContext, unitGroup);
                    break;
                case "Tesla AM03":
                case "ELFA3":
                    ecuFlashService = new ELFA3_V3_1ECUFlashService(stateContext, unitGroup);
                    break;
                // A null system type also lands here, since a C# string switch sends null to
                // default.
                default:
                    ecuFlashService = null;
                    break;
            }

            return ecuFlashService;
        }
    }
}
