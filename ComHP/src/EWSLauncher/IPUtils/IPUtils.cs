/*
 * Turns a device network address into an http URL and checks whether a URL answers, so the
 * launcher can choose among candidate addresses. GetURLFromNetworkAddr treats any address
 * containing a colon as IPv6 and brackets it. IsURLReachable sends one GET and counts a response,
 * a 301/307 protocol error or a certificate trust failure as reachable.
 */
using System;
using System.Net;

using Com.HP.App.HPTools.LogTools;


namespace Com.HP.EWSLauncher.IPUtils
{
    public class IPUtils  : IIPUtils
    {
        private readonly ILogger m_logger;

        public IPUtils(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Any successful response counts whatever its status code; other web errors and any other
        /// exception give false.
        /// </summary>
        public bool IsURLReachable(string url)
        {
            bool isReachable = false;
            
            m_logger.LogInfo(String.Format("IsURLReachable testing url: {0}", url));

            try
            {
                // A malformed URL makes this throw before any request, which the general catch
                // turns into false.
                Uri newUri = new Uri(url);
                HttpWebRequest myHttpWebRequest;
                myHttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                myHttpWebRequest.AllowAutoRedirect = true;
                HttpWebResponse myHttpWebResponse;
                myHttpWebResponse = (HttpWebResponse)myHttpWebRequest.GetResponse();
                HttpStatusCode status = myHttpWebResponse.StatusCode;
                m_logger.LogInfo(String.Format("IsURLReachable httpStatus for {0} is {1}", url, status));
                isReachable = true;
                myHttpWebResponse.Close();
            }
            catch (System.Net.WebException webex)
            {
                m_logger.LogInfo(String.Format("WebException in IsURLReachable() while checking connection {0}: {1}, status: {2}", url, webex.Message, webex.Status));
                // A 301 or 307 that still arrives as a ProtocolError, despite AllowAutoRedirect,
                // is taken as the device answering.
                if (webex.Status == WebExceptionStatus.ProtocolError && webex.Response != null)
                {
                    if (((HttpWebResponse)webex.Response).StatusCode == HttpStatusCode.MovedPermanently || ((HttpWebResponse)webex.Response).StatusCode == HttpStatusCode.TemporaryRedirect)
                    {
                        m_logger.LogInfo(String.Format("Server response code from checking connection {0}: {1}", url, ((HttpWebResponse)webex.Response).StatusCode));
                        m_logger.LogInfo(String.Format("\nthis is a redirect command from the device to switch to https:, setting the return value to true"));
                        isReachable = true;
                    }
                }
                else if (webex.Status == WebExceptionStatus.TrustFailure)
                {
                    m_logger.LogInfo(String.Format("\tthe server responded but the certificate could not be validated \n\tthis is the expected behavior with an unsigned certificate, setting the return value to true"));
                    isReachable = true;
                }
                // Closing the error response releases its connection; this happens in every
                // WebException case that carries one.
                if (webex.Response != null)
                {
                    webex.Response.Close();
                }
            }
            catch (Exception ex)
            {
                m_logger.LogError(String.Format("General exception while checking connection {0}: {1}", url, ex.Message));
                isReachable = false;
            }

            m_logger.LogInfo(String.Format("Returning from IsURLReachable(): {0}", isReachable), LogMessageType.Exit);
            return isReachable;
        }



        /// <summary>
        /// Null or empty input returns an empty string.
        /// </summary>
        public string GetURLFromNetworkAddr(string ipAddr)
        {
            string outURL = string.Empty;

            m_logger.LogInfo(String.Format("GetURLFromNetworkAddr: {0} ", ipAddr));

            if (!String.IsNullOrEmpty(ipAddr))
            {
                outURL = "http://";

                if (ipAddr.Contains(":"))
                {
                    m_logger.LogInfo(String.Format("GetURLFromNetworkAddr: ipAddr contains : so ipv6"));

                    string tmpip = ipAddr;
                    if (!tmpip.Contains("%25"))
                    {
                        if (tmpip.Contains("%"))
                        {
                            // Everything from the first "%" to the end is removed.
                            int iloc = tmpip.IndexOf("%");
                            tmpip = tmpip.Remove(iloc);
                        }
                    }

                    // Bracket [] the address; a scope identifier is kept only when encoded as %25
                    //////////  http: // [ fe80::1ec1:deff:feb5:c84d ]
                    if (!tmpip.StartsWith("["))
                    {
                        tmpip = "[" + tmpip + "]";
                    }
                    else
                    {
                        if (!tmpip.EndsWith("]"))
                            tmpip += "]";
                    }

                    outURL += tmpip;
                }
                else
                {
                    outURL += ipAddr;
                }
            }

            m_logger.LogInfo(String.Format("Returning from GetURLFromNetworkAddr(): {0}", outURL), LogMessageType.Exit);

            return outURL;
        }
    }
}
