using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
  /// <summary>
  /// Represents an instance of a validation operation.
  /// </summary>
  public class ValidationResult
  {
    //************************************************************************
    /// <summary>
    /// Gets a value indicating whether the result is valid.
    /// </summary>
    //************************************************************************
    public bool IsValid
    {
      // A result counts as valid only when all three checks pass: no positive error code, no
      // exception, and no internal message. A negative code is still valid, and
      // DisplayErrorMessage is not part of the test. For example, ErrorCode -1 with no message or
      // exception is valid, while ErrorCode 0 with InternalErrorMessage "x" is invalid.
      [MethodImpl(MethodImplOptions.NoInlining)] get { return this.ErrorCode <= 0 && this.Error == null && string.IsNullOrEmpty(this.InternalErrorMessage); }
    }

    //************************************************************************
    /// <summary>
    /// Gets any context information that can be used to provide additional
    /// information for invalid operations.
    /// </summary>
    //************************************************************************
    public object ValidationContext { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets a return code from the validation operation.
    /// </summary>
    //************************************************************************
    public int ErrorCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets the internal error message ordinarily used for debug logging
    /// purposes.
    /// </summary>
    //************************************************************************
    public string InternalErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets the correct full validatioin error message.
    /// </summary>
    //************************************************************************
    public string DisplayErrorMessage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Gets an exception generated as a result of the validation operation.
    /// </summary>
    //************************************************************************
    public Exception Error { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

    //************************************************************************
    /// <summary>
    /// Standard constructor
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)] public ValidationResult(object validationContext, int errorCode = 0, string internalErrorMessage = null, string displayErrorMessage = null, Exception exception = null)
    {
      // The context may be null, and it is kept whether the result is valid or not.
      this.ValidationContext = validationContext;
      // The default error code of 0 together with the other defaults produces a valid result.
      this.ErrorCode = errorCode;
      this.InternalErrorMessage = internalErrorMessage;
      this.DisplayErrorMessage = displayErrorMessage;
      // Passing any exception makes the result invalid, even when the error code is 0.
      this.Error = exception;
    }
  }
}
