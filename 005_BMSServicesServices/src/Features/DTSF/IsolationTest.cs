/*
 * Drives an isolation test feature with two user commands that start and stop a diagnostic routine
 * on the connected device through the data service. PopulateInput attaches the commands to the
 * input elements with ids 0308 and 0314. Running either command marks the test in progress and
 * sends routine 0x040E on a worker thread. When that returns zero, it polls a status routine
 * (0x0302 for enable, 0x0314 for disable) until the first output argument reads 1 or 2 or the
 * return code is non-zero. Results go to the view through UpdateTestStatus, and error codes are
 * mapped to mnemonics from the feature metadata.
 */
namespace BMSServices.Services.Features.DTSF
{
	using EltaNia.Models;
	using EltaNia.Models.Feature.DTSF;
	using EltaNia.Models.Metadata;
	using EltaNia.Services.DTSF;
	using BaseServices.Services;
	using Common;
	using Common.Models;
	using CommServices.Services.Comms;
	using Applications.Core;
	using MetadataServices.Metadata;
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;

	internal class IsolationTest : BMSDTSFService
	{
		private IRelayCommand<object> _EnableCommand;

		private IRelayCommand<object> _DisableCommand;

		/// <summary>
		/// Set for the whole of EnableExecute, including the awaited comms, so EnableCanExecute
		/// returns false meanwhile; it blocks only the enable command, never the disable one.
		/// </summary>
		private bool _isEnabling;

		private bool _isDisabling;

		private readonly string _className;

		public IRelayCommand<object> EnableCommand 
		{
			get { return _EnableCommand; }
			private set { _EnableCommand = value; }
		}

		public IRelayCommand<object> DisableCommand
		{
			get { return _DisableCommand; }
			private set { _DisableCommand = value; }
		}


		public IsolationTest(
			string featureId,
			IDataService dataService,
			IMetadataService metadataService) : base(featureId, dataService, metadataService)
		{
			// GetCurrentMethod here is this constructor, so the logged class name is IsolationTest
			// even for a derived type.
			_className = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name;

			// Both commands are created once here and handed out by PopulateInput, so every
			// matching input element shares these same instances.
			EnableCommand = new RelayCommandBase<object>(EnableExecute, EnableCanExecute);
			DisableCommand = new RelayCommandBase<object>(DisableExecute, DisableCanExecute);
		}



		private bool DisableCanExecute(object e)
		{
			// Disable is offered only while the base reports a running test and no disable call is
			// already in flight.
			return IsTestRunning && !_isDisabling;
		}

#pragma warning disable VSSpell001
		/// <summary>
		/// async void because it is a command handler; an exception here is not observed by any
		/// caller, so it is logged here and _isDisabling is always reset.
		/// </summary>
		private async void DisableExecute(object e)
#pragma warning restore VSSpell001
		{
			// Set before the first await so DisableCanExecute returns false for the whole
			// operation, including the device round trips.
			_isDisabling = true;

			try
			{
				// The returned DTSFResult is discarded; the outcome reaches the user only through
				// the status updates made inside DoComms_Disable.
				await DoComms_Disable();
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, "DisableExecute", null, new ReturnValue() { Type = "Exception", Value = ex }), LogLevel.ERROR);
			}
			finally
			{
				_isDisabling = false;
			}
		}

		private bool EnableCanExecute(object e)
		{
			return IsTestRunning && !_isEnabling;
		}

#pragma warning disable VSSpell001
		private async void EnableExecute(object e)
#pragma warning restore VSSpell001
		{
			_isEnabling = true;

			try
			{
				await DoComms_Enable();
			}
			catch (Exception ex)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, "EnableExecute", null, new ReturnValue() { Type = "Exception", Value = ex }), LogLevel.ERROR);
			}
			finally
			{
				_isEnabling = false;
			}
		}

		private async Task<DTSFResult> DoComms_Enable()
		{
			string lMethodName = "DoComms_Enable";

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, null), LogLevel.INFORMATION);

			// The in-progress status is pushed before routine 0x040E is sent; a non-zero return is
			// then followed by the mapped error status from ReportError.
			UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_INPROGRESS");


			// Task.Run keeps the blocking data-service call off the calling thread; return code 0
			// leads to polling, any other value goes to ReportError.
			int lReturnCode = await Task.Run(() => ExecuteRoutine_040E());

			if (lReturnCode == 0)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null), LogLevel.INFORMATION);

				return await ExecuteResultsRoutine0302();
			}
			else
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null), LogLevel.ERROR);

				return ReportError(lReturnCode);
			}
		}

		private async Task<DTSFResult> ExecuteResultsRoutine0302()
		{
			string lMethodName = "ExecuteResultsRoutine0302";

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, null), LogLevel.INFORMATION);

			RoutineResponse lRoutineResponse;
			bool lIsTestInProgress;
			bool lIsTestFinished;

			// Polls routine 0x0302 until the device reports in progress or finished, or returns a
			// non-zero code; there is no retry limit, so a device that keeps answering 0 with
			// another status keeps the loop running.
			do
			{
				lRoutineResponse = await Task.Run(() => ExecuteRoutine_0302());

				// Status is read as text from the first output argument: "1" means in progress,
				// "2" means finished; a null or empty OutputArg gives false for both, so polling
				// continues while ReturnCode is 0.
				lIsTestInProgress = lRoutineResponse.OutputArg != null && lRoutineResponse.OutputArg.Count > 0 ? lRoutineResponse.OutputArg[0].Value.ToString() == "1" : false;
				lIsTestFinished = lRoutineResponse.OutputArg != null && lRoutineResponse.OutputArg.Count > 0 ? lRoutineResponse.OutputArg[0].Value.ToString() == "2" : false;

				// Waiting for the test to finish.
				for (int i = 0; i < 10; i++)
				{
					await Task.Delay(100);
				}
			}
			while (lIsTestInProgress == false && lRoutineResponse.ReturnCode == 0 && lIsTestFinished == false);

			// In progress is checked first, so a response reading "1" goes to AllGood even when
			// its ReturnCode is non-zero.
			if (lIsTestInProgress)
			{
				return AllGood(lRoutineResponse);
			}
			else if (lIsTestInProgress == false && lIsTestFinished == true)
			{
				UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_FINISHED");

				DTSFResult lResult = new DTSFResult()
				{
					Success = true
				};

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null, new ReturnValue()
				{
					Type = "DTSFResult",
					Value = lResult
				}), LogLevel.INFORMATION);

				return lResult;
			}
			else
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null, new ReturnValue()
				{
					Type = "DTSFResult",
					Value = new DTSFResult()
					{
						Success = false,
						ErrorDesc = lRoutineResponse.ReturnCode.ToString()
					}
				}), LogLevel.ERROR);

				return ReportError(lRoutineResponse.ReturnCode);
			}
		}

		private async Task<DTSFResult> DoComms_Disable()
		{
			string lMethodName = "DoComms_Disable";

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, null), LogLevel.INFORMATION);

			UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_INPROGRESS");


			// Disable sends the same routine 0x040E as enable; only the status routine polled
			// afterwards differs.
			int lReturnCode = await Task.Run(() => ExecuteRoutine_040E_1());

			if (lReturnCode == 0)
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null), LogLevel.INFORMATION);

				return await ExecuteResultsRoutine0314();
			}
			else
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null), LogLevel.ERROR);

				return ReportError(lReturnCode);
			}
		}

		private async Task<DTSFResult> ExecuteResultsRoutine0314()
		{
			string lMethodName = "ExecuteResultsRoutine0314";

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, null), LogLevel.INFORMATION);

			RoutineResponse lRoutineResponse;
			bool lIsTestInProgress;
			bool lIsTestFinished;

			do
			{
				lRoutineResponse = await Task.Run(() => ExecuteRoutine_0314());

				lIsTestInProgress = lRoutineResponse.OutputArg != null && lRoutineResponse.OutputArg.Count > 0 ? lRoutineResponse.OutputArg[0].Value.ToString() == "1" : false;
				lIsTestFinished = lRoutineResponse.OutputArg != null && lRoutineResponse.OutputArg.Count > 0 ? lRoutineResponse.OutputArg[0].Value.ToString() == "2" : false;

				// Waiting for the test to finish.
				for (int i = 0; i < 10; i++)
				{
					await Task.Delay(100);
				}
			}
			while (lIsTestInProgress == false && lRoutineResponse.ReturnCode == 0 && lIsTestFinished == false);

			// Unlike the 0302 path, an in-progress reading here reports cleared and success
			// without reading further output arguments.
			if (lIsTestInProgress)
			{
				// TEsts ends.
				UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_CLEARED");

				DTSFResult lResult = new DTSFResult()
				{
					Success = true
				};

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessageSuffixes.MSG_RET, _className, lMethodName, null, new ReturnValue()
				{
					Type = "DTSFResult",
					Value = lResult
				}), LogLevel.INFORMATION);

				return lResult;
			}
			else if (lIsTestInProgress == false && lIsTestFinished == true)
			{
				UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_FINISHED");

				DTSFResult lResult = new DTSFResult()
				{
					Success = true
				};

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessageSuffixes.MSG_RET, _className, lMethodName, null, new ReturnValue()
				{
					Type = "DTSFResult",
					Value = lResult
				}), LogLevel.INFORMATION);

				return lResult;
			}
			else
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, MessagePrefixes.MPG_METHOD_EXIT, _className, lMethodName, null), LogLevel.ERROR);

				return ReportError(lRoutineResponse.ReturnCode);
			}
		}

		/// <summary>
		/// Publishes a successful in-progress reading: fixed status keys, then the device's result
		/// and line status strings taken from output arguments 1 and 2.
		/// </summary>
		private DTSFResult AllGood(RoutineResponse routineResponse)
		{

			string lMethodName = "AllGood";


			// Argument logging is built only when informational logging is enabled, so the list is
			// not allocated otherwise.
			if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
			{
				List<Argument> lParams = new List<Argument>();

				lParams.Add(
					new Argument()
					{
						Name = "routineResponse",
						Value = routineResponse,
						Type = "RoutineResponse"
					}
				);

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, lParams), LogLevel.INFORMATION);
			}
			// When OutputArg is null both strings are null and are passed on as such; otherwise
			// OutputArg must hold at least three entries or the indexer throws.
			string lstResult = routineResponse.OutputArg?[1].Value.ToString();

			string lstLinesStatus = routineResponse.OutputArg?[2].Value.ToString();

			// The order of these calls is the order the statuses are pushed: cleared, finished,
			// device result, the 122V key, then line status.
			UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_CLEARED");
			UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_FINISHED");

			UpdateTestStatus(lstResult);

			UpdateTestStatus("Result.TestStatusValue.DTSF_GEN_122V");

			UpdateTestStatus(lstLinesStatus);


			DTSFResult lResult = new DTSFResult { Success = true };
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
															MessageSuffixes.MSG_RET,
															_className,
															lMethodName,
															null, new ReturnValue() { Type = "DTSFResult", Value = lResult }), LogLevel.INFORMATION);
			return lResult;
		}

		private DTSFResult ReportError(int errorCode)
		{
			string lMethodName = "ReportError";


			if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
			{
				List<Argument> lParams = new List<Argument>();

				lParams.Add(new Argument() { Name = "errorCode", Value = errorCode, Type = "int" });

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER, _className, lMethodName, lParams), LogLevel.INFORMATION);
			}

			// Convert the error, locate it in the metadata and display.			

			string lErrorId = "Already done";

			// The error text comes from the metadata's DIAG_SECTION, matching the StatusInfo entry
			// whose Key equals errorCode.
			DTSFSectionMetadata lSectionMetadata = _metadata.SectionInfo.Find(s => s.Type == DTSFFeatureSectionType.DIAG_SECTION);
			if (lSectionMetadata != null)
			{
				StatusInfoMetadata lStatus = lSectionMetadata.StatusInfo.Find(e => e.Key == errorCode);

				if (lStatus != null)
				{
					// Example: errorCode 5 with a StatusInfo entry keyed 5 shows that entry's
					// Mnemonic; with no section or no match, the default id above is shown
					// instead.
					lErrorId = lStatus.Mnemonic;
				}
			}


			UpdateTestStatus(lErrorId);

			// ErrorDesc always carries the raw numeric code, e.g. "5", whether or not a mnemonic
			// was found.
			DTSFResult lResult = new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR,
															MessagePrefixes.MPG_METHOD_EXIT,
															_className,
															lMethodName,
															null, new ReturnValue() { Type = "DTSFResult", Value = lResult }), LogLevel.ERROR);
			return lResult;
		}

		protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata,
						  DTSFSectionMetadata sectionMetadata)
		{
			string lMethodName = "PopulateInput";

			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_ENTER,
				_className, lMethodName), LogLevel.INFORMATION);

			// The base builds the input from metadata; only array inputs are customised below, any
			// other input is returned unchanged.
			DTSFInput lResult = base.PopulateInput(inputMetadata, sectionMetadata);

			// From this point we can customize anything.
			DTSFArrayInput lArray = lResult as DTSFArrayInput;
			if (lArray != null)
			{
				foreach (DTSFInput lElement in lArray.Elements)
				{
					// A null element makes the switch value null, which matches no case, so it is
					// skipped; elements with other ids keep whatever command the base assigned.
					switch (lElement?.Id)
					{
						case "0308":
							lElement.PerformActionCommand = EnableCommand;
							break;
						case "0314":
							lElement.PerformActionCommand = DisableCommand;
							break;
					}
				}
			}


			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, MessagePrefixes.MPG_METHOD_EXIT, _className,
				lMethodName, null, new ReturnValue() { Type = "DTSFInput", Value = lResult }), LogLevel.INFORMATION);
			return lResult;
		}
		#region Local methods
		private int ExecuteRoutine_040E()
		{
			// The routine id is sent as a big-endian hex byte string; only the ReturnCode is kept,
			// any output arguments are ignored.
			RoutineResponse lRoutineResponse = _dataService.Execute(HexConversion.ConvertUint32ToHexBytesString(Convert.ToUInt32(0x040E), ByteOrder.BigEndian), null, false);
			return lRoutineResponse.ReturnCode;
		}
		
		
		private RoutineResponse ExecuteRoutine_0302()
		{
			// Returns the whole response because the caller reads both ReturnCode and the output
			// arguments.
			return _dataService.Execute(HexConversion.ConvertUint32ToHexBytesString(Convert.ToUInt32(0x0302), ByteOrder.BigEndian), null, false);
		}


		
		private RoutineResponse ExecuteRoutine_0314()
		{
			return _dataService.Execute(HexConversion.ConvertUint32ToHexBytesString(Convert.ToUInt32(0x0314), ByteOrder.BigEndian), null, false);
		}

		
		private int ExecuteRoutine_040E_1()
		{
			// Sends the same routine as ExecuteRoutine_040E and likewise returns only the
			// ReturnCode.
			RoutineResponse lRoutineResponse = _dataService.Execute(HexConversion.ConvertUint32ToHexBytesString(Convert.ToUInt32(0x040E), ByteOrder.BigEndian), null, false);
			return lRoutineResponse.ReturnCode;
		}

		#endregion Local methods

	}
}
