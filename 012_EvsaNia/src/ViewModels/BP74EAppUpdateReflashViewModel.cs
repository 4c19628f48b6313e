/*
 * Backs the firmware reflash step for a device running its bootloader. The constructor keeps the
 * incoming feature as ReflashContext when it is a BP74EFWUpdateFeature, exposes its BMC status as
 * a one-item collection, and wires three relay commands. Each command's CanExecute check reads the
 * update service's target execution mode and its IsOperationInProgress flag. Selecting a firmware
 * file stores the path both in SelectedFileName and in the context's FWConfiguration, and the
 * reflash command later hands SelectedFileName to the service. Data grid column metadata for the
 * BMC and PMU status is built when DefaultProgressColumnTemplateSelector is set, and is kept on
 * the status objects under the attached property "Columns".
 */
namespace EvsaNia.ViewModels
{
  using Applications.Core;
  using Applications.Core.DataModel;
  using Applications.Core.Presentation.Behaviors;
  using DynamicDataGridColumnMetadata = Applications.Core.Presentation.Behaviors.DynamicDataGridColumnMetadata;
  using EvsaNia.Views;
  using global::Common;
  using global::Common.Models;
  using BraviMex.Models;
  using BraviMex.Services.Feature;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Windows.Controls;
  using System.Windows.Input;

  /// <summary>
  /// View model for the reflash step, shown while the device runs its bootloader; it picks a
  /// firmware file, reboots into the application and starts the reflash.
  /// </summary>
  public class BP74EAppUpdateReflashViewModel : DisplayElementViewModel
  {
    private IDialogService _dialogService;
    private IDL5FWUpdateService _bp74EAppReflashService;
    /// <summary>
    /// The class name is passed to every log message as its source.
    /// </summary>
    private string _className = "BP74EAppUpdateReflashViewModel";
    private DataTemplateSelector _defaultProgressColumnTemplateSelector;

    public BP74EFWUpdateFeature ReflashContext { get; private set; }

    /// <summary>
    /// Holds at most the single BMC status object, which the constructor adds only when the context
    /// is a firmware update feature.
    /// </summary>
    public ObservableCollection<object> BMCStatus { get; private set; } = new ObservableCollection<object>();

    public DataTemplateSelector DefaultProgressColumnTemplateSelector
    {
      get { return _defaultProgressColumnTemplateSelector; }
      set
      {
        SetPropertyValue(ref _defaultProgressColumnTemplateSelector, value);
        // Setting the selector is what triggers column building, so columns created now carry this
        // selector. A set made while ReflashContext is null, or after columns are already
        // attached, builds nothing.
        InitializeBMCStatusColumns();
      }
    }

    public ICommand SelectFirmwareCommand { get; private set; }

    public ICommand RebootIntoApplicationCommand { get; private set; }

    public ICommand ReflashCommand { get; private set; }

    public string SelectedFileName
    {
      get { return _selectedFileName; }
      set { SetPropertyValue(ref _selectedFileName, value); }
    }

    public BP74EAppUpdateReflashViewModel(BP74EFeature feature, IDL5FWUpdateService dL5FWUpdateService)
    {
      // ViewModelType is used as the method name in the constructor's entry and exit log messages.
      ViewModelType = "BP74EAppUpdateReflashViewModel";

      // The argument list is only built when Info logging is enabled, which avoids the allocation
      // otherwise.
      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "feature", Value = feature, Type = "BP74EFeature" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, ViewModelType, Arguments));
      }


      _bp74EAppReflashService = dL5FWUpdateService;

      // For any other feature type, ReflashContext stays null, BMCStatus stays empty and column
      // initialization does nothing.
      if (feature is BP74EFWUpdateFeature feature1)
      {
        ReflashContext = feature1;

        BMCStatus.Add(ReflashContext.BMCStatus);
      }


      // Each Execute method rechecks its own CanExecute before acting, so invoking a command
      // directly still honours the same conditions.
      SelectFirmwareCommand = new RelayCommand(Execute_SelectFirmwareCommand, CanExecute_SelectFirmwareCommand);
      RebootIntoApplicationCommand = new RelayCommand(Execute_RebootIntoApplicationCommand, CanExecute_RebootIntoApplicationCommand);
      ReflashCommand = new RelayCommand(Execute_ReflashCommand, CanExecute_ReflashCommand);

      // Get dialog service instance.
      ApplicationContext.ServiceLocator.TryGetInstance(out _dialogService);

      // When the service locator supplies no dialog service, a ZenvivanDialogService is created
      // locally.
      if (_dialogService == null)
      {
        _dialogService = new ZenvivanDialogService();
      }

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, ViewModelType));
    }

    /// <summary>
    /// Starts empty, and File.Exists returns false for an empty path, so the reflash command stays
    /// disabled until a file is chosen.
    /// </summary>
    private string _selectedFileName = string.Empty;

    /// <summary>
    /// Adds only entry and exit logging around the base selection handling.
    /// </summary>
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

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    private void InitializeBMCStatusColumns()
    {
      string methodName = "InitializeBMCStatusColumns";

      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName));

      // Columns for each grid are built only when none are found attached under "Columns", so
      // repeated calls reuse the first set built.
      if (ReflashContext != null)
      {
        // Set BMC DataGrid columns.
        if (!ReflashContext.BMCStatus.TryGetAttachedPropertyValue("Columns", out SortedList<int, DynamicDataGridColumnMetadata> bmcColumnCollection))
        {
          bmcColumnCollection = new SortedList<int, DynamicDataGridColumnMetadata>();

          // The BMC column definitions are read from BMCStatusRow, while the finished list is
          // attached to BMCStatus.
          foreach (var col in ReflashContext.BMCStatusRow.Columns)
          {
            var dataGridColumn = new DynamicDataGridColumnMetadata<ProgressMessage>(col.Id, col.BindablePropertyName)
            {
              ColumnDisplayOrder = col.DisplayOrder,
              ColumnHeader = col.Id,
              DefaultTemplateSelector = DefaultProgressColumnTemplateSelector
            };

            // Keyed by DisplayOrder, so the SortedList keeps the columns in display order, with
            // each column's Id as its header. Two columns with the same DisplayOrder make Add
            // throw ArgumentException.
            bmcColumnCollection.Add(col.DisplayOrder, dataGridColumn);
          }

          // Save the columns for later use.
          ReflashContext.BMCStatus.AttachProperty("Columns", bmcColumnCollection);
        }


        // Set PMU DataGrid columns.
        if (!ReflashContext.PMUStatus.TryGetAttachedPropertyValue("Columns", out SortedList<int, DynamicDataGridColumnMetadata> pmuColumnCollection))
        {
          pmuColumnCollection = new SortedList<int, DynamicDataGridColumnMetadata>();

          // Same steps as for the BMC grid, except that the column definitions are read from
          // PMUStatus itself; a duplicate DisplayOrder again makes Add throw.
          foreach (var col in ReflashContext.PMUStatus.Columns)
          {
            var dataGridColumn = new DynamicDataGridColumnMetadata<ProgressMessage>(col.Id, col.BindablePropertyName)
            {
              ColumnDisplayOrder = col.DisplayOrder,
              ColumnHeader = col.Id,
              DefaultTemplateSelector = DefaultProgressColumnTemplateSelector
            };

            pmuColumnCollection.Add(col.DisplayOrder, dataGridColumn);
          }

          // Save the columns for later use.
          ReflashContext.PMUStatus.AttachProperty("Columns", pmuColumnCollection);
        }
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    /// <summary>
    /// Choosing a file is allowed only while the device runs its bootloader and no operation is in
    /// progress.
    /// </summary>
    private bool CanExecute_SelectFirmwareCommand(object commandParameter)
    {
      return (_bp74EAppReflashService != null && _bp74EAppReflashService.Target != null &&
              _bp74EAppReflashService.Target.ExecutionMode == NodeExecutionMode.Bootloader &&
              !_bp74EAppReflashService.IsOperationInProgress
             );
    }

    private void Execute_SelectFirmwareCommand(object commandParameter)
    {
      string methodName = "Execute_SelectFirmwareCommand";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "commandParameter", Value = commandParameter, Type = "object" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, Arguments));
      }


      // Rechecked here because the command may be executed without a prior CanExecute query.
      if (CanExecute_SelectFirmwareCommand(commandParameter))
      {
        // Configured as an open-file dialog that accepts only existing .bin files.
        FileDialogContext newContext = new FileDialogContext
        {
          CheckFileExists = true,
          FileDialogType = FileDialogType.OpenFileDialog,
          FileMode = DialogFileMode.Open,
          Filter = "BP74E Firmware Files (*.bin)|*.bin"
        };

        IDialog dialog = _dialogService.CreateDialog(newContext);

        // Any result other than Ok leaves both the selected name and the configured path
        // unchanged.
        if (DialogResult.Ok == dialog.ShowDialog())
        {
          SelectedFileName = newContext.FileName;

          // The path is also written into the feature's firmware configuration, so the context and
          // SelectedFileName stay in step.
          ReflashContext.FWConfiguration.FWFilePath = SelectedFileName;
        }
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    /// <summary>
    /// Uses the same conditions as selecting a file; rebooting does not need a file to have been
    /// chosen.
    /// </summary>
    private bool CanExecute_RebootIntoApplicationCommand(object commandParameter)
    {
      return _bp74EAppReflashService != null && _bp74EAppReflashService.Target != null &&
             !_bp74EAppReflashService.IsOperationInProgress &&
             _bp74EAppReflashService.Target.ExecutionMode == NodeExecutionMode.Bootloader;
    }

    private void Execute_RebootIntoApplicationCommand(object commandParameter)
    {
      string methodName = "Execute_RebootIntoApplicationCommand";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "commandParameter", Value = commandParameter, Type = "object" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, Arguments));
      }


      if (CanExecute_RebootIntoApplicationCommand(commandParameter))
      {
        // The returned task is not awaited, so this method returns at once. While the service
        // reports IsOperationInProgress, all three CanExecute checks return false.
        _bp74EAppReflashService.RebootIntoApplicationAsync();
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }

    private bool CanExecute_ReflashCommand(object commandParameter)
    {
      // Adds File.Exists(SelectedFileName) to the bootloader and idle checks. It is evaluated on
      // each query, so a file removed after selection disables the command.
      return _bp74EAppReflashService != null && _bp74EAppReflashService.Target != null &&
             _bp74EAppReflashService.Target.ExecutionMode == NodeExecutionMode.Bootloader &&
             !_bp74EAppReflashService.IsOperationInProgress &&
             File.Exists(SelectedFileName);
    }

    private void Execute_ReflashCommand(object commandParameter)
    {
      string methodName = "Execute_ReflashCommand";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "commandParameter", Value = commandParameter, Type = "object" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, Arguments));
      }


      if (CanExecute_ReflashCommand(commandParameter))
      {
        // As with the reboot command, the task is not awaited; the path passed is the one last
        // accepted in the file dialog.
        _bp74EAppReflashService.ReflashAsync(SelectedFileName);
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName));
    }
  }
}
