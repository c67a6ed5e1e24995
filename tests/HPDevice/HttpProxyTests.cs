/*
 * Checks the HTTP proxy's response parsing against a scripted connection. Connection replays fixed
 * response bytes on read and captures every write, so a test sees both what was parsed and exactly
 * what was sent. The cases are a chunked body followed by a second pipelined response, a body
 * ended only by the close, an empty answer, a non-HTTP answer and a truncated answer.
 */
using System.IO;
using System.Text;
using Com.HP.App.Device.HPHTTPProxy;
using Com.HP.App.HPTools.LogTools;
using Xunit;

namespace HPTests.HPDevice
{
    public class HttpProxyTests
    {
        /// <summary>A connection whose device answers with the given bytes.</summary>
        private class Connection : MemoryStream
        {
            public readonly MemoryStream Sent = new MemoryStream();

            public Connection(string answer) : base(Encoding.UTF8.GetBytes(answer))
            {
            }

            /// <summary>
            /// Writes go to Sent because the base stream wraps a fixed-size array and shares one
            /// position for reading and writing. A request written there would overwrite the answer
            /// still to be read.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                Sent.Write(buffer, offset, count);
            }
        }

        [Fact]
        public void ChunkedBodyIsJoinedAndTheNextResponseStaysReadable()
        {
            // Chunks of 4 and 5 bytes join to "Wikipedia", and the chunk extension ";x=1" must be
            // ignored. Parsing must stop right after the 0 chunk and its blank line, or the 404
            // that follows could not be read by the second DoRequest.
            Connection connection = new Connection("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n4\r\nWiki\r\n5;x=1\r\npedia\r\n0\r\n\r\n" +
                "HTTP/1.1 404 Not Found\r\nContent-Length: 2\r\n\r\nno");
            HttpProxy proxy = new HttpProxy(new HPLogger(false));

            Assert.Equal(HttpProxyReturnValue.Success, proxy.DoRequest(connection, "GET /a HTTP/1.1\r\n\r\n"));
            Assert.Equal("Wikipedia", proxy.Response.Body);
            Assert.Equal(HttpProxyReturnValue.Success, proxy.DoRequest(connection, "GET /b HTTP/1.1\r\n\r\n"));
            Assert.Equal("404", proxy.Response.ResponseCode);
            Assert.Equal("no", proxy.Response.Body);
            // Sent holds both requests verbatim and in order, with nothing added by the proxy.
            Assert.Equal("GET /a HTTP/1.1\r\n\r\nGET /b HTTP/1.1\r\n\r\n", Encoding.UTF8.GetString(connection.Sent.ToArray()));
        }

        [Fact]
        public void BodyWithoutLengthRunsToTheClose()
        {
            HttpProxy proxy = new HttpProxy(new HPLogger(false));

            // With neither Content-Length nor chunked encoding, the body runs to end of stream and
            // the result is SuccessClose rather than Success.
            Assert.Equal(HttpProxyReturnValue.SuccessClose, proxy.DoRequest(new Connection("HTTP/1.0 200 OK\r\nServer: x\r\n\r\nall of it"), "GET / HTTP/1.0\r\n\r\n"));
            Assert.Equal("all of it", proxy.Response.Body);
            // The lookup uses "SERVER" while the answer sent "Server", and it still finds the
            // value.
            Assert.Equal("x", proxy.Response.Headers["SERVER"]);
        }

        [Fact]
        public void ClosedConnectionOrAGarbledAnswerIsReported()
        {
            HttpProxy proxy = new HttpProxy(new HPLogger(false));

            // An empty answer is a closed connection, reported as SuccessClose with
            // IsConnectionClosed set, not as Failure.
            Assert.Equal(HttpProxyReturnValue.SuccessClose, proxy.DoRequest(new Connection(""), "GET / HTTP/1.1\r\n\r\n"));
            Assert.True(proxy.Response.IsConnectionClosed);
            // A status line that does not start with HTTP fails. So does a body of 5 bytes where
            // Content-Length promises 10.
            Assert.Equal(HttpProxyReturnValue.Failure, proxy.DoRequest(new Connection("SSH-2.0\r\n"), "GET / HTTP/1.1\r\n\r\n"));
            Assert.Equal(HttpProxyReturnValue.Failure, proxy.DoRequest(new Connection("HTTP/1.1 200 OK\r\nContent-Length: 10\r\n\r\nshort"), "GET / HTTP/1.1\r\n\r\n"));
        }
    }
}
