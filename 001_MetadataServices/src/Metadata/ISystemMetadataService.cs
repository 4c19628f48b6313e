using Common.Models;
using MetadataServices.Models;
using System.Collections.Generic;
using System.Data.SQLite;

namespace MetadataServices.Metadata
{
    public interface ISystemMetadataService
    {
        /// <summary>
        /// The caller picks the result type T; system, feature and parameter metadata are all
        /// fetched by string id.
        /// </summary>
        T GetSystemMetadata<T>(string id);

        T GetFeatureMetadata<T>(string id);


        T GetParameterProperties<T>(string id);

        List<string> GetAllParameterIds();

        /// <summary>
        /// Optional and mandatory SnR parameters are listed separately, each as a list of parameter
        /// ids.
        /// </summary>
        List<string> GetAllOptionalSnRParameters();
        List<string> GetAllMandatorySnRParameters();
        /// <summary>
        /// Unlike the generic getters above, rule metadata is returned as a fixed RuleMetadata
        /// type.
        /// </summary>
        RuleMetadata GetRuleMetadata(string id);
        /// <summary>
        /// Establish DB connection to fetch the metadata
        /// Avoids opening the connection to DB for fetching every metadata
        /// </summary>
        void OpenConnection();
        /// <summary>
        /// Close DB connection once all the metadata fetching is done
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Executes the query on Metadata DB
        /// </summary>
        /// <param name="query">The input query formed using SELECT, FROM and WHERE fields</param>
        string ExecuteQuery(string query);

        /// <summary>
        /// Unit-of-measure lookups are returned as dictionaries keyed by string identifiers.
        /// </summary>
        Dictionary<string, UOMFamily> GetUOMFamily();
        Dictionary<string, Unit> GetUnitsMetadata();
        Dictionary<string, UOMConversion> GetUOMConversion();
    }

    public static class SystemMetadataQueries
    {
        /// <summary>A query with values bound to its parameters; only the service over the metadata database has rows for it.</summary>
        public static string ExecuteQuery(this ISystemMetadataService service, string query, params SQLiteParameter[] parameters) =>
            (service as SystemMetadataService)?.ExecuteQuery(query, parameters);
    }
}
