using System;
using System.Runtime.CompilerServices;

namespace Applications.Core.DataModel
{
  /// <summary>
  /// Message that can be displayed to the user.
  /// </summary>
  public class Message : ObservableObject
  {
    #region Fields

    //************************************************************************
    /// <summary>
    /// Field for the Type property.
    /// </summary>
    //************************************************************************
    private MessageType type;

    //************************************************************************
    /// <summary>
    /// Field for the Text property.
    /// </summary>
    //************************************************************************
    private string text = String.Empty;
    #endregion Fields

    #region Properties

    //************************************************************************
    /// <summary>
    /// Gets a value indicating the type of message.
    /// </summary>
    //************************************************************************
    public MessageType Type
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.type;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private set
      {
        this.type = value;
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the message text.
    /// </summary>
    //************************************************************************
    public string Text
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.text;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // A null message replaces the String.Empty initial value, so readers of Text must allow
        // for null.
        this.SetPropertyValue(ref this.text, value, true, nameof(Message.Text));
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
    public Message(string message, MessageType messageType = MessageType.None)
    {
      // Text is set through the notifying setter, while Type is assigned silently because its
      // setter is private and does not notify.
      this.Text = message;
      // Type cannot change after construction.
      this.Type = messageType;
    }
    #endregion Constructors
  }
}
