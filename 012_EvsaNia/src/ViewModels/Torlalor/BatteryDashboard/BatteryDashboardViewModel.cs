/*
 * Builds the battery dashboard: one card per battery module, read from the connected system's
 * BATTERYDASHBOARD feature service, with active fault counts from its FAULTS service. Selecting
 * the view loads the cards once per connection; a Disconnected event clears them and resets
 * _isInitialized, so the next selection reads again. The refresh command always reads. Reads run
 * on thread-pool threads behind a modal progress dialog, and the Cards collection is rebuilt
 * through the active dispatcher.
 */
using Applications.Core;
using EltaNia.Models.Feature.BatteryDashboard;
using EltaNia.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Applications.Core.Presentation;
using System.Threading.Tasks;
using CommServices.Services.Comms;
using Common.Models;
using MetadataServices.Models;


namespace EvsaNia.ViewModels.Torlalor.BatteryDashboard
{
	public class BatteryDashboardViewModel : SystemFeatureViewModel
	{
		IConnectionViewModel _connectionViewModel;
		IDialogService _dialogService;

		/// <summary>
		/// True once a selection-driven fetch has finished for the current connection;
		/// TryLoadingDashboard skips fetching while it is set.
		/// </summary>
		private bool _isInitialized;

		private EltaNia.Services.BatteryDashboardService _batteryDashboardService;
		private EltaNia.Services.DTCService _dTCService;

		private ObservableCollection<BatteryDashboardCardViewModel> _cards = new ObservableCollection<BatteryDashboardCardViewModel>();

		public ICommand RefreshCommand { get; set; }
		public ObservableCollection<BatteryDashboardCardViewModel> Cards
		{
			get => _cards;
			set => SetPropertyValue(ref _cards, value);
		}

		/// <summary>
		/// Gives the connected system's title, or an empty string when nothing is connected.
		/// </summary>
		public string SelectedSyStem
		{
			get
			{
				string selectedSystem = string.Empty;
				if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
				{
					selectedSystem = _connectionViewModel.ConnectedItem.System.Title;
				}
				return selectedSystem;
			}
		}

		private string _className = "BatteryDashboardViewModel";

		public BatteryDashboardViewModel() : base()
		{

			if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out Applications.Core.IDialogService dialogService))
			{
				_dialogService = dialogService;
			}
			else
			{
				_dialogService = new ZenvivanDialogService();
			}

			// Unlike the dialog service there is no fallback, and the next line subscribes to
			// ConnectionChanged on this instance.
			if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionVM))
			{
				_connectionViewModel = connectionVM;
			}
			_connectionViewModel.ConnectionChanged += ConnectionViewModel_ConnectedItemChanged;
			RefreshCommand = new Applications.Core.RelayCommand(ExecuteRefresh, CanExecuteRefresh);
		}

		private bool CanExecuteRefresh(object obj)
		{
			return true;
		}
		private async void ExecuteRefresh(object obj)
		{
			string functionName = "ExecuteRefresh";
			if (global::Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.HighVerbosity))
			{
				List<global::Common.Models.Argument> argList = new List<global::Common.Models.Argument>()
				{
					new global::Common.Models.Argument(){ Name = "obj", Value = obj, Type = "object" },
				};
				global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Entered ", _className, functionName, argList), Applications.Core.LogLevel.HighVerbosity);
			}


			// The same progress dialog as in TryLoadingDashboard, with no buttons and an
			// indeterminate progress bar.
			ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel($"{System.Windows.Application.Current.Resources["READSCMDATA"].ToString()}", Applications.Core.MessageType.NONE, Applications.Core.ResultSelectionOptions.NONE, DialogResult.NONE)
			{
				DialogTitle = System.Windows.Application.Current.Resources["SYSTEM_MSG"].ToString(),
				ShowProgress = true,
				IsProgressIndeterminate = true
			};

			var dialog = _dialogService.CreateDialog(dialogContext);

			// FetchDashboard runs on the thread pool, so the UI thread is free to show the dialog.
			var loadingSpinner = Task.Run(async () =>
			{
				try
				{
					await FetchDashboard();
				}
				catch (Exception ex)
				{
					global::Common.MsgLogger.Instance.Log(ex);
				}
				finally
				{
					// The result is set in finally, so the progress dialog gets OK on failure too;
					// exceptions are logged here, not passed to the caller.
					dialogContext.Result = DialogResult.OK;
				}
				await Task.Delay(10);
				return true;
			});

			// The dialog opens only after the task has started; the task is awaited afterwards so
			// the exit log comes after the fetch.
			dialog.ShowDialog();
			await loadingSpinner;

			global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Exiting ", _className, functionName, null), Applications.Core.LogLevel.HighVerbosity);
		}

		private void ConnectionViewModel_ConnectedItemChanged(object sender, ConnectionStatusChangedEventArgs e)
		{
			// Only the Disconnected status clears state; other status changes keep the cards and
			// the loaded flag.
			if (e != null && e.CurrentStatus == ConnectionStatus.Disconnected)
			{
				_isInitialized = false;
				Cards?.Clear();
			}
		}

		/// <summary>
		/// Reads the dashboard and fault counts for the connected system and replaces Cards with
		/// one view model per card. It returns without change when nothing is connected or the
		/// system has no BATTERYDASHBOARD service.
		/// </summary>
		public async Task FetchDashboard()
		{
			if (_connectionViewModel?.ConnectedItem != null) // connected
			{
				_batteryDashboardService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("BATTERYDASHBOARD") as EltaNia.Services.BatteryDashboardService;
				if (_batteryDashboardService != null)
				{
					// Maps each MappingId to its SubsystemId for the service read; with no
					// controller or mappings the map is empty. ToDictionary throws on a duplicate
					// MappingId.
					var mappingIdToSubsystemId = _connectionViewModel.ConnectedItem?.System
																?.Controller?.SubsystemAddressMappings
																?.ToDictionary(x => x.MappingId, x => x.SubsystemId)
															?? new Dictionary<int, string>();

					var dashboard = await Task.Run(() => _batteryDashboardService.ReadBatteryDashboard(mappingIdToSubsystemId));

					// If the FAULTS service is missing, faultData is emptied so no counts are
					// shown.
					_dTCService = _connectionViewModel.ConnectedItem.System.SystemService.GetFeatureService("FAULTS") as DTCService;
					if (_dTCService != null)
					{
						// Counts are keyed by card Id; the read runs on the thread pool like the
						// dashboard read.
						faultData = await Task.Run(() => _dTCService.ReadActiveFaultCountFunctional());
					}
					else
					{
						faultData = new Dictionary<uint, int?>();
					}

					// Builds the cards in a local function so it can run on the dispatcher, where
					// the bound ObservableCollection is changed.
					void updateDashboardCards()
					{
						// Cards are rebuilt from scratch on each fetch, not updated in place.
						Cards.Clear();

						foreach (var card in dashboard.Cards)
						{
							// Each value comes from the card's Values dictionary by key, and a
							// missing key leaves that property null.
							BatteryDashboardCardViewModel viewModel = new BatteryDashboardCardViewModel
							{
								Id = card.ID,
								ModuleName = card.ModuleName,

								BatteryState = card.Values.TryGetValue("BatteryState", out var bs) ? bs : null,
								StateOfCharge = card.Values.TryGetValue("StateOfCharge", out var soc) ? soc : null,
								StateOfHealth = card.Values.TryGetValue("StateOfHealth", out var soh) ? soh : null,
								GrossDischargeEnergy = card.Values.TryGetValue("GrossDischargeEnergy", out var er) ? er : null,
								HVILState = card.Values.TryGetValue("HVILState", out var hs) ? hs : null,
								IsPackDetected = card.Values.TryGetValue("ConnectionStatus", out var cs) && !string.IsNullOrWhiteSpace(cs?.DisplayValue)
							};
							// Example: faultData {1: 2, 2: null} gives card 1 a count of 2, card 2
							// null, and a card 3 with no entry also null.
							if (faultData.TryGetValue(card.ID, out var count))
							{
								viewModel.ActiveFaultCount = count;
							}
							else
							{
								viewModel.ActiveFaultCount = null;
							}
							Cards.Add(viewModel);
						}
					}

					TryInvokeActiveDispatcher(updateDashboardCards);
				}
			}
		}

		protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
		{
			// The returned task is not awaited; errors are logged inside TryLoadingDashboard.
			TryLoadingDashboard(currentIsSelectedValue);
		}

		/// <summary>
		/// Shared between FetchDashboard and its dispatcher callback; replaced on every fetch.
		/// </summary>
		private Dictionary<uint, int?> faultData = new Dictionary<uint, int?>();

		private async Task<bool> TryLoadingDashboard(bool currentIsSelectedValue)
		{
			string functionName = "TryLoadingDashboard";
			if (global::Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.HighVerbosity))
			{
				List<global::Common.Models.Argument> argList = new List<global::Common.Models.Argument>()
				{
					new global::Common.Models.Argument(){ Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" },
				};
				global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Entered ", _className, functionName, argList), Applications.Core.LogLevel.HighVerbosity);
			}

			try
			{
				// Base handling runs first, inside the try, so its exceptions are logged too.
				base.OnIsSelectedChanged(currentIsSelectedValue);

				ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel($"{System.Windows.Application.Current.Resources["READSCMDATA"].ToString()}", Applications.Core.MessageType.NONE, Applications.Core.ResultSelectionOptions.NONE, DialogResult.NONE)
				{
					DialogTitle = System.Windows.Application.Current.Resources["SYSTEM_MSG"].ToString(),
					ShowProgress = true,
					IsProgressIndeterminate = true
				};

				// The dialog is created and shown on every selection change, even when deselecting
				// or when data is already loaded.
				var dialog = _dialogService.CreateDialog(dialogContext);

				System.Threading.Tasks.Task<bool> loadingSpinner = System.Threading.Tasks.Task.Run(async () =>
				{
					try
					{
						// Fetches only on selection and only when not yet loaded; the flag is set
						// after a successful fetch, so a failed fetch is retried on the next
						// selection.
						if (currentIsSelectedValue && _isInitialized == false)
						{
							await FetchDashboard();
							_isInitialized = true;
						}
					}
					finally
					{
						// No catch sits here, so a fetch exception reaches the await below and the
						// outer catch, after the dialog result is set.
						dialogContext.Result = DialogResult.OK;
					}
					return true;
				});
				dialog.ShowDialog();
				await loadingSpinner;
			}
			catch (Exception ex)
			{
				global::Common.MsgLogger.Instance.Log(ex);
			}
			global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Exiting ", _className, functionName,null ,new ReturnValue(){ Value = true,Type="bool" }), Applications.Core.LogLevel.HighVerbosity);
			// Always returns true, whether or not data was fetched or an error was logged.
			return true;
		}
	}
}
