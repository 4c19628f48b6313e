/*
 * Reflashes an ECU through a GTIS5DataService by reading an ODX flash package, wiring a chain of
 * flash states and running them through a finite state machine. PrepareForFlashing must run first.
 * It stores the connection config, reads the package into _flashPackageData, rebuilds
 * _ecuFlashStates through BuildFlashingStates and creates the machine at the first state. Reflash
 * then passes the stored package data to every state through LoadFlashFile and runs the machine on
 * a separate task. It raises the completion event whether or not the machine ran. All states share
 * the data service and comm service created or taken from the context in the constructor, and each
 * gets a translated step title.
 */
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using FlashPackages;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines;
using GTIS5Services.Services.Features;
using MetadataServices.Constants;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Specialises the base ECU flash service with a GTIS5 data service, an ODX package reader and
    /// a state chain whose shape depends on the run location.
    /// </summary>
    public class GTIS5FlashService : AcceleraECUFlashService
    {
        #region Log

        /// <summary>
        /// Passed as the class-name argument of every log message this instance builds; the
        /// constructor sets it before the first log call.
        /// </summary>
        private readonly string _className;

        #endregion

        /// <summary>
        /// Metadata read from the context's working directory; among the states, only the finish
        /// state receives it.
        /// </summary>
        private readonly IApplicationMetadataService _applicationMetadata;
        /// <summary>
        /// Reader for the current package files, replaced each time PrepareForFlashing gets a
        /// config with at least one file.
        /// </summary>
        private OdxFlashPackageReader _flashPackageHost;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GTIS5FlashService(IECUFlashServiceContext ecuFlashServiceContext,
                                 UnitGroup                unitGroup) : base(ecuFlashServiceContext)
        {
            _className = "Constructor";

            #region Log

            var methodName = "Constructor";

            // The argument list is only allocated when Debug output would actually be written.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var argumentList = new List<Argument>()
                {
                    new Argument() { Name = "ecuFlashServiceContext.VehicleSystem", Value = ecuFlashServiceContext.VehicleSystem, Type = "ecuFlashServiceContext.VehicleSystem" },
                    new Argument() { Name = "ecuFlashServiceContext.VehicleSystem.Controller", Value = ecuFlashServiceContext.VehicleSystem.Controller, Type = "ecuFlashServiceContext.VehicleSystem.Controller" },
                    new Argument() { Name = "ecuFlashServiceContext.CommService", Value = ecuFlashServiceContext.CommService, Type = "ecuFlashServiceContext.CommService" },
                    new Argument() { Name = "ecuFlashServiceContext.WorkingDirectoryPath", Value = ecuFlashServiceContext.WorkingDirectoryPath, Type = "String" },
                    new Argument() { Name = "ecuFlashServiceContext.FactoryProvider", Value = ecuFlashServiceContext.FactoryProvider, Type = "IFactoryProvider" },
                    new Argument() { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, argumentList, null, null), LogLevel.Debug);
            }

            #endregion

            _applicationMetadata = new MetadataServices.Metadata.ApplicationMetadataService(ecuFlashServiceContext.WorkingDirectoryPath);
            // Assigns the inherited _dataService. Every state built in BuildFlashingStates
            // receives this one instance, so all flash steps talk to the ECU through the same data
            // service.
            _dataService = new GTIS5DataService(ecuFlashServiceContext.CommService, ecuFlashServiceContext.CommService.MetadataService, unitGroup);
        }

        #endregion

        #region Flashing

        /// <summary>
        /// Both parameters are only logged. The method succeeds only when PrepareForFlashing has
        /// already stored package data. It then pushes that data into the states in _ecuFlashStates
        /// through SetFlashPackageDataToAllStates and returns true; otherwise it returns false and
        /// touches no state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool LoadFlashFile(String flashFilePath, Boolean forceStart = false)
        {
            #region Log

            var methodName = "LoadFlashFile";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var argumentList = new List<Argument>()
                {
                    new Argument() { Name = "flashFilePath", Value = flashFilePath, Type = "String" },
                    new Argument() { Name = "forceStart", Value = forceStart, Type = "Boolean" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, argumentList, null, null), LogLevel.Debug);
            }

            #endregion

            var returnValue = false;

            // Stays null until PrepareForFlashing reads a GTIS5 package, so a Reflash called
            // before preparation gets false here.
            if (_flashPackageData != null)
            {
                SetFlashPackageDataToAllStates(_flashPackageData);
                returnValue = true;
            }

            #region Exit Log

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = returnValue }, null), LogLevel.Debug);

            #endregion

            return returnValue;
        }

        /// <summary>
        /// Validates the config, reads the package, rebuilds the state list and creates a fresh
        /// state machine, returning success with the flashing steps. A null config, an empty or
        /// null file list, or a package that is not GTIS5FlashPackageData gives
        /// InvalidFlashPackage. A false from BuildFlashingStates gives StateMachinesSetupFailed,
        /// and any exception gives ConfigVariableInvalid. Every failure result carries no steps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            #region Log

            var methodName = "PrepareForFlashing";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var argumentList = new List<Argument>()
                {
                    new Argument() { Name = "ecuFlashConnectionConfig", Value = ecuFlashConnectionConfig, Type = "ECUFlashConnectionConfig" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, argumentList, null, null), LogLevel.Debug);
            }

            #endregion

            var returnValue = default(IFlashingPreparationResult);

            try
            {
                // Stored before validation, so a null or empty config still replaces the
                // previously stored one.
                _ecuFlashConnectionConfig = ecuFlashConnectionConfig;

                // With a null file list, Count?. yields null and null > 0 is false, so a missing
                // list is treated like an empty one.
                if (_ecuFlashConnectionConfig != null &&
                    _ecuFlashConnectionConfig.FilesInFlashPackage?.Count > 0)
                {
                    // The first file's folder is the package root for the reader; for a first
                    // entry "C:\pkg\a.odx" the folder is "C:\pkg".
                    var folderPath = System.IO.Path.GetDirectoryName(ecuFlashConnectionConfig.FilesInFlashPackage[0]);

                    // _controller may be null, in which case the reader gets a null system type
                    // instead of an exception.
                    _flashPackageHost = new OdxFlashPackageReader(ecuFlashConnectionConfig.FilesInFlashPackage, _controller?.SystemType, folderPath);

                    // The as-cast turns both a null package and a package of another type into
                    // null, which takes the InvalidFlashPackage path below.
                    var packageData = _flashPackageHost.ReadPackage() as GTIS5FlashPackageData;

                    if (packageData != null)
                    {
                        _flashPackageData = packageData;

                        // BuildFlashingStates only appends, so the list must be emptied here or
                        // states from an earlier preparation would stay in front.
                        _ecuFlashStates.Clear();
                        if (BuildFlashingStates())
                        {
                            // The machine starts at index 0, which every branch of
                            // BuildFlashingStates fills with the initialization state.
                            _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
                            returnValue = new FlashingPreparationResult(new ECUFlashServiceResult(true, FlashServiceErrorCodes.NoError, null), GetFlashingSteps());
                        }
                        else
                        {
                            returnValue = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.StateMachinesSetupFailed, _commService.MetadataService.TranslationMetadata), null);
                        }
                    }
                    else
                    {
                        returnValue = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.InvalidFlashPackage, _commService.MetadataService.TranslationMetadata), null);
                    }
                }
                else
                {
                    returnValue = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.InvalidFlashPackage, _commService.MetadataService.TranslationMetadata), null);
                }
            }
            catch
            {
                // Exceptions from the reader, the package read or the machine constructor all end
                // here and are reported as ConfigVariableInvalid rather than as a package error.
                returnValue = new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.ConfigVariableInvalid, _commService.MetadataService.TranslationMetadata), null);
            }

            #region Exit Log

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", _className, methodName, null, new ReturnValue() { Type = "IFlashingPreparationResult", Value = returnValue }, null), LogLevel.Debug);

            #endregion

            return returnValue;
        }

        /// <summary>
        /// flashFilePath is only forwarded to LoadFlashFile, which does not read it. The result is
        /// the machine's action data, or an InvalidFlashPackage status when no package was
        /// prepared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> Reflash(string flashFilePath)
        {
            #region Log

            var methodName = "Reflash";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var argumentList = new List<Argument>()
                {
                    new Argument() { Name = "flashFilePath", Value = flashFilePath, Type = "String" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, argumentList, null, null), LogLevel.Debug);
            }

            #endregion

            IActionData returnValue = null;

            if (LoadFlashFile(flashFilePath))
            {
                // Run() is started inside a separate task and its Result is waited on there. The
                // blocking wait therefore stays off the caller's thread, and the outer await
                // yields the machine's action data.
                returnValue = await Task.Factory.StartNew(() => _ecuFlashFiniteStateMachine.Run().Result);
            }
            else
            {
                // No machine run takes place; the caller receives only the status code.
                returnValue = new ECUFlashStateActionData() { Status = FlashServiceErrorCodes.InvalidFlashPackage };
            }

            // Raised on both paths, so listeners are notified even when the package was missing.
            FireReflashCompletedEvent();

            #region Exit Log

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", _className, methodName, null, new ReturnValue() { Type = "IActionData", Value = returnValue }, null), LogLevel.Debug);

            #endregion

            return returnValue;
        }

        /// <summary>
        /// Builds the states from last to first because each constructor takes its list of next
        /// states, so a successor must exist before its predecessor. Every non-finish state lists
        /// its next step first and the shared finish state second. All Add calls follow the
        /// constructions in each branch. Returns true after appending, or false with an Error log
        /// if anything throws, for example when _ecuFlashConnectionConfig is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool BuildFlashingStates()
        {
            #region Log

            var methodName = "BuildFlashingStates";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, null, null, null), LogLevel.Debug);

            #endregion

            try
            {
                // Built first because it appears in every other state's next-state list. It is the
                // only state given the application metadata, and its own next-state list is null.
                IState ecuFlashFinishState = new ECUFlashFinishState(_controller,
                                                                     _commService,
                                                                     _dataService,
                                                                     _applicationMetadata,
                                                                     ProgressType.FromZeroTo100,
                                                                     _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Finish", TargetMetadataType.UserInterface),
                                                                     null);

                // Only Manufacturing runs can get the parameter save and restore steps; every
                // other run location gets the six-state chain below.
                if (_ecuFlashConnectionConfig.CurrentRunLocation == RunLocation.Manufacturing)
                {
                    var packageData = _flashPackageData as GTIS5FlashPackageData;

                    // Needs GTIS5 package data and a positive check on its current ODXF path.
                    // IsOptionalSaveAndRestoreSupported, as written in this class, returns false.
                    if (packageData != null && this.IsOptionalSaveAndRestoreSupported(packageData.CurrentOdxfFilePath, null))
                    {
                        // Restore runs after checking and leads only to finish.
                        IState ecuFlashParametersRestoreState = new ECUFlashParametersRestoreState(_dataService, _commService.MetadataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.ParametersRestore", TargetMetadataType.UserInterface),
                                                                                                   new List<IState>() { ecuFlashFinishState });

                        IState ecuFlashCheckingState = new ECUFlashCheckingState(_commService, _dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Checking", TargetMetadataType.UserInterface),
                                                                                                       new List<IState>() { ecuFlashParametersRestoreState, ecuFlashFinishState });

                        IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Install", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashCheckingState, ecuFlashFinishState });

                        IState ecuFlashEraseMemoryState = new ECUFlashEraseMemoryState(_dataService, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.EraseMemory", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashInstallState, ecuFlashFinishState });

                        IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.SecureLogon", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashEraseMemoryState, ecuFlashFinishState });

                        // Save is the only state given the config's
                        // SaveAndRestoreOptionalParameters, so that setting has no effect in the
                        // six-state chains.
                        IState ecuFlashParametersSaveState = new ECUFlashParametersSaveState(_dataService, _commService.MetadataService,
                                                             _ecuFlashConnectionConfig.SaveAndRestoreOptionalParameters, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.ParametersSave", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashSecureLogonState, ecuFlashFinishState });

                        // In this branch initialization leads to parameter save rather than
                        // straight to secure logon.
                        IState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Initialization", TargetMetadataType.UserInterface),
                                                                                                             new List<IState>() { ecuFlashParametersSaveState, ecuFlashFinishState });

                        // Add order is the run order: initialization, save, secure logon, erase,
                        // install, checking, restore, finish. Initialization must stay first
                        // because PrepareForFlashing starts the machine at index 0.
                        _ecuFlashStates.Add(ecuFlashInitializationState);
                        _ecuFlashStates.Add(ecuFlashParametersSaveState);
                        _ecuFlashStates.Add(ecuFlashSecureLogonState);
                        _ecuFlashStates.Add(ecuFlashEraseMemoryState);
                        _ecuFlashStates.Add(ecuFlashInstallState);
                        _ecuFlashStates.Add(ecuFlashCheckingState);
                        _ecuFlashStates.Add(ecuFlashParametersRestoreState);
                        _ecuFlashStates.Add(ecuFlashFinishState);
                    }
                    else
                    {
                        // Without save and restore, checking has only the finish state as its next
                        // state.
                        IState ecuFlashCheckingState = new ECUFlashCheckingState(_commService, _dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Checking", TargetMetadataType.UserInterface),
                                                                                                       new List<IState>() { ecuFlashFinishState });

                        IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Install", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashCheckingState, ecuFlashFinishState });

                        IState ecuFlashEraseMemoryState = new ECUFlashEraseMemoryState(_dataService, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.EraseMemory", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashInstallState, ecuFlashFinishState });

                        IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.SecureLogon", TargetMetadataType.UserInterface),
                                                                                                    new List<IState>() { ecuFlashEraseMemoryState, ecuFlashFinishState });

                        IState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Initialization", TargetMetadataType.UserInterface),
                                                                                                             new List<IState>() { ecuFlashSecureLogonState, ecuFlashFinishState });

                        // Six-state order: initialization, secure logon, erase, install, checking,
                        // finish.
                        _ecuFlashStates.Add(ecuFlashInitializationState);
                        _ecuFlashStates.Add(ecuFlashSecureLogonState);
                        _ecuFlashStates.Add(ecuFlashEraseMemoryState);
                        _ecuFlashStates.Add(ecuFlashInstallState);
                        _ecuFlashStates.Add(ecuFlashCheckingState);
                        _ecuFlashStates.Add(ecuFlashFinishState);
                    }
                }
                else
                {
                    // Same six-state chain as the Manufacturing branch without save and restore
                    // support.
                    IState ecuFlashCheckingState = new ECUFlashCheckingState(_commService, _dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Checking", TargetMetadataType.UserInterface),
                                                                             new List<IState>() { ecuFlashFinishState });

                    IState ecuFlashInstallState = new ECUFlashInstallState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Install", TargetMetadataType.UserInterface),
                                                                           new List<IState>() { ecuFlashCheckingState, ecuFlashFinishState });

                    IState ecuFlashEraseMemoryState = new ECUFlashEraseMemoryState(_dataService, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.EraseMemory", TargetMetadataType.UserInterface),
                                                                                   new List<IState>() { ecuFlashInstallState, ecuFlashFinishState });

                    IState ecuFlashSecureLogonState = new ECUFlashSecureLogonState(_dataService, ProgressType.FromZeroTo0, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.SecureLogon", TargetMetadataType.UserInterface),
                                                                                   new List<IState>() { ecuFlashEraseMemoryState, ecuFlashFinishState });

                    IState ecuFlashInitializationState = new ECUFlashInitializationState(_dataService, _commService, _ecuFlashConnectionConfig, ProgressType.FromZeroTo100, _commService.MetadataService.TranslationMetadata.Get("ECUFlash.ECUFlashStateMachine.Initialization", TargetMetadataType.UserInterface),
                                                                                        new List<IState>() { ecuFlashSecureLogonState, ecuFlashFinishState });

                    _ecuFlashStates.Add(ecuFlashInitializationState);
                    _ecuFlashStates.Add(ecuFlashSecureLogonState);
                    _ecuFlashStates.Add(ecuFlashEraseMemoryState);
                    _ecuFlashStates.Add(ecuFlashInstallState);
                    _ecuFlashStates.Add(ecuFlashCheckingState);
                    _ecuFlashStates.Add(ecuFlashFinishState);
                }

                #region Exit Log

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = true }, null), LogLevel.Debug);

                #endregion

                // Reached only after every state of the chosen branch has been appended.
                return true;
            }
            catch
            {
                // Each Add follows all constructions in its branch, so a throw during construction
                // leaves _ecuFlashStates as it was. PrepareForFlashing then reports
                // StateMachinesSetupFailed.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Failed", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = false }, null), LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Both arguments are only logged and the result is fixed at false. Through the virtual
        /// call in BuildFlashingStates, Manufacturing runs therefore get the six-state chain unless
        /// a derived class overrides this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean IsOptionalSaveAndRestoreSupported(string calFilePath, Dictionary<string, string> compatibilityCheckParameters = null)
        {
            #region Log

            var methodName = "IsOptionalSaveAndRestoreSupported";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var argumentList = new List<Argument>()
                {
                    new Argument() { Name = "calFilePath", Value = calFilePath, Type = "String" },
                    new Argument() { Name = "compatibilityCheckParameters", Value = compatibilityCheckParameters, Type = "Dictionary<string, string>" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", _className, methodName, argumentList, null, null), LogLevel.Debug);
            }

            #endregion

            var returnValue = false;

            #region Exit Log

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = returnValue }, null), LogLevel.Debug);

            #endregion

            return returnValue;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Drops the stored connection config and the inherited _flashFileReader reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReleaseFlashReferences()
        {
            // Once this is null, BuildFlashingStates throws reading CurrentRunLocation and returns
            // false until PrepareForFlashing stores a config again.
            _ecuFlashConnectionConfig = null;
            _flashFileReader = null;
        }

        #endregion
    }
}
