/*
 * Runs a bootloader update on a BP74E device as a chain of state-machine states. ReadInitialState
 * builds the feature object from metadata with its initial progress and status messages. Reflash
 * then calls BuildStates, which creates a fresh set of states sharing that feature, the
 * configuration and one file-transfer helper, and starts an ECUFlashFiniteStateMachine at the
 * first state in the list. The machine runs on a pool thread while IsOperationInProgress stays
 * true, and its result goes back to the caller. If building the states throws, Reflash returns a
 * BUILDING_STATES_FAILED status without starting the machine.
 */
using Applications.Core.DataModel;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using DiagnosticFrameworkStateMachine;
using Common;
using BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine;
using BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates;
using MetadataServices.Metadata;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviMex.Models;
using Applications.Core;

namespace BraviMex.Services.Feature
{
    /// <summary>
    /// Feature service for the bootloader update; the state list and the machine are rebuilt on
    /// every Reflash call, so an instance holds only the latest run.
    /// </summary>
    internal class BP74EBLUpdateService : BP74EFeatureService, IBP74EBLUpdateService
    {
        #region Private Fields

        protected ECUFlashFiniteStateMachine _bootloaderUpdateFiniteStateMachine;
        /// <summary>
        /// Holds every state of the current run; index 0 is the start state Reflash passes to the
        /// machine, and the list is cleared at the start of each build.
        /// </summary>
        protected List<IState> _bootloaderUpdateStates;

        #endregion

        #region Constructor

        public BP74EBLUpdateService(string featureId, IDataService dataService,
                                    IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _bootloaderUpdateStates = new List<IState>();
        }

        #endregion

        #region IBP74EFeatureService Implementation

        /// <summary>
        /// Read initial state does the following:
        /// 1. Populates Feature properties
        /// </summary>
        /// <returns></returns>
        public override Models.BP74EFeature ReadInitialState()
        {
            
            var featureConfig = _metadataService.SystemMetadata.GetFeatureMetadata<BP74EFeatureProperties>(_featureType);
            // Without metadata for this feature type, the existing _feature is returned unchanged
            // and no progress messages are set.
            if (featureConfig == null)
            {
                return _feature;
            }

            // BuildStates passes this object to every state through an as-cast; if _feature is
            // still another type or null at that point, the states receive null.
            _feature = new BP74EBLUpdateFeature
            {
                Id = featureConfig.Id,
                Name = _metadataService.TranslationMetadata.Get(featureConfig.Mnemonic, TargetMetadataType.BP74E)
            };

            (_feature as BP74EBLUpdateFeature).ProgressUpdate = new ProgressMessage(_metadataService.TranslationMetadata.Get("ST_NOT_PROGRAMMING", TargetMetadataType.Common));
            (_feature as BP74EBLUpdateFeature).StatusUpdate = new ProgressMessage(_metadataService.TranslationMetadata.Get("ST_NOT_PROGRAMMING", TargetMetadataType.Common));
            return _feature;
        }

        #endregion

        #region IBP74EBLUpdateService Implementation

        /// <summary>
        /// True only while Reflash awaits the running machine; it stays false when building the
        /// states fails.
        /// </summary>
        public bool IsOperationInProgress { get; private set; }

        /// <summary>
        /// Reflash does the following:
        /// 1. Builds the states for the bootloader update.
        /// 2. Starts a state machine beginning with the first built state.
        /// 3. Returns the result of the operation to the caller.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public async Task<IActionData> Reflash(BP74EBLUpdateConfig configuration)
        {
            if (BuildStates(configuration))
            {
                _bootloaderUpdateFiniteStateMachine = new ECUFlashFiniteStateMachine(_bootloaderUpdateStates[0]);
                IsOperationInProgress = true;
                try
                {
                    // StartNew runs StartStateMachine on a pool thread, which blocks there on
                    // Run's result, so the caller's thread is free while this await is pending.
                    return await Task<IActionData>.Factory.StartNew(StartStateMachine);
                }
                finally
                {
                    // Cleared in finally so the flag drops even when the machine throws.
                    IsOperationInProgress = false;
                }
            }
            else
            {
                return new BP74BLUpdateStateActionData() { Status = BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED };
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the state machine states for BL update. The configuration argument contains the file parameters
        /// with which the states are built.
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        private bool BuildStates(BP74EBLUpdateConfig configuration)
        {
            try
            {
                // The list is reused across calls, so the previous run's states are dropped before
                // the new chain is added.
                _bootloaderUpdateStates.Clear();

                // One helper is shared within a run by all six transfer states: RAM BSL,
                // application and bootloader for both 1404 and 4400. The bootload, reset and
                // finish states do not get it.
                BLFileTransferHelper fileTransfer = new BLFileTransferHelper(_dataService);

                //Finish state
                var blUpdateFinishState = new BLUpdateFinishState(_dataService, _metadataService, configuration, _feature as BP74EBLUpdateFeature);

               
                // States are built from last to first because each constructor takes its
                // successors. Every list names the next state first and the finish state second,
                // except this reset state, which has only the finish state.
                IState blUpdateTransfer4400ResetState = new BLUpdateTransfer4400ResetState(_dataService, _metadataService, configuration, _feature as BP74EBLUpdateFeature,
                                                                                         new List<IState>() { blUpdateFinishState });

                IState blUpdateTransfer4400BootloaderState = new BLUpdateTransfer4400BootloaderState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                       new List<IState>() { blUpdateTransfer4400ResetState, blUpdateFinishState });

                    IState blUpdateTransfer4400ApplicationState = new BLUpdateTransfer4400ApplicationState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                           new List<IState>() { blUpdateTransfer4400BootloaderState, blUpdateFinishState });

                IState blUpdateTransfer1404ResetState = new BLUpdateTransfer1404ResetState(_dataService, _metadataService, configuration, _feature as BP74EBLUpdateFeature,
                                                                                         new List<IState>() { blUpdateTransfer4400ApplicationState, blUpdateFinishState });

                IState blUpdateTransfer1404BootloaderState = new BLUpdateTransfer1404BootloaderState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                       new List<IState>() { blUpdateTransfer1404ResetState, blUpdateFinishState });

                IState blUpdateTransfer1404ApplicationState = new BLUpdateTransfer1404ApplicationState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                       new List<IState>() { blUpdateTransfer1404BootloaderState, blUpdateFinishState });

                IState blUpdateTransfer1404RAMBSLState = new BLUpdateTransfer1404RAMBSLState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                       new List<IState>() { blUpdateTransfer1404ApplicationState, blUpdateFinishState });
                
                IState blUpdateTransfer4400RAMBSLState = new BLUpdateTransfer4400RAMBSLState(_dataService, _metadataService, configuration, fileTransfer, _feature as BP74EBLUpdateFeature,
                                                                                       new List<IState>() { blUpdateTransfer1404RAMBSLState, blUpdateFinishState });

                // Resulting chain: bootload, 4400 RAM BSL, 1404 RAM BSL, 1404 application, 1404
                // bootloader, 1404 reset, 4400 application, 4400 bootloader, 4400 reset, finish.
                IState blUpdateBootloadState = new BLUpdateBootloadState(_dataService, _metadataService, configuration, _feature as BP74EBLUpdateFeature,
                                                                                         new List<IState>() { blUpdateTransfer4400RAMBSLState, blUpdateFinishState });


                // Adding the states in chain order puts the bootload state at index 0, the only
                // position Reflash reads; the rest follow the chain.
                _bootloaderUpdateStates.Add(blUpdateBootloadState);
                _bootloaderUpdateStates.Add(blUpdateTransfer4400RAMBSLState);
                _bootloaderUpdateStates.Add(blUpdateTransfer1404RAMBSLState);
                _bootloaderUpdateStates.Add(blUpdateTransfer1404ApplicationState);
                _bootloaderUpdateStates.Add(blUpdateTransfer1404BootloaderState);
                _bootloaderUpdateStates.Add(blUpdateTransfer1404ResetState);
                _bootloaderUpdateStates.Add(blUpdateTransfer4400ApplicationState);
                _bootloaderUpdateStates.Add(blUpdateTransfer4400BootloaderState);
                _bootloaderUpdateStates.Add(blUpdateTransfer4400ResetState);

                _bootloaderUpdateStates.Add(blUpdateFinishState);
              
                return true;
            }
            catch (Exception exception)
            {
                // Any constructor failure is logged and turned into false, which Reflash reports
                // as BUILDING_STATES_FAILED.
                MsgLogger.Instance.Log(exception, LogLevel.ERROR);
                return false;
            }
        }


        /// <summary>
        /// Calls state machine run method in a seperate thread.
        /// </summary>
        /// <returns></returns>
        private IActionData StartStateMachine()
        {
            // Blocks this pool thread until Run completes; a failure inside Run reaches the caller
            // wrapped in an AggregateException through Result.
            return _bootloaderUpdateFiniteStateMachine.Run().Result;
        }

        #endregion
    }
}
