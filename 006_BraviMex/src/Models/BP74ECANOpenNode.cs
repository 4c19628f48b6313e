using System;
using System.Diagnostics.CodeAnalysis;
using System.Timers;
using BraviMex.Services.Comms;
using CommServices.Services.Comms;

namespace BraviMex.Models
{
  /// <summary>
  /// Rather than duplicate the same defaults for each attribute, let's put them in one place and just re-use.
  /// Less code is better in this case.
  /// </summary>
  public class BP74ENode : Applications.Core.ObservableObject
  {
    /// <summary>
    /// Recommand that we are going to keep track of event handlers by defining them first.
    /// This is a recommendation from Microsoft.
    /// </summary>
    internal event EventHandler<BP74EDiagnosticSessionRequestedEventArgs> DiagnosticSessionRequested = delegate { };

    #region backing store for class properties
    /// <summary>
    /// id
    /// </summary>
    private byte mId;
    public byte Id
    {
      get { return mId; }
      internal set
      {
        // OnIdChanged is called on every assignment, even when the id is unchanged.
        SetPropertyValue(ref mId, value);
        OnIdChanged(value);
      }
    }

    /// <summary>
    /// name
    /// </summary>
    private string mName;
    public string Name
    {
      get { return mName; }
      internal set { mName = value; }
    }

    /// <summary>
    /// executionmode
    /// </summary>
    private NodeExecutionMode mExecutionMode;
    public event EventHandler<NodeExecutionMode> ExecutionModeChanged = delegate { };
    public NodeExecutionMode ExecutionMode
    {
      get { return mExecutionMode; }
      internal set
      {
        // The change event fires only on a real change, unlike Id and IsDetected, which notify on
        // every assignment.
        if (mExecutionMode != value)
        {
          SetPropertyValue(ref mExecutionMode, value, notifyOnPropertyChange: true);
          ExecutionModeChanged(this, value);
        }
      }
    }
    #endregion

    /// <summary>
    /// The recommended minimum timeout value.
    /// </summary>
    public const int MinimumInactivityTimeout = 2000;

    /// <summary>
    /// InactivityTimeout
    /// </summary>
    private readonly Timer mInactivityWatchdog = new Timer(MinimumInactivityTimeout);
    // Until a value is set, the watchdog runs with 5000 ms.
    private int mInactivityTimeout = 5000;
    public int InactivityTimeout
    {
      get { return mInactivityTimeout; }
      set
      {
        // The check is strict, so a value of exactly 2000 is rejected even though it equals the
        // minimum.
        if (value > BP74ENode.MinimumInactivityTimeout)
        {
          mInactivityTimeout = value;
          mInactivityWatchdog.Interval = value;
        }
        else
        {
          throw new ArgumentOutOfRangeException(nameof(value), @"The specified value is smaller than the minimum recommended timeout of 2 seconds.");
        }
      }
    }

    protected virtual void OnIdChanged(byte value)
    {
    }

    /// <summary>
    /// mcuType
    /// </summary>
    private MCUType mMCUType;
    public MCUType MCUType
    {
      get { return mMCUType; }
      internal set { mMCUType = value; }
    }

    #region complex backing stores
    /// <summary>
    /// parameters
    /// </summary>
    public Applications.Core.FallbackReadOnlyDictionary<string, BaseServices.Models.IParameter> Parameters { get; private set; }

    internal System.Collections.Generic.Dictionary<string, BaseServices.Models.IParameter> ParametersCache { get; private set; } = new System.Collections.Generic.Dictionary<string, BaseServices.Models.IParameter>();
    #endregion

    public BP74ENode()
    {
      // Parameters wraps ParametersCache rather than copying it, so entries added to the cache
      // later can be looked up through Parameters.
      var lTemp = new Applications.Core.FallbackReadOnlyDictionary<string, BaseServices.Models.IParameter>(ParametersCache);

      this.Parameters = lTemp;

      // Subscribed once here; the timer does not run until StartInactivityTimer is called.
      this.mInactivityWatchdog.Elapsed += this.OnInactivityTimerElapsed;
    }

    /// <summary>
    /// Recommand that we are going to keep track of event handlers by defining them first.
    /// This is a recommendation from Microsoft.
    /// </summary>
    public event EventHandler<EventArgs> DetectionStateChanged = delegate { };

    #region backing store for class properties

    /// <summary>
    /// IsDetected
    /// </summary>
    private bool mIsDetected;

    public bool IsDetected
    {
      get { return mIsDetected; }
      internal set
      {
        SetPropertyValue(ref mIsDetected, value, notifyOnPropertyChange: true);
        // DetectionStateChanged fires on every assignment, even when the value is the same.
        this.DetectionStateChanged(this, new EventArgs());
      }
    }
    #endregion

    /// <summary>
    /// The handler runs on a timer thread, so the state changes it triggers, and the events they
    /// raise, happen off the caller's thread.
    /// </summary>
    private void OnInactivityTimerElapsed(object aSender, ElapsedEventArgs aElapsedEventArgs)
    {
      if (aSender is Timer lTimer)
      {
        this.OnDeviceInactivationDetected(lTimer, aElapsedEventArgs);
      }
    }

    protected virtual void OnDeviceInactivationDetected(Timer timer, ElapsedEventArgs elapsedEventArgs) { }

    protected bool StartInactivityTimer()
    {
      // The interval is reapplied from InactivityTimeout on every start, which also restarts a
      // running countdown.
      mInactivityWatchdog.Interval = mInactivityTimeout;
      this.mInactivityWatchdog.Start();

      return true;
    }

    protected bool StopInactivityTimer()
    {
      this.mInactivityWatchdog.Stop();

      return true;
    }

    public override bool Equals(object obj)
    {
      // Nodes are equal when their Ids match, whatever their other state. Any other type, or null,
      // is never equal.
      return obj is BP74ENode && ((obj as BP74ENode).Id == this.Id);
    }

    public override int GetHashCode()
    {
      // This is kept consistent with Equals, so hash-based collections key nodes by Id.
      return this.Id.GetHashCode();
    }

    protected void RaiseDiagnosticSessionRequestedEvent()
    {
      this.DiagnosticSessionRequested(this, new BP74EDiagnosticSessionRequestedEventArgs(this));
    }
  }

  public class BP74ECANOpenNode : BP74ENode
  { 
    /// <summary>
    /// Recommand that we are going to keep track of event handlers by defining them first.
    /// This is a recommendation from Microsoft.
    /// </summary>
    internal event EventHandler<CANOpenDeviceStateChangedEventArgs> DeviceStateChanged = delegate { };

    /// <summary>
    /// Recommand that we are going to keep track of event handlers by defining them first.
    /// This is a recommendation from Microsoft.
    /// </summary>
    internal event EventHandler ReflashInitiated = delegate { };

    /// <summary>
    /// Recommand that we are going to keep track of event handlers by defining them first.
    /// This is a recommendation from Microsoft.
    /// </summary>
    internal event EventHandler ReflashCompleted = delegate { };

    /// <summary>
    /// Every assignment raises an event, even when the value does not change, so assigning false
    /// twice raises ReflashCompleted twice.
    /// </summary>
    internal bool IsReflashInProgress
    {
      get { return this.mIsReflashInProgress; }
      set
      {
        this.mIsReflashInProgress = value;

        if (this.mIsReflashInProgress)
        {
          this.ReflashInitiated(this, new EventArgs());
        }
        else
        {
          this.ReflashCompleted(this, new EventArgs());
        }
      }
    }
    private bool mIsReflashInProgress;

    /// <summary>
    /// PreviousState
    /// </summary>
    private CANOpenDeviceState mPreviousState;
    public CANOpenDeviceState PreviousState
    {
      get { return mPreviousState; }
      private set { mPreviousState = value; }
    }

    /// <summary>
    /// active node id
    /// </summary>
    private byte mEffectiveNodeId;
    public byte EffectiveNodeId
    {
      get { return mEffectiveNodeId; }
      private set { mEffectiveNodeId = value; }
    }

    #region ... CANOPenDeviceState stuff ...

    /// <summary>
    /// devicestate
    /// </summary>
    private CANOpenDeviceState mDeviceState;
    public CANOpenDeviceState DeviceState
    {
      get { return mDeviceState; }
      internal set
      {
        if (mDeviceState != value)
        {
          // The previous state is captured before the new one is stored, so PreviousState always
          // holds the state immediately before the latest change.
          this.PreviousState = mDeviceState;

          SetPropertyValue(ref mDeviceState, value, notifyOnPropertyChange: true);

          DeviceStateChanged(this, new CANOpenDeviceStateChangedEventArgs(this.Id, value));

          // and also some special handling.
          this.IsDetected = (CANOpenDeviceState.Undefined != value);

          switch (value)
          {
            case CANOpenDeviceState.Operational:
            case CANOpenDeviceState.TimedOut:
            {
              break;
            }
            case CANOpenDeviceState.Resetting:
            // In Resetting and Reset the node runs its bootloader, which answers on a fixed id per
            // MCU type (PMU 110, BMC 111). For other types the effective id is left as it was.
            case CANOpenDeviceState.Reset:
            {
              this.ExecutionMode = NodeExecutionMode.Bootloader;

              switch (MCUType)
              {
                case MCUType.PMU:
                {
                  this.EffectiveNodeId = 110;
                  break;
                }
                case MCUType.BMC:
                {
                  this.EffectiveNodeId = 111;
                  break;
                }
                default:
                {
                  break;
                }
              }
              break;
            }
            case CANOpenDeviceState.Invalid:
            case CANOpenDeviceState.Undefined:
            default:
            {
              this.ExecutionMode = NodeExecutionMode.Unknown;
              break;
            }
          }
        }

        // special-case for operational.
        if (CANOpenDeviceState.Operational == value)
        {
          // In application mode the node answers on its configured Id again, undoing any
          // bootloader id.
          this.EffectiveNodeId = this.Id;
          this.ExecutionMode = NodeExecutionMode.Application;
          // Runs on every Operational assignment, even when the state is unchanged, so each
          // repeated Operational report restarts the watchdog and keeps the node from timing out.
          this.StartInactivityTimer();
        }
      }
    }
    #endregion

    protected override void OnIdChanged(byte value)
    {
      // The Id only seeds the effective id while none is set yet, so an id chosen by a reset is
      // not overwritten. Zero counts as unset.
      if (this.EffectiveNodeId == 0)
      {
        this.EffectiveNodeId = value;
      }
    }

    protected override void OnDeviceInactivationDetected(Timer timer, ElapsedEventArgs elapsedEventArgs)
    {
      // The timer is stopped first so it does not keep firing while the node is timed out; a later
      // Operational report starts it again.
      this.StopInactivityTimer();
      // Setting TimedOut goes through the DeviceState setter, which records the previous state and
      // raises DeviceStateChanged; IsDetected stays true because only Undefined clears it.
      this.DeviceState = CANOpenDeviceState.TimedOut;
    }

    public BP74ECANOpenNode()
    {
      // The backing field is set directly so that building the node raises no events and leaves
      // IsDetected false.
      this.mDeviceState = CANOpenDeviceState.Undefined;
    }
  }
}
