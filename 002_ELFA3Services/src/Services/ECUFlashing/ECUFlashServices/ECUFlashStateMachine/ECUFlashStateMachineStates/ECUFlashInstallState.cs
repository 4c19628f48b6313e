/*
 * Runs the install step of the ECU flash state machine: it reports starting progress, runs the
 * base state's action, then has the data service transfer the package segments while relaying each
 * progress report. The last report the data service gives decides the outcome. A successful
 * transfer raises Completed and then Success progress events. A failed or missing result is mapped
 * to an install error code and handed to OnErrorTransitToCompleteState.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.DataServices;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using System.Threading.Tasks;

namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
  public class ECUFlashInstallState : ECUFlashBaseState
  {
    /// <summary>
    /// Set once in the constructor and used only as the class name in log entries.
    /// </summary>
    private readonly string _stateName;

    public ECUFlashInstallState(IDataService dataService,
      ProgressType progressType, string description = "",
      List<IState> possibleNextStates = null) : base(dataService,
      progressType, description, possibleNextStates)
    {
      this._stateName = nameof (ECUFlashInstallState);
    }

    public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
    {
      string method = nameof (ExecuteAction);
      if (MsgLogger.Instance.CanLogMsg(LogLevel.Application))
      {
        List<Argument> args = new List<Argument>()
        {
          new Argument()
          {
            Name = "inputActionData",
            Value = inputActionData,
            Type = "IActionData"
          }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Application, "Entering", this._stateName, method, args), LogLevel.Application);
      }
      // Starts the progress bar at zero, with the package's EffectiveReflashSize as the total.
      this.TriggerProgressChangedEvent((IFlashingProgressEventArgs) new FlashingProgressEventArgs(this._description, FlashingStateStatus.InProgress, 0.0, (double) (this.FlashPackageData as ELFA3_V3_1FlashPackageData).EffectiveReflashSize));
      // The base action is awaited to completion before any segment is transferred; its returned
      // value is discarded.
      await Task.Factory.StartNew<IActionData>((Func<IActionData>) (() => this.ExecuteBaseAction(inputActionData).Result));
      FlashServiceErrorCodes flashServiceErrorCodes = FlashServiceErrorCodes.NONE;
      // The timeout passed is the largest value a short can hold.
      ITransferSegmentsResultDataOM segmentsResultDataOm = await Task.Factory.StartNew<ITransferSegmentsResultDataOM>((Func<ITransferSegmentsResultDataOM>) (() => this.TransferSegments((short) 32767).Result));
      // A null result means the data service never invoked the progress callback, so no step or
      // status is known.
      if (segmentsResultDataOm != null)
      {
        if (segmentsResultDataOm.Status)
          this.TriggerProgressChangedEvent((IFlashingProgressEventArgs) new FlashingProgressEventArgs(this._description, FlashingStateStatus.Completed, segmentsResultDataOm.TotalDataSizeToTransfer, segmentsResultDataOm.TotalDataSizeToTransfer));
        else
          flashServiceErrorCodes = segmentsResultDataOm.Step != TransferSegmentsSteps.PreDownload ? (segmentsResultDataOm.Step != TransferSegmentsSteps.ModuleSettings ? (segmentsResultDataOm.Step != TransferSegmentsSteps.DataTransfer ? (segmentsResultDataOm.Step != TransferSegmentsSteps.DataCheck ? (segmentsResultDataOm.Step != TransferSegmentsSteps.Start ? FlashServiceErrorCodes.FLASH_INSTALL_INVALID_EXECUTION_STATE : FlashServiceErrorCodes.FLASH_INSTALL_START_ERROR) : FlashServiceErrorCodes.FLASH_INSTALL_DATA_TRANSFER_CHECK_ERROR) : FlashServiceErrorCodes.FLASH_INSTALL_DATA_TRANSFER_ERROR) : FlashServiceErrorCodes.FLASH_INSTALL_MODULE_SETTINGS_ERROR) : FlashServiceErrorCodes.FLASH_INSTALL_PRE_DOWNLOAD_ERROR;
      }
      else
        flashServiceErrorCodes = FlashServiceErrorCodes.FLASH_INSTALL_INVALID_EXECUTION_STATE;
      // NONE survives only when the result was non-null with Status true, so dereferencing
      // segmentsResultDataOm here cannot hit null.
      if (flashServiceErrorCodes == FlashServiceErrorCodes.NONE)
        this.TriggerProgressChangedEvent((IFlashingProgressEventArgs) new FlashingProgressEventArgs(this._description, FlashingStateStatus.Success, segmentsResultDataOm.TotalDataSizeToTransfer, segmentsResultDataOm.TotalDataSizeToTransfer));
      else
        this.OnErrorTransitToCompleteState(flashServiceErrorCodes);
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting", this._stateName, method, (List<Argument>) null, new ReturnValue()
      {
        Type = "IActionData",
        Value = (object) this._outputActionData
      }), LogLevel.Info);
      // Returns the output data the base state holds, whether or not the transfer succeeded.
      return this._outputActionData;
    }

    private Task<IActionData> ExecuteBaseAction(IActionData inputActionData)
    {
      return base.ExecuteAction(inputActionData);
    }

    private async Task<ITransferSegmentsResultDataOM> TransferSegments(short timeoutMilliSeconds)
    {
      string method = nameof (TransferSegments);
      if (MsgLogger.Instance.CanLogMsg(LogLevel.Application))
      {
        List<Argument> args = new List<Argument>()
        {
          new Argument()
          {
            Name = "timeoutMilliSeconds",
            Value = (object) timeoutMilliSeconds,
            Type = "short"
          }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Application, "Entering", this._stateName, method, args), LogLevel.Application);
      }
      ITransferSegmentsResultDataOM transferSegmentsResultDataOm = (ITransferSegmentsResultDataOM) null;
      // The data service's bool return value is ignored; the outcome comes only from the callback.
      // Each callback raises an InProgress event with the bytes sent so far and overwrites the
      // stored result, so the method returns the final report the service made.
      await Task.Factory.StartNew<bool>((Func<bool>) (() => (this._dataService as ELFA3_V3_1DataService).TransferSegments(this.FlashPackageData as ELFA3_V3_1FlashPackageData, timeoutMilliSeconds, (Action<ITransferSegmentsResultDataOM>) (x =>
      {
        this.TriggerProgressChangedEvent((IFlashingProgressEventArgs) new FlashingProgressEventArgs(this._description, FlashingStateStatus.InProgress, x.TransfferedSoFar, x.TotalDataSizeToTransfer));
        transferSegmentsResultDataOm = x;
      })).Result));
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting", this._stateName, method, (List<Argument>) null, new ReturnValue()
      {
        Type = "TransferSegmentsResultDataOM",
        Value = (object) transferSegmentsResultDataOm
      }), LogLevel.Info);
      // Returns null if the callback was never invoked.
      return transferSegmentsResultDataOm;
    }
  }
}
