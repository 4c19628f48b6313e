/*
 * Adds writing commissioning values, keyed by string, to the Norledor feature service contract.
 */
using TorveTro.Services.Feature;
using System.Collections.Generic;

namespace TorveTro.Services
{
    public interface ICommissioningServices : INorledorFeatureService
    {
        void WriteCommissioningData(Dictionary<string, object> values);
    }
}
