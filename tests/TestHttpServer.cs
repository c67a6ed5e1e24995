/*
 * Runs a loopback HTTP/1.1 server for tests, optionally over TLS, with one accept thread and one
 * thread per connection. Each connection reads request lines, headers and a Content-Length body by
 * hand. Respond then updates Pages and Requests under a lock on Pages and writes a status line,
 * headers and body. Tests fill Pages and Moved, send requests, and then read Requests and
 * Connections. Dispose stops the listener, which ends the accept loop, and closes every client
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace HPTests
{
    /// <summary>
    /// A device's web server: GET gives the page stored at the path (404 where none), PUT and POST
    /// store the body there, DELETE removes it; a Moved path answers 301 to the same path over https.
    /// Requests are recorded as "METHOD path body", connections are counted.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        /// <summary>
        /// Keyed by the exact path from the request line, including any query string; Respond reads
        /// and writes it under lock(Pages).
        /// </summary>
        public readonly Dictionary<string, string> Pages = new Dictionary<string, string>();
        /// <summary>
        /// A path in this set answers 301 for every method, and it is checked before Pages.
        /// </summary>
        public readonly HashSet<string> Moved = new HashSet<string>();
        /// <summary>
        /// Each entry is the method, path and UTF-8 body joined by single spaces, so a request with
        /// no body ends in a space.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        public readonly int Port;
        /// <summary>Close each connection after one response, without saying so.</summary>
        public bool CloseAfterResponse;
        /// <summary>
        /// Counted once per accepted TCP connection, so several requests over one kept-alive
        /// connection add only 1.
        /// </summary>
        public int Connections;
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private readonly bool _tls;
        /// <summary>
        /// Shared by every TLS instance and created on first use by the Certificate property.
        /// </summary>
        private static X509Certificate2 _certificate;

        /// <param name="port">0 for a free port.</param>
        public TestHttpServer(int port = 0, bool tls = false, IPAddress address = null)
        {
            _tls = tls;
            // Binds to IPAddress.Loopback unless an address is given; with port 0 the OS picks a
            // free port, and Port reads back the port that was bound.
            _listener = new TcpListener(address ?? IPAddress.Loopback, port);
            // Allows binding a fixed port again soon after an earlier server on it has stopped.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            // Runs as a background thread so that a blocked AcceptTcpClient cannot keep the test
            // process alive.
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string Address
        {
            get { return "127.0.0.1:" + Port; }
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Once Dispose calls Stop this throws, and the return ends the accept loop.
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_clients)
                {
                    _clients.Add(client);
                    Connections++;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                Stream stream = client.GetStream();
                if (_tls)
                {
                    SslStream ssl = new SslStream(stream);
                    // Runs the handshake once per connection with the shared certificate, before
                    // any request is read.
                    ssl.AuthenticateAsServer(Certificate);
                    stream = ssl;
                }
                // Serves any number of requests on one connection, until ReadLine returns null
                // because the peer closed it.
                for (string requestLine = ReadLine(stream); requestLine != null; requestLine = ReadLine(stream))
                {
                    if (requestLine.Length == 0)
                    {
                        continue; // a line end after a body
                    }
                    int length = 0;
                    // Headers end at the first blank line, and only Content-Length sets the body
                    // size; without it the body is empty.
                    for (string header = ReadLine(stream); !string.IsNullOrEmpty(header); header = ReadLine(stream))
                    {
                        if (header.StartsWith("content-length:", StringComparison.OrdinalIgnoreCase))
                        {
                            // 15 is the length of "content-length:", so Substring(15) leaves only
                            // the value.
                            length = int.Parse(header.Substring(15).Trim());
                        }
                    }
                    byte[] body = new byte[length];
                    // Read may return fewer bytes than asked for, so the loop keeps reading until
                    // length bytes have arrived.
                    for (int read = 0; read < length; read += stream.Read(body, read, length - read))
                    {
                    }
                    // The request line is split on spaces: element 0 is the method and element 1
                    // is the path.
                    Respond(stream, requestLine.Split(' ')[0], requestLine.Split(' ')[1], Encoding.UTF8.GetString(body));
                    if (CloseAfterResponse)
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached both on a normal end and after any exception, since the catch swallows
            // errors such as a socket closing mid-request.
            client.Close();
        }

        private void Respond(Stream stream, string method, string path, string body)
        {
            // Stays null unless a GET finds a stored page, so redirects, 404s, PUT, POST and
            // DELETE all answer with an empty body.
            string answer = null;
            string status = "404 Not Found";
            string location = "";
            lock (Pages)
            {
                // Recorded before the request is routed, so redirected and unanswered requests
                // appear as well.
                Requests.Add(method + " " + path + " " + body);
                if (Moved.Contains(path))
                {
                    status = "301 Moved Permanently";
                    // The Location carries no port, so following it goes to the default https port
                    // 443, not to this server.
                    location = "Location: https://127.0.0.1" + path + "\r\n";
                }
                else if (method == "GET" && Pages.TryGetValue(path, out answer))
                {
                    status = "200 OK";
                }
                else if (method == "DELETE" && Pages.Remove(path))
                {
                    status = "200 OK";
                }
                else if (method == "PUT" || method == "POST")
                {
                    Pages[path] = body;
                    status = "200 OK";
                }
            }
            byte[] content = Encoding.UTF8.GetBytes(answer ?? "");
            // Content-Length is always sent, so a client can read the whole reply on a kept-alive
            // connection; for example an answer of <On/> gives Content-Length: 5.
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + location + "Content-Length: " + content.Length + "\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(content, 0, content.Length);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            // Reads a byte at a time so that nothing past the line feed is taken from the stream
            // that the body is read from next.
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b == -1)
                {
                    // End of stream before a line feed gives null and drops any partial line;
                    // Serve treats null as the peer having closed.
                    return null;
                }
                line.Append((char)b);
            }
            // Trims a trailing carriage return, so lines ending in CRLF and in a bare LF read the
            // same.
            return line.ToString().TrimEnd('\r');
        }

        /// <summary>A self-signed certificate for 127.0.0.1, made once with openssl.</summary>
        private static X509Certificate2 Certificate
        {
            get
            {
                // Locks on the type so that concurrent TLS connections create the certificate only
                // once.
                lock (typeof(TestHttpServer))
                {
                    if (_certificate == null)
                    {
                        // A fresh temp folder for the key files, deleted once the .pfx has been
                        // loaded into the X509Certificate2.
                        string folder = Path.Combine(Path.GetTempPath(), "hptests-cert-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(folder);
                        Run(folder, "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 2 -subj /CN=127.0.0.1");
                        // The password test set here must match the one passed to X509Certificate2
                        // below.
                        Run(folder, "pkcs12 -export -inkey key.pem -in cert.pem -out cert.pfx -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
                        _certificate = new X509Certificate2(Path.Combine(folder, "cert.pfx"), "test");
                        Directory.Delete(folder, true);
                    }
                    return _certificate;
                }
            }
        }

        private static void Run(string folder, string arguments)
        {
            // Standard input is redirected and closed at once so that openssl cannot wait for
            // input, and standard error is read to the end before WaitForExit so that a full pipe
            // cannot stall the process.
            ProcessStartInfo start = new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Close();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes AcceptTcpClient throw and ends the accept thread;
            // closing the clients makes their Serve loops reach end of stream or an exception and
            // return.
            _listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(client => client.Close());
            }
        }
    }
}
