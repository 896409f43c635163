/*
 * Gives the download and tracking tests a real HTTP endpoint on a free loopback port. A background
 * loop answers one request at a time from Body and records the method, Range header, query string
 * and request body of each. Tests take these records in arrival order through Next. IgnoresRange,
 * CutAfter and Body are read at the moment each request is answered, so a test sets them before
 * the request is made.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace BrivoTra.Tests
{
    /// <summary>
    /// HTTP server on 127.0.0.1 for the tests: serves Body (from the asked "bytes=N-" range on,
    /// unless IgnoresRange) and keeps every request it gets. With CutAfter set, the next GET
    /// ends, unsized, after that many bytes.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        /// <summary>
        /// Range is null when no Range header was sent. Content is the request body, where a POST
        /// form arrives.
        /// </summary>
        public record Request(string Method, string Range, string Query, string Content);

        private readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public byte[] Body = new byte[0];
        public bool IgnoresRange;
        public int CutAfter;
        /// <summary>
        /// Filled by the serving loop and drained by Next, so the two threads can share it and
        /// requests are seen in arrival order.
        /// </summary>
        public readonly BlockingCollection<Request> Requests = new BlockingCollection<Request>();

        public LocalServer()
        {
            Url = "http://127.0.0.1:" + FreePort() + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port. The probe is stopped at once, so the port
            // is only very likely, not certain, to stay free for whoever binds it next.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public Request Next()
        {
            // Waits up to 10 seconds for a request and fails the test if none came.
            Assert.True(Requests.TryTake(out Request request, 10000), "no request reached the server");
            return request;
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes the pending wait throw, which ends the
                // loop.
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                HttpListenerRequest request = context.Request;
                string range = request.Headers["Range"];
                Requests.Add(new Request(request.HttpMethod, range, request.Url.Query, new StreamReader(request.InputStream).ReadToEnd()));
                // "bytes=100000-" gives from = 100000; only this open-ended form is understood.
                int from = range == null || IgnoresRange ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                HttpListenerResponse response = context.Response;
                response.StatusCode = range == null || IgnoresRange ? 200 : 206;
                int length = Body.Length - from;
                // The cut serves one GET only and is then reset to 0, so the resumed GET gets the
                // rest with a length. Chunked sending carries no length header, so the client sees
                // a short body only when the stream ends.
                if (CutAfter > 0 && request.HttpMethod == "GET")
                {
                    response.SendChunked = true;
                    length = CutAfter;
                    CutAfter = 0;
                }
                else
                {
                    response.ContentLength64 = length;
                }
                // A HEAD reply carries the length header but no body.
                if (request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(Body, from, length);
                }
                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
