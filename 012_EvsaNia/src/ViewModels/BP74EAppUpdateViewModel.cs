/*
 * Hosts the firmware update steps and switches between them as the target device changes mode. The
 * first time the view is selected, a background task reads the initial state from the update
 * service and builds an initialization step and a reflash step from it. It adds both steps to
 * Items on the UI dispatcher, then subscribes to the service's TargetChanged event and to the
 * current target's ExecutionModeChanged event. Each of these events recomputes ActiveItem from the
 * target's execution mode. The _isInitialized and _isInitializing flags keep overlapping
 * selections from starting a second run, and _target records which node's event is subscribed so
 * it can be detached later.
 */
namespace EvsaNia.ViewModels
{
  using Applications.Core;
  using global::Common;
  using global::Common.Models;
  using BraviMex.Models;
  using BraviMex.Services.Feature;
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  public class BP74EAppUpdateViewModel : DisplayElementsContainerViewModel<DisplayElementViewModel>
  {
    private IDL5FWUpdateService _bp74eAppReflashService;
    private string _className = "BP74EAppUpdateViewModel";
    private BP74EFWUpdateFeature _bp74eAppReflashFeature;
    private BP74EAppUpdateInitializationViewModel _bp74eUpdateInitializationViewModel;
    private BP74EAppUpdateReflashViewModel _bp74eReflashViewModel;
    /// <summary>
    /// Set only after a run completes with a service present; it stays false if the run throws or
    /// the service is null.
    /// </summary>
    private bool _isInitialized = false;
    private bool _isInitializing = false;
    /// <summary>
    /// The node whose ExecutionModeChanged handler is attached, kept so that handler can be removed
    /// when the service switches targets.
    /// </summary>
    private BP74ECANOpenNode _target;

    public BP74EAppUpdateViewModel(IDL5FWUpdateService dL5FWUpdateService)
    {
      ViewModelType = "BP74EAppUpdateViewModel";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, ViewModelType));

      _bp74eAppReflashService = dL5FWUpdateService;

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, ViewModelType));
    }

    protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
    {
      string methodName = "OnIsSelectedChanged";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, Arguments));
      }

      base.OnIsSelectedChanged(currentIsSelectedValue);

      // A selection while a run is in progress, or after one has finished, starts nothing. A run
      // that ended without setting _isInitialized lets the next selection try again.
      if (currentIsSelectedValue && !_isInitialized && !_isInitializing)
      {
        _isInitializing = true;

        // ReadInitialState and the construction of the child steps run off the UI thread; only the
        // changes to Items go through the dispatcher.
        Task.Run(() =>
        {
          try
          {
          if (_bp74eAppReflashService != null)
          {
            BP74EFeature initialState = _bp74eAppReflashService.ReadInitialState();

            if (initialState is BP74EFWUpdateFeature result)
            {
              _bp74eAppReflashFeature = result;
            }

            // Both steps are built from the same initialState, even when it is not a
            // BP74EFWUpdateFeature.
            _bp74eUpdateInitializationViewModel = new BP74EAppUpdateInitializationViewModel(initialState, _bp74eAppReflashService);

            _bp74eReflashViewModel = new BP74EAppUpdateReflashViewModel(initialState, _bp74eAppReflashService);

            // UI Dispatcher.
            ActiveDispatcher.Invoke(() =>
            {
              Items.Add(_bp74eUpdateInitializationViewModel);
              Items.Add(_bp74eReflashViewModel);
            });

            if (_bp74eAppReflashService != null)
            {
              if (_bp74eAppReflashService.Target != null)
              {
                _target = _bp74eAppReflashService.Target;
                // Attached before the first UpdateActiveItem call, so any mode change after this
                // point also updates the active step.
                _bp74eAppReflashService.Target.ExecutionModeChanged += OnTargetExecutionModeChanged;

                UpdateActiveItem();
              }

              // Subscribed even when there is no target yet, so a target assigned later still gets
              // its handler and an active step.
              _bp74eAppReflashService.TargetChanged += OnReflashServiceTargetChanged;
            }

            _isInitialized = true;
          }
          }
          catch (Exception ex)
          {
            // The exception is logged and swallowed, and the task still falls through to clear
            // _isInitializing.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exception " + ex.Message, _className, methodName));
          }

          _isInitializing = false;

          return true;
        });
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    private void UpdateActiveItem()
    {
      string methodName = "UpdateActiveItem";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName));

      if (_bp74eAppReflashService != null)
      {
        if (_bp74eAppReflashService.Target != null)
        {
          // Application mode shows the initialization step (reboot into the bootloader), bootloader mode
          // shows the reflash step, and any other mode shows none.
          switch (_bp74eAppReflashService.Target.ExecutionMode)
          {
            case NodeExecutionMode.Bootloader:
              ActiveItem = _bp74eReflashViewModel;
              break;
            case NodeExecutionMode.Application:
              ActiveItem = _bp74eUpdateInitializationViewModel;
              break;
            default:
              ActiveItem = null;
              break;
          }
        }
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    private void OnTargetExecutionModeChanged(object sender, NodeExecutionMode e)
    {
      UpdateActiveItem();
    }

    private void OnReflashServiceTargetChanged(object sender, BP74ECANOpenNode e)
    {
      string methodName = "OnReflashServiceTargetChanged";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName));

      // Detaching from the old node first keeps its mode changes from driving ActiveItem after the
      // switch.
      if (_target != null)
      {
        _target.ExecutionModeChanged -= OnTargetExecutionModeChanged;
      }

      _target = e;

      if (_target != null)
      {
        _target.ExecutionModeChanged += OnTargetExecutionModeChanged;
      }

      // UpdateActiveItem reads the service's Target rather than e. When that is null, it leaves
      // ActiveItem as it was.
      UpdateActiveItem();


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }
  }
}
