// Stand-in for Mono's xsp4 web server: lives in the site's ASP.NET application domain, takes each request from an
// HttpListener and hands it to System.Web's runtime.
using System;
using System.Net;
using System.Text;
using System.Web;

namespace Xsp4
{
    public class Host : MarshalByRefObject
    {
        private HttpListener listener;

        public void Start(string address, int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", address == "0.0.0.0" ? "*" : address, port));
            listener.Start();
            AppDomain.CurrentDomain.DomainUnload += (s, e) => listener.Close();
            listener.BeginGetContext(OnContext, null);
        }

        public bool IsAlive() { return listener.IsListening; }

        public override object InitializeLifetimeService() { return null; }

        private void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (ObjectDisposedException) { return; }
            catch (HttpListenerException) { return; }
            listener.BeginGetContext(OnContext, null);
            try
            {
                HttpRuntime.ProcessRequest(new WorkerRequest(context));
            }
            catch (Exception e)
            {
                // What System.Web throws before its own error handling runs (Mono takes no path holding ':' for a
                // virtual path) is answered as its error would be: its status and message. System.Web leaves the
                // request's context on this pool thread then, where System.ServiceModel's listener would later read
                // its settings for that path: it is cleared.
                context.Response.StatusCode = (e as HttpException)?.GetHttpCode() ?? 500;
                context.Response.ContentType = "text/plain; charset=utf-8";
                byte[] message = Encoding.UTF8.GetBytes(e.Message);
                context.Response.OutputStream.Write(message, 0, message.Length);
                context.Response.Close();
                HttpContext.Current = null;
            }
        }
    }
}
