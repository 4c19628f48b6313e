using System;
using MetadataServices.Metadata;


using Newtonsoft.Json;
using MetadataServices.Models;
using Common.Models;
using Common;
using Applications.Core;

/**
 * This service class provides the ability to access information from the Zenvivan databases.
 * */
namespace EltaNia.Services
{
    /// <summary>
    /// Reads rule records from the system metadata database through the injected metadata service.
    /// </summary>
    public class ZenvivanDBService
    {
        /**
         * The _metadataService field is a reference to the MetadataService class.
         * */
        protected readonly IMetadataService _metadataService;

        /**
         * This is the constructor for the ZenvivanDBService that assigns the metadataService to the metadata service class field.
         * */
        public ZenvivanDBService(IMetadataService metadataService)
        {
            _metadataService = metadataService;
        }


        /**
         * This method receives the rule id as an argument and then builds the query that will be used to access
         * the rule from the metadata.  It then, inside a try catch block, attempts to access the records
         * using the metadataService SystemMetadata attribute.  The records that are returnd are then deserialized into a ruleMD object.  
         * The method then returns the RuleMetadata object.  If there is an error, the error is logged, and a null is returned.
         * */
        public RuleMetadata GetRuleMetadata(string id)
        {
            RuleMetadata? ruleMD = null;

            try
            {
                // The rule whose id this is, read from the Rules table with the id as a parameter;
                // null when there is no such rule.
                ruleMD = _metadataService.SystemMetadata.GetRuleMetadata(id);

            }
            catch (Exception ex)
            {
                // Every failure, whether in the query or in deserialization, is logged and
                // swallowed, so a null return means either no rule or an error.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }


            return ruleMD;
        }

    }
}
