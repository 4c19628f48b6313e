/*
 * Backs a calibration history dialog with two tabs: one shows history read from a local database
 * service, the other history fetched remotely through the calibration service. The dialog's load
 * call or the tab-change command picks a source. PopulateResult then routes to
 * PopulateLocalResult, which reads synchronously, or to PopulateOnlineResultAsync, which awaits
 * the remote call behind a busy indicator. Both turn a header list and rows of cells into a
 * DataTable, store it in the grid field, raise change notification for the bound property, and set
 * SelectedIndex to 0 for local or 1 for online. The services, device id and part-number details
 * are fixed at construction and shared by every later fetch.
 */
using EvsaNia;
using EltaNia;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CalibrationHistory
{
  /// <summary>
  /// View model for the dialog; the grids, headers and visibility below are its bindable state.
  /// </summary>
  internal class CalibrationHistoryViewModel : SystemFeatureViewModel
  {
    /// <summary>
    /// Passed as the class name in every log message the methods write.
    /// </summary>
    private string className;
    private ICommand tabSelectionChangedCommand;
    private ICommand cancelHistoryCommand;
    /// <summary>
    /// Used only by the local history lookup; the two-argument constructor never assigns it, so
    /// that lookup then receives null.
    /// </summary>
    private readonly CalibrationPartNumberDetails partNumberDetails;
    /// <summary>
    /// Starts empty in every constructor, and the constructors taking a device id overwrite it;
    /// both the local lookup and the remote request context use it.
    /// </summary>
    private readonly string deviceId;
    private readonly ZenvivanSpeedEcuCalibrationService calibrationService;
    /// <summary>
    /// Resolved with an "as" cast, so it is null whenever the service returned for the fixed Guid
    /// does not implement this interface; PopulateLocalResult calls it without a null check.
    /// </summary>
    private readonly ISpeedECUCalibrationLocalDBService localDbService;
    private string labelDialogTitle;
    private string localHeader;
    private string onlineHeader;
    /// <summary>
    /// Collapsed when the dialog is loaded for online history only, visible otherwise.
    /// </summary>
    private Visibility localHistoryVisibility;
    private Visibility onlineHistoryVisibility;
    /// <summary>
    /// Rebuilt on every local population; the population code writes this field directly and raises
    /// the notification itself.
    /// </summary>
    private DataTable gridViewCalHistoryLocal;
    /// <summary>
    /// Rebuilt on every online population; replaced with an empty table at the start of each fetch.
    /// </summary>
    private DataTable gridViewCalHistoryRemote;
    /// <summary>
    /// Tab position: 0 is the local tab, 1 the online tab, matching the order of the HistorySource
    /// members.
    /// </summary>
    private int selectedIndex;

    /// <summary>
    /// Its parameter is matched by text against the HistorySource member names to choose which
    /// history to load.
    /// </summary>
    public ICommand TabSelectionChangedCommand
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.tabSelectionChangedCommand;
      [MethodImpl(MethodImplOptions.NoInlining)] private set => this.tabSelectionChangedCommand = value;
    }

    /// <summary>
    /// Its parameter is expected to be the dialog window, which is closed when it is one.
    /// </summary>
    public ICommand CancelHistoryCommand
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.cancelHistoryCommand;
      [MethodImpl(MethodImplOptions.NoInlining)] private set => this.cancelHistoryCommand = value;
    }

    public string LabelDialogTitle
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.labelDialogTitle;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<string>(ref this.labelDialogTitle, value, true, "LabelDialogTitle", false);
    }

    public string LocalHeader
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.localHeader;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<string>(ref this.localHeader, value, true, "LocalHeader", false);
    }

    public string OnlineHeader
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.onlineHeader;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<string>(ref this.onlineHeader, value, true, "OnlineHeader", false);
    }

    public Visibility LocalHistoryVisibility
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.localHistoryVisibility;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<Visibility>(ref this.localHistoryVisibility, value, true, "LocalHistoryVisibility", false);
    }

    public Visibility OnlineHistoryVisibility
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.onlineHistoryVisibility;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<Visibility>(ref this.onlineHistoryVisibility, value, true, "OnlineHistoryVisibility", false);
    }

    /// <summary>
    /// Population code often bypasses this setter by writing the field and then raising the
    /// notification for this name separately.
    /// </summary>
    public DataTable GridViewCalHistoryLocal
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.gridViewCalHistoryLocal;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<DataTable>(ref this.gridViewCalHistoryLocal, value, true, "GridViewCalHistoryLocal", false);
    }

    public DataTable GridViewCalHistoryRemote
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.gridViewCalHistoryRemote;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<DataTable>(ref this.gridViewCalHistoryRemote, value, true, "GridViewCalHistoryRemote", false);
    }

    public int SelectedIndex
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get => this.selectedIndex;
      [MethodImpl(MethodImplOptions.NoInlining)] set => this.SetPropertyValue<int>(ref this.selectedIndex, value, true, "SelectedIndex", false);
    }

    /// <summary>
    /// Only sets the log name and the resource texts; services, commands, device id and part-number
    /// details stay unassigned, so nothing here can populate a grid.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CalibrationHistoryViewModel()
    {
      this.className = nameof (CalibrationHistoryViewModel);
      this.deviceId = string.Empty;
      // The three header texts are looked up by key in the application resources; the "as" cast
      // yields null when a key holds a non-string value.
      this.labelDialogTitle = Application.Current.Resources["CalHistoryServicesDialogTitleServicesHistory"] as string;
      this.localHeader = Application.Current.Resources["CalHistoryServicesDialogLocalFlashHistory"] as string;
      this.onlineHeader = Application.Current.Resources["CalHistoryServicesDialogOnlineFlashHistory"] as string;
    }

    /// <summary>
    /// Logs the incoming arguments when INFO logging is enabled, resolves the local database
    /// service, stores the inputs, and wires both commands.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CalibrationHistoryViewModel(
      CalibrationPartNumberDetails partNumberDetails,
      string deviceId,
      ZenvivanSpeedEcuCalibrationService calibrationService)
    {
      this.className = nameof (CalibrationHistoryViewModel);
      this.deviceId = string.Empty;
      this.labelDialogTitle = Application.Current.Resources["CalHistoryServicesDialogTitleServicesHistory"] as string;
      this.localHeader = Application.Current.Resources["CalHistoryServicesDialogLocalFlashHistory"] as string;
      this.onlineHeader = Application.Current.Resources["CalHistoryServicesDialogOnlineFlashHistory"] as string;
      string methodName = "CalibrationHistoryViewModel";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "alexDevObj", Value = (object) partNumberDetails, Type = "Type_CalibrationPartNumberDetailsALEX" },
          new Argument() { Name = "DeviceId", Value = (object) deviceId, Type = "System.String" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      this.calibrationService = calibrationService;
      // The same fixed Guid selects the local database service in both service-taking
      // constructors.
      this.localDbService = calibrationService.GetEcuCustomCalibrationService(new Guid("76cc2eb3-c058-4286-a7ea-284201163192")) as ISpeedECUCalibrationLocalDBService;
      this.partNumberDetails = partNumberDetails;
      this.deviceId = deviceId;
      // A null predicate is passed, so the command carries no execute condition.
      this.TabSelectionChangedCommand = (ICommand) new Applications.Core.RelayCommand(new Action<object>(this.ExecuteTabSelectionChangedCommand), (Predicate<object>) null);
      this.CancelHistoryCommand = (ICommand) new Applications.Core.RelayCommand(new Action<object>(this.ExecuteCancelHistoryCommand), (Predicate<object>) null);
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
    }

    /// <summary>
    /// Same as the constructor above but without part-number details, so partNumberDetails stays
    /// null for any later local lookup.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public CalibrationHistoryViewModel(string deviceId, ZenvivanSpeedEcuCalibrationService calibrationService)
    {
      this.className = nameof (CalibrationHistoryViewModel);
      this.deviceId = string.Empty;
      this.labelDialogTitle = Application.Current.Resources["CalHistoryServicesDialogTitleServicesHistory"] as string;
      this.localHeader = Application.Current.Resources["CalHistoryServicesDialogLocalFlashHistory"] as string;
      this.onlineHeader = Application.Current.Resources["CalHistoryServicesDialogOnlineFlashHistory"] as string;
      string methodName = "CalibrationHistoryViewModel";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "DeviceId", Value = (object) deviceId, Type = "System.String" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      this.calibrationService = calibrationService;
      this.localDbService = calibrationService.GetEcuCustomCalibrationService(new Guid("76cc2eb3-c058-4286-a7ea-284201163192")) as ISpeedECUCalibrationLocalDBService;
      this.deviceId = deviceId;
      this.TabSelectionChangedCommand = (ICommand) new Applications.Core.RelayCommand(new Action<object>(this.ExecuteTabSelectionChangedCommand), (Predicate<object>) null);
      this.CancelHistoryCommand = (ICommand) new Applications.Core.RelayCommand(new Action<object>(this.ExecuteCancelHistoryCommand), (Predicate<object>) null);
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
    }

    /// <summary>
    /// The delay indicator is closed whether or not the parameter was a window, so a fetch's
    /// indicator does not outlive the dialog.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ExecuteCancelHistoryCommand(object obj)
    {
      string methodName = "ExecuteCancelHistoryCommand";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "obj", Value = obj, Type = "System.Object" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      if (obj is Window window)
        window.Close();
      this.CloseDelayIndicator();
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
    }

    /// <summary>
    /// Async void, so the command returns to its invoker at the first await; the SelectedIndex
    /// notification and exit log follow only after the chosen population finishes.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private async void ExecuteTabSelectionChangedCommand(object obj)
    {
      string methodName = "ExecuteTabSelectionChangedCommand";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "obj", Value = obj, Type = "System.Object" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      // Comparison is by string: a parameter whose ToString() gives "Local" or "Online" triggers a
      // load, and any other value, or null, loads nothing but still re-notifies SelectedIndex.
      if (obj != null && obj.ToString() == CalibrationHistoryViewModel.HistorySource.Local.ToString())
      {
        await this.PopulateResult(CalibrationHistoryViewModel.HistorySource.Local);
      }
      else if (obj != null && obj.ToString() == CalibrationHistoryViewModel.HistorySource.Online.ToString())
      {
        await this.PopulateResult(CalibrationHistoryViewModel.HistorySource.Online);
      }
      this.NotifyPropertyChanged(nameof (SelectedIndex));
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
    }

    /// <summary>
    /// A non-null argument of any content opens online-only mode, with the local tab collapsed and
    /// only online history fetched; null opens the local tab and fetches only local history. The
    /// returned value is the online fetch result in the first case and always false in the second,
    /// because the local result is discarded.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public async Task<bool> ExecuteCalHistoryDialog_Load(string obj)
    {
      string methodName = "ExecuteCalHistoryDialog_Load";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "obj", Value = (object) obj, Type = "System.Object" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      bool result = false;
      if (obj != null)
      {
        this.LocalHistoryVisibility = Visibility.Collapsed;
        result = await this.PopulateResult(CalibrationHistoryViewModel.HistorySource.Online);
        // PopulateResult has already set SelectedIndex through the property; this writes the field
        // again without a notification, and the explicit notifications below cover both changes.
        this.selectedIndex = 1;
      }
      else
      {
        this.LocalHistoryVisibility = Visibility.Visible;
        await this.PopulateResult(CalibrationHistoryViewModel.HistorySource.Local);
        this.selectedIndex = 0;
      }
      // LocalHistoryVisibility was set through its property above; this raises its change
      // notification once more.
      this.NotifyPropertyChanged("LocalHistoryVisibility");
      this.NotifyPropertyChanged(nameof (SelectedIndex));
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, new ReturnValue()
      {
        Type = "System.Boolean",
        Value = (object) result
      }, (Exception) null), Applications.Core.LogLevel.INFO);
      return result;
    }

    /// <summary>
    /// Returns true only for an Online fetch that produced rows. Local always yields false because
    /// PopulateLocalResult returns nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private async Task<bool> PopulateResult(CalibrationHistoryViewModel.HistorySource tabIndex)
    {
      string methodName = "PopulateResult";
      if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
      {
        List<Argument> arguments = new List<Argument>()
        {
          new Argument() { Name = "tabIndex", Value = (object) tabIndex, Type = "Type_CalHistoryDialogViewModel.CalHistoryTabIndex" }
        };
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, arguments, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      }
      bool result = false;
      switch (tabIndex)
      {
        case CalibrationHistoryViewModel.HistorySource.Local:
          this.PopulateLocalResult();
          // Set through the property, so the tab selection follows whichever source was just
          // loaded.
          this.SelectedIndex = 0;
          break;
        case CalibrationHistoryViewModel.HistorySource.Online:
          result = await this.PopulateOnlineResultAsync();
          this.SelectedIndex = 1;
          break;
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, new ReturnValue()
      {
        Type = "System.Boolean",
        Value = (object) result
      }, (Exception) null), Applications.Core.LogLevel.INFO);
      return result;
    }

    /// <summary>
    /// Three outcomes. With rows, the table gets one column per header, and each row's cells are
    /// written by position. With no data, the table holds a single message column and one message
    /// row. With data but zero rows, the table stays empty with no columns. Header names go to
    /// DataColumnCollection.Add, which throws on duplicate names. A row with more cells than
    /// headers throws on the positional write.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PopulateLocalResult()
    {
      string methodName = "PopulateLocalResult";
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      // A fresh table is created each time, so the Clear calls that follow act on an already empty
      // table.
      this.gridViewCalHistoryLocal = new DataTable();
      DataTable dataTable = new DataTable();
      this.gridViewCalHistoryLocal.Rows.Clear();
      this.gridViewCalHistoryLocal.Columns.Clear();
      // Runs synchronously on the calling thread; exceptions are not caught here and propagate to
      // PopulateResult and its caller.
      CalibrationHistoryDataOM calibrationHistoryData = this.localDbService.GetCalibrationHistoryLocal(this.partNumberDetails, this.deviceId);
      if (calibrationHistoryData != null)
      {
        // The null test repeats the outer one; only the row count matters here.
        if (calibrationHistoryData != null && calibrationHistoryData.TableRows.Count > 0)
        {
          foreach (string tableHeader in calibrationHistoryData.TableHeaders)
            dataTable.Columns.Add(tableHeader);
          foreach (CalibrationHistoryTableRow tableRow in calibrationHistoryData.TableRows)
          {
            DataRow row = dataTable.NewRow();
            for (int index = 0; index < tableRow.TableRowCells.Count; ++index)
              row[index] = (object) tableRow.TableRowCells[index];
            dataTable.Rows.Add(row);
          }
          // The built table replaces the field only when there were rows.
          this.gridViewCalHistoryLocal = dataTable;
        }
      }
      else
      {
        // Placeholder shown when the lookup returned null: a column titled from a resource and one
        // row holding the no-history message.
        dataTable.Columns.Add(Application.Current.Resources["CalHistoryServicesMessageBoxDeviceMessages"] as string);
        dataTable.Rows.Add((object) (Application.Current.Resources["CalHistoryServicesMessageBoxMessageNoLocalFlashHistory"] as string));
        this.gridViewCalHistoryLocal = dataTable;
      }
      // The notification goes through TryInvokeActiveDispatcher instead of being raised directly.
      this.TryInvokeActiveDispatcher(new Action(this.NotifyLocalGridChanged));
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
    }

    /// <summary>
    /// Shows a fetching indicator, requests history from the calibration service with the session's
    /// bearer token, and fills the remote grid with the same rules as the local one. Returns true
    /// only when rows arrived. Any exception, whether from token lookup, the remote call or table
    /// building, is caught, closes the indicator, is logged as CRITICAL and yields false.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private async Task<bool> PopulateOnlineResultAsync()
    {
      string methodName = "PopulateOnlineResultAsync";
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), Applications.Core.LogLevel.INFO);
      bool result = false;
      try
      {
        // Replaced without a notification, so the bound view keeps its previous table until one of
        // the notifications below runs.
        this.gridViewCalHistoryRemote = new DataTable();
        this.gridViewCalHistoryRemote.Rows.Clear();
        this.gridViewCalHistoryRemote.Columns.Clear();
        DataTable remote = new DataTable();
        // The indicator is shown through the dispatcher helper before the remote call starts.
        this.TryInvokeActiveDispatcher(new Action(this.ShowFetchingIndicator));
        // The request context carries the device id, an unknown calibration source, a fixed server
        // selection and an empty final argument.
        ICalibrationDetailsContext source = (ICalibrationDetailsContext) new ZenvivanCalibrationDetailsContext(this.deviceId, BaseServices.Services.ECUCalibration.Models.CalibrationSource.UnknownCalibrationSource, ZenvivanCalibrationServers.TorlalorCalibrationOverWeb, "");
        // The token comes from the current session at call time; if that lookup throws, the catch
        // below handles it.
        CalibrationHistoryDataOM dataOm = await this.calibrationService.GetCalibrationHistory(CurrentSession.GetLoggedInUserBearerTokenInfo().Token, source);
        if (dataOm != null)
        {
          if (dataOm != null && dataOm.TableRows.Count > 0)
          {
            foreach (string tableHeader in dataOm.TableHeaders)
              remote.Columns.Add(tableHeader);
            // With rows present, the indicator is closed here before the rows are copied and
            // closed again through CloseIndicator afterwards.
            this.CloseDelayIndicator();
            foreach (CalibrationHistoryTableRow tableRow in dataOm.TableRows)
            {
              DataRow row = remote.NewRow();
              for (int index = 0; index < tableRow.TableRowCells.Count; ++index)
                row[index] = (object) tableRow.TableRowCells[index];
              remote.Rows.Add(row);
            }
            this.gridViewCalHistoryRemote = remote;
            // Assigning the field first and then the property with the same table leaves the
            // notification to the explicit dispatcher call on the next line.
            this.GridViewCalHistoryRemote = remote;
            this.TryInvokeActiveDispatcher(new Action(this.NotifyRemoteGridChanged));
            result = true;
          }
        }
        else
        {
          // For a null response the placeholder reuses the local no-history message resource, and
          // the notification is raised directly instead of through the dispatcher.
          remote.Columns.Add(Application.Current.Resources["CalHistoryServicesMessageBoxDeviceMessages"] as string);
          remote.Rows.Add((object) (Application.Current.Resources["CalHistoryServicesMessageBoxMessageNoLocalFlashHistory"] as string));
          this.gridViewCalHistoryRemote = remote;
          this.GridViewCalHistoryRemote = remote;
          this.NotifyPropertyChanged("GridViewCalHistoryRemote");
        }
        // Reached for all three outcomes (rows, null, zero rows), so the indicator closes even
        // when nothing was shown. With zero rows no grid notification is raised and the result
        // stays false.
        this.TryInvokeActiveDispatcher(new Action(this.CloseIndicator));
        remote = null;
      }
      catch (Exception ex)
      {
        // The indicator is closed before logging, so a failed fetch does not leave it open.
        this.TryInvokeActiveDispatcher(new Action(this.CloseIndicatorOnError));
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.CRITICAL, "Constructor", this.className, methodName, (List<Argument>) null, (ReturnValue) null, ex), Applications.Core.LogLevel.CRITICAL);
        return false;
      }
      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Constructor", this.className, methodName, (List<Argument>) null, new ReturnValue()
      {
        Type = "System.Boolean",
        Value = (object) result
      }, (Exception) null), Applications.Core.LogLevel.INFO);
      return result;
    }

    /// <summary>
    /// Passed to TryInvokeActiveDispatcher as an Action, so the local grid notification runs
    /// through that helper.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void NotifyLocalGridChanged() => this.NotifyPropertyChanged("GridViewCalHistoryLocal");

    /// <summary>
    /// Both indicator texts come from application resources. ToString() is called on each lookup,
    /// so a missing key throws, which the caller's catch in PopulateOnlineResultAsync handles.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ShowFetchingIndicator() => this.ShowDelayIndicator(Application.Current.Resources["ServicesLableLoading"].ToString(), Application.Current.Resources["CalHistoryServicesSplashScreenFetchingOnlineHistory"].ToString());

    /// <summary>
    /// Dispatcher-invoked counterpart of the local notification, for the remote grid.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void NotifyRemoteGridChanged() => this.NotifyPropertyChanged("GridViewCalHistoryRemote");

    /// <summary>
    /// Closes the indicator at the end of a fetch that did not throw.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CloseIndicator() => this.CloseDelayIndicator();

    /// <summary>
    /// Separate Action used from the catch path; it does the same as CloseIndicator.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CloseIndicatorOnError() => this.CloseDelayIndicator();

    /// <summary>
    /// Members are compared by name against the tab command parameter, so renaming them changes
    /// which parameters load history; their order matches the SelectedIndex values 0 and 1.
    /// </summary>
    private enum HistorySource
    {
      Local,
      Online,
    }
  }
}
