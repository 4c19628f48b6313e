using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using MetadataServices.Models;
using MetadataServices.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonConversions = Common.Models.Conversions;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// ConnectionService class contains logic to identify, connect and disconnect a vehicle system.
    /// </summary>
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
        /// <summary>
        /// Method to Handle reset after reflash.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleOnReflashCompleted(object sender, Controller e)
        {
            var sourceMethod = "HandleOnReflashCompleted";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            TriggerConnectionStatusChangedEvent(ECUConnectionStatus.INPROGRESS);

            //Fetch the comms gateway service related to device controller            
            var commsGatewayService = _commsGatewayRegistry.GetCommsGatewayService(e);

            //Close comms gateway and unregister event            
            if (commsGatewayService != null && commsGatewayService.IsOpen)
            {
                commsGatewayService.CloseGateway();
                commsGatewayService.GatewayConnectionStatusChanged -= GatewayConnectionStatusChanged;
            }

            //Fire Disconnect Completed event and complete connection progress
            Task.Run(() =>
            {
                //Trigger disconnection completed event -  this will do cleanups in UI
                TriggerConnectionStatusChangedEvent(ECUConnectionStatus.CONNECTION_LOST);

                //Signal UI that all systems connection attempt is complete
                TriggerConnectionStatusChangedEvent(ECUConnectionStatus.CONNECTION_SUCCESS);
            });

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
        }

        /// <summary>
        /// Method to Handle Progress status
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionProgressHandler_ConnectionStatusUpdate(object sender, IConnectionStatusEventArgs e)
        {
            var sourceMethod = "ConnectionProgressHandler_ConnectionStatusUpdate";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            //Forward the events from Progress Handler to all subscribers
            ConnectionStatusUpdate(sender, e);

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
        }

        /// <summary>
        /// Method to Handle connection lost
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectionTesterService_OnConnectionLost(object sender, EventArgs e)
        {
            var sourceMethod = "ConnectionTesterService_OnConnectionLost";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            TriggerConnectionStatusChangedEvent(ECUConnectionStatus.CONNECTION_LOST);

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
        }

        /// <summary>
        /// Triggers the event to notify UI about connection status
        /// </summary>
        private void TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus status, CommsErrorCode errorCode = CommsErrorCode.SUCCESS, List<IVehicleSystem> detectedSystems = null)
        {

            var sourceMethod = "TriggerVehicleSystemScanStatusChangedEvent";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            VehicleSystemScanStatusChanged?.Invoke(this, new VehicleSystemScanStatusEventArgs(status, errorCode, detectedSystems));

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
        }

        /// <summary>
        /// Scans for vehicle systems, connects and identifies the primary system
        /// </summary>
        /// <returns>Tuple containing the connected system and run location</returns>
        private async Task<Tuple<IVehicleSystem, RunLocation>> FindPrimarySystemAsync(IEnumerable<IVehicleSystem> primarySystems, CancellationToken cancellationToken = default)
        {
            var sourceMethod = "FindPrimarySystemAsync";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            // Try connecting to each system until one succeeds in connection and identification
            // Connect and identify primary system using primary scanner
            var controllerGroupedByVci = primarySystems.GroupBy(x => (int)x.Controller.VCIChannel.Id).ToDictionary(group => group.Key, group => group.ToList());

            // Only the first system's controller in each channel group is connected; every system
            // in that group is assumed to share the same controller, so one connection attempt per
            // channel is made rather than one per system.
            foreach (var systemGroup in controllerGroupedByVci)
            {
                // identifySystem is true here, so ConnectSystemController may also try the
                // secondary channels and merge their result into this one before validation.
                ControllerConnectionResult controllerConnectionResult = await ConnectSystemController(
                                                                                controller: systemGroup.Value[0].Controller,
                                                                                startTesterPresent: false,
                                                                                identifySystem: true,
                                                                                overrideIfUnableToIdentify: false,
                                                                                cancellationToken: cancellationToken
                                                                                );

                //Return if connection attempt resulted in success or if unable to validate the system
                var detectedSystem = ValidateAndGetDetectedPrimarySystem(controllerConnectionResult, primarySystems, systemGroup);

                // The first channel group that produces a detected system wins; later groups are
                // never tried once a match is returned.
                if (detectedSystem != null)
                {
                    return detectedSystem;
                }
            }

            // Unable to find and connect to a detected primary system
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
            // Reached only when every VCI channel group failed to yield a primary system; callers
            // must treat null as no primary system found, not as a bench run.
            return null;
        }

        /// <summary>
        /// This method validates the controller connection result and massages the detected identifiers. It keeps the reference to primary system to resume callers
        /// from where they were before triggering the connection aceess. It implements the policy to resume from the same point.
        /// </summary>
        /// <param name="controllerConnectionResult"></param>
        /// <param name="primarySystems"></param>
        /// <param name="systemGroup"></param>
        /// <returns> Tuple containing the connected system and run location </returns>
        private Tuple<IVehicleSystem, RunLocation> ValidateAndGetDetectedPrimarySystem(ControllerConnectionResult controllerConnectionResult, IEnumerable<IVehicleSystem> primarySystems, KeyValuePair<int, List<IVehicleSystem>> systemGroup)
        {

            var sourceMethod = "ValidateAndGetDetectedPrimarySystem";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                var methodParams = new List<Argument>
                {
                    new Argument { Name = nameof(controllerConnectionResult), Value = controllerConnectionResult },
                    new Argument { Name = nameof(primarySystems), Value = primarySystems },
                    new Argument { Name = nameof(systemGroup), Value = systemGroup },
                };

                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod, methodParams));
            }

            // A successful connection is closed right away so the chosen system can be connected
            // again later on a fresh comm service; the result only decides which system and run
            // location to report.
            if (controllerConnectionResult?.CommsResult?.IsSuccess == true)
            {
                //Disconnect as it can be reconnected again
                var vciCommunicationService = _diagnosticFrameworkServices.FactoryProvider.CommFactory.Get(systemGroup.Value[0].Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode);
                vciCommunicationService?.CloseConnection();

                //Check if single system present
                if (controllerConnectionResult.CommsResult.ErrorCode == CommsErrorCode.SUCCESS)
                {
                    MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
                    // PrimarySystem is set only for the single-system and identifier-match
                    // outcomes; the multiple-system outcome leaves it unchanged and reports a
                    // bench run so the location can be chosen later.
                    _commsGatewayRegistry.PrimarySystem = systemGroup.Value[0];
                    return new Tuple<IVehicleSystem, RunLocation>(systemGroup.Value[0], RunLocation.TESTING_FACILITY);
                }
                else if (controllerConnectionResult.CommsResult.ErrorCode == CommsErrorCode.FAILURE_IDENTIFY_MULTIPLE_SYSTEM)
                {
                    //Multiple system present hence ask the user to specify the location
                    MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
                    // Success with FAILURE_IDENTIFY_MULTIPLE_SYSTEM still counts as a detection;
                    // the first system in the group is returned with PHYSICAL_BENCH. A success
                    // with any other error code falls through to return null.
                    return new Tuple<IVehicleSystem, RunLocation>(systemGroup.Value[0], RunLocation.PHYSICAL_BENCH);
                }
            }
            //Unable to identify the system, try to use the identifiers obtained through $1A 9A service call
            else if (controllerConnectionResult?.CommsResult?.ErrorCode == CommsErrorCode.UNABLE_TO_IDENTIFY_SYSTEM)
            {
                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Warning, CoreConstants.SUB_ENTRY, _classname, sourceMethod), LogLevel.Warning);

                // The detected identifiers are matched only against this channel group's systems,
                // but the matching system is then looked up in the full primarySystems list by
                // identifier, so identifiers must be unique across all groups.
                var matchingIdentifier = VehicleSystemIdentifierValidator.Instance.GetMatchingSystemForTheIdentifier(systemGroup.Value, controllerConnectionResult?.DetectedIdentifiers);

                IVehicleSystem primarySystem = null;
                // A null or empty match means no identifier agreed with the group, and the method
                // returns null so the caller moves on to the next channel group.
                if (!string.IsNullOrEmpty(matchingIdentifier))
                {
                    primarySystem = primarySystems.FirstOrDefault(vehicleSystem => vehicleSystem.Id == matchingIdentifier);
                }

                if (primarySystem != null)
                {
                    _commsGatewayRegistry.PrimarySystem = primarySystem;
                    return new Tuple<IVehicleSystem, RunLocation>(primarySystem, RunLocation.TESTING_FACILITY);
                }
            }

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
            return null;
        }

        /// <summary>
        /// Scans for individual system by using the value present in detected identifiers
        /// </summary>
        /// <param name="individualSystems"></param>
        /// <param name="cancellationToken"></param>
        private async Task ScanIndividualSystemsAsync(IEnumerable<IVehicleSystem> individualSystems, CancellationToken cancellationToken = default)
        {
            var sourceMethod = "ScanIndividualSystemsAsync";
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            //Connect to each system using Common Athentication Approach
            var controllerGroupedByVci = individualSystems.GroupBy(x => x.Controller.VCIChannel.Id).ToDictionary(group => group.Key, group => group.ToList());

            foreach (var systemGroup in controllerGroupedByVci)
            {
                // Each channel group is probed once through its first system's controller with
                // identification on; the per-system direct connections below are made only when
                // this probe succeeds or reports UNABLE_TO_IDENTIFY_SYSTEM.
                ControllerConnectionResult controllerConnectionresult = await ConnectSystemController(
                                                            controller: systemGroup.Value[0].Controller,
                                                            startTesterPresent: false,
                                                            identifySystem: true,
                                                            overrideIfUnableToIdentify: false,
                                                            cancellationToken: cancellationToken
                                                            );

                /***********
                 * Here controller connect result is success that means all individual system scan succesfully and we get identifier for each individual system.
                 * To communicate with individual system we need to disconnect from controller so that backdoor can be called.
                 * ***************/

                // Controller connection success
                if (controllerConnectionresult?.CommsResult != null && controllerConnectionresult.CommsResult.IsSuccess )
                {
                    // Connect to each individual system directly
                    foreach (var individualSystem in systemGroup.Value)
                    {
                        // Direct connections run one after another and their results are
                        // discarded, so a failed individual system does not stop the others or get
                        // reported from this method.
                        await ConnectDirectSystem(
                        system: individualSystem,
                        cancellationToken: cancellationToken
                        );
                    }
                }
                //Unable to identify the system, try to use the identifiers obtained through $1A 9A service call
                else if (controllerConnectionresult?.CommsResult?.ErrorCode == CommsErrorCode.UNABLE_TO_IDENTIFY_SYSTEM)
                {
                    // Connect to each individual system with a new comm object
                    foreach (var individualSystem in systemGroup.Value)
                    {
                        await ConnectDirectSystem(
                        system: individualSystem,
                        cancellationToken: cancellationToken
                        );
                    }

                }
                else
                {
                    //unable to establish connection to controller need not to contact each system directly
                    var message = CommonConversions.BuildLogMsg(LogLevel.Error, "Controller Connection Error", _classname, sourceMethod);
                    // Any other controller outcome, including a null result, aborts the whole scan
                    // with an exception, so groups after the failing one are never tried.
                    throw new CommunicationException((uint)CommunicationException.ExceptionDefines.NODE_CONNECTION_FAILURE_EXCEPTION, message);
                }
            }
            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));
        }

        /// <summary>
        /// Connects the direct system skips the service call $1A 9A
        /// </summary>
        /// <param name="system"></param>
        /// <param name="cancellationToken"> cancellation token </param>
        /// <returns>System connection result</returns>
        private async Task<ISystemConnectionResult> ConnectDirectSystem(IVehicleSystem system, CancellationToken cancellationToken = default)
        {
            var sourceMethod = "ConnectDirectSystem";

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            // Cancellation is checked before the connection attempt starts, so a cancelled token
            // throws instead of returning a result.
            cancellationToken.ThrowIfCancellationRequested();

            // identifySystem is false, so ConnectSystemController only connects without running
            // identification; on a busy default channel it falls back to the secondary channels.
            ControllerConnectionResult controllerConnectionResult = await ConnectSystemController(
                                                            controller: system.Controller,
                                                            startTesterPresent: false,
                                                            identifySystem: false,
                                                            overrideIfUnableToIdentify: false,
                                                            cancellationToken: cancellationToken
                                                            );

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));


            // ControllerConnectionResult is returned as ISystemConnectionResult; it may be null
            // when no channel could be used.
            return controllerConnectionResult;
        }

        /// <summary>
        /// Gets the channels whose Phyiscal bench is idle. 
        /// </summary>
        /// <param name="controller"></param>
        /// <returns></returns>
        private IVCIChannel GetExistingChannels(Controller controller)
        {
            // Check for Virtual ECU - Return the simulated channel right away. Otherwise continue further.
            if (controller.CommType == CommType.VIRTUAL || controller.CommType == CommType.DOIP)
            {
                // Virtual and DoIP controllers always use the simulation channel, even when the
                // default channel is free or busy.
                return VCIServiceRegistry.Instance.ActiveVCI.SimulationChannel;
            }

            // Verify if primary channel is idle.
            if (VCIServiceRegistry.Instance.ActiveVCI.DefaultChannel.IsConnected == false)
            {
                // The default channel is returned only while it is not connected; a null result
                // tells ConnectSystemController that the default channel is busy.
                return VCIServiceRegistry.Instance.ActiveVCI.DefaultChannel;
            }

            return null;
        }

        /// <summary>
        /// Connects and identifies the controller using appropriate gateway channel.
        /// </summary>
        /// <param name="controller">Controller to be connected</param>
        /// <param name="startTesterPresent">Flag to indicate whether tester present should be started after connect and identify</param>
        /// <param name="identifySystem">Flag to indicate whether system identification needs to be done</param>
        /// <param name="overrideIfUnableToIdentify">Flag to indicate whether identifaction has to be overriden if unable to identify system</param>
        /// <param name="cancellationToken">Operation cancellation token</param>
        /// <returns>Controller connection result</returns>
        private async Task<ControllerConnectionResult> ConnectSystemController(Controller controller,
                                                                               bool startTesterPresent = false,
                                                                               bool identifySystem = true,
                                                                               bool overrideIfUnableToIdentify = false,
                                                                               CancellationToken cancellationToken = default)
        {

            var sourceMethod = "ConnectSystemController";
            MsgLogger.Instance.WriteLine(CoreConstants.DEV_TRACE, CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

            cancellationToken.ThrowIfCancellationRequested();

            // identify all the channel.
            // Remove the Active VCI from the list since it has been already tried and failed during first attempt.
            var connectionChannels = VCIServiceRegistry.Instance.SecondaryVCIs.Values.Select(x => x.DefaultChannel).ToList();
            foreach(var value in  VCIServiceRegistry.Instance.MasterVCIs.Values)
            {
                foreach(var val in value.Channels)
                {
                    connectionChannels.Add(val);
                }
            }

            // Check and remove null VCI chennel
            if (CommonConversions.ListObjectHasNullValue(connectionChannels))
            {
                // Null channels are removed first so the First and FindAll lambdas below can read
                // ChannelProperties without a null reference.
                CommonConversions.RemoveNullValueFromList(ref connectionChannels);
            }

            // Split the default channel to a separate list to be executed after the primary attempt.
            var defaultChannel = connectionChannels.First(x => x.ChannelProperties.VciChannelType == VCIChannelType.ACTIVE_DEFAULT_CHANNEL);
            // First throws when no channel is of type ACTIVE_DEFAULT_CHANNEL, so at least one such
            // channel has to be registered among the secondary or master VCIs.
            connectionChannels.Remove(defaultChannel);

            // Check if multiple active channel is available.
            List<IVCIChannel> multipleActiveChannels = connectionChannels.FindAll(x => x.ChannelProperties.VciChannelType == VCIChannelType.ACTIVE_MULTIPLE_CHANNEL);
            foreach (var channel in multipleActiveChannels)
            {
                // Active multiple channels are kept out of the secondary attempts; the list that
                // is left holds only the channels tried after the default one.
                connectionChannels.Remove(channel);
            }

            // First preference to Active default channel is given if in state to serve the request.
            IVCIChannel channelToBeConnected = GetExistingChannels(controller);
            ControllerConnectionResult result = null;
            /***********
             * With identifySystem false only the connection is made, with no $1A 9A service call.
             * ***************/
            if (channelToBeConnected != null && identifySystem == false)
            {
                // Connect-only request with a free channel: only that channel is tried, with no
                // fallback to secondary channels.
                result = await ConnectSystemControllerOnGivenChannel(controller, channelToBeConnected, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);
            }
            // This will work only when primark channel (Active default channel) fails. The result obtained here shall be the final result.
            else if (channelToBeConnected == null && identifySystem == false)
            {
                // Connect using the channel provided by VCIs
                result = await TryConnectionOnSecondaryChannels(connectionChannels, controller, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);
            }
            // This will work only when primark channel (Active default channel) fails. The result obtained here shall be used in the identification and then overriden by the result.
            else if (channelToBeConnected != null && identifySystem == true)
            {
                // Bench while connecting
                result = await ConnectSystemControllerOnGivenChannel(controller, channelToBeConnected, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);

                // Connect using the channel provided by VCIs, only when the primary attempt failed
                if (result?.CommsResult?.IsSuccess != true)
                {
                    var resultSecondaryChannel = await TryConnectionOnSecondaryChannels(connectionChannels, controller, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);

                    // Merge secondary connection to the primary connection in terms of results.
                    MergeSecondaryResultToPrimaryResult(ref result, ref resultSecondaryChannel);
                }
            }
            // This will work only when primark channel (Active default channel) fails. The result obtained here shall be used in the identification and then overriden by the result.
            else if (channelToBeConnected == null && identifySystem == true)
            {
                // Bench while connecting
                result = await ConnectSystemControllerOnGivenChannel(controller, defaultChannel, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);

                // If connection failure is due to Not in Diamgostic Session or no response, then continue with rest of the channels.
                if (result != null
                   && (CommsErrorCode.FAILURE_DIAGNOSTICSESSION == result?.CommsResult?.ErrorCode
                      || CommsErrorCode.FAILURE_NO_RESPONSE == result?.CommsResult?.ErrorCode
                      || CommsErrorCode.FAILURE_NO_RESPONSE_EXT == result?.CommsResult?.ErrorCode))
                {
                    // Connect using the channel provided by VCIs
                    var resultSecondaryChannel = await TryConnectionOnSecondaryChannels(connectionChannels, controller, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);
                    // Merging replaces the primary CommsResult with the secondary one whenever a
                    // secondary channel succeeded; if none did, the secondary result is null and
                    // the primary result stays as it is.
                    MergeSecondaryResultToPrimaryResult(ref result, ref resultSecondaryChannel);
                }
            }
            else
            {
                // All four combinations of the two flags are already covered above, so this branch
                // cannot run.
                result = null;
            }

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod));

            return result;
        }

        /// <summary>
        /// It shall be used only when primary connection attempt fails.
        /// </summary>
        /// <param name="secondaryChannels"></param>
        /// <param name="controller"></param>
        /// <param name="startTesterPresent"></param>
        /// <param name="identifySystem"></param>
        /// <param name="overrideIfUnableToIdentify"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async Task<ControllerConnectionResult> TryConnectionOnSecondaryChannels(
                                                                                List<IVCIChannel> secondaryChannels,
                                                                                Controller controller,
                                                                                bool startTesterPresent,
                                                                                bool identifySystem,
                                                                                bool overrideIfUnableToIdentify,
                                                                                CancellationToken cancellationToken = default)
        {
            // Loop through VCIs until the management system is connected.
            foreach (var channel in secondaryChannels)
            {
                // Channels are tried in list order and the first successful result is returned;
                // failed results are thrown away, so their errors and identifiers are lost.
                ControllerConnectionResult result = await ConnectSystemControllerOnGivenChannel(controller, channel, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);

                // Connection success
                if (result?.CommsResult?.IsSuccess == true)
                {
                    return result;
                }
            }

            // Null means no secondary channel succeeded, including when the list is empty.
            return null;
        }

        /// <summary>
        /// Merges the secondary channel result into the primary result unless the secondary channel failed with a session or no-response error.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="resultSecondaryChannel"></param>
        private void MergeSecondaryResultWhenResponsive(ref ControllerConnectionResult result, ref ControllerConnectionResult resultSecondaryChannel)
        {
            MsgLogger.Instance.LogMeassage("Merging secondary channel connection result", LogLevel.Debug);

            var secondaryErrorCode = resultSecondaryChannel?.CommsResult?.ErrorCode;
            // A null secondary result gives a null error code, which passes all three checks and
            // reaches the merge, where it is ignored.
            if (secondaryErrorCode != CommsErrorCode.FAILURE_DIAGNOSTICSESSION
                && secondaryErrorCode != CommsErrorCode.FAILURE_NO_RESPONSE
                && secondaryErrorCode != CommsErrorCode.FAILURE_NO_RESPONSE_EXT)
            {
                MergeSecondaryResultToPrimaryResult(ref result, ref resultSecondaryChannel);
            }
        }

        private void MergeSecondaryResultToPrimaryResult(ref ControllerConnectionResult result, ref ControllerConnectionResult resultSecondaryChannel)
        {
            var sourceMethod = "MergeSecondaryResultToPrimaryResult";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                var methodParams = new List<Argument>
                {
                    new Argument { Name = nameof(result), Value = result },
                    new Argument { Name = nameof(result), Value = resultSecondaryChannel },
                };

                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod, methodParams));
            }

            // The secondary CommsResult overwrites the primary one. Identifiers are appended only
            // when both lists exist, so a null primary list stays null and the secondary
            // identifiers are dropped.
            if (result != null)
            {
                // Nothing to merge when no secondary channel produced a result
                if (resultSecondaryChannel == null)
                {
                    return;
                }

                // If connection attempt resulted in sucess, then make sure to pass the sucess details to the primary result 
                result.CommsResult = resultSecondaryChannel.CommsResult;

                // If identification attempt resulted in failure, then copy the detected identifiers found in secondary channel.
                if (result.DetectedIdentifiers != null && resultSecondaryChannel.DetectedIdentifiers != null)
                {
                    result.DetectedIdentifiers.AddRange(resultSecondaryChannel.DetectedIdentifiers);
                }
            }
            else
            {
                // If connection attempt failed on primary channel, just assign the results obtained from secondary channel.
                result = resultSecondaryChannel;
            }
        }


        /// <summary>
        /// Gets the run location based on controller system state identification
        /// </summary>
        /// <param name="controller">Controller to be tested to get the run location</param>
        /// <param name="commService">Communication service to communicate with the controller</param>
        /// <returns>Location on which the run is executed</returns>
        RunLocation GetControllerRunLocation(Controller controller, ICommService commService)
        {
            var sourceMethod = "GetControllerRunLocation";
            var runLocation = new RunLocation();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                var methodParams = new List<Argument>
                {
                    new Argument { Name = nameof(controller), Value = controller },
                    new Argument { Name = nameof(commService), Value = commService },
                };

                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod, methodParams));
            }

            //Check if system state identification exists and CAN protocol is supported
            if (controller.SystemStateIdentifications is not null && controller.CommType == CommType.CAN)
            {
                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.ENTRY, _classname, sourceMethod));

                // Get identifier based on Physical bench value
                var benchIdentifier = controller.SystemStateIdentifications.Identifiers.FirstOrDefault(x => x.Name == GenericConstants.SYSTEM_STATE_RESULT_ON_BENCH);

                // Get identifier based on Testing facility value
                var testingFacilityIdentifier = controller.SystemStateIdentifications.Identifiers.FirstOrDefault(x => x.Name == GenericConstants.SYSTEM_STATE_RESULT_ON_TESTING_FACILITY);

                //Fix for Real time scenario where the ECU does not send the data properly. There has to be a check to ensure that the Testing Facility value is sent only if testing facility is configured. 
                // If it has been sent by default. Then we need to log off the test facility.
                if(benchIdentifier is null && testingFacilityIdentifier is null)
                {
                    runLocation = RunLocation.TESTING_FACILITY;
                }

                if (benchIdentifier is null && testingFacilityIdentifier is not null)
                {
                    // Only the testing-facility identifier exists: UNSUPPORTED is mapped to
                    // TESTING_FACILITY and the method returns at once, skipping the exit log.
                    runLocation = GetRunLocationFromIdentifiers(testingFacilityIdentifier, controller, commService, RunLocation.PHYSICAL_BENCH);
                    if (runLocation == RunLocation.UNSUPPORTED)
                    {
                        runLocation = RunLocation.TESTING_FACILITY;
                    }

                    return runLocation;
                }

                if (benchIdentifier is not null)
                {
                    // The bench identifier is checked first, with TESTING_FACILITY passed as the
                    // fallback; UNSUPPORTED is mapped to PHYSICAL_BENCH.
                    runLocation = GetRunLocationFromIdentifiers(benchIdentifier, controller, commService, RunLocation.TESTING_FACILITY);
                    if (runLocation == RunLocation.UNSUPPORTED)
                    {
                        runLocation = RunLocation.PHYSICAL_BENCH;
                    }
                }

                // When both identifiers exist and the bench check did not already give
                // TESTING_FACILITY, the testing-facility check runs and its result replaces the
                // bench result, including UNSUPPORTED, which is not remapped here.
                if (testingFacilityIdentifier is not null && runLocation != RunLocation.TESTING_FACILITY)
                {
                    runLocation = GetRunLocationFromIdentifiers(testingFacilityIdentifier, controller, commService, RunLocation.PHYSICAL_BENCH);
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod, argList: null, returnValue: new ReturnValue { Value = RunLocation.TESTING_FACILITY, Type = "RunLocation" }));
                return RunLocation.TESTING_FACILITY;
            }

            MsgLogger.Instance.WriteLine(CommonConversions.BuildLogMsg(LogLevel.Info, CoreConstants.EXIT, _classname, sourceMethod, returnValue: new ReturnValue { Value = runLocation, Type = "RunLocation" }));
            return runLocation;
        }
    }
}
