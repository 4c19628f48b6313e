using System;
using System.Threading.Tasks;

namespace WebServices.REST
{
    /// <summary>
    /// An Rest-Ful Webservice abstraction
    /// </summary>
    public interface IRestFulWebservice : IWebservice
    {
        /// <summary>
        /// Executes the API
        /// </summary>
        Task<IWebServiceResponseData> ExecuteAPI(IWebServiceRequestData webServiceRequestInput, Action<IWebServiceDataTransferProgress> uploadDownloadMonitorCallback = null);
    }
}
