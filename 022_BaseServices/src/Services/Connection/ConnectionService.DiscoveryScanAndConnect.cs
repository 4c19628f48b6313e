/*
 * Connects to one vehicle system and scans for which systems answer, reporting progress through
 * status events instead of exceptions. ConnectSystem needs an active VCI and sets the shared
 * mConnectionProgressHandler field for the length of one attempt. It then hands the work to a
 * gateway or a direct connect routine and, on success, starts the tester and raises CONNECTED.
 * Both scan methods use only systems of the requested CommType whose DiscoveryMsgId is neither 0
 * nor UInt16.MaxValue. Failures and cancellation become error codes or scan status events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using Common;
using CommServices.Services.Comms;
using MetadataServices.Services.DataStreamIdentifier;
using CommServices.Services.VCIs;
using Common.Conversions;
using Common.Models;
using SecurityServices.Services;
using SecurityServices.Services.Models;
using CommServices.Services;
using WorkFlowHandler;
using VehicleSystems;
using xEV_ProgInfo.Services.VehiInfo;
using CanFlashTeams;
using Common.Conversions.Models;
using CommServices.Services.VCIs.ConnectionType;
using BaseServices.SystemRecovery;

namespace BaseServices.Services.Connection
{
    public partial class ConnectionService : IConnectionService, IConnectionEvents
    {
		/// <summary>
		/// Returns a result object in every case, never throwing: a missing VCI, an unsupported
		/// gateway controller, a cancellation and any other exception each map to their own
		/// CommsErrorCode.
		/// </summary>
		public async Task<ISystemConnectionResult> ConnectSystem(IVehicleSystem system, CancellationToken cancellationToken, bool connectThroughGateway)
		{
			string methodName = nameof(ConnectSystem);
			try
			{
				if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.STARTED, mClassName, methodName,
						new List<Argument> { new Argument { Name = "system", Value = system, Type = "IVehicleSystem" }, new Argument { Name = "connectThroughGateway", Value= connectThroughGateway, Type= "bool"} }), LogLevel.DEBUG);

				// This check runs before the progress handler is created, so no Initialized event
				// is raised when there is no active VCI.
				if (VCIServiceRegistry.Instance.ActiveVCI == null)
				{
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName), LogLevel.WARN);
					return new SystemConnectionResult(CommsErrorCode.ERRCDGP_CONNECTION_01);
				}

				ISystemConnectionResult result = null;

				// Each call replaces the shared handler, built from the active VCI's channels.
				// Subscribing before Initialized lets listeners see every status from the start.
				mConnectionProgressHandler = new ConnectionProgressHandler(system,VCIServiceRegistry.Instance.ActiveVCI.Channels.ToList());
				mConnectionProgressHandler.ConnectionStatusUpdate += ConnectionProgressHandler_ConnectionStatusUpdate;
				mConnectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.Initialized, null);

				// A controller of gateway CommType is rejected unless its concrete VehicleSystem
				// supports the simulator, so the cast expects that type. This path unsubscribes
				// itself because it returns before the common cleanup.
				if (system?.Controller?.CommType == CommType.GATEWAY && !((VehicleSystem)system).SupportsSimulator)
				{
					result = new SystemConnectionResult(CommsErrorCode.ERRCDGP_DEVICE_NOT_SUPPORTED);
					mConnectionProgressHandler.TriggerOnConnectionStatusUpdateEvent(ConnectionProgressStatus.FailedToConnect, result);
					mConnectionProgressHandler.ConnectionStatusUpdate -= ConnectionProgressHandler_ConnectionStatusUpdate;
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName,
						retVal: new ReturnValue { Value = result, Type = "ISystemConnectionResult" }), LogLevel.WARN);
					return result;
				}

				try
				{
					// Each connect routine runs on a pool thread and is blocked on with Result, so
					// its faults arrive as AggregateException. If the token is already cancelled,
					// StartNew's task is cancelled instead. Either way the inner catch below takes
					// it and gives ERRCD_GP_EXCEPTION, not ERRCDGP_OPERATION_CANCELLED.
					if (connectThroughGateway)
						result = await Task.Factory.StartNew(() => ConnectSystemThroughGateway(system, cancellationToken).Result, cancellationToken);
					else
						result = await Task.Factory.StartNew(() => ConnectDirectSystem(system, cancellationToken).Result, cancellationToken);

					if (result.IsSuccess)
					{
						// A null comm service is only logged. It is still passed to StartTester
						// and to the CONNECTED event.
						ICommService commService = mMetadataService.FactoryProvider.CommFactory.Get(system.Controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);

						if (commService == null)
						{
							MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName), LogLevel.WARN);
						}

						// A success that reports application mode skips starting the tester but
						// still counts as CONNECTED.
						if (result.ErrorCode != CommsErrorCode.ERRCDGP_DEVICE_IS_IN_APPLICATION_MODE)
						{
							mFrameworkBroker.StartTester(commService);
						}
						TriggerConnectionStatusChangedEvent(ECUConnectionStatus.CONNECTED, commService, system);
					}
				}
				catch (Exception ex)
				{
					result = new SystemConnectionResult(CommsErrorCode.ERRCD_GP_EXCEPTION);
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: ex), LogLevel.WARN);
				}

				// Reached after both success and the inner catch, so the handler subscription ends
				// once per attempt.
				mConnectionProgressHandler.ConnectionStatusUpdate -= ConnectionProgressHandler_ConnectionStatusUpdate;
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.COMPLETED, mClassName, methodName,
						retVal: new ReturnValue { Type = "ISystemConnectionResult", Value = result }), LogLevel.DEBUG);
				return result;
			}
			catch (OperationCanceledException e)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: e), LogLevel.WARN);
				return new SystemConnectionResult(CommsErrorCode.ERRCDGP_OPERATION_CANCELLED);
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: ex), LogLevel.WARN);
				return new SystemConnectionResult(CommsErrorCode.ERRCD_GP_EXCEPTION);
			}
		}

		/// <summary>
		/// Always raises NoVehicleSystemDetected and then ScanningIndividualSystemStarted before
		/// filtering. Listeners therefore see both even when no system qualifies.
		/// </summary>
		public async Task ScanVehicleAsync(CommType commType, CancellationToken cancellationToken)
		{
			string methodName = nameof(ScanVehicleAsync);
			try
			{
				if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.STARTED, mClassName, methodName,
						 new List<Argument> { new Argument { Name = "commType", Value = commType, Type = "CommType" } }), LogLevel.DEBUG);
				TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.NoVehicleSystemDetected);
				TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScanningIndividualSystemStarted);
				// The same filter is used in ScanForVehicleSystemsAsync; a system with
				// DiscoveryMsgId 0 or 0xFFFF is never scanned.
				IEnumerable<IVehicleSystem> systems = mVehicleSystems[commType].Where(s => s.Controller.DiscoveryMsgId != 0
				&& s.Controller.DiscoveryMsgId != UInt16.MaxValue);
				if (systems.Any())
					await ScanIndividualSystemsAsync(systems, cancellationToken);
				else
					TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.NoIndividualSystemDetected);
			}
			catch (OperationCanceledException e)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: e), LogLevel.DEBUG);
				TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScannigAborted);
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: ex), LogLevel.DEBUG);
				// An ordinary exception thrown after cancellation was requested is still reported
				// as an abort rather than a failure.
				if (cancellationToken.IsCancellationRequested)
					TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScannigAborted);
				else
					TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScanningFailed, CommsErrorCode.ERRCD_GP_EXCEPTION);
			}
		}

		/// <summary>
		/// Returns true only when GetVehicleSystemUsingCanId yields a tuple with a system.
		/// Exceptions and cancellation are turned into scan events and give false.
		/// </summary>
		public async Task<bool> ScanForVehicleSystemsAsync(CommType commType, CancellationToken cancellationToken)
		{
			string methodName = nameof(ScanForVehicleSystemsAsync);
			if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.STARTED, mClassName, methodName,
					new List<Argument> { new Argument { Name = "commType", Value = commType, Type = "CommType" }}), LogLevel.DEBUG);
			bool canScan = false;
			try
			{
				IEnumerable<IVehicleSystem> systems = mVehicleSystems[commType].Where(s => s.Controller.DiscoveryMsgId != 0
				&& s.Controller.DiscoveryMsgId != UInt16.MaxValue);
				// With no qualifying system it returns false without raising any scan event.
				if (!systems.Any())
				{
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.COMPLETED, mClassName, methodName,
						 retVal: new ReturnValue { Value = canScan, Type = "bool" }), LogLevel.DEBUG);
					return canScan;
				}
				// Runs the detection on a pool thread. The awaited task gives a tuple of the
				// detected system and where it is running.
				var taskScan = Task.Factory.StartNew(() => GetVehicleSystemUsingCanId(systems, cancellationToken), cancellationToken);
				Tuple<IVehicleSystem, RunLocation> system = await taskScan;
				if (system?.Item1 != null)
				{
					canScan = true;
					// Builds the list handed to listeners: the detected system first, then the
					// other qualifying systems by name. For example, with qualifying systems A, B
					// and C where B answers, the list is [B, A, C].
					List<IVehicleSystem> systemList = mVehicleSystems[commType].Where(s => s != system.Item1).Where(s => s.Controller.DiscoveryMsgId != 0
					&& s.Controller.DiscoveryMsgId != UInt16.MaxValue).OrderBy(s => s.Name).ToList();
					systemList.Insert(0, system.Item1);
					// A BOOT run location raises the boot-state event; any other location raises
					// plain VehicleSystemDetected.
					if (system.Item2 == RunLocation.BOOT)
					{
						TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.VehicleSystemDetectedInBootState, CommsErrorCode.ERRCD_NO_ERROR, systemList);
					}
					else
					{
						TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.VehicleSystemDetected, CommsErrorCode.ERRCD_NO_ERROR, systemList);
					}

				}
			}
			catch (OperationCanceledException e)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: e), LogLevel.WARN);
				TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScannigAborted);
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, EntryReason.FAILURE_GENERAL, mClassName, methodName, exception: ex), LogLevel.WARN);
				if (cancellationToken.IsCancellationRequested)
					TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScannigAborted);
				else
					TriggerVehicleSystemScanStatusChangedEvent(VehicleSystemScanProgressStatus.ScanningFailed, CommsErrorCode.ERRCD_GP_EXCEPTION);
			}

			// Also reached after either catch, so the completion log runs on every path except the
			// empty-list early return.
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, EntryReason.COMPLETED, mClassName, methodName,
				 retVal: new ReturnValue { Type = "bool", Value = canScan }), LogLevel.DEBUG);
			return canScan;
		}	
    }
}
