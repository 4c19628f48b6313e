/*
 * Runs a feature's Monitor section as a start/stop test. ReadInitialState registers that section's
 * monitor ids with the shared monitor service; Log sections are not registered. StartStopTest,
 * Startup and Shutdown call the base class's StartMonitoring and StopMonitoring. StartStopTest
 * reports Success false, logging any exception, when a precondition fails or the call throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;

namespace DtsfSectionMonitor
{
	internal class DtsfSectionFeatureService : DTSFService
	{
		/// <summary>
		/// Source name written into every log message of this class.
		/// </summary>
		private readonly string _logSource;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public DtsfSectionFeatureService(string name, IDataService dataService, IMetadataService metadataService)
			: base(name, dataService, metadataService)
		{
			_logSource = StringResources.GetString(64);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override DTSFFeature ReadInitialState()
		{
			_feature = base.ReadInitialState();
			// The first Monitor section, or null; a null section or id list skips registration.
			EltaNia.Models.Metadata.DTSFSectionMetadata monitorSection = _metadata.SectionInfo.Find(section => section.Type == EltaNia.Models.Feature.DTSF.DTSFFeatureSectionType.Monitor);
			if (monitorSection?.Monitors != null)
			{
				foreach (string monitorId in monitorSection.Monitors)
				{
					_monitorService.AddParameter(monitorId);
				}
			}
			return _feature;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override DTSFResult StartStopTest(DTSFInput input)
		{
			string methodName = StringResources.GetString(114);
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
			result.Success = false;
			try
			{
				// A running test can only be stopped and a stopped one only started. For example,
				// a stopped test whose start precondition fails returns Success false.
				if (base.IsTestRunning && CheckStopPrecondition())
				{
					// The flag changes only after StopMonitoring returns, so an exception leaves
					// the test marked running.
					StopMonitoring();
					base.IsTestRunning = false;
					result.Success = true;
				}
				else if (!base.IsTestRunning && CheckStartPrecondition())
				{
					StartMonitoring();
					base.IsTestRunning = true;
					result.Success = true;
				}
			}
			catch (Exception exceptionObj)
			{
				// Logged and swallowed; the caller sees only Success false.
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
		public override void Shutdown()
		{
			// Uses the same helpers as StartStopTest but leaves IsTestRunning unchanged.
			StopMonitoring();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override void Startup()
		{
			StartMonitoring();
		}
	}
}
