/*
 * Wraps three calls to the Zenvivan Digital web service on a shared REST client: fetching a token,
 * uploading a file to generate certificates, and downloading a certificate from a URL. GetToken
 * posts the configured client id and returns the parsed JSON reply. GenerateCertificate takes an
 * access token from its caller and sends it as a bearer header. DownloadCertificate fetches
 * whatever URL it is given. All three wait on one semaphore, so an instance runs one request at a
 * time, and each logs any exception and returns null instead of throwing.
 */
using EltaNia.Models.Feature.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WebServices;
using WebServices.REST;

namespace EltaNia.Services
{
    /// <summary>
    /// Zenvivan Digital WebservicesWrapper
    /// </summary>
    internal class ZenvivanDigitalWebservicesWrapper : WebServiceWrapper
    {
        #region Private fields

        private string methodName;
        /// <summary>
        /// A count of one, with a maximum of one, lets a single call run at a time; concurrent
        /// callers of any of the three methods queue in WaitAsync until the running call releases
        /// in its finally block.
        /// </summary>
        private readonly SemaphoreSlim _wrapperSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// The base receives a new RestFulWebservice here, which is the type each method casts
        /// _webService back to before calling ExecuteAPI.
        /// </summary>
        internal ZenvivanDigitalWebservicesWrapper(IWebServiceConfiguration configuration) : base(Guid.Empty, configuration, new RestFulWebservice()) { }

        #endregion

        #region Internal APIs

        /// <summary>
        /// Returns the token reply as a flat string-to-string map, or null when the call fails, the
        /// reply is unsuccessful or has no data, or anything throws.
        /// </summary>
        internal async Task<Dictionary<string, string>> GetToken()
        {
            string logMsg = Resources.Strings.AQS_GetTokenFB;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODENTERED, methodName, logMsg, null, null, null), LogLevel.L6_TRACE);
            }
            Dictionary<string, string> responseData = null;
            // The wait comes before the try, so the finally releases only a slot this call
            // actually took.
            await _wrapperSemaphore.WaitAsync();
            try
            {
                // If the cast yields null, reading ClientId throws; the catch logs it and the
                // method returns null.
                ZenvivanDigitalWebServiceConfiguration zenvivanDigitalWebServiceConfiguration = _webServiceConfiguration as ZenvivanDigitalWebServiceConfiguration;
                var jsonPayload = new Dictionary<string, string>
                {
                    {"username" , zenvivanDigitalWebServiceConfiguration.ClientId }
                };

                // The body is a one-key JSON object whose "username" holds the configured
                // ClientId.
                var content = new StringContent(JsonConvert.SerializeObject(jsonPayload), Encoding.UTF8, "application/json"); ;
                var tokenUrl = zenvivanDigitalWebServiceConfiguration.Base_URL + ServiceConstants.ZENVIVAN_DIGITAL_TOKEN_URL;

                var tokenData = new WebServiceRequestData()
                {
                    EndPointURI = tokenUrl,
                    ExpectedResponseDataType = ResponseDataType.String,
                    MethodType = RequestMethod.POST,
                    HttpPayloadContent = content
                };
                IWebServiceResponseData data = await (_webService as RestFulWebservice).ExecuteAPI(tokenData);
                // On an unsuccessful or empty reply the method falls through without logging an
                // error, so null here is not distinguished from an exception.
                if (data != null && data.Success && data.Data != null)
                {
                    // Deserializing into string values means a reply holding nested objects or
                    // arrays throws, which the catch turns into a null result.
                    responseData = JsonConvert.DeserializeObject<Dictionary<string, string>>(data.Data.OutputString);
                }
            }
            catch(Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L2_ERROR, Resources.Strings.AQS_GetTokenFBError, methodName, logMsg, null, null, ex), LogLevel.L2_ERROR);
            }
            finally
            {
                // Releasing in finally keeps an exception from leaving the semaphore held, which
                // would block every later call on this instance.
                _ = _wrapperSemaphore.Release();
            }
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODEXITED, methodName, logMsg, null, new ReturnValue() { Type = ServiceConstants.CONST_STR_DICTIONARY, Value = responseData }, null), LogLevel.L6_TRACE);

            return responseData;
        }

        /// <summary>
        /// The result pairs the service's ErrorCode with the certificate list parsed from the
        /// reply; the list is null when the reply was unsuccessful or had no data. The whole tuple
        /// is null when an exception was caught.
        /// </summary>
        internal async Task<Tuple<int, List<GeneratedCertificateData>>> GenerateCertificate(string accessToken, string systemSerialNumber, string filepath)
        {
            string logMsg = Resources.Strings.AQS_GenerateCertificateFB;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = ServiceConstants.CONST_STR_ACCESTOKEN, Value = accessToken, Type = ServiceConstants.CONST_STR_STRING });
                args.Add(new Argument() { Name = Resources.Strings.AQS_SystemSerialNumber, Value = systemSerialNumber, Type = ServiceConstants.CONST_STR_STRING });
                args.Add(new Argument() { Name = Resources.Strings.AQS_Filepath, Value = filepath, Type = ServiceConstants.CONST_STR_STRING });
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODENTERED, methodName, logMsg, null, null, null), LogLevel.L6_TRACE);
            }

            // Stays null unless one of the two branches below assigns it, so a throw before the
            // request leaves the caller with null.
            Tuple<int,List<GeneratedCertificateData>> responseData = null;
            await _wrapperSemaphore.WaitAsync();
            try
            {
                // A missing or unreadable file throws here; the catch logs it and the method
                // returns null without contacting the service.
                StreamContent streamContent = new StreamContent(File.OpenRead(filepath));

                streamContent.Headers.ContentType = new MediaTypeHeaderValue(ServiceConstants.GEN_CERT_FILE_CONTENT_TYPE);

                // The form carries four parts: the file stream under its own file name, the serial
                // number, a client-id field filled from ServiceConstants.BYTEARRAY, and a fixed
                // file-type value.
                var multipart = new MultipartFormDataContent()
                    {
                        { streamContent, ServiceConstants.ZENVIVAN_DIGITAL_FILE_KEYWORD, Path.GetFileName(filepath) },
                        { new StringContent(systemSerialNumber), ServiceConstants.ZENVIVAN_DIGITAL_SYSTEM_SERIAL_NUMBER },
                        { new StringContent(ServiceConstants.BYTEARRAY), ServiceConstants.ZENVIVAN_DIGITAL_CLIENT_ID },
                        { new StringContent(ServiceConstants.ZENVIVAN_DIGITAL_FILE_TYPE), ServiceConstants.ZENVIVAN_DIGITAL_FILE_TYPE_KEY },
                    };
                // The access token is appended to the bearer prefix constant to form the
                // Authorization header value.
                var headerParams = new Dictionary<string, string>()
                    {
                        { ServiceConstants.AD_AUTHORIZATION_HEADER, ServiceConstants.AD_AUTHORIZATION_BEARER + accessToken },
                    };

                // The cast assumes the configuration given to this wrapper is the Zenvivan Digital
                // type. Any other type makes the cast return null, and reading Base_URL from it
                // then throws.
                ZenvivanDigitalWebServiceConfiguration zenvivanDigitalWebServiceConfiguration = _webServiceConfiguration as ZenvivanDigitalWebServiceConfiguration;
                string certUrl = zenvivanDigitalWebServiceConfiguration.Base_URL + ServiceConstants.GEN_CERT_URL;
                WebServiceRequestData certData = new WebServiceRequestData()
                {
                    EndPointURI = certUrl,
                    ExpectedResponseDataType = ResponseDataType.String,
                    MethodType = RequestMethod.POST,
                    HttpPayloadContent = multipart,
                    RequestHeaderParameters = headerParams
                };
                var jsonResponse =  await (_webService as RestFulWebservice).ExecuteAPI(certData);
                if (jsonResponse != null && jsonResponse.Success && jsonResponse.Data != null)
                {
                    // ErrorCode is taken from the same response object whose OutputString is
                    // parsed as a JSON array of certificate entries.
                    responseData = new Tuple<int, List<GeneratedCertificateData>>(jsonResponse.ErrorCode, JsonConvert.DeserializeObject<List<GeneratedCertificateData>>(jsonResponse.Data.OutputString));
                }
                else
                {
                    // This branch reads ErrorCode from jsonResponse, so when ExecuteAPI returns
                    // null the read throws; the catch then logs it and the result stays null
                    // instead of becoming a tuple.
                    responseData = new Tuple<int, List<GeneratedCertificateData>>(jsonResponse.ErrorCode, null);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L2_ERROR, ServiceConstants.CONST_STR_METHODEXITED, methodName, logMsg, null, null, ex), LogLevel.L2_ERROR);
            }
            finally
            {
                _ = _wrapperSemaphore.Release();
            }
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODEXITED, methodName, logMsg, null, new ReturnValue() { Type = ServiceConstants.CONST_STR_TUPLE, Value = responseData }, null), LogLevel.L6_TRACE);

            return responseData;
        }

        /// <summary>
        /// Sends a GET to the URL exactly as passed, with no Base_URL prefix and no Authorization
        /// header, and returns the raw response body as a string, or null on any failure.
        /// </summary>
        internal async Task<string> DownloadCertificate(string url)
        {
            string logMsg = Resources.Strings.AQS_GenerateCertificateFB;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = Resources.Strings.AQS_CertificateId, Value = url, Type = ServiceConstants.CONST_STR_STRING });
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODENTERED, methodName, logMsg, null, null, null), LogLevel.L6_TRACE);
            }
            string responseData = null;
            await _wrapperSemaphore.WaitAsync();
            try
            {
                string certUrl = url;
                // There is no payload and no header dictionary; the request carries only the
                // endpoint, the method and the expected string response type.
                WebServiceRequestData certData = new WebServiceRequestData()
                {
                    EndPointURI = certUrl,
                    ExpectedResponseDataType = ResponseDataType.String,
                    MethodType = RequestMethod.GET
                };
                var response = await (_webService as RestFulWebservice).ExecuteAPI(certData);
                if (response != null && response.Success && response.Data != null)
                {
                    // The body is returned unparsed, so any decoding of the certificate is left to
                    // the caller.
                    responseData = response.Data.OutputString;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(LogLevel.L2_ERROR, ServiceConstants.CONST_STR_METHODEXITED, methodName, logMsg, null, null, ex), LogLevel.L2_ERROR);
            }
            finally
            {
                _ = _wrapperSemaphore.Release();
            }

            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.L6_TRACE, ServiceConstants.CONST_STR_METHODEXITED, methodName, logMsg, null, new ReturnValue() { Type = ServiceConstants.CONST_STR_STRING, Value = responseData }, null), LogLevel.L6_TRACE);
            // A null here means the call was unsuccessful, had no data, or threw; the caller
            // cannot tell which from the return value.
            return responseData;
        }
        #endregion
    }
}
