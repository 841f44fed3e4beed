/*
 * Sets up OWIN authentication by opening a SmartObject server connection, wrapping it in an
 * OpenIdConnectProvider and handing the app and provider to AuthenticationConfig.ConfigureAuth.
 */
using Owin;
using SourceCode.SmartObjects.Client;
using SourceCode.Owin.Security.Web;
using SourceCode.Owin.Security.Authentication;
using SourceCode.Viewflow.HTML5Viewer.Web.Identity;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    public class OwinStartup
    {
        public void Configuration(IAppBuilder app)
        {
            SmartObjectClientServer server = new SmartObjectClientServer();

            // Whatever CreateConnection returns is disposed once ConfigureAuth returns, so the
            // provider is built and configured inside this block.
            using (server.CreateConnection())
            {
                server.Connection.Open(SmartObjectServer.GetConnectionString(false));

                OpenIdConnectProvider provider = new OpenIdConnectProvider(server.Connection);

                AuthenticationConfig.ConfigureAuth(app, provider);
            }
        }
    }
}
