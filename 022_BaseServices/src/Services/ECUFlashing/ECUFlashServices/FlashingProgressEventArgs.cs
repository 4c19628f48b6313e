/*
 * Carries one progress report from a flashing run: a description of the current state, its status,
 * a progress value with its maximum, and result data. The constructor sets every value and the
 * setters are private, so a report cannot change after it is raised. The defaults give progress of
 * 0 out of 100 and, when no data is passed, a result carrying NOERROR.
 */
using System.Runtime.CompilerServices;
using System;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices {
  public class FlashingProgressEventArgs : EventArgs, IFlashingProgressEventArgs {
    private string _stateDescription;
    private FlashingStateStatus _stepStatus;
    private double _progressValue;
    private double _progressMaximumValue;
    private IResultData _data;
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FlashingProgressEventArgs(string stateDescription, FlashingStateStatus stepStatus, double progressValue = 0, double progressMaximumValue = 100, IResultData data = null) {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      StateDescription = stateDescription;
      StepStatus = stepStatus;
      // The value is not clamped or checked against the maximum, so a consumer deriving a fraction
      // uses ProgressValue / ProgressMaximumValue, for example 25 of 100 giving 25 percent; a
      // maximum of 0 is not rejected.
      ProgressValue = progressValue;
      ProgressMaximumValue = progressMaximumValue;
      // Data is not null after construction, so handlers can read it without a null check.
      Data = data ?? new ResultData(FlashServiceErrorCodes.NOERROR);
    }

    public string StateDescription {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _stateDescription;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _stateDescription = value;
      }
    }

    public FlashingStateStatus StepStatus {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _stepStatus;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _stepStatus = value;
      }
    }

    public double ProgressValue {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _progressValue;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _progressValue = value;
      }
    }

    public double ProgressMaximumValue {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _progressMaximumValue;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _progressMaximumValue = value;
      }
    }

    public IResultData Data {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _data;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set {
        _data = value;
      }
    }
  }
}
