/*
 * Uploads one diagnostic session record to blob storage in two web calls, and fetches a list of
 * OTA UDS parameters from a configured service. PushDiagSessionDataAsync calls GetUploadLink,
 * which POSTs a request for an upload link and returns the raw JSON reply in a PushResult. It then
 * parses that reply into a blob URL and SAS token and passes them to UploadFileAsync, which writes
 * the record's Data to a JSON file in a fresh temp folder, packs it as a gzipped tar and PUTs it
 * to the blob URL. GetUploadLink and GetDiagSessionOTAParameters share one single-slot semaphore,
 * so those calls run one at a time per instance; the blob PUT is not gated by it. Failures come
 * back as PushResult error fields or a null list, and caught exceptions are logged.
 */
using Common.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using WebServices.REST;
using BaseServices.Services;
using MetadataServices.Models;
using System.Net.Http;
using EltaNia.Models.Feature.DiagSession;
using Newtonsoft.Json;

using MetadataServices.Services;

using System.Threading;
using System.IO;
using SharpCompress.Common;
using SharpCompress.Compressors;
using SharpCompress.Compressors.Deflate;
using SharpCompress.Writers;
using SharpCompress.Writers.Tar;
using System.Net.Http.Headers;
using Applications.Core;

namespace EltaNia.Services
{
    /// <summary>
    /// Builds on WebServiceWrapper with an empty Guid, the given configuration and a new
    /// RestFulWebservice. The methods below cast the base's _webServiceConfiguration to
    /// ADPWebServiceConfiguration and _webService to RestFulWebservice, so both must really be
    /// those types.
    /// </summary>
    public class ADPWebServiceWrapper : BaseServices.Services.WebServiceWrapper
    {

        private string _className;

        /// <summary>
        /// Starts with one free slot and allows at most one. It is taken in GetUploadLink and
        /// GetDiagSessionOTAParameters and released in their finally blocks, so an exception still
        /// frees it and concurrent callers wait instead of overlapping.
        /// </summary>
        private readonly SemaphoreSlim _apiCallSemaphore = new SemaphoreSlim(1, 1);

        private IAppSecurityMetadataService _appSecurityMetadataService;

        public ADPWebServiceWrapper(BaseServices.Services.IWebServiceConfiguration configuration, IAppSecurityMetadataService appSecurityMetadataService)
            : base(Guid.Empty, configuration, new WebServices.REST.RestFulWebservice())
        {
            // Used as the class name in every log message this class writes.
            _className = nameof(ADPWebServiceWrapper);
            _appSecurityMetadataService = appSecurityMetadataService;
        }

        /// <summary>
        /// API to push Diagnosis session
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<DiagnosticsDataStore.PushResult> PushDiagSessionDataAsync(string accessToken, DiagnosticsDataRecord data)
        {
            var logSource = $"{nameof(PushDiagSessionDataAsync)}";

            // The argument list for the Entering log is only built when Api-level logging is
            // enabled.
            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Api))
            {
                var logArgs = new List<Argument>()
                {
                    new Argument() { Name = nameof(data), Value = data, Type = nameof(DiagnosticsDataRecord) }
                };

                Common.MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                    "Entering", _className, logSource, logArgs), Applications.Core.LogLevel.Api);
            }

            // This default result is returned only if awaiting GetUploadLink throws, since that
            // call otherwise replaces res.
            DiagnosticsDataStore.PushResult res = new DiagnosticsDataStore.PushResult();
            res.Success = false;
            res.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            try
            {
                // Getting Upload SAS link
                res = await GetUploadLink(accessToken, data);
                // The upload runs only when the link call succeeded and returned a body; otherwise
                // the link result, with its error code and message, goes back to the caller
                // unchanged.
                if (res != null && res.Success && res.Data != null)
                {
                    // Data holds the raw JSON body of the link response. If it does not parse, the
                    // exception goes to the catch below and the method returns this link result,
                    // marked as unsuccessful.
                    res.Success = false;
                    BlobURLAndSASRes blobLink = JsonConvert.DeserializeObject<BlobURLAndSASRes>(res.Data);

                    //Upload files
                    res = await UploadFileAsync(data, blobLink.BlobUrl, blobLink.SASToken);
                    if (res != null && res.Success)
                    {
                        // On success, an activity entry is recorded through the service locator's
                        // IActivityLogger and an Info message is logged, both stamped with the
                        // current UTC time.
                        Applications.Core.ApplicationContext.ServiceLocator.GetInstance<Applications.Core.IActivityLogger>()
                        .Log<string>(Applications.Core.ActivityChange.DiagnosticsSessionDataUploadedSuccessfulWithTimeStamp, string.Format("Diagnostic session data is uploaded successfully at[ {0}]", DateTime.UtcNow), null);

                        Common.MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(Applications.Core.LogLevel.Info,
                        string.Format("Diagnostic session data is uploaded successfuly at [{0}]", DateTime.UtcNow),
                        _className, logSource), Applications.Core.LogLevel.Info);

                    }
                }
            }
            catch (Exception ex)
            {
                // res is returned as last assigned before the exception.
                Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception. ", _className, logSource, null, null, ex), Applications.Core.LogLevel.Error);
            }

            // The Leaving log is written on every path and includes the result being returned.
            Common.MsgLogger.Instance.WriteLine(
            Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
            "Leaving", _className, logSource, null, new ReturnValue() { Type = nameof(DiagnosticsDataStore.PushResult), Value = res }), Applications.Core.LogLevel.Api);

            return res;
        }

        #region Private methods
        /// <summary>
        /// It gets SAS link to upload file
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private async Task<DiagnosticsDataStore.PushResult> GetUploadLink(string accessToken, DiagnosticsDataRecord data)
        {
            var logSource = $"{nameof(GetUploadLink)}";

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Api))
            {
                var logArgs = new List<Argument>()
                {
                    new Argument() { Name = nameof(data), Value = data, Type = nameof(DiagnosticsDataRecord) }
                };

                Common.MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                    "Entering", _className, logSource, logArgs), Applications.Core.LogLevel.Api);
            }

            // The Entering log above is written before waiting, so it can appear while another
            // call still holds the slot.
            await _apiCallSemaphore.WaitAsync();

            // Starts as a failure, so an exception before Success is assigned leaves the result
            // unsuccessful.
            DiagnosticsDataStore.PushResult res = new DiagnosticsDataStore.PushResult();
            res.Success = false;
            res.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");

            try
            {

                // Asks for a link for a tar file named Diag_session_<ID> with a 30-minute expiry,
                // for upload rather than download. RelativePath is the current UTC time in
                // DateTime's default ToString form, which follows the current culture.
                var content = new StringContent(JsonConvert.SerializeObject(new BlobURLReq()
                {
                    FileName = $"Diag_session_{data.ID}",
                    FileType = "tar",
                    RelativePath = $"{DateTime.UtcNow}",
                    ExpiryMinutes = 30,
                    IsDownload = false,
                }), Encoding.UTF8, "application/json");

                // The access token travels as a Bearer Authorization header.
                var reqParams = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + accessToken }
                };

                // Base_URL and SASEndPoint are joined with no separator, so exactly one of them
                // must supply the slash between them.
                var requestData = new WebServices.REST.WebServiceRequestData()
                {
                    EndPointURI = (_webServiceConfiguration as ADPWebServiceConfiguration).Base_URL +
                ((_webServiceConfiguration) as ADPWebServiceConfiguration).SASEndPoint,
                    MethodType = RequestMethod.POST,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    HttpPayloadContent = content,
                    RequestHeaderParameters = reqParams
                };

                var response = await ((_webService as WebServices.REST.RestFulWebservice).ExecuteAPI(requestData));
                res.Success = response.Success;
                if (response != null && response.Success && response.Data != null)
                {
                    Common.MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(Applications.Core.LogLevel.Api, "Leaving", _className, logSource), Applications.Core.LogLevel.Api);
                    // Only the raw response text is kept; PushDiagSessionDataAsync does the
                    // parsing.
                    res.Data = response.Data.OutputString;
                }
                else
                {
                    // On failure, the error code and a message are stored, and Time is refreshed
                    // to the moment of failure.
                    string msg = string.Format("{0} Web service API call {1} failed. Error code- {2}", _className, logSource, response.ErrorCode);
                    res.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    res.ErrorCode = response.ErrorCode;
                    res.ErrorMessage = msg;
                    Common.MsgLogger.Instance.WriteLine(
                   Conversions.BuildLogMsg(Applications.Core.LogLevel.Error,
                   msg, _className, logSource), Applications.Core.LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and res keeps whatever fields were set before it was
                // thrown.
                Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _className, logSource, exception: ex), Applications.Core.LogLevel.Error);
            }
            finally
            {
                // Released here so that both success and exceptions free the slot for the next
                // caller.
                _apiCallSemaphore.Release();
            }


            Common.MsgLogger.Instance.WriteLine(
            Conversions.BuildLogMsg(Applications.Core.LogLevel.Api, "Leaving", _className, logSource), Applications.Core.LogLevel.Api);

            return res;
        }



        /// <summary>
        /// It uploads the file to blob using Azure SAS link
        /// </summary>
        /// <param name="data"></param>
        /// <param name="blobUrl"></param>
        /// <param name="sasToken"></param>
        /// <returns></returns>
        private async Task<DiagnosticsDataStore.PushResult> UploadFileAsync(DiagnosticsDataRecord data, string blobUrl, string sasToken)
        {
            var logSource = $"{nameof(UploadFileAsync)}";

            if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Api))
            {
                var logArgs = new List<Argument>()
                {
                    new Argument() { Name = nameof(data), Value = data, Type = nameof(DiagnosticsDataRecord) },
                    new Argument() { Name = nameof(blobUrl), Value = blobUrl, Type = nameof(String) },
                    new Argument() { Name = nameof(sasToken), Value = string.IsNullOrEmpty(sasToken) ? sasToken : "***", Type = nameof(String) },
                };

                Common.MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                            "Entering", _className, logSource, logArgs), Applications.Core.LogLevel.Api);
            }

            DiagnosticsDataStore.PushResult res = new DiagnosticsDataStore.PushResult();
            res.Success = false;
            res.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");


            // A GUID-named folder under the temp path keeps concurrent uploads from sharing files;
            // the finally block removes it.
            string tempFolder = Path.GetTempPath();
            string workingFolder = Path.Combine(tempFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(workingFolder);

            string dataFilePath = Path.Combine(workingFolder, $"{data.ID}.json");
            // The archive file has no extension, and its name matches the FileName sent in the
            // link request.
            string compressedFilePath = Path.Combine(workingFolder, $"Diag_session_{data.ID}");

            try
            {
                // Passing false overwrites any existing file. Encoding.UTF8 makes the writer emit
                // a byte-order mark before the data.
                using (StreamWriter sw = new StreamWriter(dataFilePath, false, Encoding.UTF8))
                {
                    await sw.WriteAsync(data.Data);
                }
                // The streams are layered file ← gzip ← tar. The tar entry itself is stored
                // uncompressed and gzip compresses the whole archive. Disposal runs inner to
                // outer, so the tar trailer is flushed before the gzip footer and the file is
                // closed.
                using (var stream = File.Create(compressedFilePath))
                using (GZipStream compressor = new GZipStream(stream, SharpCompress.Compressors.CompressionMode.Compress))
                using (var tarWriter = new TarWriter(compressor, new TarWriterOptions(CompressionType.None, true)))
                {
                    // Inside the archive, the single entry is named <ID>.json.
                    tarWriter.Write($"{data.ID}.json", dataFilePath);
                }

                // Uploading file
                var requestData = new WebServiceRequestData()
                {
                    EndPointURI = blobUrl + $"?{sasToken}",
                    MethodType = RequestMethod.PUT,
                    HttpPayloadContent = new StreamContent(File.OpenRead(compressedFilePath)),
                    ExpectedResponseDataType = ResponseDataType.String,
                    RequestHeaderParameters = new Dictionary<string, string>
                {
                    { "x-ms-blob-type", "BlockBlob" }
                }
                };

                // The gzip media type is set on the content headers after the content object is
                // built.
                requestData.HttpPayloadContent.Headers.ContentType = new MediaTypeHeaderValue("application/gzip");

                var response = await ((_webService as WebServices.REST.RestFulWebservice).ExecuteAPI(requestData));

                res.Success = response.Success;
                if (response == null || !response.Success)
                {
                    // On failure, the error code and message are stored, and Time is refreshed to
                    // the failure time.
                    string msg = string.Format("{0} Web service API call {1} failed. Error code- {2}", _className, logSource, response.ErrorCode);
                    res.Time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
                    res.ErrorCode = response.ErrorCode;
                    res.ErrorMessage = msg;
                    Common.MsgLogger.Instance.WriteLine(
                   Conversions.BuildLogMsg(Applications.Core.LogLevel.Error,
                   msg, _className, logSource), Applications.Core.LogLevel.Error);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with a false return value, and res keeps any fields
                // already set.
                Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _className, logSource, null,
                new ReturnValue()
                {
                    Type = nameof(Boolean),
                    Value = false
                },
                ex), Applications.Core.LogLevel.Error);
            }
            finally
            {
                // Delete working folder
                try
                {
                    // The delete is recursive, and any failure is swallowed so cleanup neither
                    // throws nor changes res.
                    Directory.Delete(workingFolder, true);
                }
                catch { }
            }

            // Leaving is logged on every path, after cleanup has run.
            Common.MsgLogger.Instance.WriteLine(
            Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                 "Leaving", _className, logSource), Applications.Core.LogLevel.Api);

            return res;
        }


        #endregion

        #region ADP Misc

        /// <summary>
        /// Method to get list of parameters to be fetched
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public async Task<List<OTAUDSParameter>> GetDiagSessionOTAParameters(string accessToken)
        {
            // Returns null whenever the call fails, the reply has no body, or an exception is
            // caught; callers must handle null as well as an empty list.
            var logSource = $"{nameof(GetDiagSessionOTAParameters)}";

            // Unlike the other methods, this Entering log is written without first checking the
            // log level.
            Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                "Entering", _className, logSource), Applications.Core.LogLevel.Api);

            List<OTAUDSParameter> resParameters = null;

            // Shares the semaphore with GetUploadLink, so a parameter fetch and a link request
            // never run at the same time on one instance.
            await _apiCallSemaphore.WaitAsync();

            try
            {
                IWebServiceRequestData requestData;
                // No query parameters are sent; the empty dictionary only fills the request field.
                var queryParams = new Dictionary<string, string>();
                var reqParams = new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + accessToken }
                };

                // Built the same way as the SAS endpoint, by plain concatenation of Base_URL and
                // OTAParametersEndPoint.
                string endpointURI = (_webServiceConfiguration as ADPWebServiceConfiguration).Base_URL +
                    ((_webServiceConfiguration) as ADPWebServiceConfiguration).OTAParametersEndPoint;

                requestData = new WebServices.REST.WebServiceRequestData()
                {
                    EndPointURI = endpointURI,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.GET,
                    QueryParameters = queryParams,
                    RequestHeaderParameters = reqParams
                };

                var res = await ((_webService as WebServices.REST.RestFulWebservice).ExecuteAPI(requestData));

                if (res != null && res.Success && res.Data != null)
                {
                    var data = res.Data.OutputString;
                    // A JSON array becomes the list; a body of literally null deserializes to
                    // null.
                    resParameters = JsonConvert.DeserializeObject<List<OTAUDSParameter>>(data);
                }
                else
                {
                    // Only the error is logged; resParameters stays null.
                    string msg = string.Format("{0} Web service API call {1} failed. Error code- {2}",
                            _className, logSource, res.ErrorCode);
                    Common.MsgLogger.Instance.WriteLine(
                        Conversions.BuildLogMsg(Applications.Core.LogLevel.Error,
                        msg, _className, logSource), Applications.Core.LogLevel.Error);
                }

            }
            catch (Exception ex)
            {
                Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Exception", _className, logSource, null, null, ex), Applications.Core.LogLevel.Error);
            }
            finally
            {
                // Released in finally so that a failed or throwing fetch does not block later link
                // requests.
                _apiCallSemaphore.Release();
            }

            Common.MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(Applications.Core.LogLevel.Api,
                "Leaving", _className, logSource), Applications.Core.LogLevel.Api);

            return resParameters;
        }


        #endregion
    }
}
