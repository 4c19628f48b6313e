using Common.Exceptions;
using System.Collections.Generic;
using WebServices.REST;

namespace WebServices.Factory
{
    /// <summary>
    /// Remember this is for lifetime for the whole Application!!!
    /// If you want lifetime for the request you need to pattern this as Dependency Injection
    /// </summary>
    public class WebserviceFactory : IWebserviceFactory
    {
        private readonly Dictionary<string, IWebservice> _vehicles;

        public WebserviceFactory()
        {
            _vehicles = new Dictionary<string, IWebservice>();
        }

        /// <summary>
        /// Only the predefined REST type can be created here; any other uncached type throws
        /// DiagnosticException. A null serviceType makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public IWebservice Get(string serviceType)
        {
            IWebservice vehicle;

            // The cache is checked first, so repeated calls with the same type return the same
            // instance for as long as this factory lives.
            if (_vehicles.ContainsKey(serviceType))
                vehicle = _vehicles[serviceType];
            else if (serviceType == WebManagedServicesResources.PredefinedRESTWebserviceType)
            {
                vehicle = new RestFulWebservice(null);
                // The new client is cached before it is returned, so it is created once per type.
                _vehicles.Add(serviceType, vehicle);
            }
            else throw new DiagnosticException(WebManagedServicesResources.PredefinedNewWebserviceTypeCreationMessagePrefix + serviceType + WebManagedServicesResources.PredefinedNewWebserviceTypeCreationMessagePostfix);
            return vehicle;
        }
    }
}
