/*
 * Looks up the rule metadata for a diagnostic module ID by formatting the ID into a stored query,
 * running it through the system metadata service and deserializing the JSON text it returns. The
 * instance holds only the metadata service passed to its constructor, so calls share no other
 * state. Failures are logged and end in a null result rather than an exception.
 */
using Newtonsoft.Json;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace RalviNex.Services
{
    /// <summary>
    /// OTISDBService object.
    /// </summary>
    internal class OTISDBService
    {
        /// <summary>
        /// Class label written into every log message this service produces.
        /// </summary>
        protected string _className = "OTISDBService";

        private readonly IMetadataService _metadataService;

        /// <summary>
        /// Initializes a new instance of the <see cref="OTISDBService"/> class.
        /// </summary>
        /// <param name="metadataService"> IMetadataService object. </param>
        public OTISDBService(IMetadataService metadataService)
        {
            // Every query in GetRuleMetadata goes through this service's SystemMetadata, so it
            // must be set before any lookup.
            _metadataService = metadataService;
        }


        /// <summary>
        /// Gets the Query string for Rule based
        /// </summary>
        /// <param name="id">Diagnostic Module ID</param>
        /// <returns>Common.Models.RuleMetadata </returns>
        public RuleMetadata GetRuleMetadata(string id)
        {
            string methodName = "GetRuleMetadata";
            // The argument list is only built when informational logging is on, so nothing is
            // allocated when that level is off.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INF))
            {
                List<Argument> arguments =
                                new List<Argument>()
                                {
                                        new Argument()
                                        {
                                                Name = "id",
                                                Value = id,
                                                Type = "String"
                                        }
                                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INF,
                                                                     "Executing function",
                                                                     _className,
                                                                     methodName,
                                                                     arguments), Applications.Core.LogLevel.INF);
            }
            // Stays null when the query output is blank or when any step below throws.
            RuleMetadata result = null;

            try
            {
                // Single quotes are doubled before the ID is placed in the query text, so "a'b"
                // becomes "a''b" and stays inside a quoted literal. A null ID is passed on as
                // null, and string.Format renders that as empty text.
                string ruleQuery = string.Format(MetadataServices.Models.DBConstants.RuleQuery, id?.Replace("'", "''"));
                string rulesQueryOutput = _metadataService.SystemMetadata.ExecuteQuery(ruleQuery);

                // Empty or whitespace-only output skips deserialization and leaves the result
                // null.
                if (!string.IsNullOrWhiteSpace(rulesQueryOutput))
                {
                    result = JsonConvert.DeserializeObject<RuleMetadata>(rulesQueryOutput);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers see only a null result.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERR,
                                                                     "Logical error occured.",
                                                                     _className,
                                                                     methodName,
                                                                     null,
                                                                     null,
                                                                     ex), Applications.Core.LogLevel.ERR);
            }

            // This return log is written on success and after a caught error alike.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INF,
                        "Returning value",
                        _className,
                        methodName,
                        null,
                        new ReturnValue
                        {
                            Type = "List<RuleMetadata>",
                            Value = result
                        }), Applications.Core.LogLevel.INF);
            return result;
        }
    }
}
