/*
 * Describes one numbered step of a flashing sequence, with a description and a progress type. Only
 * code inside the assembly can create or change a step, through the internal constructor and
 * setters. Outside code reaches it through IFlashingStep and can only read it.
 */
using Common;
using System.Runtime.CompilerServices;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices {
  internal class FlashingStep : IFlashingStep {
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal FlashingStep(int number, Common.ProgressType progressType, string description) {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      // The number passed in becomes ID as given; nothing here checks that IDs are unique or in
      // order.
      ID = number;
      Description = description;
      ProgressType = progressType;
    }

    private int _id;
    public int ID {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _id;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _id = value;
      }
    }

    private string _description;
    public string Description {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _description;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _description = value;
      }
    }

    private Common.ProgressType _progressType;
    public Common.ProgressType ProgressType {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _progressType;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _progressType = value;
      }
    }
  }
}
