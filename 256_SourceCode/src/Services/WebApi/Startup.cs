/*
 * Sets up OWIN authentication by opening a server connection from configuration and building an
 * OpenID Connect provider on it.
 */
using SourceCode.SmartObjects.Client;

namespace SourceCode.Services.WebApi
{
	using System.Configuration;
	using System.Web.Http;
	using Owin;
	using SourceCode.Owin.Security.Authentication;
	using SourceCode.Owin.Security.Web;

	public class Startup
	{
		public void Configuration(IAppBuilder app)
		{
			var api = new SmartObjectClientServer();
			// The connection is disposed when this block ends, after authentication is configured.
			using (api.CreateConnection())
			{
				api.Connection.Open(ConfigurationManager.ConnectionStrings["K2.HostServer"].ConnectionString);
				var openIdConnectProvider = new OpenIdConnectProvider(api.Connection);
				AuthenticationConfig.ConfigureAuth(app, openIdConnectProvider);
			}
		}
	}
}
