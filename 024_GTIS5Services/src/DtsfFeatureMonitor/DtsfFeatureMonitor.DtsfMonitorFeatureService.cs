/*
 * Watches a feature's Monitor and Log sections together. ReadInitialState loads the feature and
 * registers each id listed in those two sections with the shared monitor service. StartStopTest,
 * Startup and Shutdown then start or stop that monitor. StartStopTest switches on the running flag
 * and logs entry, exit and any exception instead of throwing. ReadMonitorParameterCallBack reads
 * the current values of every registered parameter for the UI. Ids are registered only in
 * ReadInitialState, so it should run before a start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace DtsfFeatureMonitor
{
	internal class DtsfMonitorFeatureService : DTSFService
	{
		/// <summary>
		/// Source name written into every log message of this class, read once from the string
		/// resources.
		/// </summary>
		private readonly string _logSource;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DtsfMonitorFeatureService(string name, IDataService dataService, IMetadataService metadataService)
			: base(name, dataService, metadataService)
		{
			_logSource = StringResources.GetString(64);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override DTSFFeature ReadInitialState()
		{
			// The base result is kept in _feature and returned unchanged; this override only adds
			// registrations.
			_feature = base.ReadInitialState();
			// Find returns the first section of each type or null, so a missing section, or one
			// with no id list, is skipped by the checks below.
			EltaNia.Models.Metadata.DTSFSectionMetadata monitorSection = _metadata.SectionInfo.Find(section => section.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Monitor);
			EltaNia.Models.Metadata.DTSFSectionMetadata logSection = _metadata.SectionInfo.Find(section => section.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Log);
			if (monitorSection?.Monitors != null)
			{
				foreach (string monitorId in monitorSection.Monitors)
				{
					// Monitor ids are added first and Log ids after them, each in metadata order.
					_monitorService.AddParameter(monitorId);
				}
			}
			if (logSection?.Logs != null)
			{
				foreach (string logId in logSection.Logs)
				{
					_monitorService.AddParameter(logId);
				}
			}
			return _feature;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override DTSFResult StartStopTest(DTSFInput input)
		{
			string methodName = StringResources.GetString(114);
			// The argument list is built only when verbose logging is on; the exit message below
			// is built without this check.
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
			{
				List<Argument> arguments = new List<Argument>
				{
					new Argument
					{
						Name = StringResources.GetString(144),
						Value = input,
						Type = StringResources.GetString(158)
					}
				};
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, StringResources.GetString(180), _logSource, methodName, arguments, null, null), Applications.Core.LogLevel.Verbose);
			}
			DTSFResult result = new DTSFResult();
			// Success stays false unless a branch completes. For example, a running test whose
			// stop precondition fails matches neither branch.
			result.Success = false;
			try
			{
				if (base.IsTestRunning && CheckStopPrecondition())
				{
					// Stopped without clearing: the Monitor and Log ids registered once by
					// ReadInitialState stay for the next start. The flag changes only after the
					// stop returns, so an exception leaves the test marked as running.
					_monitorService.Stop();
					base.IsTestRunning = false;
					result.Success = true;
				}
				else if (!base.IsTestRunning && CheckStartPrecondition())
				{
					// IsTestRunning is set only after StartMonitoring returns, so a failed start
					// leaves the test marked stopped.
					StartMonitoring();
					base.IsTestRunning = true;
					result.Success = true;
				}
			}
			catch (Exception exceptionObj)
			{
				// Exceptions are logged, not rethrown; the caller sees only Success false.
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, StringResources.GetString(200), _logSource, methodName, null, null, exceptionObj), Applications.Core.LogLevel.Error);
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, StringResources.GetString(260), _logSource, methodName, null, new ReturnValue
			{
				Type = StringResources.GetString(280),
				Value = result
			}, null), Applications.Core.LogLevel.Verbose);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void ReadMonitorParameterCallBack()
		{
			string methodName = StringResources.GetString(304);
			if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Verbose))
			{
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, StringResources.GetString(180), _logSource, methodName, null, null, null), Applications.Core.LogLevel.Verbose);
			}
			try
			{
				if (_monitorService.Parameters != null)
				{
					// Ids are taken in the monitor service's order and read in one call; a null
					// parameter list skips the read.
					List<string> parameterIds = _monitorService.Parameters.Select(parameter => parameter.ID).ToList();
					// The read is given CancellationToken.None, so it cannot be cancelled from
					// here.
					_dataService.Read(parameterIds, ReadWriteFlags.UI, true, CancellationToken.None);
				}
			}
			catch (Exception exceptionObj)
			{
				// A failed read is logged and swallowed, so the exit log below still runs.
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, StringResources.GetString(200), _logSource, methodName, null, null, exceptionObj), Applications.Core.LogLevel.Error);
			}
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Verbose, StringResources.GetString(260), _logSource, methodName, null, null, null), Applications.Core.LogLevel.Verbose);
		}

		/// <summary>
		/// Neither Shutdown nor Startup changes IsTestRunning, so the flag keeps its last
		/// StartStopTest value across them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Shutdown()
		{
			// Leaving the tab stops without clearing, as a stopped run does, so Startup reads the Log ids again.
			_monitorService.Stop();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Startup()
		{
			// Resumes monitoring with whatever ids are registered.
			StartMonitoring();
		}
	}
}
