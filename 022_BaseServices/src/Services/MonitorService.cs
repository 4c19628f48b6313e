using Applications.Core;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine.States;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Models;

namespace BaseServices.Services
{
  /// <summary>
  /// The Monitor service offers a method for background monitoring of parameter and machine state variables
  /// valuse on the ECU, without running any exclusivity mechanisms.  Monitoring reads parameters at the
  /// desired rate, and updates the latest value of parameters in the ProtocolDataService.
  /// </summary>
  /// <remarks>
  /// This service subscribes to changes of the connection status of the ECU so the monitoring
  /// can be stopped depending on the connection status.
  /// </remarks>
  public class MonitorService : ObservableObject, IMonitorService, IReadOnlyMonitorService
  {
    private readonly string MODULE;

    /// <summary>
    /// Optional callback that replaces the internal reading of the monitored parameters.
    /// </summary>
    protected Action _monitorCallback;
    /// <summary>
    /// Data service is the single point of contact for accessing parameter values from the protocol
    /// </summary>
    protected readonly IDataService _dataService;
    /// <summary>
    /// The thread signaling event synchronizes operations.  Basically, this lets the thread be inactive
    /// until we need it.
    /// </summary>
    private readonly ManualResetEvent _threadSignaling;

    /// <summary>
    /// Stores the Id
    /// </summary>
    private string _id;
    /// <summary>
    /// Stores the running flag
    /// </summary>
    private bool _isRunning;
    /// <summary>
    /// Stores the exclusive parameters
    /// </summary>
    private ParameterGroup _parameters;
    /// <summary>
    /// Stores a list of all parameters on the exclusive service
    /// </summary>
    private readonly List<string> _parameterIDs;
    /// <summary>
    /// Stores all parameters on the exclusive service
    /// </summary>
    private ReadOnlyParameterGroup _readOnlyParameters;
    /// <summary>
    /// Holds the desired sampling rate
    /// </summary>
    private int _desiredSamplingRate;
    /// <summary>
    /// Stores the actual achieved sampling rate
    /// </summary>
    private int _actualSamplingRate;

    /// <summary>
    /// Cancellation token source for cancelling async operations
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    #region Public Properties

    /// <summary>
    /// Sets the multi purpose monitor callback (this has to be done outside of the constructor to it's avaibable at the start
    /// of the exclusive service initialization)
    /// </summary>
    /// <param name="callback"></param>
    public void SetMonitorCallback(Action callback)
    {
      _monitorCallback = callback;
    }

    /// <summary>
    /// Returns the ID for this monitor
    /// </summary>
    public string Id { get => _id; private set => _id = value; }

    /// <summary>
    /// If true, then this group has been started, and is running
    /// </summary>
    public bool IsRunning { get => _isRunning; private set => SetPropertyValue(ref _isRunning, value, true, nameof(IsRunning), false); }
    /// <summary>
    /// Holds the actual parameters list
    /// </summary>
    protected ParameterGroup InternalParameters { get => _parameters; set => _parameters = value; }
    /// <summary>
    /// Holds all of the parameters under exclusive control
    /// </summary>
    public ReadOnlyParameterGroup Parameters { get => _readOnlyParameters; private set => _readOnlyParameters = value; }

    /// <summary>
    /// Callers can set this to the desired sampling rate for the exclusive.  This isn't the guaranteed
    /// sampling rate it will really run at, it's how they'd like for it to run.  The actual rate it runs
    /// at depends on the bus loading, commumications speed, and the delay in its actual read loop
    /// </summary>
    public int DesiredSamplingRate { get => _desiredSamplingRate; private set => SetPropertyValue(ref _desiredSamplingRate, value, true, nameof(DesiredSamplingRate), false); }
    /// <summary>
    /// Returns the actual rate the exclusive parameters are being polled at.  This isn't a guaranteed
    /// sampling rate, it's an average over the time it takes to read messages for the group
    /// </summary>
    public int ActualSamplingRate { get => _actualSamplingRate; private set => SetPropertyValue(ref _actualSamplingRate, value, true, nameof(ActualSamplingRate), false); }

    #endregion

    /// <summary>
    /// Constructor for the exclusive parameter class
    /// </summary>
    /// <param name="id"></param>
    /// <param name="dataService"></param>
    public MonitorService(string id, IDataService dataService)
    {
      MODULE = nameof(MonitorService);
      _threadSignaling = new ManualResetEvent(false);
      _parameterIDs = new List<string>();
      // -1 marks "not yet started/measured" until Start and the first pass replace these values.
      _desiredSamplingRate = -1;
      _actualSamplingRate = -1;
      string METHOD = nameof(MonitorService);

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(id), Value = id, Type = "string" });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }

      InternalParameters = new ParameterGroup();
      Parameters = new ReadOnlyParameterGroup(InternalParameters);
      Id = id;
      _dataService = dataService;
      (_dataService as DataService).CommService.CommServiceConnectionStatusChanged += new EventHandler<ECUConnectionStatus>(CommServiceConnectionStatusChanged);
      IsRunning = false;
      _threadSignaling.Reset();
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, null, null), LogLevel.Debug);
    }

    /// <summary>
    /// Destructor
    /// </summary>
    ~MonitorService()
    {
      // The finalizer only runs once no references remain, but the CommService event subscription
      // keeps this instance referenced. Stop or Shutdown is the dependable way to end monitoring.
      IsRunning = false;
      _threadSignaling.Set();
      _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Handles connection status changes of the ECU
    /// </summary>
    /// <param name="sender">the sender of the event</param>
    /// <param name="e">the new connection status</param>
    private void CommServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
    {
      string METHOD = "CommServiceConnectionStatusChanged";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(e), Value = e, Type = nameof(ECUConnectionStatus) });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      // Monitoring is stopped when the unit reports Connected or ConnectingToVin. Any other status
      // only logs "Started MonitorService" and does not call Start, so a caller must restart
      // monitoring itself.
      if (e == ECUConnectionStatus.Connected || e == ECUConnectionStatus.ConnectingToVin)
      {
        Stop();
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Stopped MonitorService", MODULE, METHOD, null, null, null), LogLevel.Debug);
      }
      else
      {
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Started MonitorService", MODULE, METHOD, null, null, null), LogLevel.Warning);
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, null, null), LogLevel.Debug);
    }

    #region Methods

    /// <summary>
    /// Adds an parameter to the monitor list, it also updates DesiredSamplingRate as proper for parameter
    /// paramaters using the dataService
    /// </summary>
    /// <param name="id">the id of the parameter to add</param>
    /// <returns>true if the parameter is valid, and added to the group</returns>
    public bool AddParameter(string id)
    {
      string METHOD = "AddParameter(string)";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(id), Value = id, Type = "string" });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      bool retVal = false;


      // Copy the internal parameter into the group, and add it to the database parameters
      // We won't remove it, so we don't care what it is.
      if (_dataService != null && _dataService.IsInitialized && id != null)
      {
        // The parameter is accepted only if the cached read reports Success. A parameter that is
        // known but not yet successfully read is rejected and logged as invalid.
        IParameter param = _dataService.Read(id, ReadWriteFlags.UseCached, true);
        if (param != null && param.ReadStatus.Status == Status.Success)
        {
          lock (InternalParameters)
          {
            // Adding the same ID twice is not checked here. Whether duplicates are kept depends on
            // ParameterGroup.Add, while _parameterIDs always gets another entry.
            InternalParameters.Add(param);
          }
          // _parameterIDs is changed outside the lock and is not itself a thread-safe list.
          // Concurrent Add, Remove or Clear calls can therefore race on it.
          _parameterIDs.Add(param.ID);
          retVal = true;
        }
        else
        {
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Rejecting invalid parameter: " + id, MODULE, METHOD, null, null, null), LogLevel.Warning);
        }
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = retVal, Type = "bool" }, null), LogLevel.Debug);
      return retVal;
    }

    /// <summary>
    /// Adds an parameter to the monitor list, it also updates DesiredSamplingRate as proper for parameter
    /// paramaters using the dataService
    /// </summary>
    /// <param name="parameter">the parameter to add</param>
    /// <returns>true if the parameter is valid, and added to the group</returns>
    public bool AddParameter(IParameter parameter)
    {
      string METHOD = "AddParameter(string)";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(parameter), Value = parameter, Type = nameof(IParameter) });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      bool retVal = false;


      // Copy the internal parameter into the group, and add it to the database parameters
      // We won't remove it, so we don't care what it is.
      if (_dataService != null && _dataService.IsInitialized && parameter != null)
      {
        IParameter dsParam;
        if (_dataService.Parameters.TryGetParameter(parameter.ID, out dsParam))
        {
          lock (InternalParameters)
          {
            // The instance stored is the one held by the data service, not the passed object. This
            // keeps the monitored values shared with the data service.
            InternalParameters.Add(dsParam);
          }
          _parameterIDs.Add(dsParam.ID);
          retVal = true;
        }
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = retVal, Type = "bool" }, null), LogLevel.Debug);
      return retVal;
    }

    /// <summary>
    /// Clears all parameters off of the internal exclusive service
    /// </summary>
    /// <returns></returns>
    public void Clear()
    {
      string METHOD = "Clear()";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, null, null, null), LogLevel.Debug);
      lock (InternalParameters)
      {
        InternalParameters.Clear();
      }
      _parameterIDs.Clear();
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, null, null), LogLevel.Debug);
    }

    /// <summary>
    /// Removes a Parameter from the monitoring Service
    /// </summary>
    /// <param name="parameter">the parameter to remove</param>
    /// <returns>true if the parameter was removed</returns>
    public bool RemoveParameter(IParameter parameter)
    {
      string METHOD = "RemoveParameter(string)";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(parameter), Value = parameter, Type = nameof(IParameter) });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      bool retVal = false;

      if (parameter != null)
      {
        lock (InternalParameters)
        {
          // The return value reflects only InternalParameters. The ID is removed from
          // _parameterIDs even when the group held no such parameter.
          retVal = InternalParameters.Remove(parameter);
        }
        _parameterIDs.Remove(parameter.ID);
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = retVal, Type = "bool" }, null), LogLevel.Debug);
      return retVal;
    }

    /// <summary>
    /// Starts the monitoring service
    /// </summary>
    /// <returns></returns>
    public virtual bool Start(int desiredSamplingRate = 1000)
    {
      string METHOD = $"{nameof(Start)}";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(desiredSamplingRate), Value = desiredSamplingRate, Type = "int" });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      if (IsRunning)
      {
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Monitor Service is already running", MODULE, METHOD, null, null, null), LogLevel.Warning);
        // Start on a running monitor throws rather than restarting it or changing the rate. To use
        // a new rate, call Stop first, then Start.
        throw new InvalidOperationException("Monitor already running");
      }
      DesiredSamplingRate = desiredSamplingRate;
      IsRunning = true;

      _cancellationTokenSource = new CancellationTokenSource();
      // The lambda reads _cancellationTokenSource when the task starts, not when Task.Run is
      // called. If Stop runs first and sets the field to null, that read throws inside the task.
      // Capturing the token in a local before Task.Run avoids this.
      Task.Run(() => DoMonitor(_cancellationTokenSource.Token));

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = IsRunning, Type = "bool" }, null), LogLevel.Debug);
      return IsRunning;
    }

    /// <summary>
    /// Stops the monitoring service
    /// </summary>
    /// <returns></returns>
    public virtual bool Stop()
    {
      string METHOD = $"{nameof(Stop)}()";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, null, null, null), LogLevel.Debug);

      IsRunning = false;
      // Cancelling interrupts a pending Task.Delay, which throws OperationCanceledException. The
      // general catch in DoMonitor logs it as a warning, then the loop condition sees the
      // cancellation and exits.
      _cancellationTokenSource?.Cancel();
      // Setting the field to null lets a later Start create a fresh source. It also makes a second
      // Stop call harmless because of the null-conditional Cancel.
      _cancellationTokenSource = null;

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = IsRunning, Type = "bool" }, null), LogLevel.Debug);
      return IsRunning;
    }
    #endregion

    #region Overrides
    /// <summary>
    /// Determines if this monitoring service is the equal to the passed in object
    /// </summary>
    /// <param name="obj">the object to compare with</param>
    /// <returns>equality result</returns>
    public override bool Equals(object obj)
    {
      IMonitorService rhs = obj as IMonitorService;
      // Equality depends only on Id, so two monitors with the same Id compare equal even if their
      // parameters differ. GetHashCode follows the same rule.
      return rhs != null && rhs.Id == Id;
    }

    /// <summary>
    /// Returns the hash code for this object
    /// </summary>
    /// <returns>the hash code for this object</returns>
    public override int GetHashCode()
    {
      // A null Id hashes to -1. This stays consistent with Equals, which treats two null Ids as
      // equal.
      return Id != null ? Id.GetHashCode() : -1;
    }

    /// <summary>
    /// Removes a Parameter from the monitoring Service
    /// </summary>
    /// <param name="id">the id of the parameter, for use with common/demo parameters</param>
    /// <returns>true if the parameter was removed</returns>
    public bool RemoveParameter(string id)
    {
      string METHOD = "RemoveParameter(string)";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
      {
        List<Argument> args = new List<Argument>();
        args.Add(new Argument { Name = nameof(id), Value = id, Type = "string" });
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entering", MODULE, METHOD, args, null, null), LogLevel.Debug);
      }
      bool retVal = false;
      IParameter param;

      // A null id reaches TryGetParameter unchecked. Unlike AddParameter, this method also does
      // not require the data service to be initialized.
      if (InternalParameters.TryGetParameter(id, out param))
      {
        retVal = RemoveParameter(param);
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", MODULE, METHOD, null, new ReturnValue { Value = retVal, Type = "bool" }, null), LogLevel.Debug);
      return retVal;
    }

    #endregion


    #region Thread Functions

    /// <summary>
    /// DoMonitor is the task that reads monitoring parameters.  While it is running, it reads all monitoring
    /// parameters continously until the monitor service is stopped.
    /// </summary>
    /// <param name="token">Cancellation token to stop this method</param>
    private async Task DoMonitor(CancellationToken token)
    {
      string METHOD = nameof(DoMonitor);
      int msToDelay;

      // Only cancellation ends this loop. IsRunning being false just skips reading, and because
      // nothing waits in that case the loop spins until the token is cancelled. Stop therefore has
      // to cancel the token as well as clear IsRunning.
      while (!token.IsCancellationRequested)
      {

        try
        {
          if (IsRunning && _dataService != null)
          {
            var sw = Stopwatch.StartNew();
            ReadMonitors();
            sw.Stop();
            // Despite the name, ActualSamplingRate holds the time one read pass took in
            // milliseconds, not a rate. DesiredSamplingRate is treated as a period in
            // milliseconds: with the default 1000 and a pass of 300 ms, the loop waits 700 ms. If
            // a pass takes longer than the desired period, msToDelay is zero or negative and the
            // next pass starts immediately.
            ActualSamplingRate = (int)sw.Elapsed.TotalMilliseconds;
            msToDelay = DesiredSamplingRate - ActualSamplingRate;
            if (msToDelay > 0)
              await Task.Delay(msToDelay, token);
          }
        }
        catch (ThreadInterruptedException tie)
        {
          // This happens when the application is shutting down
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception caught while monitoring services", MODULE, METHOD, null, null, tie), LogLevel.Debug);
        }
        catch (Exception e1)
        {
          MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Exception caught while monitoring services", MODULE, METHOD, null, null, e1), LogLevel.Warning);
        }
      }
    }

    /// <summary>
    /// ReadMonitors does the dirty work of reading the parameters
    /// </summary>
    protected virtual void ReadMonitors()
    {
      // If we have a callback anonymous function, call that.  Otherwise, do the "multi-purpose internal monitoring" code
      if (_monitorCallback != null)
      {
        // When a callback is set it fully replaces the internal read, so the parameters added to
        // this monitor are not read at all. The loop still times the callback to compute
        // ActualSamplingRate.
        _monitorCallback();
      }
      else
      {
        List<string> paramsToRead;
        List<string> exceptionLog = new List<string>();

        lock (InternalParameters)
        {
          // The IDs are copied under the lock so the bus read runs without holding
          // InternalParameters. AddParameter and RemoveParameter can then proceed while a slow
          // read is in progress. The snapshot comes from InternalParameters, not _parameterIDs.
          paramsToRead = (from e in InternalParameters select e.ID).ToList();
        }
        // The exception log is filled by the read but never inspected here. Failures of individual
        // parameters are not surfaced by this method.
        _dataService.Read(paramsToRead, ref exceptionLog, ReadWriteFlags.CheckTISRules, true, default(CancellationToken));
      }
    }

    #endregion

    #region IService

    /// <summary>
    /// The Startup method stablishes the service, starts threads, whatever you deem necessary
    /// </summary>
    public virtual void Startup()
    {
    }

    /// <summary>
    /// The Shutdown method closes the service, stops any threads, etc.
    /// </summary>
    public virtual void Shutdown()
    {
      // Clearing the callback makes later passes fall back to the internal parameter read. Stop
      // ends the monitoring loop.
      _monitorCallback = null;
      Stop();
    }


    #endregion
  }
}
