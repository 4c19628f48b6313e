/*
 * Loads the first RAM bootstrap loader image from the bootloader-update folder under the user's
 * application data and passes it to TransferFile for the XMC1404 region, then advances the state
 * machine. The base action runs first, and the transfer then runs on a worker task. NOERROR leads
 * to OnSuccessfulStateCompletion, and any other code goes to OnErrorTransitToCompleteState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using System.Threading.Tasks;
using BaseServices.Services;
using BraviMex.Models;
using MetadataServices.Metadata;
using System.Runtime.CompilerServices;
using ConfigData = BraviMex.Models.BP74EBLUpdateConfig;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
	class BLUpdateTransfer1404RAMBSLState : BLUpdateBaseState
	{
		private readonly BLFileTransferHelper _fileTransferHelper;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public BLUpdateTransfer1404RAMBSLState(IDataService dataService, IMetadataService metadataService, BP74EBLUpdateConfig configuration, BLFileTransferHelper fileTransferHelper, BP74EBLUpdateFeature feature, List<IState> possibleNextStates = null)
			: base(dataService, metadataService, configuration, feature, possibleNextStates)
		{
			_fileTransferHelper = fileTransferHelper;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
		{
			// The base action runs on a pool thread and is blocked on with Result, so it finishes
			// before the file path is built; its returned data is discarded.
			await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
			string fileFullName = "";
			BP74BLUpdateErrorCodes errorCode = BP74BLUpdateErrorCodes.UNKNOWN;

			errorCode = await Task<BP74BLUpdateErrorCodes>.Factory.StartNew(() =>
			{
					string fotaFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ConfigData.BOOTLOADER_UPDATE);
					// The path is the application data folder, then BOOTLOADER_UPDATE, then MISC,
					// then the RAMBSL1_BIN file name.
					fileFullName = Path.Combine(fotaFolder, ConfigData.MISC, ConfigData.RAMBSL1_BIN);

					// The image is written starting at address 0x20000000 (XMC1404_RAMBSL) in the XMC1404 region.
					// Every failure, including a missing file, is reported as UNKNOWN.
					if (TransferFile(fileFullName, RamBSLRegion.XMC1404, 0x20000000))
					{
							return BP74BLUpdateErrorCodes.NOERROR;
					}
					else
					{
						return BP74BLUpdateErrorCodes.UNKNOWN;
					}
			});
			// The method returns the _outputActionData field rather than any value produced here.
			if (errorCode == BP74BLUpdateErrorCodes.NOERROR)
				OnSuccessfulStateCompletion();
			else
				OnErrorTransitToCompleteState(errorCode);
			return _outputActionData;
		}
	}
}
