using MetadataServices.Models;
using System.Collections.Generic;
using System.Linq;

namespace MetadataServices.Metadata
{
    /// <summary>
    /// Provides specific interface functions for functionalities which are NOT driven from the metadata DB but can be shared across.
    /// Ex : Except metadata everything else (stored in customer DB, local text files, AES encrypted json etc).
    /// Implementations  must share the data across the DLL via these interface functions.
    /// </summary>
    public interface IApplicationMetadataService
    {
        /// <summary>
        /// Returns the product categories that are supported; the list is kept outside the metadata
        /// DB.
        /// </summary>
        List<string> GetSupportedProductCategories();

        List<SupportedProductProperties> GetSupportedProducts();

        List<string> GetDiagSessionOTAParameters();
        /// <summary>
        /// Replaces or updates the stored OTA parameter list for diagnostic sessions;
        /// GetDiagSessionOTAParameters reads the same data back.
        /// </summary>
        void UpdateDiagSessionOTAParameters(List<string> parameters);
    }
}
