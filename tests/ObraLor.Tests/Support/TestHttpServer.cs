/*
 * Serves HTTP on a loopback port picked when the server is built. The constructor finds the port,
 * starts the listener and launches a background loop. For each request the loop records the
 * method, path with query and body in Requests, then replies with the handler's status and body as
 * UTF-8 JSON. Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace ObraLor.Tests.Support
{
    /// <summary>A small HTTP listener on 127.0.0.1 answering each request with the handler's status and body.</summary>
    public sealed class TestHttpServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<HttpListenerRequest, string, (int status, string body)> _handler;

        public List<(string Method, string Path, string Body)> Requests { get; } = new List<(string, string, string)>();

        public string Url { get; }

        public TestHttpServer(Func<HttpListenerRequest, string, (int status, string body)> handler)
        {
            _handler = handler;
            // Binding a TcpListener to port 0 makes the OS pick a free port; it is released so
            // HttpListener can claim the same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose has closed the listener; catching that ends
                // the loop quietly.
                try { context = await _listener.GetContextAsync(); }
                catch { return; }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                    body = await reader.ReadToEndAsync();
                // Requests is locked because the loop runs on a thread-pool task while other
                // threads may read the list.
                lock (Requests)
                    Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, body));
                var (status, answer) = _handler(context.Request, body);
                // A null body from the handler is sent as an empty response.
                var bytes = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
