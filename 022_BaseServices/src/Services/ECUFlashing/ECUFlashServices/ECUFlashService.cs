/*
 * Abstract base for ECU reflash services. The constructor copies the vehicle system, its
 * controller, the comm service, the factory provider and the working directory out of a context,
 * and derived classes supply Reflash and BuildFlashingStates. Flashing work is held as an ordered
 * list of states in _ecuFlashStates, and each entry must be an ECUFlashBaseState. LoadFlashFile
 * loads a file through _flashFileReader and, on success, gives that reader to every state;
 * SetFlashPackageDataToAllStates does the same for package data. GetFlashingSteps turns the state
 * list into numbered steps and hooks each state's progress event so that this service's
 * ProgressChanged re-raises it. FireReflashCompletedEvent reports completion with the controller.
 */
using Applications.Core;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.Events;
using BaseServices.Services.ECUFlashing.Readers;
using Common;
using Common.Exceptions;
using Common.Models;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseServices.Factory;

namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    public abstract class ECUFlashService : IECUFlashService
    {
        private readonly string __classname = "ECUFlashService";

        #region Protected Region
        protected string _workingDirPath;
        protected Controller _controller;
        protected IVehicleSystem _vehicleSystem;
        protected IDataService _dataService;
        /// <summary>
        /// Nothing in this class assigns this reader, but LoadFlashFile reads it. If it is still
        /// null, the exception that follows is caught and the load reports false.
        /// </summary>
        protected IFlashFileReader _flashFileReader;
        protected IFlashPackageData _flashPackageData;
        protected ECUFlashConnectionConfig _ecuFlashConnectionConfig;
        protected ICommService _commService;
        protected ECUFlashFiniteStateMachine _ecuFlashFiniteStateMachine;
        /// <summary>
        /// Order matters here, because a state's index in this list becomes its step number in
        /// GetFlashingSteps.
        /// </summary>
        protected List<IState> _ecuFlashStates;
        protected IFactoryProvider _factoryProvider;
        #endregion

        #region Constructors & Destructors

        /// <summary>
        /// ecuFlashServiceContext and its VehicleSystem must be non-null. Controller is read from
        /// VehicleSystem for the log arguments and again for _controller.
        /// </summary>
        protected ECUFlashService(IECUFlashServiceContext ecuFlashServiceContext)
        {

            string __methodname = "ECUFlashService";

            #region Instrumentation Entry
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entering))
            {
                // The argument list is built only when entry logging is enabled, so that work is
                // skipped otherwise.
                List<Argument> arguments = new List<Argument>()
                { new Argument { Name = "VehicleSystem",Value = ecuFlashServiceContext.VehicleSystem,Type = "VehicleSystem"},
                  new Argument { Name = "Controller",Value = ecuFlashServiceContext.VehicleSystem.Controller,Type = "Controller"},
                  new Argument { Name = "CommService",Value = ecuFlashServiceContext.CommService,Type = "CommService"},
                  new Argument { Name = "WorkingDirectoryPath",Value = ecuFlashServiceContext.WorkingDirectoryPath,Type = "string"},
                  new Argument { Name = "FactoryProvider", Value = ecuFlashServiceContext.FactoryProvider, Type = "Abstract Factory" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entering, "Enter", __classname, __methodname, arguments));
            }
            #endregion Instrumentation Entry

            // The list starts empty. The helpers that walk the states see only the states added
            // before they run.
            _ecuFlashStates = new List<IState>();

            _vehicleSystem = ecuFlashServiceContext.VehicleSystem;
            _controller = ecuFlashServiceContext.VehicleSystem.Controller;
            _commService = ecuFlashServiceContext.CommService;
            _factoryProvider = ecuFlashServiceContext.FactoryProvider;
            _workingDirPath = ecuFlashServiceContext.WorkingDirectoryPath;

            #region Instrumentation Exit
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Exiting, "Exit", __classname, __methodname));
            #endregion Instrumentation Exit
        }
        public abstract Task<IActionData> Reflash(string flashFilePath = "");

        #region Protected methods
        protected abstract bool BuildFlashingStates();

        #endregion

        /// <summary>
        /// The base version never prepares anything. It logs at error level and throws a
        /// DiagnosticException carrying FLASH_PREPARATION_INTERNAL_EXCEPTION, so a derived class
        /// must override it for preparation to succeed.
        /// </summary>
        public virtual IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            string __methodname = "ECUFlashService";

            #region Instrumentation Entry
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error", __classname, __methodname));
            #endregion Instrumentation Entry


            throw new DiagnosticException() { ErrorCode = (int)FlashServiceErrorCodes.FLASH_PREPARATION_INTERNAL_EXCEPTION };


        }
        /// <summary>
        /// Returns true only when the reader reports a successful load, and only then does every
        /// state get that same reader instance. forceStart is passed to the reader unchanged.
        /// </summary>
        protected virtual bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            #region Instrumentation Entry
            string __methodname = "LoadFlashFile";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entering))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "flashFilePath", Value = flashFilePath, Type = "string" });
                arguments.Add(new Argument { Name = "forceStart", Value = forceStart, Type = "bool" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entering, "Enter",
                    __classname,
                    __methodname,
                    arguments));
            }
            #endregion Instrumentation Entry


            bool retCode = false;

            // Any exception is logged and turned into a false result instead of being rethrown.
            // This covers exceptions from LoadFile and from handing the reader to a state that is
            // not an ECUFlashBaseState.
            try
            {
                if (_flashFileReader.LoadFile(flashFilePath,forceStart))
                {
                    SetFlashFileReaderToAllStates(_flashFileReader);
                    retCode = true;
                }
            }
            catch
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error", __classname, __methodname));

                retCode = false;
            }

            #region Instrumentation Exit
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Exiting, "Exit",
                __classname,
                __methodname, null,
            new ReturnValue
            {
                Value = retCode,
                Type = "bool"
            }));
            #endregion Instrumentation Exit

            return retCode;
        }

        /// <summary>
        /// Returns null when _ecuFlashStates is null and an empty list when it holds no states.
        /// Step numbers are zero-based positions in the list: for example, three states give steps
        /// 0, 1 and 2, and each step takes its progress type and description from its state.
        /// </summary>
        protected List<IFlashingStep> GetFlashingSteps()
        {
            #region Instrumentation Entry
            string __methodname = "GetFlashingSteps";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entering, "Enter", __classname, __methodname));
            #endregion Instrumentation Entry

            List<IFlashingStep>retVal = null;

            if (_ecuFlashStates != null)
            {

                retVal = new List<IFlashingStep>();

                for (int i = 0; i < _ecuFlashStates.Count; i++)
                {
                    // Every entry must be an ECUFlashBaseState. Any other IState makes the cast
                    // yield null, and the next line then throws.
                    ECUFlashBaseState state = _ecuFlashStates[i] as ECUFlashBaseState;

                    retVal.Add(new FlashingStep(i, state.ProgressType, state.Description));
                }

                // Hooking happens here as a side effect of building the step list. Each call adds
                // one more forwarding handler to every state.
                SubsribeToFlashStateProgressChangedEvent();
            }

            #region Instrumentation Exit
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Exiting, "Exit", __classname, __methodname, null, new ReturnValue() { Value = retVal, Type = "List<IFlashingStep"}));
            #endregion Instrumentation Exit

            return retVal;
        }

        /// <summary>
        /// Gives every state the same package data reference. Like the other walkers, it needs each
        /// entry to be an ECUFlashBaseState.
        /// </summary>
        protected void SetFlashPackageDataToAllStates(IFlashPackageData flashPackageData)
        {
            for (int i = 0; i < _ecuFlashStates.Count; i++)
            {
                ECUFlashBaseState state = _ecuFlashStates[i] as ECUFlashBaseState;

                state.FlashPackageData = flashPackageData;
            }
        }

        protected void FireReflashCompletedEvent()
        {
            // The event argument is the controller captured at construction.
            OnReflashCompleted?.Invoke(this, _controller);
        }

        /// <summary>
        /// Called only from LoadFlashFile, and only after the reader reports a successful load.
        /// </summary>
        private void SetFlashFileReaderToAllStates(IFlashFileReader flashFileReader)
        {
            for (int i = 0; i < _ecuFlashStates.Count; i++)
            {
                ECUFlashBaseState state = _ecuFlashStates[i] as ECUFlashBaseState;

                state.FlashFileReader = flashFileReader;
            }
        }

        private void SubsribeToFlashStateProgressChangedEvent()
        {
            for (int i = 0; i < _ecuFlashStates.Count; i++)
            {
                ECUFlashBaseState state = _ecuFlashStates[i] as ECUFlashBaseState;

                // The handler re-raises the state's args with this service as the sender, so
                // listeners see one source for all steps.
                state.ProgressChanged += new EventHandler<IFlashingProgressEventArgs>((sender, args) =>
                {
                    ProgressChanged?.Invoke(this, args);
                });
            }
        }

        #endregion

        /// <summary>
        /// Both events start with an empty handler, so raising them works even with no subscribers.
        /// </summary>
        public event EventHandler<IFlashingProgressEventArgs> ProgressChanged = delegate { };
        public event EventHandler<Controller> OnReflashCompleted = delegate { };
    }
}
