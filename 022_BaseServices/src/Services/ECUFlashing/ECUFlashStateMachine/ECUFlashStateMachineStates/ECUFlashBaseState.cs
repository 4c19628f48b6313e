using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using DiagnosticFrameworkStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.Readers;
using System.Runtime.CompilerServices;
using System.Reflection;
using Common;
using Common.Models;
using Conversions = Common.Models.Conversions;

namespace BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// Base class for all the ECU Flash StateMachine states. 
    /// All the specific states should inherit from this one.
    /// </summary>
    public abstract class ECUFlashBaseState : State
    {
        #region Fields

        /// <summary>
        /// Evaluated during field initialization, so this holds the constructor's name ".ctor", not
        /// the derived state's type; every log entry from this state carries that same caller name.
        /// </summary>
        readonly string _callerName = MethodBase.GetCurrentMethod().Name;

        protected IDataService _dataService = null;

        protected ProgressType _progressType;

        protected string _description = string.Empty;
        #endregion

        #region Properties
        /// <summary>
        /// Handle to Flash image file reader.
        /// </summary>
        public IFlashFileReader FlashFileReader { get; internal set; } = null;

        /// <summary>
        /// Handle to Flash Package Data. Contains recipe file data 
        /// as an Interpretted object
        /// </summary>
        public IFlashPackageData FlashPackageData { get; internal set; } = null;


        #endregion


        #region Constructor
        /// <summary>
        /// The first entry of possibleNextStates becomes the default NextState, so list order
        /// decides the normal successor.
        /// </summary>
        protected ECUFlashBaseState(IDataService dataService, ProgressType progressType,
            List<IState> possibleNextStates)
        { 
            Initialize(dataService, progressType, "", possibleNextStates);
        }

        protected ECUFlashBaseState(IDataService dataService, ProgressType progressType, string description,
            List<IState> possibleNextStates)
        { 
            Initialize(dataService, progressType, description, possibleNextStates);
        }

        /// <summary>
        /// Without next states this step counts as the final state, which is how the error paths
        /// recognise it.
        /// </summary>
        protected ECUFlashBaseState(IDataService dataService, ProgressType progressType, string description)
        { 
            Initialize(dataService, progressType, description, null);
        }


        /// <summary>
        /// Leaves the data service null and the progress kind None; subclasses using this must set
        /// what they need before logging or reporting progress.
        /// </summary>
        protected ECUFlashBaseState()
        { 

            Initialize(null, ProgressType.None, "", null);
        }

        /// <summary>
        /// Every constructor funnels here so the output data always starts as NOERROR and NextState
        /// is fixed in one place.
        /// </summary>
        private void Initialize(
            IDataService dataService, ProgressType progressType, 
            string description,
            List<IState> possibleNextStates)
        {

            PossibleNextStates = possibleNextStates;

            _description = description;

            _dataService = dataService;

            _progressType = progressType;

            _outputActionData = new ECUFlashStateActionData() {
                Status = FlashServiceErrorCodes.NOERROR
            };

            // A null or empty list leaves NextState null, so nothing follows this step unless it
            // is changed later.
            NextState = PossibleNextStates != null && PossibleNextStates.Count > 0 ? 
                                                PossibleNextStates[0] : null;
        }
        #endregion

        #region Events
        /// <summary>
        /// Handler class must set this event to getprogress notified from executing event
        /// </summary>
        public event EventHandler<IFlashingProgressEventArgs> ProgressChanged;
        #endregion

        #region Public methods

        /// <summary>
        /// Override base class implementation for base class to invoke, so that Base
        /// state runs in a non blocking in current thread. 
        /// </summary>
        /// <param name="inputActionData"></param>
        /// <returns></returns>
        public async override Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The input is stored on a pool thread and awaited, so it is set before the method
            // returns; derived states are expected to do the actual work in their overrides.
            await Task.Factory.StartNew(() => {
                _inputActionData = inputActionData;
            });

            // The base step produces no output data of its own.
            return null;
        }
        #endregion

        #region Properties

        public string Description
        {
            get
            {
                return _description;
            }
        }
        /// <summary>
        /// Readonly property set for internal use.
        /// Used to identify whether this progress object is for Flashing or for
        /// finalization
        /// </summary>
        public ProgressType ProgressType
        {
            get
            {
                return _progressType;
            }
        }

        /// <summary>
        /// A null list is the marker for the final step; an empty list is not treated the same way
        /// by the error paths below.
        /// </summary>
        protected override List<IState> PossibleNextStates { get; set; } = null;
        #endregion


        #region Protexted methods

        /// <summary>
        /// Logs a step of this state, with its input or output action data when given.
        /// </summary>
        protected void Logger(Applications.Core.LogLevel logLevel, string methodName, IActionData inputActionData = null, IActionData outputData = null)
        {
            var arguments = inputActionData == null ? null : new List<Argument> { new Argument { Name = nameof(inputActionData), Value = inputActionData, Type = nameof(IActionData) } };
            var returnValue = outputData == null ? null : new ReturnValue { Value = outputData, Type = nameof(IActionData) };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(logLevel, GetType().Name, GetType().Name, methodName, arguments, returnValue), logLevel);
        }

        /// <summary>
        /// Method to trigger the ProgressChanged event to notify the observers
        /// </summary>
        /// <param name="args"></param>
        protected void TriggerProgressChangedEvent(IFlashingProgressEventArgs args)
        {
            // The snapshot taken by ?. means a handler removed on another thread cannot cause a
            // null call here.
            ProgressChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Issues complete Event and hence go to Final Flashing Status transfer 
        /// statemachine, when there is errors / cancel from the calling side.
        /// </summary>
        /// <param name="error"></param>
        protected void OnErrorTransitToCompleteState(FlashServiceErrorCodes error)
        {
            string method_name = MethodBase.GetCurrentMethod().Name;

            var argumentsList = new List<Argument>(); // arguments passed to function '{0}'

            argumentsList.Add(new Argument() {
                Name = LogMsg.ARG_ERROR_CODE,
                Value = error,
                Type = LogMsg.TYPE_FLASH_SERVICE_ERROR_CODES
            });

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug,
                LogMsg.METHOD_ENTRY,
                _callerName, // caller name
                method_name, // current method name available here
                argumentsList,
                null, // ReturnValue = null -> not in this method
                null), // Exception = null -> Not in this method
                Applications.Core.LogLevel.Debug);

            // Replaced rather than updated, so any ConnectionResult set earlier by this state is
            // dropped on error.
            _outputActionData = new ECUFlashStateActionData()
            {
                Status = error
            };

            // If no candidate has a null next-state list, NextState keeps its previous value,
            // normally the first listed successor.
            if (PossibleNextStates is not null && PossibleNextStates.Count > 0)
            {
                foreach (IState state in PossibleNextStates)
                {
                    // The cast yields null for a next state that is not an ECUFlashBaseState, and
                    // the following check would then throw; all listed states must derive from
                    // this class.
                    ECUFlashBaseState? ecuFlashingState = state as ECUFlashBaseState;
                    if (ecuFlashingState.PossibleNextStates is null) // then its complete state
                    {
                        // The first final step in list order wins when several are listed.
                        NextState = state;
                        break;
                    }
                }
            }

            var resultData = new ResultData(error);

             // Notify observers that the operation is complete
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                     FlashingStateStatus.Failed,
                                                     100, 100, resultData));

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug,
                Common.Models.LogMsg.METHOD_EXIT,
                _callerName, // caller name
                method_name, // current method name available here
                null, // arguments passed to function '{0}'
                null, // ReturnValue = null -> not in this method
                null), // Exception = null -> Not in this method
                Applications.Core.LogLevel.Debug);


        }

        /// <summary>
        /// Issues complete Event and hence go to Final Flashing Status transfer 
        /// statemachine, when there is errors / cancel from the calling side.
        /// </summary>
        /// <param name="resultData"></param>
        protected void OnErrorTransitToCompleteState(IResultData resultData)
        {

            string method_name = MethodBase.GetCurrentMethod().Name;

            var argumentsList = new List<Argument>(); // arguments passed to function '{0}'

            argumentsList.Add(new Argument() {
                Name = LogMsg.ARG_RESULT_DATA,
                Value = resultData,
                Type = LogMsg.TYPE_IRESULT_DATA
            });

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug,
                LogMsg.METHOD_ENTRY,
                _callerName, // caller name
                method_name, // current method name available here
                argumentsList,
                null, // ReturnValue = null -> not in this method
                null), // Exception = null -> Not in this method
                Applications.Core.LogLevel.Debug);

            _outputActionData = new ECUFlashStateActionData()
            {
                Status = resultData.Error
            };

            if (PossibleNextStates is not null && PossibleNextStates.Count > 0)
            {
                foreach (IState state in PossibleNextStates)
                {
                    ECUFlashBaseState? ecuFlashingState = state as ECUFlashBaseState;
                    if (ecuFlashingState.PossibleNextStates is null) // then its complete state
                    {
                        NextState = state;
                        break;
                    }
                }
            }

             // Notify observers that the operation is complete
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                                                     FlashingStateStatus.Failed,
                                                     100, 100, resultData ));


            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug,
                Common.Models.LogMsg.METHOD_EXIT,
                _callerName, // caller name
                method_name, // current method name available here
                null, // arguments passed to function '{0}'
                null, // ReturnValue = null -> not in this method
                null), // Exception = null -> Not in this method
                Applications.Core.LogLevel.Debug);
        }

    }
        #endregion

}
