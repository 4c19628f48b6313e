using BaseServices.Services;
using CommServices.Services.VCIs;
using BraviMex.Models;
using BraviMex.Services;
using BraviMex.Services.Feature;
using MetadataServices.Metadata;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace BraviMex.Helper
{
	/// <summary>
	/// Runs the reflash steps in order, each only when the one before succeeded, and Cleanup always
	/// runs at the end. The image must be at least 136 bytes, since its CRC is read little-endian
	/// from bytes 132 to 135.
	/// </summary>
	class BP74EReflashHelper
	{
		// Reference to the Data Service
		private readonly IBP74EDataService _dataService;
		// Reference to the Metadata Service
		private readonly IMetadataService _metadataService;
		// Reference to the feature that executed the reflash
		private BP74EFWUpdateFeature _feature;
		// Reference to the target node
		private BP74ECANOpenNode _targetNode;
		// Reference to the call back interface
		private readonly IBP74EFWUpdateCallback _fwUpdateProcessCallback;
		// Holds the CRC calculated for the BLOB
		public ushort CrcCalculated { get; private set; }
		// CRC from the blob
		public uint CrcFromBlob { get; private set; }
		// CRC reported by the module
		public uint CrcFromModule { get; set; }
		// Holds the byte array for the binary blob
		public byte[] BlobBytes { get; private set; }


		// Constructor
		public BP74EReflashHelper(IDataService dataService, IMetadataService metadataService, IBP74EFWUpdateCallback callback)
		{
			// Initialize
			BlobBytes = new byte[0];
			// Set the data service
			_dataService = (IBP74EDataService)dataService;
			// Set the metadata service
			_metadataService = metadataService;
			// Set the callback
			_fwUpdateProcessCallback = callback;

		}// Constructor


		/// <summary>
		/// Function that executes the binary reflash
		/// </summary>
		public void Reflash(string filePath, BP74EFWUpdateFeature feature, BP74ECANOpenNode targetNode, Timer statusUpdateTimer)
		{
			// Set the feature
			_feature = feature;
			// Set the node
			_targetNode = targetNode;

			// Check if we are going to execute the flash or not
			bool result = ReadReflashBlob(filePath);
			// Enter the diagnostic session
			if (result) result = EnterDiagnosticSession();
			// Start the reflash by creating an async operation
			if (result) result = ExecuteReflash(statusUpdateTimer);
			// After the reflash is complete we wait for the module to recover
			if (result) result = WaitForModuleToRecover();
			// Execute the post reflash steps
			if (result) PostReflash();
			// Delete the blob contents from memory
			Cleanup();
		}// Reflash

		
		/// <summary>
		/// Reads the input refalsh blob and calculates the CRC for the blob
		/// </summary>
		private void ReadFile(string filePath)
		{
			// Read the entire byte array from the verified file
			BlobBytes = File.ReadAllBytes(filePath);
			// Calculate the CRC
			CrcCalculated = (ushort)CyclicRedundencyCheck.Calculate(BlobBytes, CRCMethod.CRC16);
			// Convert the CRC from the blob
			CrcFromBlob = BlobBytes[132] | ((uint)BlobBytes[133] << 8) | ((uint)BlobBytes[134] << 16) | ((uint)BlobBytes[135] << 24);

		}// ReadFile


		/// <summary>
		/// Function used to check if the SBL is already running
		/// </summary>
		private bool ReadReflashBlob(string filePath)
		{
			// Read the file
			ReadFile(filePath);
			// Check if we are going to flash
			if (_targetNode.ExecutionMode == NodeExecutionMode.Bootloader)
			{
				// Populate the TSP configuration
				_feature.FWConfiguration.BitFlags |= 0x100;
				// Mark leave bootloader bit in FWConfiguration
				_feature.FWConfiguration.BitFlags |= 0x01;
				// Show intialization to the end user
				UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_IsRunningSBL", TargetMetadataType.UI));
				// Send the TSP config values
				byte[] configBytes = BitConverter.GetBytes(_feature.FWConfiguration.BitFlags);
				// Build the message
				CANOpenMessage message = new CANOpenMessage();
				// The 0x23 specifier is the CANopen expedited download of four data bytes into
				// index 0x2000, subindex 0x01. The flags are OR'ed in above, so other bits are
				// kept.
				message.BuildSDORequest(_targetNode.EffectiveNodeId, 0x23, 0x2000,
					0x01, configBytes);

				// A failed request stops the chain, so no image is sent to the module.
				if (_dataService.ExecuteSODRequest(message, 1000, false))
				{
					// Show intialization to the end user
					UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_SBLFlashing", TargetMetadataType.UI));
					// Returning true lets Reflash go on to send the image with the 16-bit CRC
					// computed from the whole file.
					return true;
				}

				return false;

			}// if (_targetNode.ExecutionMode == NodeExecutionMode.Bootloader)
			else
			{
				// Exit all Diagnostic sessions
				_dataService.ExitDiagnosticSessionForAllNodes();
				// Return false, we are in normal mode
				return false;
			}

		}// ReadReflashBlob


		/// <summary>
		/// Function that updates the status to either the file read module or the message timer
		/// </summary>
		private void UpdateStatus(string data)
		{
			// Update the UI
			_fwUpdateProcessCallback.UpdateStatus(data);

		}// UpdateStatus


		/// <summary>
		/// Function that prepares the module for reflashing
		/// </summary>
		private bool EnterDiagnosticSession()
		{
			// Set the status
			UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_UpdateCondition", TargetMetadataType.UI), _targetNode.MCUType.ToString()));

			// Enter Diagnostic session
			if (_dataService.ReflashFW(_targetNode.Id, BlobBytes, CrcCalculated))
			{
				// Show prepare for update
				UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_UpdateMessage01", TargetMetadataType.UI));
				// All is well, so
				return true;
			}
			else
			{
				// Return false, something went wrong
				return false;
			}

		}// ExecuteDiagnosticSession


		/// <summary>
		/// Handles pausing the screen while we await the Timer event to end the reflash mode
		/// </summary>
		private bool ExecuteReflash(Timer timer)
		{		
			// Show prepare for update
			UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_UpdateMessage02", TargetMetadataType.UI));

			// Stop the timer
			timer.Stop();

			// Define a boolean awaiting event from timer
			bool _awaitingEvent = true;

			// Set Elapsed method to stop waiting on the next tick
			timer.Elapsed += (sender, e) => _awaitingEvent = false;

			// Start the timer
			timer.Start();

			// Create a task that is to run asynchronously
			Task.Run(async () =>
			{
				// While we are awaiting a timer event
				while (_awaitingEvent)
				{
					// Sleep for 100 ms
					Thread.Sleep(100);
				}

				// Async Wait for 10ms
				await Task.Delay(10);

			}).Wait(); // Task.Run

			// Return true
			return true;

		}// ExecuteReflash


		/// <summary>
		/// Handles pausing the screen while we wait for NMT to report heartbeat 
		/// </summary>
		private bool WaitForModuleToRecover()
		{
			// Show module is busy
			UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_ModuleUpdateBusyMessage", TargetMetadataType.UI));

			// Create a stop watch
			Stopwatch stopWatch = new Stopwatch();

			// Create a time span for 15 minutes
			TimeSpan tsTimeout = new TimeSpan(0, 15, 0);

			// Start the stop watch
			stopWatch.Start();

			// Set time remaining
			TimeSpan timeRemaining = tsTimeout - stopWatch.Elapsed;

			// Make sure the stop watch is running
			stopWatch.Start();

			// Wait until 15 minutes have elapsed to have a buffer for the screen to come back online
			while (timeRemaining.TotalSeconds > 0)
			{
				// Pause for 100ms
				Thread.Sleep(100);

				// The remaining time comes from the stopwatch, not a count of sleeps, so slow
				// ticks do not stretch the wait. The loop always runs the full 15 minutes and
				// returns true whatever the module does.
				timeRemaining = tsTimeout - stopWatch.Elapsed;
				// Minutes and Seconds are parts of the span, not totals, so 12 minutes 30.4
				// seconds left shows as 12 and 30.
				UpdateStatus(string.Format(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_ModuleUpdateWaitMessage", TargetMetadataType.UI), timeRemaining.Minutes, timeRemaining.Seconds));
			}

			// Stop the stop watch
			stopWatch.Stop();

			// Return true
			return true;

		}// WaitForModuleToRecover


		/// <summary>
		/// Perform Post Flash operations
		/// </summary>
		private void PostReflash()
		{
			// Show updated
			UpdateStatus(_metadataService.TranslationMetadata.Get("BP74E_FWUpdate_UpdateSuccessful", TargetMetadataType.UI));
		}// PostReflash


		/// <summary>
		/// Function that cleans up all memory resources
		/// </summary>
		private void Cleanup()
		{
			// Delete the blob contents from memory
			BlobBytes = null;

		}// Cleanup

	}// class BP74EReflashHelper
}// namespace SyleZa
