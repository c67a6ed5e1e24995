/*
 * Checks the exact request text HttpRequest builds: the request line, Basic authorization,
 * upper-case header names and the body. A form POST is URL-form encoded from UTF-8. A GET with
 * only a username gets no Authorization header and a zero content length.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using Com.HP.App.Device.HPHTTPProxy;
using Xunit;

namespace HPTests.HPDevice
{
    public class HttpRequestTests
    {
        [Fact]
        public void PostCarriesBasicAuthorizationAndAnEncodedBody()
        {
            NameValueCollection form = new NameValueCollection { { "name", "Front Desk & Co" }, { "city", "Z\u00fcrich" } };
            HttpRequest request = new HttpRequest("/hp/device/set_config.html", form, true) { Password = "secret" };
            // Spaces become '+', '&' becomes %26, and ü becomes its two UTF-8 bytes %C3%BC. The
            // resulting 39 characters are what CONTENT-LENGTH must state.
            string body = "name=Front+Desk+%26+Co&city=Z%C3%BCrich";

            string text = request.Request;

            // Only Password is set, so the expected credentials use the user name "admin".
            // Authorization follows the request line directly, with no space after the colon.
            Assert.StartsWith("POST /hp/device/set_config.html HTTP/1.1\r\nAuthorization:Basic " +
                Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:secret")) + "\r\n", text);
            Assert.Contains("\r\nCONTENT-LENGTH:" + body.Length + "\r\n", text);
            Assert.Contains("\r\nUSER-AGENT:" + HttpProxy.ProxyVersion + "\r\n", text);
            // The body is followed by one more CRLF after the blank line that ends the headers.
            Assert.EndsWith("\r\n\r\n" + body + "\r\n", text);
        }

        [Fact]
        public void GetHasNoBodyAndNoAuthorizationWithoutAPassword()
        {
            HttpRequest request = new HttpRequest("/DevMgmt/DiscoveryTree.xml", HttpRequest.MethodFilter.Get, HttpRequest.ProtocolFilter.Http1_0) { Username = "user" };

            string text = request.Request;

            Assert.StartsWith("GET /DevMgmt/DiscoveryTree.xml HTTP/1.0\r\n", text);
            Assert.DoesNotContain("Authorization", text);
            Assert.Contains("CONTENT-LENGTH:0", text);
            Assert.EndsWith("\r\n\r\n", text);
        }
    }
}
