/*
 * Puts the target node into bootloader mode over CANopen as one step of the bootloader update
 * state machine. ExecuteAction first runs the base action, then does the blocking CAN work on a
 * worker task. GetMCUType picks the MCU type from the active nodes and, as a side effect, sets
 * _nodeId. For a PMU, nodes 1 to 15 each get a write before the main request. One final request to
 * the chosen node decides the result. Success moves on to the next state, and any error jumps to
 * the complete state.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.Generic;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using BaseServices.Services;
using BraviMex.Models;
using MetadataServices.Metadata;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    internal class BLUpdateBootloadState : BLUpdateBaseState
    {
        private int _nodeId;

        #region Constructor

        public BLUpdateBootloadState(IDataService dataService,
                                  IMetadataService metadataService,
                                  BP74EBLUpdateConfig configuration,
                                  BP74EBLUpdateFeature feature,
                                  List<IState> possibleNextStates = null) : base(dataService, metadataService, configuration, feature, possibleNextStates)
        {
            // Default target used when no node 28 or 100 is active: 0x600 + 255 gives 0x6FF.
            _nodeId = 255;
        }

        #endregion

        #region Implementation

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The base action must finish before any CAN traffic starts.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            BP74BLUpdateErrorCodes ret = BP74BLUpdateErrorCodes.NOERROR;

            // Runs the blocking requests with 1000 ms timeouts and the sleeps off the caller's
            // thread.
            ret = await Task.Factory.StartNew(() =>
            {
                UpdateStatus(_metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.FLASHING));

                //Switch nodes to BLUpdate mode

                MCUType mcutype = GetMCUType();
                if (mcutype == MCUType.PMU)
                {
                    if (_dataService is IBP74EDataService dataservice)
                    {
                        // i runs from 1 to 15 inclusive, so identifiers 0x601 to 0x60F are
                        // addressed.
                        for (int i = 1; i < 16; i++)
                        {
                            byte[] NMT = { 0x2F, 0xFF, 0x2F, 0x01, 0x01, 0x00, 0x00, 0x00 };
                            CANOpenMessage NMT_msg = new CANOpenMessage(new CANMessageEx(Convert.ToUInt32(0x600 + i), NMT));
                            // The return value is ignored, so a node that does not answer does not
                            // stop the loop.
                            dataservice.ExecuteSODRequest(NMT_msg, 1000, true);
                            UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.SWITCHING_NODETO_BOOTLOAD_MODE_PROGRESS), i));
                            // The loop pauses 10 ms after each node, which adds about 150 ms in
                            // total.
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
                // This step runs for every MCU type, including Unknown.
                if (_dataService is IBP74EDataService dataservice1)
                {
                    byte[] msg = { 0x2F, 0x51, 0x1F, 0x01, 0x03, 0x00, 0x00, 0x00 };
                    // It relies on GetMCUType having already run: node 28 gives 0x61C and node 100
                    // gives 0x664. Because _nodeId is an instance field, a later run that finds
                    // neither id reuses the last id found.
                    CANOpenMessage dataMessage = new CANOpenMessage(new CANMessageEx(Convert.ToUInt32(0x600 + _nodeId), msg));
                    UpdateStatus(_metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.SWITCHING_NODETO_BOOTLOAD_MODE));
                    // Only this response decides the step's result; the PMU loop above cannot fail
                    // it.
                    if (dataservice1.ExecuteSODRequest(dataMessage, 1000, false))
                    {
                        UpdateStatus(_metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.IN_BOOTLOADER_MODE));
                        return BP74BLUpdateErrorCodes.NOERROR;
                    }
                    else
                        return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
                }
                else
                    return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
            });
            

            // Picks the state transition from the result of the worker task.
            if (ret == BP74BLUpdateErrorCodes.NOERROR)
                OnSuccessfulStateCompletion();
            else
                OnErrorTransitToCompleteState(ret);
         
            return _outputActionData;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks ActiveNodes in order and returns on the first node whose id is 28 (PMU) or 100
        /// (BMC), storing that id in _nodeId. If both ids are active, whichever comes first in the
        /// list wins. If the data service is not an IBP74EDataService, or no node matches, it
        /// returns Unknown and leaves _nodeId unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MCUType GetMCUType()
        {
            if (_dataService is IBP74EDataService dataservice)
            {
                foreach (BP74ENode node in dataservice.ActiveNodes)
                {
                    if (node.Id == 28)
                    {
                        _nodeId = node.Id;
                        return MCUType.PMU;
                    }
                    if (node.Id == 100)
                    {
                        _nodeId = node.Id;
                        return MCUType.BMC;
                    }
                }
            }
            return MCUType.Unknown;
        }

        #endregion
    }
}
