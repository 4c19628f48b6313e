/*
 * Sends one HTTP request built from a request-data object and turns the reply into a success flag
 * plus a blob, string or saved file. ExecuteAPI is the only entry point: it ensures a client
 * exists, merges query parameters into the endpoint URI, builds the message, adds headers, sends
 * it, and hands the reply to one of three processors chosen by the expected response type. Any
 * exception on that path is caught, logged with the request, the response and the exception chain,
 * and turned into a failed response that carries the HTTP status code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Common;
using Common.Models;
using StreamCopying;

namespace WebServices.REST
{
    public sealed class RestFulWebservice : Webservice, IRestFulWebservice
    {
        /// <summary>
        /// Passed as the class name to every log entry written from the catch block in ExecuteAPI.
        /// </summary>
        private readonly string ClassName;
        /// <summary>
        /// Either injected through the constructor or created on the first call by
        /// InitializeHttpClient, then reused for every later call on this instance.
        /// </summary>
        private HttpClient httpClient;

        /// <summary>
        /// NoInlining on each member keeps every method as its own frame in the stack traces that
        /// FormatException writes to the log.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public RestFulWebservice(HttpClient httpClient = null) : base(WebServiceType.REST)
        {
            this.ClassName = "WebServices.REST.RestFulWebservice";
            this.httpClient = httpClient;
        }

        /// <summary>
        /// Returns null when the expected response type matches none of the switch cases, because
        /// resp is never assigned on that path. The optional callback receives progress reports
        /// from the chosen processor.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public async Task<IWebServiceResponseData> ExecuteAPI(IWebServiceRequestData webServiceRequestInput, Action<IWebServiceDataTransferProgress> uploadDownloadMonitorCallback = null)
        {
            // Declared outside the try so the catch block can still log whatever request and
            // response exist at the point of failure.
            WebServiceResponseData resp = null;
            HttpResponseMessage response = null;
            HttpRequestMessage httpRequestMessage = null;

            string requiredFunctionName = "";

            try
            {
                this.InitializeHttpClient();
                var builder = new UriBuilder(webServiceRequestInput.EndPointURI);
                var queryParameters = HttpUtility.ParseQueryString(builder.Query);
                this.AppendUserSuppliedQueryParameters(webServiceRequestInput, queryParameters);
                builder.Query = queryParameters.ToString();
                var fullEndPointUri = builder.Uri;

                httpRequestMessage = this.BuildHttpRequestMessage(webServiceRequestInput, fullEndPointUri);
                this.AddHttpRequestHeaders(webServiceRequestInput, httpRequestMessage);

                response = await this.httpClient.SendAsync(httpRequestMessage);

                // A non-success status is turned into an exception so it takes the same logging
                // path as transport failures; the catch then reports the real status code, such as
                // 404.
                if (!response.IsSuccessStatusCode)
                {
                    var responseText = await response.Content.ReadAsStringAsync();
                    throw new HttpRequestException($"Error executing the Web Service Request. Service Returned HTTP Error: { (int)response.StatusCode } ({ response.ReasonPhrase })  - Service Returned the following information {responseText}.");
                }

                // A missing Content-Length header gives 0, and that value becomes the total size
                // in every progress report.
                var totalSize = (int)(response.Content.Headers.ContentLength ?? 0);

                switch (webServiceRequestInput.ExpectedResponseDataType)
                {
                    case ResponseDataType.Blob:
                        resp = await this.ProcessServiceResponseForBlobFormat(response, totalSize, uploadDownloadMonitorCallback);
                        break;

                    case ResponseDataType.String:
                        resp = await this.ProcessServiceResponseForStringFormat(response, totalSize, uploadDownloadMonitorCallback);
                        break;

                    case ResponseDataType.FileStream:
                        resp = await this.ProcessServiceResponseForFileStreamFormat(response, totalSize, webServiceRequestInput, uploadDownloadMonitorCallback);
                        break;
                }
            }
            catch (Exception x)
            {
                // The log text is built in order: request, then response with its payload, then
                // the exception chain.
                var errorString = new StringBuilder();

                if (httpRequestMessage != null)
                    errorString.AppendLine(this.GetRequestDataForLogging(httpRequestMessage));

                if (response != null)
                {
                    var incomingRequest = await this.FormatHttpResponseMessage(response);
                    errorString.AppendLine(incomingRequest);
                }

                errorString.AppendLine(this.FormatException(x));

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, errorString.ToString(), this.ClassName, requiredFunctionName, null, null, null), Applications.Core.LogLevel.ERROR);

                // A response that was never received, for example because SendAsync threw or the
                // request could not be built, is reported as 408 Request Timeout.
                resp = new WebServiceResponseData
                {
                    Success = false,
                    ErrorCode = response != null ? (int)response.StatusCode : (int)System.Net.HttpStatusCode.RequestTimeout
                };

                errorString = null;
                x = null;
            }

            // DataType is stamped on both success and failure results so the caller knows which
            // Data field to read.
            if (resp != null)
                resp.DataType = webServiceRequestInput.ExpectedResponseDataType;

            return resp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void InitializeHttpClient()
        {
            // The two-minute timeout applies only to a client created here; an injected client
            // keeps its own settings.
            if (this.httpClient == null)
                this.httpClient = new HttpClient() { Timeout = new TimeSpan(0, 2, 0) };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        HttpRequestMessage BuildHttpRequestMessage(IWebServiceRequestData webServiceRequestInput, Uri fullEndPointUri)
        {
            // GET and DELETE are built without content, so any HttpPayloadContent supplied with
            // them is not sent. Any other method value throws, which ExecuteAPI logs and reports
            // as 408 because no response exists yet.
            switch (webServiceRequestInput.MethodType)
            {
                case RequestMethod.GET:
                    return new HttpRequestMessage(HttpMethod.Get, fullEndPointUri);

                case RequestMethod.POST:
                    return new HttpRequestMessage(HttpMethod.Post, fullEndPointUri) { Content = webServiceRequestInput.HttpPayloadContent };

                case RequestMethod.PUT:
                    return new HttpRequestMessage(HttpMethod.Put, fullEndPointUri) { Content = webServiceRequestInput.HttpPayloadContent };

                case RequestMethod.DELETE:
                    return new HttpRequestMessage(HttpMethod.Delete, fullEndPointUri);

                default:
                    throw new ArgumentException("Unsupported Request Method.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void AppendUserSuppliedQueryParameters(IWebServiceRequestData webServiceRequestInput, NameValueCollection queryParameters)
        {
            // A null collection leaves the URI's existing query unchanged.
            if (webServiceRequestInput.QueryParameters == null)
                return;

            foreach (KeyValuePair<string, string> keyValuePair in webServiceRequestInput.QueryParameters)
            {
                // Add appends instead of replacing, so a key already in the endpoint's query ends
                // up with both values.
                queryParameters.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void AddHttpRequestHeaders(IWebServiceRequestData webServiceRequestInput, HttpRequestMessage httpRequestMessage)
        {
            // A null collection sends the request with no extra headers.
            if (webServiceRequestInput.RequestHeaderParameters == null)
                return;

            foreach (KeyValuePair<string, string> keyValuePair in webServiceRequestInput.RequestHeaderParameters)
            {
                // TryAddWithoutValidation returns false for content headers such as Content-Type
                // on request headers, and the result is ignored, so those headers must be set on
                // HttpPayloadContent instead.
                httpRequestMessage.Headers.TryAddWithoutValidation(keyValuePair.Key, keyValuePair.Value);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async Task<WebServiceResponseData> ProcessServiceResponseForBlobFormat(HttpResponseMessage response, int totalSize, Action<IWebServiceDataTransferProgress> callback)
        {
            // Data is created up front so the success check at the end can read OutputBlob on both
            // branches.
            WebServiceResponseData resp = new WebServiceResponseData() { Data = new APIResult() };

            if (callback != null)
            {
                WebServiceDataTransferProgress webServiceData = null;

                // Progress<T> posts each report to the synchronization context captured here, so
                // the callback may run after the copy has already finished.
                IProgress<double> progress = new Progress<double>((o) =>
                {
                    webServiceData = new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = o };
                    callback(webServiceData);
                });

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var ms = new MemoryStream())
                    {
                        // The body is buffered fully in memory before being copied out as the
                        // blob.
                        await StreamExtensions.CopyToAsync(responseStream, ms, 10 * 1024, progress, default(CancellationToken)); // HttpClient gets response in 10 KB blocks.

                        resp.Data.OutputBlob = ms.ToArray();
                    }
                }

                // A final report with the downloaded amount equal to the total is always sent
                // after the copy, separate from any reports made during it.
                callback(new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = totalSize });

                progress = null;
            }
            else
            {

                var output = resp.Data;
                output.OutputBlob = await response.Content.ReadAsByteArrayAsync();
                output = null;
            }

            // An empty body counts as failure even though the HTTP status was a success.
            resp.Success = resp.Data.OutputBlob != null && resp.Data.OutputBlob.Length > 0;

            return resp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async Task<WebServiceResponseData> ProcessServiceResponseForStringFormat(HttpResponseMessage response, int totalSize, Action<IWebServiceDataTransferProgress> callback)
        {
            // Follows the same shape as the blob processor, but the result is text and success
            // requires non-empty text.
            WebServiceResponseData resp = new WebServiceResponseData() { Data = new APIResult() };

            if (callback != null)
            {
                WebServiceDataTransferProgress webServiceData = null;

                IProgress<double> progress = new Progress<double>((o) =>
                {
                    // The reported amount here is the raw progress value scaled by 100 and divided
                    // by totalSize, unlike the blob processor, which passes the raw value through.
                    webServiceData = new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = (o * 100) / totalSize };
                    callback(webServiceData);
                });

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var ms = new MemoryStream())
                    {
                        await StreamExtensions.CopyToAsync(responseStream, ms, 10 * 1024, progress, default(CancellationToken)); // HttpClient gets response in 10 KB blocks.

                        // The text is read from the response stream after the copy, not from the
                        // memory stream.
                        responseStream.Position = 0;

                        using (var reader = new StreamReader(responseStream))
                        {
                            resp.Data.OutputString = reader.ReadToEnd();
                        }
                    }
                }

                callback(new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = totalSize });

                progress = null;
            }
            else
            {
                var output = resp.Data;
                output.OutputString = await response.Content.ReadAsStringAsync();
                output = null;
            }

            // An empty or null body counts as failure.
            resp.Success = !string.IsNullOrEmpty(resp.Data.OutputString);

            return resp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async Task<WebServiceResponseData> ProcessServiceResponseForFileStreamFormat(HttpResponseMessage response, int totalSize, IWebServiceRequestData input, Action<IWebServiceDataTransferProgress> callback)
        {
            // Writes the body straight to the file named by OverwriteOutputFilePath instead of
            // holding it in memory.
            WebServiceResponseData resp = new WebServiceResponseData() { Data = new APIResult() };

            if (callback != null)
            {
                WebServiceDataTransferProgress webServiceData = null;

                IProgress<double> progress = new Progress<double>((o) =>
                {
                    webServiceData = new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = o * 100 / totalSize };
                    callback(webServiceData);
                });

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    // FileMode.Create replaces any existing file at that path or creates a new
                    // one.
                    using (var fs = new FileStream(input.OverwriteOutputFilePath, FileMode.Create))
                    {
                        await StreamExtensions.CopyToAsync(responseStream, fs, 10 * 1024, progress, default(CancellationToken)); // HttpClient gets response in 10 KB blocks.
                    }
                }

                callback(new WebServiceDataTransferProgress() { TotalUploadDownloadDataSize = totalSize, UploadedDownloadedSoFar = totalSize });

                progress = null;
            }
            else
            {
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var fs = new FileStream(input.OverwriteOutputFilePath, FileMode.Create))
                    {
                        // Without a callback the plain Stream.CopyToAsync is used and no progress
                        // is reported.
                        await responseStream.CopyToAsync(fs);
                    }
                }
            }

            // Success only checks that the file exists afterward, so a zero-length download still
            // counts as success.
            resp.Success = File.Exists(input.OverwriteOutputFilePath);
            resp.Data.OutpuFilePath = input.OverwriteOutputFilePath;

            return resp;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string GetRequestDataForLogging(HttpRequestMessage o)
        {
            var sb = new StringBuilder();

            sb.AppendLine("------ Request HTTP Message -------");
            sb.AppendLine($"Request Method Type: {o.Method}");
            sb.AppendLine($"Request URI: {o.RequestUri}");
            sb.AppendLine("Request Headers: ");

            foreach (KeyValuePair<string, IEnumerable<string>> keyValuePair in o.Headers)
            {
                if (keyValuePair.Key.Equals("Authorization", StringComparison.OrdinalIgnoreCase))
                    sb.AppendLine("Authorization: *********");
                else
                    sb.AppendLine("\tKey --> " + keyValuePair.Key + "|       Value --> " + string.Join("", keyValuePair.Value));
            }

            // Content headers live on the content object, not on the request headers, so they are
            // listed separately when a body exists.
            if (o.Content != null)
            {
                foreach (KeyValuePair<string, IEnumerable<string>> keyValuePair in o.Content.Headers)
                {
                    sb.AppendLine("\tKey --> " + keyValuePair.Key + "|       Value --> " + string.Join("", keyValuePair.Value));
                }
            }

            return sb.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        async Task<string> FormatHttpResponseMessage(HttpResponseMessage response)
        {
            var sb = new StringBuilder();

            sb.AppendLine("------ Response HTTP Message -------");
            sb.AppendLine($"Response Status Code: {(int)response.StatusCode} ({response.StatusCode})");
            sb.AppendLine($"Response Phrase: " + response.ReasonPhrase);
            sb.AppendLine("Request Headers: ");

            foreach (KeyValuePair<string, IEnumerable<string>> keyValuePair in response.Headers)
            {
                sb.AppendLine("\tKey --> " + keyValuePair.Key + "|       Value --> " + string.Join("", keyValuePair.Value));
            }

            // Without content there are no content headers or payload to add.
            if (response.Content == null)
                return sb.ToString();

            foreach (KeyValuePair<string, IEnumerable<string>> keyValuePair in response.Content.Headers)
            {
                sb.AppendLine("\tKey --> " + keyValuePair.Key + "|       Value --> " + string.Join("", keyValuePair.Value));
            }

            var incomingResponsePayload = "";
            try
            {
                incomingResponsePayload = await response.Content.ReadAsStringAsync();
            }
            catch
            {
                incomingResponsePayload = "Unable to view the Response Payload";
            }

            if (!string.IsNullOrEmpty(incomingResponsePayload))
            {
                sb.AppendLine("Response Payload: ");
                // Payloads over 5000 characters are cut to their first 5000 and marked with a
                // trailing " ... .".
                sb.AppendLine(incomingResponsePayload.Length > 5000 ? incomingResponsePayload.Substring(0, 5000) + " ... ." : incomingResponsePayload);
            }

            return sb.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        string FormatException(Exception o)
        {
            var sb = new StringBuilder();

            sb.AppendLine("------ Exception Data -------");

            var nest = 0;
            var exception = o;

            while (exception != null)
            {
                sb.AppendLine($"Type: ({nest}): {exception.GetType().FullName}");
                sb.AppendLine("Message: " + exception.Message);
                sb.AppendLine("Stacktrace: ");
                sb.AppendLine(exception.StackTrace);
                sb.AppendLine();

                exception = exception.InnerException;

                nest++;
            }

            return sb.ToString();
        }
    }
}
