/*
 * The result of a web service call, with its data type, success flag, error code and payload,
 * settable only within its assembly.
 */
namespace WebServices.REST
{
    public class WebServiceResponseData : IWebServiceResponseData
    {
        public ResponseDataType DataType { get; internal set; }

        public bool Success { get; internal set; }

        public int ErrorCode { get; internal set; }

        public APIResult Data { get; internal set; }
    }
}
