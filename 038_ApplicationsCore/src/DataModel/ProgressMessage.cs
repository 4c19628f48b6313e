using System.Runtime.CompilerServices;

namespace Applications.Core.DataModel
{
  /// <summary>
  /// Represents a progress message.
  /// </summary>
  public class ProgressMessage : Message
  {
    #region Fields

    //************************************************************************
    /// <summary>
    /// Field for the ProgressMinValue property.
    /// </summary>
    //************************************************************************
    private double progressMinValue;

    //************************************************************************
    /// <summary>
    /// Field for the ProgressMaxValue property.
    /// </summary>
    //************************************************************************
    private double progressMaxValue;

    //************************************************************************
    /// <summary>
    /// Field for the Progress property.
    /// </summary>
    //************************************************************************
    private double progress;

    //************************************************************************
    /// <summary>
    /// Field for the IsProgressIndeterminate property.
    /// </summary>
    //************************************************************************
    private bool isProgressIndeterminate;

    //************************************************************************
    /// <summary>
    /// Field for the ShowProgress property.
    /// </summary>
    //************************************************************************
    private bool showProgress;
    #endregion Fields

    #region Properties

    //************************************************************************
    /// <summary>
    /// Gets the minimum progress value.
    /// </summary>
    //************************************************************************
    public double ProgressMinValue
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.progressMinValue;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Nothing enforces that the minimum stays at or below the maximum.
        this.SetPropertyValue(ref this.progressMinValue, value, true, nameof(ProgressMessage.ProgressMinValue));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the maximum progress value.
    /// </summary>
    //************************************************************************
    public double ProgressMaxValue
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.progressMaxValue;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        this.SetPropertyValue(ref this.progressMaxValue, value, true, nameof(ProgressMessage.ProgressMaxValue));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets the current progress value.
    /// </summary>
    //************************************************************************
    public double Progress
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.progress;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private set
      {
        this.SetPropertyValue(ref this.progress, value, true, nameof(ProgressMessage.Progress));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets a value indicating whether the progress bar will display its
    /// original ramp-up animation (false), or a repeating pattern animation
    /// (true) which is used for long operations where the total progress of
    /// the operation is unknown.
    /// </summary>
    //************************************************************************
    public bool IsProgressIndeterminate
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.isProgressIndeterminate;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // The indeterminate flag is independent of ShowProgress; both default to false, so
        // progress stays hidden until ShowProgress is set.
        this.SetPropertyValue(ref this.isProgressIndeterminate, value, true, nameof(ProgressMessage.IsProgressIndeterminate));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets a value indicating whether to show progress UI.
    /// </summary>
    //************************************************************************
    public bool ShowProgress
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.showProgress;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        this.SetPropertyValue(ref this.showProgress, value, true, nameof(ProgressMessage.ShowProgress));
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
    public ProgressMessage(string message)
      : base(message, MessageType.Information)
    {
      // The default range is 0 to 100, so Progress values read as percentages until callers change
      // the bounds. The field is set directly, without a notification.
      this.progressMaxValue = 100;
    }
    #endregion Constructors

    #region Methods

    //************************************************************************
    /// <summary>
    /// Updates the progress.
    /// </summary>
    //************************************************************************
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update(double progress, string message)
    {
      // Progress is not clamped to the min and max, so values outside the range are stored as
      // given.
      this.Progress = progress;
      // Progress and Text each raise their own notification, in that order, so a listener can see
      // the new progress with the old text.
      this.Text = message;
    }
    #endregion Methods
  }
}
