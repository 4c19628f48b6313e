using System;
using System.Runtime.CompilerServices;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;

namespace RuleMetadataStore
{
	/// <summary>
	/// Looks up rule metadata stored as JSON through the system metadata query service.
	/// </summary>
	internal class RuleMetadataRepository
	{
		private readonly IMetadataService _metadataService;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RuleMetadataRepository(IMetadataService metadataService)
		{
			_metadataService = metadataService;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RuleMetadata GetRuleMetadata(string ruleKey)
		{
			RuleMetadata ruleMetadata = null;
			try
			{
				// The rule stored under the key, read by id from the Rules table; null when there is
				// none.
				ruleMetadata = _metadataService.SystemMetadata.GetRuleMetadata(ruleKey);
			}
			catch (Exception exceptionObj)
			{
				// Query and parse errors are logged and swallowed, so callers get null for both a
				// missing rule and a failure.
				MsgLogger.Instance.Log(exceptionObj, Applications.Core.LogLevel.Error);
			}
			return ruleMetadata;
		}
	}
}
