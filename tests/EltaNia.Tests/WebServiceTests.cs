using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EltaNia.Services;
using Xunit;

namespace EltaNia.Tests
{
    public class WebServiceTests
    {
        /// <summary>A web server on this machine that answers every request with one status and body, and keeps the requests.</summary>
        private sealed class LocalServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly string Url;
            public readonly List<HttpListenerRequest> Requests = new List<HttpListenerRequest>();
            public readonly List<string> Bodies = new List<string>();

            public LocalServer(int status, string answer)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(() =>
                {
                    while (_listener.IsListening)
                    {
                        var context = _listener.GetContext();
                        Requests.Add(context.Request);
                        Bodies.Add(new StreamReader(context.Request.InputStream).ReadToEnd());
                        context.Response.StatusCode = status;
                        using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write(answer);
                    }
                });
            }

            public void Dispose() => _listener.Close();
        }

        [Fact]
        public async Task CalibrationServerIsAskedForANewerRevision()
        {
            using (var server = new LocalServer(200, "[{\"IsAvailable\":\"True\",\"Revision\":\"004\"}]"))
            {
                var wrapper = new CalOverWebWebservicesWrapper(new CalOverWebServiceConfiguration { Base_URL = server.Url + "calibrations" });
                var answer = await wrapper.ExecuteIsCalibrationRevisionAvailable("token-1", "AB12.003", "tech");
                Assert.Equal("004", answer["Revision"]);
                var request = server.Requests[0];
                Assert.Equal(("GET", "/calibrations"), (request.HttpMethod, request.Url.AbsolutePath));
                Assert.Contains("AB12.003", request.Url.Query);
                Assert.Contains("token-1", request.Headers.ToString());
            }
        }

        // The calibration server fails: no newer revision is reported, and the next check is still sent (the wrapper lets
        // one request through at a time).
        [Fact]
        public async Task CalibrationServerFailureReportsNoRevisionAndLetsTheNextCheckThrough()
        {
            using (var server = new LocalServer(500, "down"))
            {
                var wrapper = new CalOverWebWebservicesWrapper(new CalOverWebServiceConfiguration { Base_URL = server.Url + "calibrations" });
                Assert.Null(await wrapper.ExecuteIsCalibrationRevisionAvailable("token-1", "AB12.003", "tech"));
                Assert.Null(await wrapper.ExecuteIsCalibrationRevisionAvailable("token-1", "AB12.003", "tech"));
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public async Task DigitalCertificateTokenIsRequestedAndAFailureGivesNone()
        {
            using (var server = new LocalServer(200, "{\"access_token\":\"abc\"}"))
            {
                var wrapper = new ZenvivanDigitalWebservicesWrapper(new ZenvivanDigitalWebServiceConfiguration { Base_URL = server.Url.TrimEnd('/'), ClientId = "tool-7" });
                Assert.Equal("abc", (await wrapper.GetToken())["access_token"]);
                Assert.Equal(("POST", "/token"), (server.Requests[0].HttpMethod, server.Requests[0].Url.AbsolutePath));
                Assert.Contains("tool-7", server.Bodies[0]);
            }
            using (var server = new LocalServer(500, "down"))
                Assert.Null(await new ZenvivanDigitalWebservicesWrapper(new ZenvivanDigitalWebServiceConfiguration { Base_URL = server.Url.TrimEnd('/') }).GetToken());
        }
            [Fact]
        public async Task SessionDataPlatformListsTheParametersToCollect()
        {
            using (var server = new LocalServer(200, "[{\"Id\":1,\"DidHex\":\"F190\",\"DidName\":\"VIN\"}]"))
            {
                var adp = new ADPWebServiceWrapper(new ADPWebServiceConfiguration { Base_URL = server.Url.TrimEnd('/'), OTAParametersEndPoint = "/ota/parameters" }, null);
                Assert.Equal("F190", (await adp.GetDiagSessionOTAParameters("tok")).Single().DidHex);
                Assert.Equal(("/ota/parameters", "Bearer tok"), (server.Requests[0].Url.AbsolutePath, server.Requests[0].Headers["Authorization"]));
            }
        }

        // The platform answers the upload-link request without a link: nothing is uploaded and the push reports failure.
        [Fact]
        public async Task SessionPushWithoutAnUploadLinkFails()
        {
            using (var server = new LocalServer(200, "null"))
            {
                var adp = new ADPWebServiceWrapper(new ADPWebServiceConfiguration { Base_URL = server.Url.TrimEnd('/'), SASEndPoint = "/sas" }, null);
                Assert.False((await adp.PushDiagSessionDataAsync("tok", new MetadataServices.Models.DiagnosticsDataRecord())).Success);
            }
        }
    }
}
