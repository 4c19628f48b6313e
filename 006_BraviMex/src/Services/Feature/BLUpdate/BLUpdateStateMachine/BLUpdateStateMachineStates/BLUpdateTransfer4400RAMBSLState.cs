/*
 * Sends the second RAM bootstrap loader image over raw CAN as a series of messages and waits for
 * the module's replies. RawCANMessageReceived receives incoming messages and sets two flags, which
 * ExecuteAction polls from a worker task. ExecuteAction repeats a transfer request on ID 0x555
 * until a 0x13 reply arrives or 30 seconds pass, then streams every data message with progress
 * updates. It then waits up to 60 seconds for an 0x2DA reply, which UpdateModuleStatusResponse
 * turns into the error code. A missing file or no 0x13 reply yields BUILDING_STATES_FAILED.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using System.Threading.Tasks;
using BaseServices.Services;
using BraviMex.Models;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using ConfigData = BraviMex.Models.BP74EBLUpdateConfig;
using FeatureData = BraviMex.Models.BP74EBLUpdateFeature;
using MetadataServices.Metadata;
using CommServices.Services.RawCAN;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
	class BLUpdateTransfer4400RAMBSLState : BLUpdateBaseState
	{
		private readonly BLFileTransferHelper _fileTransferHelper;
		/// <summary>
		/// Set when a message with ID 0x13 arrives; it ends the request loop and allows the data to
		/// be sent.
		/// </summary>
		bool isTransferRequestReceived = false;
		bool isUpdateCompleteConfirmationReceived = false;
		/// <summary>
		/// Holds the latest 0x2DA message, which is evaluated after the validation wait.
		/// </summary>
		CANMessageEx backToCANMessage; 

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BLUpdateTransfer4400RAMBSLState(IDataService dataService, IMetadataService metadataService, ConfigData configuration, BLFileTransferHelper fileTransferHelper, FeatureData feature, List<IState> possibleNextStates = null)
			: base(dataService, metadataService, configuration, feature, possibleNextStates)
		{
			_fileTransferHelper = fileTransferHelper;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void RawCANMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			// The base handler runs first, so the base class still sees every message, including
			// those with the two IDs handled below.
			base.RawCANMessageReceived(sender, e);

			switch (e.Message.Id)
			{
				case 0x13:
					isTransferRequestReceived = true;
					break;
				case 0x2DA:
					isUpdateCompleteConfirmationReceived = true;
					backToCANMessage = e.Message;
					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
		{
			IActionData outputActionData = await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
			BP74BLUpdateErrorCodes errorCode = BP74BLUpdateErrorCodes.UNKNOWN;
			string fileFullName = "";

			errorCode = await Task<BP74BLUpdateErrorCodes>.Factory.StartNew(() =>
			{
					string fotaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigData.BOOTLOADER_UPDATE);
					fileFullName = Path.Combine(fotaFolder, ConfigData.MISC, ConfigData.RAMBSL2_BIN);

					if (File.Exists(fileFullName))
					{
						byte[] fileBytes = File.ReadAllBytes(fileFullName);
						// The file bytes are split into CAN messages by BuildCANMessages with an
						// argument of 100; the resulting count goes into the request below.
						CANMessageEx[] canMessage = BuildCANMessages(fileBytes, 100);
					Stopwatch stopwatch = new Stopwatch();
						//Waits up to 30sec for a connection to be established.
						stopwatch.Start();
						while (!isTransferRequestReceived && stopwatch.Elapsed.TotalSeconds < 30)
						{
							// Bytes 4 and 5 hold the message count, low byte first, so 300
							// messages give 0x2C then 0x01. Counts above 65535 lose their high
							// bits.
							CANMessageEx ramBSLTransferRequestMessage = new CANMessageEx(0x555, new byte[] { 0x55, 0x55, 0x13, 0x00, (byte)(canMessage.Length & 0xFF), (byte)(canMessage.Length >> 8 & 0xFF), 0x64, 0x00 });
							SendRawCANMessage(ramBSLTransferRequestMessage);
							if (stopwatch.Elapsed.TotalSeconds > 1000)
								Thread.Sleep(400);
							else
								Thread.Sleep(200);
						}
						// Reset stops and zeroes the stopwatch, so the 60-second wait below starts
						// from zero after Start.
						stopwatch.Reset();
						if (isTransferRequestReceived)
						{
							UpdateStatus(_metadataService.TranslationMetadata.Get("Start file transfer.", TargetMetadataType.Title));
							UpdateStatus(_metadataService.TranslationMetadata.Get("Transfer will take about a minute to complete.", TargetMetadataType.Title));
							for (var i = 0; i < canMessage.Length; i++)
							{
								// Progress is the share already sent before this message, rounded
								// to two decimals. For example, message 50 of 200 reports 25, and
								// the last message reports just under 100.
								double progressPercent = Math.Round(i * 1f / canMessage.Length * 1f * 100f, 2);
								SendRawCANMessage(canMessage[i]);
								UpdateStatus(progressPercent);
							}
							UpdateStatus(_metadataService.TranslationMetadata.Get("Validating transfer...", TargetMetadataType.Title));
							stopwatch.Start();
							// The wait ends on the 0x2DA flag or after 60 seconds, and in either
							// case the stored reply is evaluated next.
							while (!isUpdateCompleteConfirmationReceived && stopwatch.Elapsed.TotalSeconds < 60)
							{
								Thread.Sleep(100);
							}
							return UpdateModuleStatusResponse(backToCANMessage);
						}
						else
						{
							UpdateStatus(_metadataService.TranslationMetadata.Get("Starting file transfer mode failed. The server component may be missing or your module may require a re-flash in order to fix the problem. Please contact techical support for finding out the cause or can have a read ", TargetMetadataType.Title));
							return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
						}
					}
					else
					{
						// A missing image file skips all CAN traffic and reports the same code as
						// a failed request.
						return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
					}
			});
			if (errorCode == BP74BLUpdateErrorCodes.NOERROR)
				OnSuccessfulStateCompletion();
			else
				OnErrorTransitToCompleteState(errorCode);
			return _outputActionData;
		}
	}
}
