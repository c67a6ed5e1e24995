using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace Com.HP.App.Device.HPHTTPProxy
{
    /// <summary>
    ///  This object represents an Http request to a remote server.  It has 
    ///  a number of possible characteristics.  The main characteristics   
    ///  relate to :
    /// 
    ///  GET / POST/PUT
    /// 
    ///  Including the Request body
    /// 
    ///  Including custom headers
    /// 
    ///  The protocol versions supoorted are HTTP/1.0 and HTTP/1.1
    /// </summary>
    public class HttpRequest
    {
        private static readonly string CRLF = "\r\n";

        // internal representation
        // key = header name
        // value = header value
        protected Hashtable m_headerTable;
        protected string m_request;
        protected string m_url;
        protected MethodFilter m_method;
        protected ProtocolFilter m_protocolVersion;
        protected string m_username;
        protected string m_password;
        protected string m_body;

        protected HttpRequest()
        {
            m_headerTable = new Hashtable();
        }
        public HttpRequest(string url)
            : this(url, MethodFilter.Get, ProtocolFilter.Http1_1)
        {
        }
        public HttpRequest(string url, MethodFilter method)
            : this(url, method, ProtocolFilter.Http1_1)
        {
        }

        public HttpRequest(string url, NameValueCollection elements, bool encodeBodyValues)
            : this(url, MethodFilter.Post, ProtocolFilter.Http1_1)
        {
            ProcessBody(elements, encodeBodyValues);
        }

        public HttpRequest(string url, MethodFilter method, NameValueCollection elements, bool encodeBodyValues)
            : this(url, method)
        {
            ProcessBody(elements, encodeBodyValues);
        }

        public HttpRequest(string url, string body)
            : this(url, MethodFilter.Post, ProtocolFilter.Http1_1)
        {
            Body = body;
        }
        public HttpRequest(string url, string body, MethodFilter method)
            : this(url, method)
        {
            Body = body;
        }

        public HttpRequest(string url, MethodFilter method, ProtocolFilter protocolVersion)
            : this()
        {
            Url = url;
            Method = method;
            ProtocolVersion = protocolVersion;
        }

        /// <summary>
        ///  Identifier representing if Method of Request is GET or POST
        /// </summary>
        public MethodFilter Method
        {
            set { m_method = value; }
            get { return m_method; }
        }


        /// <summary>
        ///  The trailing portion of the URL the client is requesting
        /// </summary>
        public string Url
        {
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException("Cannot assign null to the Url Property");
                }

                m_url = value;
            }

            get
            {
                return m_url;
            }
        }

        /// <summary>
        ///  The Http protocol version supported by the server
        /// </summary>
        public ProtocolFilter ProtocolVersion
        {
            set
            {
                m_protocolVersion = value;
            }
            get
            {
                return m_protocolVersion;
            }
        }

        /// <summary>
        /// Default connection timeout if no action is taken for specified time (milliseconds). A
        /// value of 0 indicates to use the default provided by the connection/network layer.
        /// </summary>
        public int ConnectionTimeout { get; set; }

        /// <summary>
        /// Indicates if the username has been set.
        /// </summary>
        public bool UsernameSet { get; private set; }

        /// <summary>
        /// Indicates if the password has been set.
        /// </summary>
        public bool PasswordSet { get; private set; }

        /// <summary>
        /// The username of the controlling client - this
        /// value populates the Authorization header
        /// field that is included on some request to the
        /// Hp Printer
        /// </summary>
        public string Username
        {
            set
            {
                this.m_username = value;
                this.UsernameSet = (this.m_username != null);
            }
        }

        /// <summary>
        /// The password of the controlling client - this
        /// value populates the Authorization header
        /// field that is included on some request to the
        /// Hp Printer
        /// </summary>
        public string Password
        {
            set
            {
                this.m_password = value;
                this.PasswordSet = (this.m_password != null);
            }
        }

        /// <summary>
        /// Request
        /// The internal representation of the request.
        /// Utilized by the DoRequest method
        /// </summary>
        public string Request
        {
            get
            {
                AddHeaders(null);
                GenerateHttpRequest();
                return m_request;
            }
        }

        public String Body
        {
            get { return m_body; }
            set { this.m_body = value; }
        }

        /// <summary>
        /// AddHeaders
        /// This allows a user to add additional headers to a request
        /// </summary>
        public void AddHeaders(string[] headers)
        {
            // if the supplied headers are empty - use the default             
            if (headers == null)
            {
                // add required header                                                       
                AddHeader("HOST", "localhost");

                AddHeader("USER-AGENT", HttpProxy.ProxyVersion);

                // ADD CONTENT-LENGTH if BODY is NULL
                if (Body == null)
                {
                    AddHeader("CONTENT-LENGTH", "0");
                }
                else
                {
                    // ADD CONTENT
                    AddHeader("CONTENT-LENGTH", Encoding.UTF8.GetByteCount(Body).ToString());
                }


            }
            else
            {
                // extract headers from each array element
                for (int i = 0; i < headers.Length; i++)
                {
                    // split header
                    string[] tokens = headers[i].Split(':');

                    string headerValue = string.Empty;
                    // add potential headerValue whose text contains :'s
                    for (int j = 1; j < tokens.Length; j++)
                    {
                        if (j == tokens.Length - 1)
                        {
                            headerValue += tokens[j];
                        }
                        else
                        {
                            headerValue += tokens[j] + ":";
                        }
                    }

                    AddHeader(tokens[0], headerValue);
                }
            }
        }

        public void AddHeader(string headerName, string headerValue)
        {
            m_headerTable[headerName.Trim().ToUpper()] = headerValue;
        }

        public Hashtable RequestHeaderTable
        {
            get { return m_headerTable; }
        }

        protected void GenerateHttpRequest()
        {
            string method = RetrieveMethodString();
            string protocol = RetrieveProtocolVerString();

            // url
            StringBuilder sb = new StringBuilder();
            sb.Append(method).Append(" ").Append(Url).Append(" ").Append(protocol);

            if (m_password != null)
            {
                string userName = (m_username == null) ? "admin" : m_username;
                string authorizationHeader = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + m_password));
                sb.Append(CRLF).Append("Authorization").Append(":Basic ").Append(authorizationHeader);
            }

            // headers
            IDictionaryEnumerator enumerator = m_headerTable.GetEnumerator();
            while (enumerator.MoveNext())
            {
                sb.Append(CRLF);

                string key = (string)enumerator.Key;
                string val = (string)enumerator.Value;

                sb.Append(key).Append(":").Append(val);
            }

            // line break between header and body
            sb.Append(CRLF).Append(CRLF);

            // if there are body parameters
            // append the run time generated body parameter string
            if (Method == MethodFilter.Post  ||
                Method == MethodFilter.Put   ||
                (Method == MethodFilter.Delete && Body != null))
            {
                sb.Append(Body).Append(CRLF);
            }

            // save the request
            m_request = sb.ToString();
        }

        protected void ProcessBody(NameValueCollection bodyElements, bool encode)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bodyElements.Count; i++)
            {
                string key = bodyElements.GetKey(i);
                string val = bodyElements.Get(key);

                if (encode)
                {
                    val = UTF8Encoder.Encode(val);
                }

                sb.Append(key).
                    Append("=").
                    Append(val).
                    Append("&");
            }

            if (sb.Length > 0)
            {
                // remove trailing &
                sb.Remove(sb.Length - 1, 1);

                Body = sb.ToString();
            }
        }

        /// <summary>
        /// Method to request filters
        /// </summary>
        public enum MethodFilter
        {
            Head = 0,
            Get = 1,
            Post = 2,
            Put = 3,
            Delete = 4
        }
        /// <summary>
        /// Protocol Request filters (Http Version)
        /// </summary>
        public enum ProtocolFilter
        {
            Http1_0 = 0,
            Http1_1 = 1
        }

        protected string RetrieveMethodString()
        {
            string methodString = m_method.ToString().ToUpper();

            return methodString;
        }

        protected string RetrieveProtocolVerString()
        {
            string protocolString;

            switch (ProtocolVersion)
            {
                case ProtocolFilter.Http1_0:
                    protocolString = "HTTP/1.0";
                    break;
                case ProtocolFilter.Http1_1:
                    protocolString = "HTTP/1.1";
                    break;
                default:
                    protocolString = null;
                    break;
            }

            return protocolString;
        }
    }
}
