using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using Common.Exceptions;
using WebServices.Factory;
using WebServices.REST;
using Xunit;

public class RestFulWebserviceTests
{
    static RestFulWebservice Rest() => (RestFulWebservice)new WebserviceFactory().Get("REST");

    [Fact]
    public async System.Threading.Tasks.Task SendsEachVerbWithHeadersQueryAndBody()
    {
        using (var server = new TestServer())
        {
            foreach (RequestMethod method in Enum.GetValues(typeof(RequestMethod)))
            {
                var request = new WebServiceRequestData
                {
                    EndPointURI = server.Url + "echo?a=1",
                    MethodType = method,
                    QueryParameters = new Dictionary<string, string> { { "b", "x y" } },
                    RequestHeaderParameters = new Dictionary<string, string> { { "X-Test", "h1" } },
                    HttpPayloadContent = new StringContent("payload", Encoding.UTF8),
                };
                var response = await Rest().ExecuteAPI(request);
                string body = method == RequestMethod.POST || method == RequestMethod.PUT ? "payload" : "";
                Assert.True(response.Success);
                Assert.Equal(ResponseDataType.String, response.DataType);
                Assert.Equal($"{method}|?a=1&b=x+y|h1|{body}", response.Data.OutputString);
            }
        }
    }

    [Fact]
    public async System.Threading.Tasks.Task DownloadsToFileWithProgress()
    {
        using (var server = new TestServer())
        {
            string path = Path.GetTempFileName();
            var reports = new System.Collections.Concurrent.ConcurrentQueue<IWebServiceDataTransferProgress>();
            var request = new WebServiceRequestData { EndPointURI = server.Url + "file", MethodType = RequestMethod.GET, ExpectedResponseDataType = ResponseDataType.FileStream, OverwriteOutputFilePath = path };
            var response = await Rest().ExecuteAPI(request, reports.Enqueue);
            Assert.True(response.Success);
            Assert.Equal(path, response.Data.OutpuFilePath);
            Assert.Equal(30000, new FileInfo(path).Length);
            Assert.Contains(reports, r => r.UploadedDownloadedSoFar == 30000 && r.TotalUploadDownloadDataSize == 30000);
            File.Delete(path);
        }
    }

    [Fact]
    public async System.Threading.Tasks.Task FailuresComeBackAsUnsuccessfulResponses()
    {
        using (var server = new TestServer())
        {
            var failed = await Rest().ExecuteAPI(new WebServiceRequestData { EndPointURI = server.Url + "fail", MethodType = RequestMethod.GET });
            Assert.False(failed.Success);
            Assert.Equal(500, failed.ErrorCode);
            var empty = await Rest().ExecuteAPI(new WebServiceRequestData { EndPointURI = server.Url + "empty", MethodType = RequestMethod.GET, ExpectedResponseDataType = ResponseDataType.Blob });
            Assert.False(empty.Success);
        }
        var refused = await new RestFulWebservice().ExecuteAPI(new WebServiceRequestData { EndPointURI = "http://127.0.0.1:1/", MethodType = RequestMethod.GET });
        Assert.False(refused.Success);
        Assert.Equal(408, refused.ErrorCode);
    }

    [Fact]
    public void FactoryCachesRestAndRefusesOtherTypes()
    {
        var factory = new WebserviceFactory();
        Assert.Same(factory.Get("REST"), factory.Get("REST"));
        Assert.Throws<DiagnosticException>(() => factory.Get("SOAP"));
    }
}
