/*
 * Wraps a REST calibration service behind five async calls that share one request pattern. Each
 * call builds query parameters and request headers, reads an endpoint URL from the configuration,
 * and sends a GET through RestFulWebservice.ExecuteAPI. A single-slot semaphore makes all calls on
 * one instance run one at a time. Failures are logged and turned into a null or false result,
 * except in the file transfer, which logs and rethrows. JSON results are either returned raw,
 * parsed as a flat string dictionary, or parsed into RootObject and reduced to its revision list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EltaNia.Models.Metadata;
using Applications.Core;
using BaseServices.Services;
using CommServices.Services;
using Common;
using MetadataServices.Services;
using Newtonsoft.Json;
using WebServices.REST;

namespace EltaNia.Services
{
    /// <summary>
    /// Passes Guid.Empty and a new RestFulWebservice to the base class; every method later casts
    /// _webService back to RestFulWebservice, so that cast only holds while the constructor keeps
    /// supplying this type.
    /// </summary>
    internal class CalOverWebWebservicesWrapper : WebServiceWrapper
    {
        /// <summary>
        /// Created with initial and maximum count 1, so at most one request per instance is in
        /// flight and later callers wait asynchronously in WaitAsync.
        /// </summary>
        private readonly SemaphoreSlim _requestLock;

        internal CalOverWebWebservicesWrapper(IWebServiceConfiguration configuration) : base(Guid.Empty, configuration, new RestFulWebservice())
        {
            this._requestLock = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Returns the parsed key/value pairs, or null when the response is missing, unsuccessful
        /// or empty, or when any step throws. Its query key set matches
        /// ExecuteCalibrationDownloadCheck; only the constant value of the first entry differs.
        /// </summary>
        internal async Task<Dictionary<String, String>> ExecuteIsCalibrationRevisionAvailable(String accessToken, String calibrationVersionCode, String userName)
        {
            // Stays null unless parsing succeeds, and null is also the failure result.
            Dictionary<String, String> list = null;

            // The wait sits outside the try so that the finally releases only a slot this call
            // actually acquired; a Release without a matching acquire would push the count past
            // its maximum of 1 and throw.
            await this._requestLock.WaitAsync();

            try
            {
                // The first entry's key is shared by all Base_URL methods, but each method sends a
                // different constant value for it.
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39812), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(34052) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(36464), calibrationVersionCode },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39828), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(25542) }
                };

                // The same five header keys appear in every method; the fourth header's value
                // differs only in the Zenvivan variant.
                Dictionary<string, string> requestHeaders = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39846), userName },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39866), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39892), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39936), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39968) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(38660), accessToken }
                };

                // If the configuration is not a CalOverWebServiceConfiguration, the as-cast yields
                // null and reading Base_URL throws. The catch below logs it and the method returns
                // null.
                String apiURL = (this._webServiceConfiguration as CalOverWebServiceConfiguration).Base_URL;

                IWebServiceRequestData wsRequest = new WebServiceRequestData()
                {
                    EndPointURI = apiURL,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = requestHeaders,
                };

                // No second argument is passed. The result is checked for null below rather than
                // assumed.
                IWebServiceResponseData wsResponse = await (this._webService as RestFulWebservice).ExecuteAPI(wsRequest, null);

                // All three conditions must hold before the body is read; otherwise the result
                // stays null without any log entry.
                if (wsResponse != null && wsResponse.Success && wsResponse.Data != null)
                {
                    // Trim removes every leading and trailing '[' or ']' character, so a
                    // one-element array such as [{"a":"b"}] becomes {"a":"b"} and parses as a
                    // single object.
                    String dataString = wsResponse.Data.OutputString.Trim(new[] { '[', ']' });
                    // Deserializing into Dictionary<string, string> expects a flat object whose
                    // values fit strings; a parse exception goes to the catch and leaves the
                    // result null.
                    list = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataString);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so callers see only the null result.
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            finally
            {
                // Runs on success and on failure, so a thrown request never leaves the semaphore
                // held and blocks later calls.
                this._requestLock.Release();
            }

            // Null means the call failed or the body was not usable; callers need to check for it.
            return list;
        }

        /// <summary>
        /// Looks up revisions by software part number against Zenvivan_Base_URL rather than
        /// Base_URL. Returns null on any failure, or when DataArea or revisionList is missing from
        /// the body.
        /// </summary>
        internal async Task<List<Revision>> ExecuteIsCalibrationRevisionAvailable_ZenvivanVersion(String accessToken, String swPartnumber, String userName)
        {
            // Holds the whole parsed body; only its nested revision list is returned.
            RootObject list = null;

            await this._requestLock.WaitAsync();

            try
            {
                // Sends only the part number, unlike the Base_URL methods, which send three or
                // more entries.
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39980), swPartnumber },
                };

                // Same header keys as the other methods, but the fourth header carries a different
                // constant value.
                Dictionary<string, string> requestHeaders = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39846), userName },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39866), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39892), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39936), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40008) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(38660), accessToken }
                };

                // Reads a separate endpoint from the same configuration object; the cast fails the
                // same way as in the Base_URL methods.
                String apiURL = (this._webServiceConfiguration as CalOverWebServiceConfiguration).Zenvivan_Base_URL;

                IWebServiceRequestData wsRequest = new WebServiceRequestData()
                {
                    EndPointURI = apiURL,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = requestHeaders,
                };

                IWebServiceResponseData wsResponse = await (this._webService as RestFulWebservice).ExecuteAPI(wsRequest, null);

                if (wsResponse != null && wsResponse.Success && wsResponse.Data != null)
                {

                    String dataString = wsResponse.Data.OutputString.Trim(new[] { '[', ']' });
                    // Unlike the dictionary methods, this one maps the trimmed body onto the
                    // RootObject model.
                    list = JsonConvert.DeserializeObject<RootObject>(dataString);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            finally
            {
                this._requestLock.Release();
            }

            // The null-conditional chain returns null when the parse failed or when DataArea or
            // revisionList is absent, and never throws here.
            return list?.DataArea?.revisionList;
        }

        /// <summary>
        /// Returns the response text unparsed. Its query has only two entries: the operation
        /// constant and the version code.
        /// </summary>
        internal async Task<String> ExecuteCalibrationHistory(String accessToken, String calibrationVersionCode, String userName)
        {
            String response = null;

            await this._requestLock.WaitAsync();

            try
            {
                // Omits the third entry that the revision and download checks send.
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39812), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40028) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(36464), calibrationVersionCode }
                };

                Dictionary<string, string> requestHeaders = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39846), userName },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39866), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39892), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39936), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39968) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(38660), accessToken }
                };

                String apiURL = (this._webServiceConfiguration as CalOverWebServiceConfiguration).Base_URL;

                IWebServiceRequestData wsRequest = new WebServiceRequestData()
                {
                    EndPointURI = apiURL,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = requestHeaders,
                };

                IWebServiceResponseData wsResponse = await (this._webService as RestFulWebservice).ExecuteAPI(wsRequest, null);

                if (wsResponse != null && wsResponse.Success && wsResponse.Data != null)
                {
                    // The output is not trimmed of brackets, so callers receive the body exactly
                    // as ExecuteAPI produced it.
                    response = wsResponse.Data.OutputString;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            finally
            {
                this._requestLock.Release();
            }

            return response;
        }

        /// <summary>
        /// Same shape as ExecuteCalibrationRevisionAvailable, apart from the constant value of the
        /// first query entry; it returns the parsed flat dictionary or null.
        /// </summary>
        internal async Task<Dictionary<String, String>> ExecuteCalibrationDownloadCheck(String accessToken, String calibrationVersionCode, String userName)
        {
            Dictionary<String, String> list = null;

            await this._requestLock.WaitAsync();

            try
            {
                // The first entry carries this method's own constant value; the version code and
                // the third entry match the revision check.
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39812), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40068) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(36464), calibrationVersionCode },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39828), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(25542) }
                };

                Dictionary<string, string> requestHeaders = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39846), userName },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39866), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39892), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39936), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39968) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(38660), accessToken }
                };

                String apiURL = (this._webServiceConfiguration as CalOverWebServiceConfiguration).Base_URL;

                IWebServiceRequestData wsRequest = new WebServiceRequestData()
                {
                    EndPointURI = apiURL,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = requestHeaders,
                };

                IWebServiceResponseData wsResponse = await (this._webService as RestFulWebservice).ExecuteAPI(wsRequest, null);

                if (wsResponse != null && wsResponse.Success && wsResponse.Data != null)
                {
                    String dataString = wsResponse.Data.OutputString.Trim(new[] { '[', ']' });
                    list = JsonConvert.DeserializeObject<Dictionary<string, string>>(dataString);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }
            finally
            {
                this._requestLock.Release();
            }

            return list;
        }

        /// <summary>
        /// Asks for a FILE response and passes outputFilePath to ExecuteAPI; what happens to the
        /// body is left to that call. It returns true only when a successful response with data
        /// comes back.
        /// </summary>
        internal async Task<Boolean> ExecuteCalibrationFileTransfer(String accessToken, String calibrationVersionCode, String userName, String outputFilePath,
           String fileID, String toolInstance)
        {
            // Defaults to false, so a response that is null, unsuccessful or empty yields false
            // without an exception.
            Boolean dataString = false;
            await this._requestLock.WaitAsync();

            try
            {
                // Seven entries: the three from the download check plus toolInstance, two
                // constant-valued entries, and fileID.
                Dictionary<string, string> queryParams = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39812), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40120) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(36464), calibrationVersionCode },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39828), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(25542) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40170), toolInstance },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40198), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(11530) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(40208), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13214) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(5000), fileID }
                };

                Dictionary<string, string> requestHeaders = new Dictionary<string, string>
                {
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39846), userName },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39866), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39892), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39884) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39936), j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(39968) },
                    { j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(38660), accessToken }
                };

                String apiURL = (this._webServiceConfiguration as CalOverWebServiceConfiguration).Base_URL;

                // This request alone sets ExpectedResponseDataType to FILE and supplies
                // OverwriteOutputFilePath.
                IWebServiceRequestData wsRequest = new WebServiceRequestData()
                {
                    EndPointURI = apiURL,
                    ExpectedResponseDataType = ResponseDataType.FILE,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = requestHeaders,
                    OverwriteOutputFilePath = outputFilePath
                };

                IWebServiceResponseData wsResponse = await (this._webService as RestFulWebservice).ExecuteAPI(wsRequest, null);

                // Only the presence of data is checked; no content is read here.
                if (wsResponse != null && wsResponse.Success && wsResponse.Data != null)
                {
                    dataString = true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
                // Unlike the other methods, this one rethrows after logging, so callers must
                // handle exceptions. The finally still releases the semaphore first.
                throw;
            }
            finally
            {
                this._requestLock.Release();
            }

            return dataString;
        }
    }
}
