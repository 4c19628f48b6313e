/*
 * Declares a lookup that returns an IWebservice for a given service-type string.
 */
namespace WebServices.Factory
{
    public interface IWebserviceFactory
    {
        IWebservice Get(string serviceType);
    }
}
