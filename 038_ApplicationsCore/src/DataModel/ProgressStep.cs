using System.Runtime.CompilerServices;

namespace Applications.Core.DataModel
{
  //************************************************************************
  /// <summary>
  /// Represents one step in a progress sequence.
  /// </summary>
  //************************************************************************
  public class ProgressStep : ProgressMessage
  {
    #region Fields

    //************************************************************************
    /// <summary>
    /// Field for the State property.
    /// </summary>
    //************************************************************************
    private ProgressStepState state;

    //************************************************************************
    /// <summary>
    /// Field for the IsLastStep property.
    /// </summary>
    //************************************************************************
    private bool isLastStep;
    #endregion Fields

    #region Properties

    //************************************************************************
    /// <summary>
    /// Gets the state of this step.
    /// </summary>
    //************************************************************************
    public ProgressStepState State
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.state;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // A step's state starts at the enum's default value until it is set.
        this.SetPropertyValue(ref this.state, value, true, nameof(ProgressStep.State));
      }
    }

    //************************************************************************
    /// <summary>
    /// Gets a value indicating whether this is the last step in a sequence.
    /// </summary>
    //************************************************************************
    public bool IsLastStep
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        return this.isLastStep;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      set
      {
        // Nothing enforces that only one step in a sequence is marked as the last.
        this.SetPropertyValue(ref this.isLastStep, value, true, nameof(ProgressStep.IsLastStep));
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
    public ProgressStep(string message)
      : base(message)
    {
    }
    #endregion Constructors
  }
}
