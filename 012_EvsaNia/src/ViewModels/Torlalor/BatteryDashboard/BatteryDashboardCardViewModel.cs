/*
 * Drives one battery module card on the dashboard: its status parameters, its active fault count
 * and a command that switches the live connection to that module's subsystem.
 * BatteryDashboardViewModel builds each card and sets its values through plain setters, which
 * raise no change notification, so new values reach the view only when the card is recreated. The
 * connect command maps the card Id through the connected controller's subsystem address mappings
 * to a subsystem, warns the user, then disconnects and reconnects over CAN 2.0A.
 */
using Applications.Core;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services.Connection;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace EvsaNia.ViewModels.Torlalor.BatteryDashboard
{
	public class BatteryDashboardCardViewModel: ObservableObject
	{
		private IDialogService _dialogService;
		private IConnectionViewModel _connectionViewModel;
		public uint Id { get; set; }
		public string ModuleName { get; set; }
		public bool IsPackDetected { get; set; }
		public IParameter HVILState { get; set; }
		public IParameter BatteryState { get; set; }
		public IParameter StateOfCharge { get; set; }
		public IParameter StateOfHealth { get; set; }
		public IParameter GrossDischargeEnergy { get; set; }
		/// <summary>
		/// Null means no count was reported for this module, which is kept apart from zero active
		/// faults.
		/// </summary>
		public int? ActiveFaultCount { get; set; }
		/// <summary>
		/// A fixed list of twenty indices, 0 through 19, built per card.
		/// </summary>
		public IReadOnlyList<int> Segments { get; } = Enumerable.Range(0, 20).ToList();
		public System.Windows.Input.ICommand ConnectCommand { get; set; }

		private string _className = "BatteryDashboardCardViewModel";

		public BatteryDashboardCardViewModel()
		{
			// No fallback exists for the connection view model, so it stays null when it is not
			// registered.
			if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out IConnectionViewModel connectionVM))
			{
				_connectionViewModel = connectionVM;
			}

			ConnectCommand = new Applications.Core.RelayCommand(ExecuteConnect, CanExecuteConnect);

			// A new ZenvivanDialogService is used when none is registered, so the dialog service
			// is never null.
			if (Applications.Core.ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
			{
				_dialogService = dialogService;
			}
			else
			{
				_dialogService = new ZenvivanDialogService();
			}
		}


		private bool CanExecuteConnect(object obj)
		{
			return true;
		}
		private async void ExecuteConnect(object obj)
		{
			string functionName = "ExecuteConnect";
			if (global::Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.HighVerbosity))
			{
				List<global::Common.Models.Argument> argList = new List<global::Common.Models.Argument>()
				{
					new global::Common.Models.Argument(){ Name = "obj", Value = obj, Type = "object" },
				};
				global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Entered ", _className, functionName, argList), Applications.Core.LogLevel.HighVerbosity);
			}
			try
			{
				// Example: a card with Id 3 finds the mapping whose MappingId is 3 and takes its
				// SubsystemId; any null link in the chain, or no matching mapping, gives null.
				var subsystemId = _connectionViewModel.ConnectedItem?.System?.Controller?.SubsystemAddressMappings
												 ?.FirstOrDefault(x => x.MappingId == Id)?.SubsystemId;
				ConnectibleEntityViewModel item = _connectionViewModel.Items.FirstOrDefault(x => x.System.Id == subsystemId);

				// When no connectible item has that subsystem Id, the command does nothing beyond
				// logging entry and exit.
				if (item != null)
				{
					string subsystemName = item.System.Title;
					ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(string.Format(System.Windows.Application.Current.Resources["PMU_CONNECT_MSG"].ToString(), subsystemName), Applications.Core.MessageType.WARNING, Applications.Core.ResultSelectionOptions.OK, DialogResult.OK)
					{
						DialogTitle = System.Windows.Application.Current.Resources["SYSTEM_MSG"].ToString()
					};

					var dialog = _dialogService.CreateDialog(dialogContext);
					// The warning shows before the connection changes, and it offers only OK, so
					// it informs rather than lets the user cancel.
					dialog.ShowDialog();

					// The current item is disconnected first, then the card's subsystem is
					// connected; exceptions from either call land in the catch and are only
					// logged.
					_connectionViewModel.Disconnect(_connectionViewModel.ConnectedItem, false);

					await _connectionViewModel.Connect(item, CommServices.Services.Comms.CommType.CAN20A, false);
				}
			}
			catch (Exception ex)
			{
				global::Common.MsgLogger.Instance.Log(ex);
			}
			finally
			{
				// The exit line is written in finally, even when the entry line was skipped
				// because verbosity was off.
				global::Common.MsgLogger.Instance.WriteLine(
					global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.HighVerbosity, "Exiting ", _className, functionName),
					Applications.Core.LogLevel.HighVerbosity);
			}
		}
	}
}
