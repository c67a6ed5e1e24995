/*
 * Sends one HTTP/1.1 request over a caller's stream and parses the reply into an HttpResponse.
 * DoRequest writes the request as UTF-8, reads the status line and headers through ReadLine, then
 * picks one body reader, ReadChunked, ReadExactly or ReadToClose, by the response code and
 * headers. Response holds the parsed reply of the latest call, and the return value tells the
 * caller whether the connection can carry another request.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.Device.HPHTTPProxy
{
    /// <summary>
    /// Outcome of one request: answered (the connection stays usable), answered with the
    /// connection closed after it, or failed.
    /// </summary>
    public enum HttpProxyReturnValue
    {
        Success,
        SuccessClose,
        Failure
    }

    /// <summary>
    /// Makes an HTTP request over an open connection.
    /// </summary>
    public interface IHttpProxy
    {
        HttpProxyReturnValue DoRequest(Stream stream, string request);

        /// <summary>The response of the last request.</summary>
        HttpResponse Response { get; }
    }

    /// <summary>
    /// HTTP/1.1 over any stream (TCP, TLS, USB): writes the request text, reads the status line,
    /// the headers and the body (by Content-Length, chunked, or up to the close). It reads no more
    /// than the response, so the stream is ready for the next request.
    /// </summary>
    public class HttpProxy : IHttpProxy
    {
        public static readonly string ProxyVersion = "HPHTTPProxy/1.1";

        private readonly ILogger m_logger;

        public HttpProxy(ILogger logger)
        {
            m_logger = logger;
        }

        public HttpResponse Response { get; private set; }

        public HttpProxyReturnValue DoRequest(Stream stream, string request)
        {
            // Cleared first so that a failed call never leaves the previous request's response
            // behind; after Failure it stays null.
            Response = null;
            try
            {
                // The request text must already be complete, with request line, headers and blank
                // line; nothing is added to it here.
                byte[] requestBytes = Encoding.UTF8.GetBytes(request);
                stream.Write(requestBytes, 0, requestBytes.Length);
                stream.Flush();

                string statusLine = ReadLine(stream);
                if (statusLine == null)
                {
                    // The device closed the connection without answering.
                    Response = new HttpResponse(string.Empty) { IsConnectionClosed = true };
                    return HttpProxyReturnValue.SuccessClose;
                }
                // For "HTTP/1.1 200 OK" the split gives "HTTP/1.1", "200" and "OK", so status[1]
                // is the code kept as text; a reason phrase with spaces only adds more parts.
                string[] status = statusLine.Split(' ');
                if (status.Length < 2 || !status[0].StartsWith("HTTP/"))
                {
                    m_logger.LogError("HttpProxy: not an HTTP status line: " + statusLine, LogMessageType.Error);
                    return HttpProxyReturnValue.Failure;
                }
                HttpResponse response = new HttpResponse(status[1]);
                // Headers end at the first empty line, or at the end of the stream, where ReadLine
                // gives null.
                for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        // Names are trimmed and upper-cased so later lookups match any case; a
                        // repeated header keeps its last value, and a line with no colon or with a
                        // colon first is skipped.
                        response.Headers[line.Substring(0, colon).Trim().ToUpper()] = line.Substring(colon + 1).Trim();
                    }
                }

                bool closed = "close".Equals(response.Headers["CONNECTION"] as string, StringComparison.OrdinalIgnoreCase);
                byte[] body;
                int code;
                // A code that does not parse leaves code at 0, and the body is then read like that
                // of any ordinary response.
                int.TryParse(response.ResponseCode, out code);
                // These responses carry no body, so nothing is read even where a Content-Length
                // header is present; a 204 or 304, for example, comes back with an empty Body.
                if (request.StartsWith("HEAD ") || code / 100 == 1 || code == 204 || code == 304)
                {
                    body = new byte[0];
                }
                else if ("chunked".Equals(response.Headers["TRANSFER-ENCODING"] as string, StringComparison.OrdinalIgnoreCase))
                {
                    body = ReadChunked(stream);
                }
                else if (response.Headers.ContainsKey("CONTENT-LENGTH"))
                {
                    // A Content-Length that is not a number throws here, and the catch turns that
                    // into Failure.
                    body = ReadExactly(stream, int.Parse((string)response.Headers["CONTENT-LENGTH"]));
                }
                else
                {
                    // Without a length or chunking, the body ends only when the device closes, so
                    // the connection is reported as closed.
                    body = ReadToClose(stream);
                    closed = true;
                }
                response.Body = Encoding.UTF8.GetString(body);
                Response = response;
                return closed ? HttpProxyReturnValue.SuccessClose : HttpProxyReturnValue.Success;
            }
            catch (Exception ex)
            {
                m_logger.LogError("HttpProxy.DoRequest failed: " + ex.Message, LogMessageType.Exception);
                return HttpProxyReturnValue.Failure;
            }
        }

        /// <returns>The line without its line end, or null where the stream ends first.</returns>
        private static string ReadLine(Stream stream)
        {
            List<byte> line = new List<byte>();
            // Reads byte by byte so that nothing past the line end is taken from the stream, which
            // keeps the following body read aligned.
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b == -1)
                {
                    if (line.Count == 0)
                    {
                        return null;
                    }
                    // A last line cut off by the end of the stream is returned as it stands.
                    break;
                }
                line.Add((byte)b);
            }
            // Only a trailing CR is removed, so both CRLF and bare LF line ends work.
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            // Stream.Read may return fewer bytes than asked, so the loop keeps reading until count
            // bytes are in.
            for (int read = 0; read < count; )
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException(string.Format("connection closed after {0} of {1} body bytes", read, count));
                }
                read += n;
            }
            return buffer;
        }

        private static byte[] ReadChunked(Stream stream)
        {
            MemoryStream body = new MemoryStream();
            while (true)
            {
                string sizeLine = ReadLine(stream);
                if (sizeLine == null)
                {
                    throw new IOException("connection closed inside a chunked body");
                }
                // The size line is hexadecimal, with optional extensions after a semicolon; for
                // "1a;name=x" the chunk holds 26 bytes.
                int size = int.Parse(sizeLine.Split(';')[0].Trim(), NumberStyles.HexNumber);
                if (size == 0)
                {
                    // Trailer headers up to the empty line.
                    for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                    {
                    }
                    return body.ToArray();
                }
                body.Write(ReadExactly(stream, size), 0, size);
                // Consumes the line end that follows each chunk's data, so the next ReadLine gets
                // the next size line.
                ReadLine(stream);
            }
        }

        private static byte[] ReadToClose(Stream stream)
        {
            MemoryStream body = new MemoryStream();
            byte[] buffer = new byte[4096];
            // Loops until Read returns 0, the end of the stream.
            for (int n = stream.Read(buffer, 0, buffer.Length); n > 0; n = stream.Read(buffer, 0, buffer.Length))
            {
                body.Write(buffer, 0, n);
            }
            return body.ToArray();
        }
    }
}
