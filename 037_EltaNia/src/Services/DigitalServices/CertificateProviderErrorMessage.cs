using System.Net;
using System.Net.Http;
using EltaNia.Models.Feature.DTSF;
using BaseServices.Services;

namespace EltaNia.Services.DigitalServices
{
    /// <summary>
    /// Error message that also carries the HTTP status code of a failed certificate request.
    /// </summary>
    public class CertificateProviderErrorMessage : Applications.Core.DataModel.ErrorMessage
    {
        private int _httpStatusCode;
        internal int HttpStatusCode
        {
            get { return _httpStatusCode; }
            set { this.SetPropertyValue<int>(ref _httpStatusCode, value); }
        }
        /// <summary>
        /// The HTTP status is assigned to the field directly, so building the message raises no
        /// property change for it.
        /// </summary>
        public CertificateProviderErrorMessage(int errorCode, string message, int httpStatusCode)
            : base(errorCode, message)
        {
            _httpStatusCode = httpStatusCode;
        }
    }
}
