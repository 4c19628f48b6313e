/*
 * Runs the initialization step of an ECU flashing state machine. On execution it raises a Started
 * progress event, runs the base state's action on a background task, and then checks whether the
 * communication service is already connected. If the service is a UDS service, it first receives
 * the tool instance, ID and app version from the connection config. When connected, the data
 * service is initialized and the step ends with a 100/100 Success event. Otherwise the machine is
 * routed to its complete state with FailedToSessionCtrl.
 */
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        /// <summary>
        /// Both dependencies are injected through the constructor. The comm service's connection is
        /// only read here and never opened by this class.
        /// </summary>
        private readonly ICommService _commService;
        private readonly ECUFlashConnectionConfig _ecuFlashConnectionConfig;
        /// <summary>
        /// Resolved once in the constructor and passed as the class name to every log message this
        /// state writes.
        /// </summary>
        private string m_className;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
        : base(dataService, progressType, description, possibleNextStates)
        {
            m_className = Resources.Lookup.jaF3pdf1Vb(3414);
            _commService = commService;
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
        }

        /// <summary>
        /// Checks connection state rather than establishing a connection. It returns true only when
        /// IsConnected is already true after the tool details are set. An exception from these
        /// calls is caught and leaves the result false. An InProgress event is raised before and
        /// after the check whatever the outcome.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenConnection()
        {
            string methodName = Resources.Lookup.jaF3pdf1Vb(3472);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Resources.Lookup.jaF3pdf1Vb(110), m_className, methodName));
            bool isConnected = false;
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));
            try
            {
                if (_commService is IUDSCommService udsCommService)
                {
                    // Tool details go only to UDS-capable services; other comm services skip this
                    // step.
                    udsCommService.SetToolDetails(_ecuFlashConnectionConfig.ToolInstance, _ecuFlashConnectionConfig.ToolID, _ecuFlashConnectionConfig.ToolAppVersion);
                }
                if (_commService.IsConnected)
                {
                    // The data service is initialized only on a live connection, so a failed check
                    // leaves it untouched.
                    _dataService.Initialize(subSystemCommServices: null);
                    isConnected = true;
                }
                else
                {
                    isConnected = false;
                }
            }
            catch
            {
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Resources.Lookup.jaF3pdf1Vb(130), m_className, methodName, returnValue: new ReturnValue
            {
                Type = Resources.Lookup.jaF3pdf1Vb(150),
                Value = isConnected
            }));
            return isConnected;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = Resources.Lookup.jaF3pdf1Vb(4680);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
            {
                var additionalInputInfo = new List<Argument>
                {
                    {
                        new Argument()
                        {
                            Name =  Resources.Lookup.jaF3pdf1Vb(4710) , Value = inputActionData , Type =  Resources.Lookup.jaF3pdf1Vb(4654)
                        }
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Resources.Lookup.jaF3pdf1Vb(110), m_className, methodName, additionalInputInfo));
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started));
            // Awaited so the base action completes before the connection check starts.
            await Task.Factory.StartNew(() =>
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Resources.Lookup.jaF3pdf1Vb(130), m_className, methodName));
                return base.ExecuteAction(inputActionData).Result;
            });
            // Starts as NoError; only a false result from OpenConnection changes it.
            FlashServiceErrorCodes result = FlashServiceErrorCodes.NoError;
            if (OpenConnection())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress));
            }
            else
            {
                result = FlashServiceErrorCodes.FailedToSessionCtrl;
            }
            if (result == FlashServiceErrorCodes.NoError)
            {
                // Progress of 100 out of 100 marks this step as finished.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Success, 100, 100));
            }
            else
            {
                // On failure no Success event is raised, and the error code is passed to the base
                // class's transition into the complete state.
                OnErrorTransitToCompleteState(result);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, Resources.Lookup.jaF3pdf1Vb(130), m_className, methodName, returnValue: new ReturnValue
            {
                Type =  Resources.Lookup.jaF3pdf1Vb(4654) ,
                Value = _outputActionData
            }));
            // _outputActionData is not assigned in this class, so the result is whatever the base
            // state holds.
            return _outputActionData;
        }

    }

}
