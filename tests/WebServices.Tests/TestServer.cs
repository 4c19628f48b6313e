using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// A small HTTP server on 127.0.0.1: /fail answers 500, /file sends 30000 bytes, /empty an empty
// body, any other path echoes "METHOD|query|X-Test header|body".
sealed class TestServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly string Url;

    public TestServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch { return; }
            var request = context.Request;
            byte[] reply;
            if (request.Url.AbsolutePath == "/fail") { context.Response.StatusCode = 500; reply = Encoding.UTF8.GetBytes("broken"); }
            else if (request.Url.AbsolutePath == "/file") { reply = new byte[30000]; new Random(1).NextBytes(reply); }
            else if (request.Url.AbsolutePath == "/empty") reply = new byte[0];
            else
            {
                string body = new StreamReader(request.InputStream).ReadToEnd();
                reply = Encoding.UTF8.GetBytes($"{request.HttpMethod}|{request.Url.Query}|{request.Headers["X-Test"]}|{body}");
            }
            context.Response.ContentLength64 = reply.Length;
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
