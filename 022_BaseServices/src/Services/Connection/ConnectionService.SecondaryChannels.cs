/*
 * Connects to a system controller, first on the VCI's active channel and then, if that attempt
 * fails and the caller has not cancelled, on each usable secondary channel of the active VCI in
 * turn. Each attempt first points the shared _vciInfo scanning info at the channel being tried,
 * then runs ConnectSystemControllerOnGivenChannel. Failed results are merged with
 * UpdateConnectionInfo. Every outcome, including cancellation and exceptions, ends as a
 * ControllerConnectionResult. After a user abort, any open connection for the controller is
 * closed.
 */
using Applications.Core;
using Common;
using Common.Models;
using CommServices;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using MetadataServices.Services.Factorys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BaseServices.Services.Connection;

public partial class ConnectionService : IConnectionService, IConnectionEvents
{
	/// <summary>
	/// The returned result is never null: a missing result becomes OperationFailed, and
	/// cancellation becomes AbortedByUser.
	/// </summary>
	public async Task<ControllerConnectionResult> ConnectSystemController(Controller controller, bool startTesterPresent, bool identifySystem = true, bool overrideIfUnableToIdentify = false, CancellationToken cancellationToken = default(CancellationToken))
	{
		string methodName = "ConnectSystemController";
		ControllerConnectionResult conninfo = null;
		try
		{
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
			{
				MsgLogger instance = MsgLogger.Instance;
				string msg = Conversions.BuildLogMsg(LogLevel.Debug, "Start", _logGroup, methodName, new List<Argument>
				{
					new Argument
					{
						Name = "Controller",
						Value = controller
					},
					new Argument
					{
						Name = "startTesterPresent",
						Value = startTesterPresent
					},
					new Argument
					{
						Name = "identifySystem",
						Value = identifySystem
					},
					new Argument
					{
						Name = "overrideIfUnableToIdentify",
						Value = overrideIfUnableToIdentify
					}
				});
				instance.WriteLine(msg, LogLevel.Debug);
			}
			// If no scanning info is found, conninfo stays null and the primary attempt is
			// skipped, so control falls through to the secondary-channel attempts below.
			var scanningInfo = GetScanningInfo(controller);
			if (scanningInfo == null)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Could not get scanning info", _logGroup, methodName), LogLevel.Error);
			}
			if (scanningInfo != null)
			{
				_vciInfo?.SetScanningInfo(scanningInfo);
				// Calling .Result inside StartNew blocks a pool thread until the channel attempt
				// finishes, so the await yields the result itself rather than a nested task. If
				// the token is already cancelled, StartNew gives a cancelled task and the await
				// throws, which the OperationCanceledException catch handles.
				conninfo = await Task.Factory.StartNew(() => ConnectSystemControllerOnGivenChannel(controller, _vciInfo.ActiveChannel, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken).Result, cancellationToken);
			}
			if (conninfo?.CommsResult?.IsSuccess != true && !cancellationToken.IsCancellationRequested)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Unable to connect on primary channel", _logGroup, methodName), LogLevel.Error);
				// Only channels that IsSecondaryChannel accepts are offered;
				// TryConnectionOnSecondaryChannels filters them further with IsUsableChannel.
				List<IVCIChannel> secondaryChannels = VCIServiceRegistry.Instance.ActiveVCI.Channels.Where(IsSecondaryChannel).ToList();
				if (secondaryChannels != null)
				{
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Trying secondary channels", _logGroup, methodName), LogLevel.Debug);
					ControllerConnectionResult secondaryResult = await TryConnectionOnSecondaryChannels(secondaryChannels, controller, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken);
					// Both arguments are passed by ref, so the merged outcome of the primary and
					// secondary attempts ends up in conninfo.
					UpdateConnectionInfo(ref conninfo, ref secondaryResult);
				}
			}
			else if (cancellationToken.IsCancellationRequested)
			{
				conninfo = new ControllerConnectionResult
				{
					CommsResult = new CommsResult(CommsErrorCode.AbortedByUser)
				};
			}
			// Covers a missing scanning info with no usable secondary channel, or a merge that
			// left nothing, so callers never receive null.
			if (conninfo == null)
			{
				conninfo = new ControllerConnectionResult
				{
					CommsResult = new CommsResult(CommsErrorCode.OperationFailed)
				};
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, string.Format("Returning {0}", conninfo.CommsResult.ErrorCode), _logGroup, methodName), LogLevel.Debug);
		}
		catch (OperationCanceledException ex)
		{
			conninfo = new ControllerConnectionResult
			{
				CommsResult = new CommsResult(CommsErrorCode.AbortedByUser)
			};
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Operation was cancelled", _logGroup, methodName, null, null, ex), LogLevel.Error);
		}
		catch (Exception ex2)
		{
			// An exception keeps whatever result was already gathered and only falls back to
			// OperationFailed when there is none.
			if (conninfo == null)
			{
				conninfo = new ControllerConnectionResult
				{
					CommsResult = new CommsResult(CommsErrorCode.OperationFailed)
				};
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Failed :: Exception", _logGroup, methodName, null, null, ex2), LogLevel.Error);
		}
		// On user abort, the comm service for this controller is fetched and closed if still
		// connected. This way a cancelled attempt does not leave a half-open connection.
		if (conninfo != null && conninfo.CommsResult.ErrorCode == CommsErrorCode.AbortedByUser)
		{
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Aborted by user", _logGroup, methodName), LogLevel.Debug);
			ICommService commService = _appServices.FactoryProvider.CommFactory.Get(controller, AppSettingsHandler.Instance.CurrentSettings.LanguageCode, true);
			if (commService != null && commService.IsConnected)
			{
				commService.CloseConnection();
			}
		}
		MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "End", _logGroup, methodName, null, new ReturnValue
		{
			Value = conninfo,
			Type = "ControllerConnectionResult"
		}), LogLevel.Debug);
		return conninfo;
	}

	/// <summary>
	/// Tries each usable channel in list order and stops at the first success. A cancellation seen
	/// after any attempt returns AbortedByUser at once. If the list is empty or no channel is
	/// usable, it returns null.
	/// </summary>
	public async Task<ControllerConnectionResult> TryConnectionOnSecondaryChannels(List<IVCIChannel> secondaryChannels, Controller controller, bool startTesterPresent, bool identifySystem, bool overrideIfUnableToIdentify, CancellationToken cancellationToken)
	{
		string methodName = "TryConnectionOnSecondaryChannels";
		ControllerConnectionResult conninfo = null;
		try
		{
			if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
			{
				List<Argument> customAttributes = new List<Argument>
				{
					new Argument
					{
						Name = "secondaryChannels",
						Value = secondaryChannels
					},
					new Argument
					{
						Name = "Controller",
						Value = controller
					}
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "startTesterPresent: " + startTesterPresent.ToString() + "\nidentifySystem: " + identifySystem.ToString(), _logGroup, methodName, customAttributes), LogLevel.Debug);
			}
			foreach (IVCIChannel secondaryChannel in secondaryChannels.Where(IsUsableChannel))
			{
				// The scanning info must be switched to this channel before the attempt, since the
				// connection uses the shared _vciInfo state.
				_vciInfo?.SetScanningInfo(secondaryChannel);
				ControllerConnectionResult result = await Task.Factory.StartNew(() => ConnectSystemControllerOnGivenChannel(controller, secondaryChannel, startTesterPresent, identifySystem, overrideIfUnableToIdentify, cancellationToken).Result, cancellationToken);
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Channel attempt finished\nstartTesterPresent: " + startTesterPresent.ToString() + "\nidentifySystem: " + identifySystem.ToString(), _logGroup, methodName), LogLevel.Debug);
				// Cancellation is checked only after an attempt completes, so a running attempt is
				// not interrupted here.
				if (cancellationToken.IsCancellationRequested)
				{
					return new ControllerConnectionResult
					{
						CommsResult = new CommsResult(CommsErrorCode.AbortedByUser)
					};
				}
				if (result?.CommsResult?.IsSuccess == true)
				{
					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Able to connect\nstartTesterPresent: " + startTesterPresent.ToString() + "\nidentifySystem: " + identifySystem.ToString(), _logGroup, methodName, null, new ReturnValue
					{
						Value = result,
						Type = "ControllerConnectionResult"
					}), LogLevel.Debug);
					return result;
				}
				// Failed results build up across channels. With three channels where the first two
				// fail, conninfo holds the merge of those two failures, and the third is returned
				// directly if it succeeds.
				UpdateConnectionInfo(ref conninfo, ref result);
			}
		}
		catch (OperationCanceledException ex)
		{
			conninfo = new ControllerConnectionResult
			{
				CommsResult = new CommsResult(CommsErrorCode.AbortedByUser)
			};
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Operation was cancelled", _logGroup, methodName, null, null, ex), LogLevel.Error);
		}
		MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "End", _logGroup, methodName, null, new ReturnValue
		{
			Value = conninfo,
			Type = "ControllerConnectionResult"
		}), LogLevel.Debug);
		return conninfo;
	}
}
