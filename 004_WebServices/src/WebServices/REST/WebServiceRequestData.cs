/*
 * A mutable container describing one web service call: its endpoint, HTTP method, payload, query
 * and header dictionaries, and expected response type.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace WebServices.REST
{
    public class WebServiceRequestData : IWebServiceRequestData
    {
        public string EndPointURI { get; set; }

        public RequestMethod MethodType { get; set; }

        public ResponseDataType ExpectedResponseDataType { get; set; }

        public string OverwriteOutputFilePath { get; set; }

        public HttpContent HttpPayloadContent { get; set; }

        public Dictionary<string, string> QueryParameters { get; set; }

        public Dictionary<string, string> RequestHeaderParameters { get; set; }

        /// <summary>
        /// By default a string response is expected and the output file path is null. Both
        /// dictionaries start null, not empty.
        /// </summary>
        public WebServiceRequestData()
        {
            ExpectedResponseDataType = ResponseDataType.String;
            OverwriteOutputFilePath = null;
        }
    }
}
