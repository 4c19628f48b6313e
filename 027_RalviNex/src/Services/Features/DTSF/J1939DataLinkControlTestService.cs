/*
 * Drives a data-link-control routine that blocks or unblocks devices. It reads the supported
 * device ids and the currently blocked ids from the data service and builds one grid row per
 * supported device, each checked if that device is blocked. While the rows are shown, their
 * PropertyChanged events keep the set of ids to block in step with the user's selection.
 * PopulateGridInput must therefore run before the other actions have rows or ids to work on.
 * PerformAction then either sets every row's check state or sends up to four ids to the routine.
 * Starting the routine through the base class sends the same four-slot arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System.Reflection;

namespace RalviNex.Services.Features.DTSF
{
	/// <summary>
	/// Class J1939DataLinkControlTestService to start J1939DataLinkControl for CAn application and monitor progress
	/// </summary>
	internal class J1939DataLinkControlTestService : OTISDTSFService
	{
		/// <summary>
		/// Ids read from the module. PopulateGridInput clears this list and fills it again each
		/// time it builds the grid.
		/// </summary>
		private readonly List<int> _supportedDevices;
		/// <summary>
		/// Ids the user wants blocked, first taken from the module's blocked list and afterwards
		/// changed only by GridItem_PropertyChanged. PopulateGridInput does not clear it, so its
		/// entries carry over between grid builds and a new read only adds ids that are not already
		/// in it.
		/// </summary>
		private readonly List<int> _devicesToBlock;
		/// <summary>
		/// One row per supported device. The grid receives this same list object as its Items, so
		/// changing a row here changes what the grid shows.
		/// </summary>
		private readonly List<GridItem> _items;
		private string className;

		/// <summary>
		/// constructor for J1939DataLinkControlTestService class.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public J1939DataLinkControlTestService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
		{
			// The type name goes into every log message this class writes.
			className = MethodBase.GetCurrentMethod().ReflectedType.Name;
			_supportedDevices = new List<int>();
			_devicesToBlock = new List<int>();
			_items = new List<GridItem>();
		}

		/// <summary>
		/// Function to set values of the routine parameters before executing the routine.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override Dictionary<string, object> OnPrepareInputsForStart()
		{
			// Starting the routine sends the same argument set as the custom-devices action, so
			// the current block selection goes out with the start.
			return GetRoutineArgs();
		}

		/// <summary>
		/// on pressing  the test trigger button in the UI 
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override DTSFResult PerformAction(DTSFInput input)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
			{
				MsgLogger.Instance.WriteLine(
					Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry", className,
						methodName,
						new List<Argument> { new Argument { Name = "input", Value = input, Type = "DTSFInput" } }), Applications.Core.LogLevel.VERBOSE);
			}
			// The result stays false unless a handled action finishes without an exception.
			DTSFResult result = new DTSFResult() { Success = false};
			try
			{
				switch (input.Action)
				{
					// Refresh does no work here but still returns Success true.
					case DTSFInput.ACTION_TRIGGER_REFRESH:
						break;
					case DTSFInput.ACTION_TRIGGER_BLOCK_ALL:
						// Only the rows' check states change here and no routine is sent.
						// _devicesToBlock changes only if GridItem raises PropertyChanged for
						// Checked.
						UpdateAll(true);
						break;
					case DTSFInput.ACTION_TRIGGER_UNBLOCK_ALL:
						UpdateAll(false);
						break;
					case DTSFInput.ACTION_TRIGGER_CUSTOM_DEVICES:
						// Sends the current selection to the device as routine arguments.
						WriteBlockedDevice();
						break;
					default:
						// Actions not handled here go to the base class. Its result is returned as
						// it is, without the Success true assignment below.
						DTSFResult temp = base.PerformAction(input);
						MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName, returnValue: new ReturnValue()
						{
							Type = "DTSFResult",
							Value = temp
						}), Applications.Core.LogLevel.VERBOSE);
						return temp;
				}

				result = new DTSFResult() { Success = true };
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Error",
					className, methodName, exception: ex), Applications.Core.LogLevel.ERROR);
                // On a failure in a handled action, the test status becomes unknown and false is
                // returned. The exception is logged, not rethrown.
                base.UpdateTestStatus(OperatinStatusMnemonic_Unknown);
                result = new DTSFResult() { Success = false };
            }
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName, returnValue: new ReturnValue()
			{
				Type = "DTSFResult",
				Value = result
			}), Applications.Core.LogLevel.VERBOSE);
			return result;
		}

		/// <summary>
		/// function to Execute Job action of the routine specified with the arguments
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteBlockedDevice()
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry",
					className, methodName), Applications.Core.LogLevel.VERBOSE);
			// The arguments are built from _devicesToBlock at the moment of the call.
			Dictionary<string, object> args = GetRoutineArgs();
			_dataService.Execute(CoreConstants.DatalinkControlRoutine, args, false);
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName), Applications.Core.LogLevel.VERBOSE);

		}

		/// <summary>
		/// Gets the arguments to be sent along with routine
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, object> GetRoutineArgs()
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry",
					className, methodName), Applications.Core.LogLevel.VERBOSE);
			// All four slots are set to 0 first, so the dictionary always has four keys even when
			// fewer than four ids are blocked. With an empty list every slot is 0.
			Dictionary<string, object> returnValue = new Dictionary<string, object>();
			returnValue.Add(CoreConstants.InputParameter_bDLC_1, 0);
			returnValue.Add(CoreConstants.InputParameter_bDLC_2, 0);
			returnValue.Add(CoreConstants.InputParameter_bDLC_3, 0);
			returnValue.Add(CoreConstants.InputParameter_bDLC_4, 0);
			int count = 0;
			foreach (int item in _devicesToBlock)
			{
				// Ids fill the slots in list order. A fifth or later id matches no case and is not
				// sent. For example, with _devicesToBlock [17, 3] the slots become bDLC_1=17,
				// bDLC_2=3, bDLC_3=0 and bDLC_4=0.
				switch (count)
				{
					case 0:
						returnValue[CoreConstants.InputParameter_bDLC_1] = item;
						break;
					case 1:
						returnValue[CoreConstants.InputParameter_bDLC_2] = item;
						break;
					case 2:
						returnValue[CoreConstants.InputParameter_bDLC_3] = item;
						break;
					case 3:
						returnValue[CoreConstants.InputParameter_bDLC_4] = item;
						break;
				}
				count++;
			}
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName, returnValue: new ReturnValue
			{
				Type = "Dictionary<string, object>",
				Value = returnValue
			}), Applications.Core.LogLevel.VERBOSE);
			return returnValue;
		}

		/// <summary>
		/// update blocked all value to grid with a current test string value blocked all or not 
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAll(bool blockedAll = false)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
			{
				MsgLogger.Instance.WriteLine(
					Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry", className,
						methodName,
						new List<Argument> { new Argument { Name = "blockedAll", Value = blockedAll, Type = "bool" } }), Applications.Core.LogLevel.VERBOSE);
			}
			// Changes only the rows that exist now. If PopulateGridInput has not run, the list is
			// empty and nothing happens.
			foreach (var item in _items)
			{
				item.Checked = blockedAll;
			}
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit",
						className, methodName), Applications.Core.LogLevel.VERBOSE);
		}

		/// <summary>
		/// Populates the grid input with the supported and blocked devices
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(EltaNia.Models.Metadata.DTSFInputMetadata inputMetadata)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
			{
				MsgLogger.Instance.WriteLine(
					Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry", className,
						methodName,
						new List<Argument> { new Argument { Name = "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata" } }), Applications.Core.LogLevel.VERBOSE);
			}
			// If the base result is not a DTSFGRidInput, the cast gives null and the plain path
			// below runs.
			DTSFGRidInput returnValue = base.PopulateGridInput(inputMetadata) as DTSFGRidInput;
			if (returnValue != null)
			{
				// The order matters: supported ids and blocked ids must both be read before
				// BuildGridInputItems, which uses both lists.
				_supportedDevices.Clear();
				_items.Clear();
				PopulateSupportedDevicesList();
				PopulateBlockedDevicesList();
				BuildGridInputItems(returnValue);
				MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit",
						className, methodName, returnValue: new ReturnValue()
						{
							Type = "DTSFInput",
							Value = returnValue
						}), Applications.Core.LogLevel.VERBOSE);
				return returnValue;
			}
			// In the non-grid case the base method is called a second time instead of reusing the
			// first result.
			DTSFInput result = base.PopulateGridInput(inputMetadata);
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit",
						className, methodName, returnValue: new ReturnValue()
						{
							Type = "DTSFInput",
							Value = result
						}), Applications.Core.LogLevel.VERBOSE);
			return result;
		}

		/// <summary>
		/// Creates the items that are shown in the grid view
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
			{
				MsgLogger.Instance.WriteLine(
					Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry", className,
						methodName,
						new List<Argument> { new Argument { Name = "input", Value = input, Type = "DTSFGRidInput" } }), Applications.Core.LogLevel.VERBOSE);
			}
			foreach (var item in _supportedDevices)
			{
				GridItem gridItem = new GridItem();
				// The id is stored as a decimal string, and GridItem_PropertyChanged parses it
				// back to an int.
				gridItem.Id = item.ToString();
				// A row starts checked when its device id is already in the block list.
				gridItem.Checked = _devicesToBlock.Contains(item);
				// The device name comes from a translation key built from the id. For example, id
				// 5 looks up "Device_5".
				gridItem.Name = _metadataService.TranslationMetadata.Get("Device_" + item.ToString(), TargetMetadataType.Id);
				// The state text is chosen once here from the initial check state, and nothing in
				// this class changes it later.
				gridItem.Value = gridItem.Checked ? _metadataService.TranslationMetadata.Get("Blocked_State", TargetMetadataType.Id) : _metadataService.TranslationMetadata.Get("Enabled_State", TargetMetadataType.Id);
				// After the grid is built, this subscription is how row check changes reach
				// _devicesToBlock.
				gridItem.PropertyChanged += GridItem_PropertyChanged;
				_items.Add(gridItem);
			}
			// Columns are matched by their translated header text. A column that matches none of
			// the three keeps the binding it already had.
			foreach (var item in input.Columns)
			{
				if (item.Name == _metadataService.TranslationMetadata.Get("Device_Blocked", TargetMetadataType.Id))
				{
					item.BindingPropertyName = "Value";
					continue;
				}
				if (item.Name == _metadataService.TranslationMetadata.Get("Device_Name", TargetMetadataType.Id))
				{
					item.BindingPropertyName = "Name";
					continue;
				}
				if (item.Name == _metadataService.TranslationMetadata.Get("Device_State_with_colon", TargetMetadataType.Id))
				{
					item.BindingPropertyName = "Checked";
					continue;
				}
			}
			// The grid is given the shared _items list, which is what lets UpdateAll reach the
			// displayed rows.
			input.Items = _items;
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName), Applications.Core.LogLevel.VERBOSE);

		}

		/// <summary>
		/// Updates the list of devices to block when the checked state of a grid item changes
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void GridItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			string methodName = "GridItem_PropertyChanged";
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.VERBOSE))
			{
				MsgLogger.Instance.WriteLine(
					Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry", className,
						methodName,
						new List<Argument> { new Argument { Name = "e", Value = e, Type = "PropertyChangedEventArgs" } }), Applications.Core.LogLevel.VERBOSE);
			}
			var sl = sender as GridItem;
			// Only changes to Checked matter. Events from other properties or from senders that
			// are not GridItem are ignored.
			if (sl != null && e.PropertyName.Equals("Checked"))
			{
				// The Contains checks keep the list free of duplicates. Checking an id that is
				// already listed, or unchecking one that is not, does nothing.
				if (sl.Checked && !_devicesToBlock.Contains(int.Parse(sl.Id)))
				{
					_devicesToBlock.Add(int.Parse(sl.Id));
				}
				else if (!sl.Checked && _devicesToBlock.Contains(int.Parse(sl.Id)))
				{
					_devicesToBlock.Remove(int.Parse(sl.Id));
				}
			}
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName), Applications.Core.LogLevel.VERBOSE);

		}

		/// <summary>
		/// Function Reads and gets supported Blocked Devices from Modules
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateBlockedDevicesList()
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry",
					className, methodName), Applications.Core.LogLevel.VERBOSE);
			// Reads the blocked devices with caching enabled.
			var blockedDevices = _dataService.Read(CoreConstants.DatalinkControlBlockedDevices, BaseServices.Models.ReadWriteFlags.EnableCaching, true);
			// The value is used only when the read succeeds and returns an int32 array. Otherwise
			// _devicesToBlock keeps what it already held.
			if (blockedDevices != null && blockedDevices.ReadStatus.Status == Common.Status.OK && blockedDevices.DataType == Common.ValueDataType.ARRAY_INT32)
			{
				Parameter parameter = blockedDevices as Parameter;
				if (parameter != null && parameter.RawValue.Elements != null)
				{
					foreach (var item in parameter.RawValue.Elements)
					{
						// Ids already in the list are skipped, so reading the grid again adds no
						// duplicates.
						if (!_devicesToBlock.Contains(item.ValueAs<int>()))
						{
							_devicesToBlock.Add(item.ValueAs<int>());
						}
					}
				}
			}
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName), Applications.Core.LogLevel.VERBOSE);
		}

		/// <summary>
		/// Function Reads and gets supported devices from Modules
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateSupportedDevicesList()
		{
			string methodName = MethodBase.GetCurrentMethod().Name;
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Entry",
					className, methodName), Applications.Core.LogLevel.VERBOSE);
			var supportedDevices = _dataService.Read(CoreConstants.DatalinkControlSupportedDevices, BaseServices.Models.ReadWriteFlags.EnableCaching, true);
			// Supported devices are accepted only as an int8 array, unlike the blocked list, which
			// must be int32.
			if (supportedDevices != null && supportedDevices.ReadStatus.Status == Common.Status.OK && supportedDevices.DataType == Common.ValueDataType.ARRAY_INT8)
			{
				Parameter parameter = supportedDevices as Parameter;
				if (parameter != null)
				{
					// A null element list returns at once and skips the exit log, leaving
					// _supportedDevices empty and the grid with no rows.
					if (parameter.RawValue.Elements == null)
						return;
					foreach (var item in parameter.RawValue.Elements)
					{
						// Ids are added without checking for duplicates, so an id that repeats in
						// the read gives two rows.
						_supportedDevices.Add(item.ValueAs<int>());
					}
				}
			}
			MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.VERBOSE, "Exit", className, methodName), Applications.Core.LogLevel.VERBOSE);
		}
	}
}
