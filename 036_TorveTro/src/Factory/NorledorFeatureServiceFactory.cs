/*
 * Chooses which feature service will handle a feature id. The communicating feature gets the
 * commissioning service, and any other id gets the general Norledor feature service. Both are
 * built on the same data and metadata services passed in. The entry trace is written only when
 * trace-level logging is enabled, but the exit message is sent on both return paths without that
 * check.
 */
using System;
using System.Collections.Generic;
using Common;
using Applications.Core;
using Common.Models;
using BaseServices.Services;
using BaseServices.Factory;
using MetadataServices.Metadata;
using BaseServices.Models.PolByter;
using MessageType = BaseServices.Models.PolByter.MessageType;

namespace TorveTro.Factory
{
	internal class NorledorFeatureServiceFactory:BaseFeatureFactory
	{
		/// <summary>
		/// Class name put into every entry and exit log message, so log lines can be matched to
		/// this factory.
		/// </summary>
		private string _myClassName;
		public NorledorFeatureServiceFactory(string workingDir):base(workingDir)
		{
			_myClassName = "NorledorFeatureServiceFactory";
		}

		#region Public method

		/// <summary>
		/// Picks the service for a feature: the commissioning service for COMMUNICATING_FEATURE,
		/// the general Norledor service for every other id, including null or unknown ids.
		/// </summary>
		public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
		{
			string methodName = "Get";

			if(MsgLogger.Instance.CanLogMsg(LogLevel.L5_TRACE_METHOD))
			{
				// The argument list is allocated only inside this check, so no list is built when
				// tracing is off.
				List<Argument> argList = new List<Argument>();

				argList.Add(new Argument(){Name = "featureId",Value = featureId,Type = "string"});

				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L5_TRACE_METHOD, MessageType.METHOD_ENTRY, _myClassName, methodName, argList), LogLevel.L5_TRACE_METHOD);
			}

			IFeatureService retVal;

			// String == compares by value, so the id must match the constant exactly, including
			// letter case.
			if(featureId == Common.Models.Constants.COMMUNICATING_FEATURE)
			{
				retVal = new Services.CommissioningService(featureId, dataService, metadataService);
				MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L5_TRACE_METHOD, MessageType.METHOD_EXIT, _myClassName, methodName, null, new ReturnValue(){Type = "IFeatureService",Value = retVal}), LogLevel.L5_TRACE_METHOD);
				return retVal;
			}

			retVal = new Services.Feature.NorledorFeatureService(featureId, dataService, metadataService);
			MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L5_TRACE_METHOD, MessageType.METHOD_EXIT, _myClassName, methodName, null, new ReturnValue(){Type = "IFeatureService",Value = retVal}), LogLevel.L5_TRACE_METHOD);
			return retVal;
		}

		#endregion
	}
}
