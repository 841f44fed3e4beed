// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System.Net;

namespace Microsoft.SharePoint.Client
{
    /// <summary>The HTTP request of one ExecuteQuery, open to changes before it is sent.</summary>
    public class WebRequestExecutor
    {
        internal WebRequestExecutor(string requestUrl)
        {
            WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(requestUrl);
        }

        public HttpWebRequest WebRequest { get; }

        public WebHeaderCollection RequestHeaders => WebRequest.Headers;

        public string RequestContentType
        {
            get { return WebRequest.ContentType; }
            set { WebRequest.ContentType = value; }
        }

        public string RequestMethod
        {
            get { return WebRequest.Method; }
            set { WebRequest.Method = value; }
        }

        internal HttpWebResponse Response { get; set; }

        public WebHeaderCollection ResponseHeaders => Response?.Headers;

        public HttpStatusCode StatusCode => Response == null ? 0 : Response.StatusCode;
    }
}
