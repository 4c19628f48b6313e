/*
 * Holds the outcome of a flash service operation: a success flag, an error code and, for failures
 * only, an error message looked up through a translation metadata service keyed by the error
 * code's string form. The setters are internal, so code outside the assembly can only read the
 * values fixed by the constructor.
 */
using System.Runtime.CompilerServices;
using MetadataServices.Metadata;
using Newtonsoft.Json;
namespace BaseServices.Services.ECUFlashing.ECUFlashServices {
  public class ECUFlashServiceResult : IECUFlashServiceResult {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ECUFlashServiceResult(bool success, FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.NOERROR, ITranslationMetadataService translationMetadata = null) {
      GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.Onc3DyKzmFIIv();
      Success = success;
      ErrorCode = errorCode;
      // The message is looked up only on failure, so a successful result keeps a null ErrorMessage
      // even when an error code other than NOERROR is passed.
      if (!success) {
        ErrorMessage = GetErrorMessage(errorCode, translationMetadata);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private string GetErrorMessage(FlashServiceErrorCodes errorCode, ITranslationMetadataService translationMetadata) {
      // With no translation service given, the null-conditional call yields null, so the failed
      // result then carries a null ErrorMessage; otherwise the key is the error code formatted as
      // a string, with the default TargetMetadataType.
      return translationMetadata?.Get(errorCode.ToString(j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(18388)), default(TargetMetadataType));
    }

    private bool _success;
    public bool Success {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _success;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _success = value;
      }
    }

    private FlashServiceErrorCodes _errorCode;
    public FlashServiceErrorCodes ErrorCode {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _errorCode;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _errorCode = value;
      }
    }

    private string _errorMessage;
    public string ErrorMessage {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return _errorMessage;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal set {
        _errorMessage = value;
      }
    }
  }
}
