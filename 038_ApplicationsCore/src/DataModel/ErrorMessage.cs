using System.Runtime.CompilerServices;

namespace Applications.Core.DataModel
{
  /// <summary>
  /// Represents an error message.
  /// </summary>
  public class ErrorMessage : Message
  {
    #region Fields

    //************************************************************************
    /// <summary>
    /// Field for the ErrorCode property.
    /// </summary>
    //************************************************************************
    private int errorCode;
    #endregion Fields

    #region Properties

    //************************************************************************
    /// <summary>
    /// Gets or sets a value indicating the error code associated with a
    /// message. [optional]
    /// </summary>
    //************************************************************************
    public int ErrorCode
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.errorCode;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Error code 0 is the field's default and is accepted like any other value; nothing here
        // assigns meaning to it.
        this.SetPropertyValue(ref this.errorCode, value, true, nameof(ErrorMessage.ErrorCode));
      }
    }
    #endregion Properties

    #region Constructors

    //************************************************************************
    /// <summary>
    /// The standard constructor.
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)]
    public ErrorMessage(int errorCode, string message)
      : base(message, MessageType.Error)
    {
      // The code passes through the notifying setter, so a notification is raised even during
      // construction. The base constructor has already set Type to Error by this point.
      this.ErrorCode = errorCode;
    }
    #endregion Constructors
  }
}
