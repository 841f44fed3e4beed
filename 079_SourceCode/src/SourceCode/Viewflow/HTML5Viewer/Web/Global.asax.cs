/*
 * Application class. At start it registers the bundles from BundleConfig and enables bundling and
 * minification. Before each response's headers are sent, it strips headers that reveal the server
 * software and framework versions.
 */
using System;
using System.Web;
using System.Web.Optimization;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public class Global : HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
            BundleConfig.RegisterBundles(BundleTable.Bundles);
            BundleTable.EnableOptimizations = true;
        }

        void Application_PreSendRequestHeaders(object sender, EventArgs e)
        {
            //Remove unwanted response headers
            HttpContext.Current.Response.Headers.Remove("X-Powered-By");
            HttpContext.Current.Response.Headers.Remove("X-AspNet-Version");
            HttpContext.Current.Response.Headers.Remove("X-AspNetMvc-Version");
            HttpContext.Current.Response.Headers.Remove("Server");
        }
    }
}
