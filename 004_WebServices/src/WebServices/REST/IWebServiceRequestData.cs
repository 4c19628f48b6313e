using System.Collections.Generic;
using System.Net.Http;

namespace WebServices.REST
{
	public interface IWebServiceRequestData
	{
        /// <summary>
        /// only combines with base url defined in service provider,give me complete url if no base url is avilable e.g. https://www.google.com/search?q=foo&source=lnms&tbm=isch&sa=X&ved=0ahUKEwj_6Jib7vbfAhUBgisKHcvhCXQQ_AUIDygC&biw=1920&bih=969
        /// </summary>
        string EndPointURI { get; }

        /// <summary>
        /// Only these four HTTP verbs are modelled; others cannot be requested.
        /// </summary>
        RequestMethod MethodType { get; }
        /// <summary>
        /// Settable so the caller can switch between text, raw bytes or a saved file before
        /// execution.
        /// </summary>
        ResponseDataType ExpectedResponseDataType { get; set; }

        /// <summary>
        /// Only required for FileStream type, stream will be saved in this file. its a relative path.
        /// e.g. ./bin/API1/Downloads/Response.html
        /// </summary>
        string OverwriteOutputFilePath { get; set; }

        /// <summary>
        /// Carries the body for POST and PUT; GET and DELETE requests normally leave it unset.
        /// </summary>
        HttpContent HttpPayloadContent { get; }

        /// <summary>
        /// Query Paramethers will be added in same order as they are on Dictionary Itration.
        /// e.g. {  QParam1:QParam1Value , QParam2:QParam2Value } EndPointURI => EndPointURI?QParam1=QParam1Value&QParam2=QParam2Value" 
        /// </summary>
        Dictionary<string, string> QueryParameters { get; }


        /// <summary>
        /// Request Headers.
        /// e.g. { Header1:Header1Value , Header2:Header2Value }
        /// </summary>
		Dictionary<string, string> RequestHeaderParameters { get; } 
    }

	/// <summary>
	/// Values map by name onto the matching HttpMethod when the call is built.
	/// </summary>
	public enum RequestMethod
	{
		GET, POST , PUT , DELETE
	}
}
