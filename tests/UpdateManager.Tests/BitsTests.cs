using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Torlalor.UpdateManager.PushLib;
using Torlalor.UpdateManager.UpdateModel;
using Xunit;

namespace UpdateManager.Tests
{
    public class BitsTests
    {
        [Fact]
        public void BitsJobManagerDownloadsUpdateFilesFromServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(prefix);
                server.Start();
                Task.Run(() =>
                {
                    while (server.IsListening)
                    {
                        var context = server.GetContext();
                        byte[] body = Encoding.UTF8.GetBytes("content of " + context.Request.Url.AbsolutePath);
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(dir);
                var update = new Update { Name = "Push update", LocalDirectory = dir };
                var files = new List<FileInformation>
                {
                    new FileInformation { FileName = "a.bin", Location = prefix + "a.bin" },
                    new FileInformation { FileName = "b.bin", Location = prefix + "b.bin" }
                };
                var job = new PushUpdateJob(update);
                var manager = new BitsJobManager();

                Assert.True(manager.DownloadFilesOneByOne_Sequential(job, files));
                Assert.Equal(DownloadResult.Downloaded, job.DownloadResult);
                Assert.Equal("content of /b.bin", File.ReadAllText(Path.Combine(dir, "b.bin")));

                var escaping = new List<FileInformation> { new FileInformation { FileName = "../escape.bin", Location = prefix + "a.bin" } };
                Assert.False(manager.DownloadFilesOneByOne_Sequential(new PushUpdateJob(update), escaping));
                Assert.False(File.Exists(Path.Combine(dir, "../escape.bin")));
            }
        }
    }
}
