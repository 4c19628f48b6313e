using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using EltaNia.Services.DigitalServices;
using MetadataServices.Services;
using Xunit;

namespace VCCUServices.Tests
{
    /// <summary>The certificate web service against a server this test starts; the settings point the service and the internet check at it.</summary>
    [Collection("settings")]
    public class CertificateServiceTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        private readonly string url;
        private readonly List<string> seen = new List<string>();
        private int generateStatus = 200;

        public CertificateServiceTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add(url + "/");
            server.Start();
            Task.Run(Serve);
            Environment.SetEnvironmentVariable("DIGITAL_SERVICES_URL", url);
            Environment.SetEnvironmentVariable("INTERNET_CHECK_URIS", url + "/");
        }

        public void Dispose()
        {
            server.Close();
            Environment.SetEnvironmentVariable("INTERNET_CHECK_URIS", null);
        }

        private async Task Serve()
        {
            while (server.IsListening)
            {
                var c = await server.GetContextAsync();
                string body = new StreamReader(c.Request.InputStream).ReadToEnd(), path = c.Request.Url.PathAndQuery, answer = "";
                lock (seen) seen.Add(path + " " + c.Request.Headers["Authorization"] + " " + body);
                if (path == "/token") answer = "{\"accessToken\":\"t1\"}";
                else if (path == "/certificate/generate") { c.Response.StatusCode = generateStatus; answer = "[{\"certType\":\"Server\",\"certUrl\":\"" + url + "/c/server\",\"certSecurityData\":\"s1\"},{\"certType\":\"Root\",\"certUrl\":\"" + url + "/c/root\",\"certSecurityData\":\"s2\"}]"; }
                else if (path.StartsWith("/c/")) answer = "<Continental>" + path + "</Continental>";
                var bytes = Encoding.UTF8.GetBytes(answer);
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        private Dictionary<string, string> Download()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vccuws" + Guid.NewGuid().ToString("N"))).FullName, csr = Path.Combine(dir, "unit.csr");
            File.WriteAllText(csr, "CSR-BYTES");
            var service = new AcceleraDigitalServices(null, new MetadataService(dir, "VCCU", "VCCU"));
            return service.DownloadCertificate("12345678", csr).Result;
        }

        [Fact]
        public void CertificatesAreDownloadedBySerialNumber()
        {
            var certificates = Download();
            Assert.Equal("<Continental>/c/server?token=s1</Continental>", certificates["Server"]);
            Assert.Equal("<Continental>/c/root?token=s2</Continental>", certificates["Root"]);
            var generate = seen.Find(s => s.StartsWith("/certificate/generate"));
            Assert.Contains("Bearer t1", generate);
            Assert.Contains("12345678", generate);
            Assert.Contains("CSR-BYTES", generate);
        }

        [Fact]
        public void RefusedGenerationGivesNoCertificates()
        {
            generateStatus = 503;
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("\n\n"));
            try { Assert.Null(Download()); }
            finally { Console.SetIn(oldIn); }
            Assert.DoesNotContain(seen, s => s.StartsWith("/c/"));
        }
    }
}
