/*
 * Enumerates the kinds of web service; UNKNOW is the default value, zero.
 */
using WebServices.REST;

namespace WebServices
{
    public enum WebServiceType
    {
        UNKNOW,
        REST,
        SOAP,
    }
}
