/*
 * Pairs a flash service result with the list of flashing steps produced while preparing a flash,
 * so both reach the caller as one object. The constructor stores the given list reference itself,
 * so changes the caller makes to that list later show through FlashingSteps. The setters are
 * internal, so outside code can only read.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices {
  public class FlashingPreparationResult : IFlashingPreparationResult {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public FlashingPreparationResult(IECUFlashServiceResult result, List<IFlashingStep> flashingSteps) {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      Result = result;
      FlashingSteps = flashingSteps;
    }

    private IECUFlashServiceResult _result;
    public IECUFlashServiceResult Result {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _result;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _result = value;
      }
    }

    private List<IFlashingStep> _flashingSteps;
    public List<IFlashingStep> FlashingSteps {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _flashingSteps;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _flashingSteps = value;
      }
    }
  }
}
