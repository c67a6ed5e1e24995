using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HPTests
{
    /// <summary>
    /// A device's web server on 127.0.0.1: GET gives the page stored at the path (404 where none),
    /// PUT and POST store the body there, DELETE removes it. Each request is recorded as "METHOD path".
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public readonly int Port;
        private readonly HttpListener _listener = new HttpListener();

        public TestHttpServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string Address
        {
            get { return "127.0.0.1:" + Port; }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string answer = null;
                lock (Pages)
                {
                    Requests.Add(context.Request.HttpMethod + " " + path);
                    switch (context.Request.HttpMethod)
                    {
                        case "GET":
                            Pages.TryGetValue(path, out answer);
                            break;
                        case "DELETE":
                            answer = Pages.Remove(path) ? "" : null;
                            break;
                        default:
                            Pages[path] = answer = body;
                            break;
                    }
                }
                context.Response.StatusCode = (answer == null) ? 404 : 200;
                byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
