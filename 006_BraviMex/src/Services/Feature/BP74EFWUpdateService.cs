/*
 * Tracks and drives a firmware reflash of CAN nodes and turns their bootloader status messages
 * into progress grids for display. ReadInitialState builds the feature's two status grids and then
 * chooses a Target node from the active node list. The reboot methods move that Target between
 * application and bootloader mode using custom SDO requests. ReflashAsync hands the work to a
 * reflash helper. While that runs, PDO messages from node ids 110 and 111 are unpacked and written
 * into the grid cells, and each one restarts a monitoring timer. The Target stays fixed while
 * IsOperationInProgress is set, because node-list changes are ignored during that time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using BraviMex.Helper;
using BraviMex.Models;
using MetadataServices.Metadata;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace BraviMex.Services.Feature
{
	/// <summary>
	/// Feature service for the firmware-update screen. It keeps the Target node, the selection
	/// modes and the in-progress flag as observable properties. It also passes itself to its
	/// reflash helper as the status callback.
	/// </summary>
	internal class BP74EFWUpdateService : BP74EFeatureService, IDL5FWUpdateService, IBP74EFeatureService, IFeatureService, INotifyPropertyChanged, IBP74EFWUpdateCallback
	{
		/// <summary>
		/// Default countdown in milliseconds for the reflash monitoring timer. The constructor sets
		/// the same 30000 value directly.
		/// </summary>
		public const int ReflashMonitoringDefaultTimerInterval = 30000;

		/// <summary>
		/// Backing delegate for TargetChanged. The constructor sets it to a no-op handler, so the
		/// Target setter can invoke it without a null check.
		/// </summary>
		private EventHandler<BP74ECANOpenNode> _targetChanged;

		/// <summary>
		/// One-shot timer that is restarted by every bootloader TPDO1/TPDO2 message and handed to
		/// the reflash helper. It can only elapse after a full interval passes with no such
		/// message.
		/// </summary>
		private Timer _reflashMonitoringTimer;

		private int _reflashMonitoringTimerInterval;

		/// <summary>
		/// Seven 6-bit status codes unpacked from the latest BMC-bootloader TPDO1. A later TPDO2
		/// pairs them by index with its percentages. Until a TPDO1 arrives they stay 0, which
		/// GetFwStatusId maps to "NOT_USED".
		/// </summary>
		private readonly long[] _mainFwStatuses;

		/// <summary>
		/// Starts unsignaled. KeepPmuInBootMode sets it once the PMU is seen in bootloader mode,
		/// and RebootIntoBootloaderCoreAsync blocks on it.
		/// </summary>
		private readonly ManualResetEvent _bootModeReached;

		/// <summary>
		/// While true, OnActiveNodesChanged skips RefreshTarget, so the Target cannot be replaced
		/// during a reflash.
		/// </summary>
		private bool _isOperationInProgress;

		private BP74ECANOpenNode _target;

		private NodeSelectionMode _bmcSelectionMode;

		private NodeSelectionMode _pmuSelectionMode;

		/// <summary>
		/// Created in the constructor with this service as its callback. ReflashAsync uses it for
		/// the actual reflash.
		/// </summary>
		private readonly BP74EReflashHelper _reflashHelper;

		public event EventHandler<BP74ECANOpenNode> TargetChanged
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			add
			{
				// Lock-free subscribe. It builds the combined delegate from a snapshot and
				// publishes it only if the field still holds that snapshot. Otherwise it retries
				// with the value another thread stored in the meantime.
				EventHandler<BP74ECANOpenNode> current = this._targetChanged;
				EventHandler<BP74ECANOpenNode> expected;
				do
				{
					expected = current;
					EventHandler<BP74ECANOpenNode> combined = (EventHandler<BP74ECANOpenNode>)Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange<EventHandler<BP74ECANOpenNode>>(ref this._targetChanged, combined, expected);
				}
				while (current != expected);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			remove
			{
				EventHandler<BP74ECANOpenNode> current = this._targetChanged;
				EventHandler<BP74ECANOpenNode> expected;
				do
				{
					expected = current;
					// Same compare-and-swap retry as the add accessor, using Delegate.Remove.
					// Removing a handler that was never added leaves the list unchanged.
					EventHandler<BP74ECANOpenNode> remaining = (EventHandler<BP74ECANOpenNode>)Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange<EventHandler<BP74ECANOpenNode>>(ref this._targetChanged, remaining, expected);
				}
				while (current != expected);
			}
		}

		public Timer ReflashMonitoringTimer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._reflashMonitoringTimer;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				this._reflashMonitoringTimer = value;
			}
		}

		public int ReflashMonitoringTimerInterval
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._reflashMonitoringTimerInterval;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal set
			{
				this._reflashMonitoringTimerInterval = value;
			}
		}

		public BP74ECANOpenNode Target
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._target;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				BP74ECANOpenNode previous = this._target;
				// Compares by reference, so assigning the same node object raises neither
				// PropertyChanged nor TargetChanged.
				if ((object)previous != (object)value)
				{
					base.SetPropertyValue<BP74ECANOpenNode>(ref this._target, value, true, "Target", false);
					// Raised after the backing field is updated, so handlers that read Target see
					// the new node.
					this._targetChanged(this, value);
				}
			}
		}

		public NodeSelectionMode BMCSelectionMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._bmcSelectionMode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				base.SetPropertyValue<NodeSelectionMode>(ref this._bmcSelectionMode, value, true, "BMCSelectionMode", false);
			}
		}

		public NodeSelectionMode PMUSelectionMode
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._pmuSelectionMode;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				base.SetPropertyValue<NodeSelectionMode>(ref this._pmuSelectionMode, value, true, "PMUSelectionMode", false);
			}
		}

		public bool IsOperationInProgress
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this._isOperationInProgress;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				base.SetPropertyValue<bool>(ref this._isOperationInProgress, value, true, "IsOperationInProgress", false);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BP74EFWUpdateService(string featureId, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : base(featureId, dataService, metadataService)
		{
			// A no-op subscriber, so _targetChanged is never null when invoked.
			this._targetChanged = delegate(object _, BP74ECANOpenNode __)
			{
			};
			this._mainFwStatuses = new long[7];
			this._bootModeReached = new ManualResetEvent(false);
			// Passes this service as the helper's callback. The helper then shares the same data
			// and metadata services.
			this._reflashHelper = new BP74EReflashHelper(dataService, metadataService, this);
			// Node and PDO events are only available when the data service implements
			// IBP74EDataService. Otherwise the grids are never updated from the bus and
			// RefreshTarget returns early.
			IBP74EDataService ibp74EDataService = dataService as IBP74EDataService;
			if (ibp74EDataService != null)
			{
				ibp74EDataService.ActiveNodesChanged += new EventHandler<EventArgs>(this.OnActiveNodesChanged);
				ibp74EDataService.PDOMessageReceived += new EventHandler<CANOpenMessage>(this.OnPdoMessageReceived);
			}
			this.ReflashMonitoringTimerInterval = 30000;
			this.ReflashMonitoringTimer = new Timer(30000.0);
			// With AutoReset off, the timer fires at most once per Start. The bootloader message
			// handlers call Start again for every message.
			this.ReflashMonitoringTimer.AutoReset = false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnPdoMessageReceived(object sender, CANOpenMessage message)
		{
			if (message == null)
			{
				return;
			}
			// Only node ids 110 and 111 are decoded. Messages from any other node are ignored.
			switch (message.NodeId)
			{
			case 110:
				this.ProcessPmuBootloaderMessage(message);
				return;
			case 111:
				this.ProcessBmcBootloaderMessage(message);
				return;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnActiveNodesChanged(object sender, EventArgs e)
		{
			// During a reflash the node list changes as devices reboot. Skipping the refresh keeps
			// Target pointing at the node being flashed.
			if (!this.IsOperationInProgress)
			{
				this.RefreshTarget();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessBmcBootloaderMessage(CANOpenMessage message)
		{
			// TPDO1 layout, read bit by bit from the start of the payload: bits 0-5 hold a status
			// code for the BMC cells, bits 6-7 hold a transfer state, and bits 8-14 hold a
			// percentage. Seven 6-bit PMU status codes follow from bit 15.
			if (message.FunctionCode == CANOpenFunctionCode.TPDO1)
			{
				// Stop, reset Interval, then Start restarts the countdown from zero. Any change
				// made through the internal Interval setter takes effect at this point.
				this.ReflashMonitoringTimer.Stop();
				this.ReflashMonitoringTimer.Interval = (double)this.ReflashMonitoringTimerInterval;
				this.ReflashMonitoringTimer.Start();
				byte[] data = message.Data;
				// Only an empty payload is rejected. The decoding below reads data[0] through
				// data[7].
				if (data != null && data.Length != 0)
				{
					int bmcFwStatus = data[0] & 63;
					long bmcFwPercentage = data[1] & 127;
					long transferState = (data[0] & 192) >> 6;
					string resource = this.GetTransferStateText(transferState);
					// bmcFwStatus picks which BMCStatus cell is updated, for example 3 selects
					// PMU3 and 22 selects XMC1404. It is not written into _mainFwStatuses.
					this.UpdateBmcStatus(bmcFwStatus, resource, bmcFwPercentage);
					// Example: data[1]=0x80 and data[2]=0x0A give (1 | 20) & 63 = 21, which
					// GetFwStatusId maps to "Ready". The other six entries continue in 6-bit steps
					// through bit 56.
					this._mainFwStatuses[0] = (data[1] >> 7 | data[2] << 1) & 63;
					this._mainFwStatuses[1] = (data[2] >> 5 | data[3] << 3) & 63;
					this._mainFwStatuses[2] = (data[3] >> 3 | data[4] << 5) & 63;
					this._mainFwStatuses[3] = data[4] >> 1 & 63;
					this._mainFwStatuses[4] = (data[4] >> 7 | data[5] << 1) & 63;
					this._mainFwStatuses[5] = (data[5] >> 5 | data[6] << 3) & 63;
					this._mainFwStatuses[6] = (data[6] >> 3 | data[7] << 5) & 63;
				}
			}
			// TPDO2 carries seven 2-bit transfer states in bits 0-13 and seven 7-bit percentages
			// from bit 15 onward. Bit 14 is not read.
			if (message.FunctionCode == CANOpenFunctionCode.TPDO2)
			{
				this.ReflashMonitoringTimer.Stop();
				this.ReflashMonitoringTimer.Interval = (double)this.ReflashMonitoringTimerInterval;
				this.ReflashMonitoringTimer.Start();
				byte[] data2 = message.Data;
				if (data2 != null && data2.Length != 0)
				{
					long[] percentages = new long[7];
					// Example: data2[1]=0x80 and data2[2]=0x31 give (1 | 0x62) & 127 = 99, so PMU1
					// reports 99 percent.
					percentages[0] = (data2[1] >> 7 | data2[2] << 1) & 127;
					percentages[1] = (data2[2] >> 6 | data2[3] << 2) & 127;
					percentages[2] = (data2[3] >> 5 | data2[4] << 3) & 127;
					percentages[3] = (data2[4] >> 4 | data2[5] << 4) & 127;
					percentages[4] = (data2[5] >> 3 | data2[6] << 5) & 127;
					percentages[5] = (data2[6] >> 2 | data2[7] << 6) & 127;
					percentages[6] = data2[7] >> 1 & 127;
					long[] transferStates = new long[7];
					// The states are packed two bits each: byte 0 holds PMU1-PMU4 from the low
					// bits upward, and byte 1 holds PMU5-PMU7.
					transferStates[0] = data2[0] & 3;
					transferStates[1] = data2[0] >> 2 & 3;
					transferStates[2] = data2[0] >> 4 & 3;
					transferStates[3] = data2[0] >> 6 & 3;
					transferStates[4] = data2[1] & 3;
					transferStates[5] = data2[1] >> 2 & 3;
					transferStates[6] = data2[1] >> 4 & 3;
					// Index i names the column (PMU1..PMU7) and _mainFwStatuses[i] names the
					// status row. This only gives meaningful rows if a TPDO1 was decoded earlier.
					for (int i = 0; i < 7; i++)
					{
						string toResource = this.GetTransferStateText(transferStates[i]);
						string key = this.GetPmuKey(i);
						string mainFwStatus = this.GetFwStatusId(this._mainFwStatuses[i]);
						this.UpdatePmuStatus(key, mainFwStatus, toResource, percentages[i]);
					}
				}
			}
		}

		/// <summary>
		/// Turns a 0-based index into the column key used by InitializePmuStatus. These keys must
		/// match the "PMU{n}" names attached to each status row.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetPmuKey(int index)
		{
			switch (index)
			{
			case 0:
				return "PMU1";
			case 1:
				return "PMU2";
			case 2:
				return "PMU3";
			case 3:
				return "PMU4";
			case 4:
				return "PMU5";
			case 5:
				return "PMU6";
			case 6:
				return "PMU7";
			default:
				return string.Empty;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessPmuBootloaderMessage(CANOpenMessage message)
		{
			// Only TPDO1 is handled for node 110. The whole result is reported in the PMU1 column.
			if (message.FunctionCode == CANOpenFunctionCode.TPDO1)
			{
				this.ReflashMonitoringTimer.Stop();
				this.ReflashMonitoringTimer.Interval = (double)this.ReflashMonitoringTimerInterval;
				this.ReflashMonitoringTimer.Start();
				byte[] data = message.Data;
				// A null Target means the MCU type is unknown, so the message is dropped. The
				// timer has still been restarted.
				if (this.Target != null && data != null && data.Length != 0)
				{
					long bmcFwStatus = data[0] & 63;
					long bmcFwPercentage;
					// The percentage position depends on the Target's MCU type. For BMC it is bits
					// 10-16. Otherwise it is bits 9-15, because data[2] << 7 is masked away
					// completely by & 127.
					if (this.Target.MCUType == MCUType.BMC)
					{
						bmcFwPercentage = (data[1] >> 2 | data[2] << 6) & 127;
					}
					else
					{
						bmcFwPercentage = (data[1] >> 1 | data[2] << 7) & 127;
					}
					long transferState = data[0] >> 6 & 3;
					string toResource = this.GetTransferStateText(transferState);
					string mainFwStatus = this.GetFwStatusId(bmcFwStatus);
					this.UpdatePmuStatus("PMU1", mainFwStatus, toResource, bmcFwPercentage);
				}
			}
		}

		/// <summary>
		/// The first parameter is the 6-bit status code from a BMC TPDO1, used to pick a cell.
		/// Codes 0-7 select BOOT and PMU1-PMU7, and codes 21-23 select Storage, XMC1404 and
		/// XMC4400. All other codes change nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateBmcStatus(long pmuIndex, string resource, long pmuFwPercentage)
		{
			BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
			if (reflashFeature == null)
			{
				return;
			}
			long bmcCellIndex = pmuIndex;
			if (bmcCellIndex <= 7L)
			{
				switch ((uint)bmcCellIndex)
				{
				case 0U:
					reflashFeature.BMCStatus.BOOT.Update((double)pmuFwPercentage, resource);
					return;
				case 1U:
					reflashFeature.BMCStatus.PMU1.Update((double)pmuFwPercentage, resource);
					return;
				case 2U:
					reflashFeature.BMCStatus.PMU2.Update((double)pmuFwPercentage, resource);
					return;
				case 3U:
					reflashFeature.BMCStatus.PMU3.Update((double)pmuFwPercentage, resource);
					return;
				case 4U:
					reflashFeature.BMCStatus.PMU4.Update((double)pmuFwPercentage, resource);
					return;
				case 5U:
					reflashFeature.BMCStatus.PMU5.Update((double)pmuFwPercentage, resource);
					return;
				case 6U:
					reflashFeature.BMCStatus.PMU6.Update((double)pmuFwPercentage, resource);
					return;
				case 7U:
					reflashFeature.BMCStatus.PMU7.Update((double)pmuFwPercentage, resource);
					return;
				}
			}
			// For codes 8-20 this subtraction is negative. The test then passes, but the uint cast
			// turns the value into a large number that falls through to default, so nothing is
			// updated.
			long chipCellIndex = pmuIndex - 21L;
			if (chipCellIndex <= 2L)
			{
				switch ((uint)chipCellIndex)
				{
				case 0U:
					reflashFeature.BMCStatus.Storage.Update((double)pmuFwPercentage, resource);
					// A Storage update also moves the overall status progress bar. Its current
					// text is kept.
					reflashFeature.Status.Update((double)pmuFwPercentage, reflashFeature.Status.Text);
					return;
				case 1U:
					reflashFeature.BMCStatus.XMC1404.Update((double)pmuFwPercentage, resource);
					return;
				case 2U:
					reflashFeature.BMCStatus.XMC4400.Update((double)pmuFwPercentage, resource);
					break;
				default:
					return;
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdatePmuStatus(string mainIndex, string mainFwStatus, string toResource, long mainFwPercentage)
		{
			BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
			if (reflashFeature == null)
			{
				return;
			}
			// Finds the row whose Id equals the status string, then the ProgressMessage attached
			// to it under the column key. A status code with no mapping matches no row, so nothing
			// is updated.
			BP74EGridRow statusRow = reflashFeature?.PMUStatus?.Rows?.Where((BP74EGridRow row) => row.Id.Equals(mainFwStatus)).ToList<BP74EGridRow>().FirstOrDefault<BP74EGridRow>();
			ProgressMessage progressMessage;
			if (statusRow != null && statusRow.TryGetAttachedPropertyValue<ProgressMessage>(mainIndex, out progressMessage))
			{
				progressMessage.Update((double)mainFwPercentage, toResource);
				// Only these two status ids also drive the overall progress bar. Its current text
				// is left unchanged.
				if (mainFwStatus == "Ready" || mainFwStatus == "BOOT")
				{
					reflashFeature.Status.Update((double)mainFwPercentage, reflashFeature.Status.Text);
				}
			}
		}

		/// <summary>
		/// Turns a 2-bit transfer state into translated text. Callers always pass a masked 2-bit
		/// value, so one of the four cases always applies.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetTransferStateText(long transferState)
		{
			switch (transferState)
			{
			case 0L:
				return this._metadataService.TranslationMetadata.Get("TM3280", TargetMetadataType.None);
			case 1L:
				return this._metadataService.TranslationMetadata.Get("TM3281", TargetMetadataType.None);
			case 2L:
				return this._metadataService.TranslationMetadata.Get("TM1228", TargetMetadataType.None);
			case 3L:
				return this._metadataService.TranslationMetadata.Get("TM1229", TargetMetadataType.None);
			}
			return string.Empty;
		}

		/// <summary>
		/// Status-code to row-Id mapping. Every string returned here must equal a row Id created in
		/// InitializePmuStatus, or UpdatePmuStatus finds no row. Codes 17-20 and codes above 23
		/// have no mapping.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string GetFwStatusId(long status)
		{
			switch (status)
			{
			case 0L:
				return "NOT_USED";
			case 1L:
				return "NO_FAULT";
			case 2L:
				return "ERR_NOT_IN_BOOT";
			case 3L:
				return "ERR_MEMSITE_NOT_EXIST";
			case 4L:
				return "ERR_MEM_INIT_FAIL";
			case 5L:
				return "ERR_MEM_READ_FAIL";
			case 6L:
				return "ERR_MEM_WRITE_FAIL";
			case 7L:
				return "ERR_MEM_ERASE_FAIL";
			case 8L:
				return "ERR_FILE_INVALID";
			case 9L:
				return "ERR_FILE_HASH_INVALID";
			case 10L:
				return "ERR_MAIN_BIN_HASH_INVALID";
			case 11L:
				return "ERR_NO_LICENSE";
			case 12L:
				return "ERR_LICENSE_DEVICE_MISMATCH";
			case 13L:
				return "ERR_FAULT_LOGGING";
			case 14L:
				return "ERR_ALREADY_RUNNING";
			case 15L:
				return "ERR_CRITICAL_LOADS_DISABLED";
			case 16L:
				return "ERR_TOTAL_FILE_INVALID";
			case 21L:
				return "Ready";
			case 22L:
				return "XMC1404";
			case 23L:
				return "XMC4400";
			}
			return string.Empty;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override BP74EFeature ReadInitialState()
		{
			// Without feature metadata, the current _feature is returned unchanged. That is null
			// if this is the first call.
			BP74EFeatureProperties featureMetadata = this._metadataService.SystemMetadata.GetFeatureMetadata<BP74EFeatureProperties>(this._featureType);
			if (featureMetadata == null)
			{
				return this._feature;
			}
			BP74EFWUpdateFeature reflashFeature = new BP74EFWUpdateFeature
			{
				Id = featureMetadata.Id,
				Name = this._metadataService.TranslationMetadata.Get(featureMetadata.Mnemonic, TargetMetadataType.None),
				FWConfiguration = new BP74EFWConfiguration()
			};
			// _feature must be assigned before RefreshTarget, because RefreshTarget reads it and
			// returns early if it is not a BP74EFWUpdateFeature.
			this._feature = reflashFeature;
			this.InitializeBmcStatus(reflashFeature);
			this.InitializePmuStatus(reflashFeature);
			this.RefreshTarget();
			return this._feature;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializeBmcStatus(BP74EFWUpdateFeature feature)
		{
			feature.BMCStatus = new BMCFWUpdateStatus
			{
				BOOT = new ProgressMessage(string.Empty),
				PMU1 = new ProgressMessage(string.Empty),
				PMU2 = new ProgressMessage(string.Empty),
				PMU3 = new ProgressMessage(string.Empty),
				PMU4 = new ProgressMessage(string.Empty),
				PMU5 = new ProgressMessage(string.Empty),
				PMU6 = new ProgressMessage(string.Empty),
				PMU7 = new ProgressMessage(string.Empty),
				Storage = new ProgressMessage(string.Empty),
				XMC1404 = new ProgressMessage(string.Empty),
				XMC4400 = new ProgressMessage(string.Empty)
			};
			// DisplayOrder 10..110 places the columns left to right: Storage first, then BOOT,
			// PMU1-PMU7, and the two XMC cells last.
			feature.BMCStatusRow = new BP74EFeatureGridRow(true, true, 0);
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("Storage", "TM1317")
			{
				DisplayOrder = 10
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("BOOT", "TM1314")
			{
				DisplayOrder = 20
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU1", "TM1318")
			{
				DisplayOrder = 30
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU2", "TM1319")
			{
				DisplayOrder = 40
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU3", "TM1320")
			{
				DisplayOrder = 50
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU4", "TM1321")
			{
				DisplayOrder = 60
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU5", "TM1322")
			{
				DisplayOrder = 70
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU6", "TM1323")
			{
				DisplayOrder = 80
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("PMU7", "TM1324")
			{
				DisplayOrder = 90
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("XMC1404", "TM2416")
			{
				DisplayOrder = 100
			});
			feature.BMCStatusRow.Columns.Add(new BP74EGridColumn<ProgressMessage>("XMC4400", "TM2415")
			{
				DisplayOrder = 110
			});
			// The single data row attaches the same ProgressMessage objects held by BMCStatus.
			// Updates made through BMCStatus in UpdateBmcStatus therefore show up in this grid.
			// The attached keys must equal the column ids.
			BP74EGridRow bmcStatusRow = new BP74EGridRow();
			bmcStatusRow.AttachProperty<ProgressMessage>("Storage", feature.BMCStatus.Storage);
			bmcStatusRow.AttachProperty<ProgressMessage>("BOOT", feature.BMCStatus.BOOT);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU1", feature.BMCStatus.PMU1);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU2", feature.BMCStatus.PMU2);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU3", feature.BMCStatus.PMU3);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU4", feature.BMCStatus.PMU4);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU5", feature.BMCStatus.PMU5);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU6", feature.BMCStatus.PMU6);
			bmcStatusRow.AttachProperty<ProgressMessage>("PMU7", feature.BMCStatus.PMU7);
			bmcStatusRow.AttachProperty<ProgressMessage>("XMC1404", feature.BMCStatus.XMC1404);
			bmcStatusRow.AttachProperty<ProgressMessage>("XMC4400", feature.BMCStatus.XMC4400);
			feature.BMCStatusRow.Rows.Add(bmcStatusRow);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void InitializePmuStatus(BP74EFWUpdateFeature feature)
		{
			// Builds a matrix of 7 PMU columns by 20 status rows. Each cell is its own
			// ProgressMessage, so a PMU's progress shows in the row of its current status.
			feature.PMUStatus = new BP74EFeatureGridRow(true, true, 0);
			int displayOrder = 0;
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU1", displayOrder++, 1, "TM1318"));
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU2", displayOrder++, 2, "TM1319"));
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU3", displayOrder++, 3, "TM1320"));
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU4", displayOrder++, 4, "TM1321"));
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU5", displayOrder++, 5, "TM1322"));
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU6", displayOrder++, 6, "TM1323"));
			// The last call uses displayOrder without incrementing, so the display orders run 0..6.
			feature.PMUStatus.Columns.Add(this.CreatePmuColumn("PMU7", displayOrder, 7, "TM1324"));
			// Row display orders restart at 0 and run 0..19 in the order listed below, independent
			// of the column orders.
			displayOrder = 0;
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("Ready", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("NOT_USED", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("XMC4400", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("XMC1404", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("NO_FAULT", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_NOT_IN_BOOT", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MEMSITE_NOT_EXIST", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MEM_INIT_FAIL", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MEM_READ_FAIL", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MEM_WRITE_FAIL", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MEM_ERASE_FAIL", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_FILE_INVALID", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_FILE_HASH_INVALID", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_MAIN_BIN_HASH_INVALID", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_NO_LICENSE", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_LICENSE_DEVICE_MISMATCH", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_FAULT_LOGGING", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_ALREADY_RUNNING", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_CRITICAL_LOADS_DISABLED", displayOrder++));
			feature.PMUStatus.Rows.Add(this.CreateStatusRow("ERR_TOTAL_FILE_INVALID", displayOrder));
			// Attaches 7 fresh ProgressMessage cells to each row, 140 in total. The "PMU{n}" keys
			// match the values GetPmuKey returns.
			for (int i = 0; i < feature.PMUStatus.Rows.Count; i++)
			{
				for (int j = 1; j <= 7; j++)
				{
					feature.PMUStatus.Rows[i].AttachProperty<ProgressMessage>(string.Format("PMU{0}", j), new ProgressMessage(string.Empty));
				}
			}
		}

		/// <summary>
		/// The row label is translated from the key "PMUStatus." plus the status id, for example
		/// "PMUStatus.Ready".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private BP74EGridRow CreateStatusRow(string id, int displayOrder)
		{
			return new BP74EGridRow
			{
				Id = id,
				Name = this._metadataService.TranslationMetadata.Get("PMUStatus." + id, TargetMetadataType.None),
				DisplayOrder = displayOrder
			};
		}

		/// <summary>
		/// The column name is translated from the feature type plus "." plus the id. The header key
		/// is passed separately, and nodeId records which node the column represents.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private IBP74EGridColumn CreatePmuColumn(string id, int displayOrder, byte nodeId, string header)
		{
			return new BP74EGridColumn<string>(id, header)
			{
				Name = this._metadataService.TranslationMetadata.Get(this._featureType + "." + id, TargetMetadataType.None),
				DisplayOrder = displayOrder,
				NodeId = nodeId
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<bool> RebootIntoBootloaderAsync()
		{
			BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
			if (reflashFeature != null)
			{
				// The progress bar is hidden before the reboot starts. ReflashAsync turns it on
				// again.
				reflashFeature.Status.ShowProgress = false;
			}
			// The core work runs on the thread pool, because it blocks on polling loops, modal
			// dialogs and a wait handle.
			return Task.Run<bool>(() => this.RebootIntoBootloaderCoreAsync());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<bool> RebootIntoApplicationAsync()
		{
			return Task.Run<bool>(() => this.RebootIntoApplicationCoreAsync());
		}

		/// <summary>
		/// Runs on its own background thread. It sends StayInBootMode to node 110 about every 2 ms
		/// until the Target reports EffectiveNodeId 110 in bootloader mode. It has no timeout.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void KeepPmuInBootMode()
		{
			// The condition reduces to: continue while EffectiveNodeId is not 110 or ExecutionMode
			// is not Bootloader.
			while (this.Target.EffectiveNodeId != 110 || (this.Target.EffectiveNodeId == 110 && this.Target.ExecutionMode != NodeExecutionMode.Bootloader))
			{
				this.SendCustomSdoRequest(CustomSDORequest.StayInBootMode, 110);
				Thread.Sleep(2);
			}
			// Releases the WaitOne in RebootIntoBootloaderCoreAsync.
			this._bootModeReached.Set();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadBootloaderVersions()
		{
			IBP74EDataService ibp74EDataService = this._dataService as IBP74EDataService;
			if (ibp74EDataService != null)
			{
				BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
				if (reflashFeature != null)
				{
					this.UpdateStatus(this._metadataService.TranslationMetadata.Get("TM1359", TargetMetadataType.None));
					// Refresh forces a fresh read from the Target node. Target must be non-null
					// here; the only caller checks this before rebooting.
					reflashFeature.XMC4400BLVersion = ibp74EDataService.Read("XMC4400BLVersion", this.Target.Id, ReadWriteFlags.Refresh);
					reflashFeature.XMC1404BLVersion = ibp74EDataService.Read("XMC1404BLVersion", this.Target.Id, ReadWriteFlags.Refresh);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Task<bool> ReflashAsync(string filePath)
		{
			return Task.Run<bool>(async delegate()
			{
				bool result;
				// With no Target there is nothing to flash, so the task returns false without
				// touching any flags.
				if (this.Target == null)
				{
					result = false;
				}
				else
				{
					try
					{
						// These flags are set before the helper runs. While they are set,
						// OnActiveNodesChanged leaves the Target alone.
						this.Target.IsReflashInProgress = true;
						this.IsOperationInProgress = true;
						BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
						if (reflashFeature != null)
						{
							reflashFeature.Status.ShowProgress = true;
						}
						// A blocking call. It runs with this feature, the Target and the shared
						// monitoring timer. If _feature is not a BP74EFWUpdateFeature, the cast
						// throws and the catch below returns false.
						this._reflashHelper.Reflash(filePath, (BP74EFWUpdateFeature)this._feature, this.Target, this.ReflashMonitoringTimer);
						result = true;
					}
					catch (Exception ex)
					{
						// Any failure from the helper is logged and reported as false rather than
						// faulting the returned task.
						MsgLogger.Instance.Log(ex, LogLevel.Error);
						result = false;
					}
					finally
					{
						// Always clears both flags, so later node-list changes can update the
						// Target again.
						this.IsOperationInProgress = false;
						this.Target.IsReflashInProgress = false;
					}
					await Task.Delay(10);
				}
				return result;
			});
		}

		/// <summary>
		/// Builds one SDO request to the given node id. All three request kinds use the same fields
		/// and differ only in the first data byte: 0 for RebootInBootMode, 2 for RebootInAppMode
		/// and 128 for StayInBootMode. It returns the data service's result, or false when there is
		/// no IBP74EDataService.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool SendCustomSdoRequest(CustomSDORequest request, byte nodeId)
		{
			IBP74EDataService ibp74EDataService = this._dataService as IBP74EDataService;
			if (ibp74EDataService != null)
			{
				CANOpenMessage canopenMessage = new CANOpenMessage();
				switch (request)
				{
				case CustomSDORequest.RebootInBootMode:
					canopenMessage.BuildSDORequest(nodeId, 47, 8017, 1, new byte[4]);
					break;
				case CustomSDORequest.RebootInAppMode:
					canopenMessage.BuildSDORequest(nodeId, 47, 8017, 1, new byte[]
					{
						2,
						0,
						0,
						0
					});
					break;
				case CustomSDORequest.StayInBootMode:
					canopenMessage.BuildSDORequest(nodeId, 47, 8017, 1, new byte[]
					{
						128,
						0,
						0,
						0
					});
					break;
				}
				return ibp74EDataService.ExecuteSODRequest(canopenMessage, 5, false);
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshTarget()
		{
			IBP74EDataService ibp74EDataService = this._dataService as IBP74EDataService;
			if (ibp74EDataService == null)
			{
				return;
			}
			BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
			if (reflashFeature == null)
			{
				return;
			}
			// Recomputes which nodes can be configured and which node is the Target. All
			// CanConfigure flags and both selection modes are reset first, so nodes that are gone
			// stop being offered.
			BP74ECANOpenNode target = null;
			int pmuCount = 0;
			this.BMCSelectionMode = NodeSelectionMode.NotAvailable;
			this.PMUSelectionMode = NodeSelectionMode.NotAvailable;
			BP74ECANOpenNode lastPmuNode = null;
			reflashFeature.FWConfiguration.CanConfigureBMC = false;
			reflashFeature.FWConfiguration.CanConfigurePMU1 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU2 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU3 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU4 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU5 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU6 = false;
			reflashFeature.FWConfiguration.CanConfigurePMU7 = false;
			foreach (BP74ENode node in ibp74EDataService.ActiveNodes)
			{
				switch (node.Id)
				{
				// Node ids 1 and 126 both enable PMU1. Each PMU node increases pmuCount and
				// becomes lastPmuNode, so the last one enumerated wins.
				case 1:
				case 126:
					reflashFeature.FWConfiguration.CanConfigurePMU1 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 2:
					reflashFeature.FWConfiguration.CanConfigurePMU2 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 3:
					reflashFeature.FWConfiguration.CanConfigurePMU3 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 4:
					reflashFeature.FWConfiguration.CanConfigurePMU4 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 5:
					reflashFeature.FWConfiguration.CanConfigurePMU5 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 6:
					reflashFeature.FWConfiguration.CanConfigurePMU6 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				case 7:
					reflashFeature.FWConfiguration.CanConfigurePMU7 = true;
					lastPmuNode = (node as BP74ECANOpenNode);
					pmuCount++;
					break;
				// Node id 100 makes the BMC the target and sets BMC selection to Single. When it
				// is present, PMU nodes never become the Target.
				case 100:
					target = (node as BP74ECANOpenNode);
					this.BMCSelectionMode = NodeSelectionMode.Single;
					reflashFeature.FWConfiguration.CanConfigureBMC = true;
					break;
				}
			}
			// Example: active nodes 2 and 5 with no node 100 give pmuCount 2 and PMUSelectionMode
			// Single. Target becomes whichever of those two was enumerated last.
			if (NodeSelectionMode.Single != this.BMCSelectionMode && target == null)
			{
				this.PMUSelectionMode = ((0 < pmuCount) ? NodeSelectionMode.Single : NodeSelectionMode.NotAvailable);
				if (this.PMUSelectionMode == NodeSelectionMode.Single)
				{
					target = lastPmuNode;
					reflashFeature.FWConfiguration.IsPmuSelectionExclusive = true;
				}
			}
			// If no candidate was found, the previous Target is kept rather than cleared.
			if (target != null)
			{
				this.Target = target;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateStatus(string status)
		{
			BP74EFWUpdateFeature reflashFeature = this._feature as BP74EFWUpdateFeature;
			if (reflashFeature == null)
			{
				return;
			}
			// Replaces only the status text and keeps the current progress value.
			reflashFeature.Status.Update(reflashFeature.Status.Progress, status);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<bool> RebootIntoBootloaderCoreAsync()
		{
			bool result = false;
			try
			{
				// Only a Target running its application can be rebooted into the bootloader. In
				// any other case this returns false.
				if (this.Target != null && this.Target.ExecutionMode == NodeExecutionMode.Application)
				{
					bool isPmu = this.Target.MCUType == MCUType.PMU;
					this.UpdateStatus(this._metadataService.TranslationMetadata.Get("TM1325", TargetMetadataType.None));
					IBP74EDataService ibp74EDataService = this._dataService as IBP74EDataService;
					if (ibp74EDataService != null)
					{
						// All nodes leave the diagnostic session before the reboot.
						// RebootIntoApplicationCoreAsync enters it again afterwards.
						ibp74EDataService.ExitDiagnosticSessionForAllNodes();
					}
					if (isPmu)
					{
						IDialogService dialogService;
						// For a PMU the reboot is done by hand: a modal dialog is shown, then the
						// loop waits until the Target's DeviceState is BootUp or has the integer
						// value 32767, or until Target becomes null.
						if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out dialogService, ""))
						{
							DialogContext dialog = new DialogContext(this._metadataService.TranslationMetadata.Get("TM1361", TargetMetadataType.ActiveHelp), MessageType.Information, ResultSelectionOptions.OKButton, DialogResult.OK);
							dialogService.CreateDialog(dialog).ShowDialog();
							while (this.Target != null && (int)this.Target.DeviceState != 32767 && this.Target.DeviceState != CANOpenDeviceState.BootUp)
							{
								Thread.Sleep(10);
							}
							// Reset happens before the helper thread starts, so a Set left over
							// from an earlier run cannot release WaitOne early.
							this._bootModeReached.Reset();
							new Thread(new ThreadStart(this.KeepPmuInBootMode))
							{
								IsBackground = true
							}.Start();
							// The second dialog stays open while the background thread keeps the
							// PMU in boot mode.
							DialogContext dialog2 = new DialogContext(this._metadataService.TranslationMetadata.Get("TM1353", TargetMetadataType.ActiveHelp), MessageType.Information, ResultSelectionOptions.OKButton, DialogResult.OK);
							dialogService.CreateDialog(dialog2).ShowDialog();
							// Blocks with no timeout until KeepPmuInBootMode sees the PMU in
							// bootloader mode.
							this._bootModeReached.WaitOne();
						}
					}
					else
					{
						// Other node types are rebooted by SDO. The loop polls every 100 ms for at
						// most 30 s, or until Target becomes null.
						this.SendCustomSdoRequest(CustomSDORequest.RebootInBootMode, this.Target.Id);
						Stopwatch stopwatch = new Stopwatch();
						stopwatch.Start();
						while (this.Target != null && NodeExecutionMode.Bootloader != this.Target.ExecutionMode && 30.0 > stopwatch.Elapsed.TotalSeconds)
						{
							Thread.Sleep(100);
						}
					}
					this.ReadBootloaderVersions();
					result = true;
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}
			await Task.Delay(10);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private async Task<bool> RebootIntoApplicationCoreAsync()
		{
			bool result = false;
			try
			{
				if (this.Target != null && NodeExecutionMode.Bootloader == this.Target.ExecutionMode)
				{
					// BMC targets are addressed as node 111 and all others as node 110. These are
					// the same ids whose PDOs OnPdoMessageReceived routes.
					byte nodeId = (this.Target.MCUType == MCUType.BMC) ? (byte)111 : (byte)110;
					this.UpdateStatus(this._metadataService.TranslationMetadata.Get("TM1362", TargetMetadataType.None));
					bool requestSent = false;
					// Up to three attempts, stopping at the first one the data service reports as
					// successful. If none succeeds, the wait below is skipped.
					for (int i = 0; i < 3; i++)
					{
						if (this.SendCustomSdoRequest(CustomSDORequest.RebootInAppMode, nodeId))
						{
							requestSent = true;
							break;
						}
					}
					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();
					while (requestSent && this.Target.ExecutionMode != NodeExecutionMode.Application && 30.0 > stopwatch.Elapsed.TotalSeconds)
					{
						Thread.Sleep(100);
					}
					// The node is given up to 30 s to reach application mode; otherwise the
					// diagnostic session is not re-entered and false is returned. Once it is in
					// application mode, the loop waits without a timeout for device state 5.
					if (this.Target.ExecutionMode == NodeExecutionMode.Application)
					{
						while ((int)this.Target.DeviceState != 5)
						{
							Thread.Sleep(5);
						}
						// Re-entering the diagnostic session for all nodes undoes the exit made in
						// RebootIntoBootloaderCoreAsync.
						IBP74EDataService ibp74EDataService = this._dataService as IBP74EDataService;
						if (ibp74EDataService != null)
						{
							ibp74EDataService.EnterDiagnosticSessionForAllNodes();
						}
						result = true;
					}
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}
			await Task.Delay(10);
			return result;
		}
	}
}
