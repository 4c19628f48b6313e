namespace WebServices{/// <summary>
/// Represents a generic web service entity used for routing inbound and outbound messages.
/// </summary>
public class Webservice:IWebservice{private readonly WebServiceType serviceType;/// <summary>
/// Initializes a new instance of the Webservice class.
/// </summary>
/// <param name="serviceType">The type of the web service.</param>
public Webservice(WebServiceType serviceType){this.serviceType=serviceType;}/// <summary>
/// Gets the type of the web service.
/// </summary>
public string Type{get{return serviceType.ToString();}}}}
