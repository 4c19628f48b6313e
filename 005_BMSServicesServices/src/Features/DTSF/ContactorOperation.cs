/*
 * Runs a contactor drive test as a feature service: StartStopTest toggles between starting and
 * stopping, and a start hands DriveContactorsProcess to a pool thread. The drive pulses two pack
 * contactors one at a time. After the operator confirms a dialog, it closes both of them plus a
 * central contactor together, holds them, and hands control back to the ECU. Each drive command
 * goes through DriveContactor, which sends a short-term input/output control request through the
 * data service and sets a status line. IsTestRunning, the cancellation source and the drive task
 * are shared between the caller's thread and the pool thread.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MetadataServices.Metadata;
using Applications.Core;
using System.Threading;

namespace BMSServices.Services.Features.DTSF
{
	/// <summary>
	/// Builds on BMSDTSFService for the running flag, the status updates, monitoring, and the data
	/// and metadata services used below.
	/// </summary>
	internal class ContactorOperation : BMSDTSFService
	{

        private string _className = nameof(ContactorOperation);
        /// <summary>
        /// Replaced on each start. A stop cancels it, and the drive polls it through
        /// IsDriveCancelled between steps.
        /// </summary>
        private CancellationTokenSource _driveCancellation;
        /// <summary>
        /// Kept so that a new start is refused until the previous drive has finished, even after a
        /// stop has already cleared IsTestRunning.
        /// </summary>
        private Task _driveTask;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ContactorOperation(string featureId, IDataService dataService, IMetadataService metadataService) :base(featureId, dataService, metadataService)
		{
			
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override DTSFResult StartStopTest(DTSFInput input)
		{
			var methodName = nameof(StartStopTest);
						 
			if(MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
			{
				var arguments = new List<Common.Models.Argument>() {
					new Common.Models.Argument(){Name="input", Value=input, Type=nameof(input)},
				};
				
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "BEGIN", _className, methodName, arguments, null, null), Applications.Core.LogLevel.INFO);
			}

			var result = new DTSFResult() { Success = false };
			
			try
			{
				// A call while a test runs acts as a stop. When the drive itself returns, the
				// background task's finally block also sets Ready and clears IsTestRunning.
				if (IsTestRunning && CheckStopPrecondition())
				{
					UpdateTestStatus(OperatinStatusMnemonic_Ready);
					// The null-conditional covers a stop before any start has created the source.
					// Cancelling does not cut short a sleep in progress; the drive sees the
					// request at its next check.
					_driveCancellation?.Cancel();
					StopMonitoring();
					IsTestRunning = false;
					result = new DTSFResult() { Success = true };

					MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result}, null), Applications.Core.LogLevel.INFO);
					return result;
				}

				// A start needs no running test and no drive task still winding down, so a stop
				// followed quickly by a start cannot launch a second drive while the first is
				// still sleeping.
				if (!IsTestRunning && (_driveTask == null || _driveTask.IsCompleted) && CheckStartPrecondition())
				{
					IsTestRunning = true;
					_driveCancellation = new CancellationTokenSource();
					UpdateTestStatus(OperatinStatus_IsInProgress);
					StartMonitoring();

					// The drive sequence runs on a pool thread, and this method returns before it
					// finishes, so the result returned here reports the start. The drive's own
					// outcome is shown through the status lines.
					result = new DTSFResult() { Success = true };
					_driveTask = Task.Run(() =>
					{
						try
						{
							DriveContactorsProcess();
						}
						catch (Exception ex)
						{
							MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "EXCEPTION", _className, methodName, null, null, ex), LogLevel.ERROR);
						}
						finally
						{
							UpdateTestStatus(OperatinStatusMnemonic_Ready);
							IsTestRunning = false;
						}
					});

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                    return result;
				}
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "EXCEPTION", _className, methodName, null, null, ex), Applications.Core.LogLevel.ERROR);
			}

			// Reached when neither branch applies, for example a stop whose precondition fails, or
			// after an exception. The status becomes Unknown and the result stays at Success =
			// false.
			UpdateTestStatus(OperatinStatusMnemonic_Unknown);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
            return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DTSFResult DriveContactorsProcess()
		{
			var methodName = nameof(DriveContactorsProcess);
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "BEGIN", _className, methodName, null, null, null), Applications.Core.LogLevel.INFO);
			var result = new DTSFResult() { Success = false };
			
			
			// Each contactor is first pulsed on for about five seconds and then handed back to the
			// ECU. A non-null return ends the test. Both helpers return null on success and the
			// failure marker otherwise.
			if (DriveContactorOnThenOff("PackContactorOperationByteId", ContactorOperationFailed_ContactorOperationMainOn, ContactorOperationFailed_ContactorOperationMainOff) != null || IsDriveCancelled())
			{
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                return result;
            }

			// The second contactor is driven only after the first has been handed back. The
			// cancellation check after each pulse lets a stop end the test before the next
			// contactor is touched.
			if (DriveContactorOnThenOff("PackContactorOperationById_0xC708", ContactorOperationFailed_ContactorPwmOn, ContactorOperationFailed_ContactorPwmOff) != null || IsDriveCancelled())
			{
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                return result;
            }

			// The dialog defaults to No. Any answer other than Yes, or a stop during the dialog,
			// skips the combined drive and leaves result at Success = false.
			var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>(string.Empty);
			var dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get("FeatureTestMessage_Tests_EOL_PACK-DIAG073_ConfirmOperation") + Environment.NewLine + _metadataService.TranslationMetadata.Get("FeatureTestMessage_DeNergized"), MessageType.Error, ResultSelectionOptions.Yes_No, DialogResult.No);
			if(dialogService.CreateDialog(dialogContext).ShowDialog() == DialogResult.Yes && !IsDriveCancelled())
			{
				if (DriveContactor("PackContactorOperationByteId", "0x00", ContactorOperationFailed_ContactorOperationMainOn) != null) 
				{ 
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                    return result;
				}
				// Pauses space out the commands: 200 ms after the first pack contactor, then 500
				// ms after the second before the central one is driven.
				Thread.Sleep(200);

				if (DriveContactor("PackContactorOperationById_0xC708", "0x00", ContactorOperationFailed_ContactorPwmOn) != null)
				{ 
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                    return result;
				}
				Thread.Sleep(500);

				if (DriveContactor("CentralContactorOperationById_0xC718", "0x00", ContactorOperationFailed_K2On) != null)
				{ 
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
                    return result;
				}

				// Holds all three contactors closed for up to 10 × 500 ms = 5 s before control is
				// released.
				for (int i = 0; i < 10 && !IsDriveCancelled(); i++)
				{
					Thread.Sleep(500);
				}

				// Release runs in reverse order of closing and ignores each return value, so a
				// release is attempted for all three even if an earlier one fails. It also runs
				// after a cancelled hold.
				DriveContactor("CentralContactorOperationById_0xC718", ControlValue_ReturnControlToEcu, ContactorOperationFailed_K2Off);
				DriveContactor("PackContactorOperationById_0xC708", ControlValue_ReturnControlToEcu, ContactorOperationFailed_ContactorPwmOff);
				DriveContactor("PackContactorOperationByteId", ControlValue_ReturnControlToEcu, ContactorOperationFailed_ContactorOperationMainOff);
				Thread.Sleep(500);

				// Success is set only here, after the full sequence. Monitoring is stopped here on
				// completion, while a stop through StartStopTest stops it there.
				UpdateTestStatus("OnPressureCheck");
				StopMonitoring();
				result = new DTSFResult() { Success = true };
			}
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(result), Value = result }, null), Applications.Core.LogLevel.INFO);
            return result;
		}
		/// <summary>
		/// Returns false before the first start, since no cancellation source exists yet.
		/// </summary>
		private bool IsDriveCancelled()
		{
			return _driveCancellation != null && _driveCancellation.IsCancellationRequested;
		}

		/// <summary>
		/// Failure is recognised when the returned string equals contactorId with every "Oid"
		/// removed. On an on-step failure, the 5 s wait and the off-step are skipped and that
		/// string is returned. Otherwise the result of the off-step is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string DriveContactorOnThenOff(string contactorId, string failedOnStatusMessage, string failedOffStatusMessage)
		{
			var methodName = nameof(DriveContactorOnThenOff);
			var result = string.Empty;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
			{
				var arguments = new List<Common.Models.Argument>() {
					new Common.Models.Argument(){Name="contactorId", Value=contactorId, Type=nameof(String)},
					new Common.Models.Argument(){Name="failedOnStatusMessage", Value=failedOnStatusMessage, Type=nameof(String)},
					new Common.Models.Argument(){Name="failedOffStatusMessage", Value=failedOffStatusMessage, Type=nameof(String)}
				};
				
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "BEGIN", _className, methodName, arguments, null, null), Applications.Core.LogLevel.INFO);
			}

			result = DriveContactor(contactorId, "0x00", failedOnStatusMessage);
			if(result == contactorId.Replace("Oid", ""))
			{
				// DriveContactor has already set this status on the same failure; it is set again
				// here.
				UpdateTestStatus(failedOnStatusMessage);
			}
			else
			{
				// A fixed 10 × 500 ms = 5 s hold with no cancellation check. The caller looks for
				// a stop only after the release.
				for (int i = 0; i < 10; i++)
				{
					Thread.Sleep(500);
				}

                result = DriveContactor(contactorId, ControlValue_ReturnControlToEcu, failedOffStatusMessage);
				if (result == contactorId.Replace("Oid", ""))
				{
					UpdateTestStatus(failedOffStatusMessage);
				}
			}
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = result}, null), Applications.Core.LogLevel.INFO);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private string DriveContactor(string contactorId, string driveValue, string failedStatusMessage)
		{
			var methodName = nameof(DriveContactor);
			var result = string.Empty;
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
			{
				var arguments = new List<Common.Models.Argument>() {
							new Common.Models.Argument(){Name="contactorId", Value=contactorId, Type=nameof(String)},
							new Common.Models.Argument(){Name="driveValue", Value=driveValue, Type=nameof(String)},
							new Common.Models.Argument(){Name="failedStatusMessage", Value=failedStatusMessage, Type=nameof(String)}
				};

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "BEGIN", _className, methodName, arguments, null, null), Applications.Core.LogLevel.INFO);
			}

			// Request body for the data service: control_type is always shortTermAdjustment, and
			// control_option carries driveValue unchanged.
			var controlState = new Dictionary<string, object>();
			controlState.Add("control_type", "shortTermAdjustment");
			controlState.Add("control_option", driveValue);

			result = _dataService.InputOutputControlById(contactorId, controlState);
			if (result == contactorId.Replace("Oid", ""))
			{
				UpdateTestStatus(failedStatusMessage);
			}
			else
			{
				// These are exact string matches. Only "0x00" and the return-to-ECU value change
				// the status on success; any other value leaves the status as it was.
				if (driveValue == "0x00")	
				{
					UpdateTestStatus("DTSF_DriveOII");
				}
				else if (driveValue == ControlValue_ReturnControlToEcu)
				{
					UpdateTestStatus("DTSF_StopOII");
				}
			}
           	MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "END", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = result }, null), Applications.Core.LogLevel.INFO);
			return result;
		}
    }
}
