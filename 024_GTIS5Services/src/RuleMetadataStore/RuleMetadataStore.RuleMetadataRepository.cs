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
				// Doubling single quotes keeps a key like O'Brien inside the quoted literal in the
				// query. A null key passes through as null.
				string escapedKey = ruleKey?.Replace("'", "''");
				string query = string.Format(DBConstants.RuleQuery, escapedKey);
				string json = _metadataService.SystemMetadata.ExecuteQuery(query);
				// An empty or whitespace result means no rule was found, and the method returns
				// null.
				if (!string.IsNullOrWhiteSpace(json))
				{
					ruleMetadata = JsonConvert.DeserializeObject<RuleMetadata>(json);
				}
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
