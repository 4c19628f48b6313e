/*
 * Works out whether a controller's component is running where it is expected and records the
 * controller's system state identifier values. GetRunLocationFromIdentifiers checks one
 * identifier, either by requesting a diagnostic session or by reading a value and comparing it. It
 * returns the caller's expected location on success and BOOTLOADER otherwise.
 * ProcessStateSystemIdentifications reads each DID-type state identifier through the comm service
 * and stores the value in the controller's SystemIdentifiers dictionary, keyed by description.
 * Both methods catch their own exceptions, so callers never see a throw from them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Applications.Core;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Returns expectedRunLocation only when the identifier check succeeds. A failed check, a
        /// thrown exception or any other outcome yields RunLocation.BOOTLOADER, so BOOTLOADER is
        /// the default answer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RunLocation GetRunLocationFromIdentifiers(Identifier stateIdentifier, Controller controller, ICommService commService, RunLocation expectedRunLocation)
        {
            string methodName = "GetRunLocationFromIdentifiers";

            #region Entry Log

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>();
                Argument arg1 = new Argument() { Name = "stateIdentifier", Value = stateIdentifier };
                arguments.Add(arg1);
                Argument arg2 = new Argument() { Name = "controller", Value = controller };
                arguments.Add(arg2);
                Argument arg3 = new Argument() { Name = "commService", Value = commService };
                arguments.Add(arg3);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                    MethodBase.GetCurrentMethod().ToString(), _classname, methodName, arguments), LogLevel.VERBOSE);
            }
            #endregion
            try
            {
                // SESSION identifiers are checked by requesting the session rather than by reading
                // and comparing a value.
                if (stateIdentifier.Type == IdentifierType.SESSION)
                {
                    int sesionValue;
                    // The return value of TryParse is ignored, so an Id that is not an integer
                    // leaves sesionValue at 0 and session 0 is requested.
                    int.TryParse(stateIdentifier.Id, out sesionValue);
                    // The "as" cast gives null for any comm service that is not a UDSCommService,
                    // so calling SetSession throws; the catch block then logs the error and the
                    // method returns BOOTLOADER.
                    if ((commService as UDSCommService).SetSession((SessionType)sesionValue,
                        2000, 0, 1000))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                            "Component is in expected location.", _classname, methodName), LogLevel.VERBOSE);
                        // The session switch was accepted, which is taken to mean the component is
                        // already where the caller expects it.
                        return expectedRunLocation;
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                            "Failed to get the RunLocation in sesion mode.", _classname, methodName), LogLevel.VERBOSE);
                        return RunLocation.BOOTLOADER;
                    }
                }
                // Every identifier type other than SESSION is checked by reading the value at the
                // identifier's Id and comparing it against the identifier.
                ParameterValue parameterValue = commService.Read(stateIdentifier.Id);
                int result = (int)VehicleSystemIdentifierValidator.Instance.CompareIdentifier(stateIdentifier, parameterValue);


                // A comparison result of 0 is treated as a match; any other value, positive or
                // negative, counts as a mismatch.
                if (result == 0)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                        "Component is in expected location.", _classname, methodName), LogLevel.VERBOSE);
                    return expectedRunLocation;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                        "Failed to compare the state identifier comes with the expected identifiers.", _classname, methodName), LogLevel.VERBOSE);
                    return RunLocation.BOOTLOADER;
                }
            }
            catch (Exception exception)
            {
                // The exception is logged only at VERBOSE level and is not rethrown, so control
                // falls through to the BOOTLOADER return.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                    MethodBase.GetCurrentMethod().ToString(), _classname, methodName,
                    null, null, exception), LogLevel.VERBOSE);
            }
            return RunLocation.BOOTLOADER;
        }
        /// <summary>
        /// This method processes all system state identifications of the passed Controller.
        /// </summary>
        /// <param name="controller">The Controller to find all system state identifications in.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessStateSystemIdentifications(Controller controller, ICommService commService)
        {
            // Refreshes controller.SystemIdentifiers from the device. A controller with no
            // identifications, or a null controller, is left untouched and nothing is read.
            string methodName = "ProcessStateSystemIdentifications";
            try
            {
                #region Entry Log

                if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
                {
                    List<Argument> arguments = new List<Argument>();
                    Argument arg1 = new Argument() { Name = "controller", Value = controller };
                    arguments.Add(arg1);
                    Argument arg2 = new Argument() { Name = "commService", Value = commService };
                    arguments.Add(arg2);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                        MethodBase.GetCurrentMethod().ToString(), _classname, methodName, arguments), LogLevel.VERBOSE);
                }

                #endregion
                //check if the system has system state decriptions specified.
                if (controller != null &&
                    controller.SystemStateIdentifications != null && controller.SystemStateIdentifications.Identifiers != null)
                {
                    foreach (var stateIdentifier in controller.SystemStateIdentifications.Identifiers)
                    {
                        //First check if the identifier type is of DID. Currently we will be supporting only DIDs.
                        if (stateIdentifier.Type.ToUpper() == IdentifierType.DID.ToString())
                        {
                            //Read the component using DID
                            ParameterValue didValue = commService.Read(stateIdentifier.Id);
                            //create and populate the state identifier which is under this system.
                            if (didValue != null)
                            {
                                // This is an upsert keyed by Description. If two identifiers share
                                // a description, the value read later in the loop replaces the
                                // earlier one. For example, two "VIN" entries leave only the
                                // second read in the dictionary.
                                if (!controller.SystemIdentifiers.ContainsKey(stateIdentifier.Description))
                                {
                                    controller.SystemIdentifiers?.Add(stateIdentifier.Description, didValue);
                                }
                                else
                                {
                                    controller.SystemIdentifiers[stateIdentifier.Description] = didValue;
                                }
                            }
                            else
                            {
                                // When a read returns null, any entry already stored under that
                                // description keeps its old value.
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN,
                                    "Couldn't read the parameter.", _classname, methodName), LogLevel.WARN);
                            }
                        }
                        else
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN,
                                "Not a DID type and skipped.", _classname, methodName), LogLevel.WARN);
                        }
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE,
                        "Exited.", _classname, methodName), LogLevel.VERBOSE);
                }
            }
            catch (Exception exception)
            {
                // An exception stops the loop part-way through. Entries stored before the failure
                // remain in the dictionary, and the rest are not refreshed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN,
                    MethodBase.GetCurrentMethod().ToString(), _classname, methodName,
                    null, null, exception), LogLevel.WARN);
            }
        }
    }
}
