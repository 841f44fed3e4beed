/*
 * Configures the OWIN pipeline at startup. It reads three boolean app settings that change
 * process-wide networking and identity logging. It then builds an OpenID Connect provider from the
 * forms manager's connection, registers authentication with it, and appends the apps redirect
 * middleware.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Net;
using System.Net.Security;
using Microsoft.Owin;
using Owin;
using SourceCode.Owin.Security.Web;

namespace SourceCode.Forms
{
    /// <summary>
    /// Owin Startup method. Configures OWIN to use Open Id Connect authentication.
    /// </summary>
    public class OwinStartup
    {
        public void Configuration(IAppBuilder app)
        {
            // A missing setting defaults to "false". Values are lowercased so "True" parses, but
            // any text other than true, false, 1 or 0 makes XmlConvert.ToBoolean throw and stops
            // startup.
            bool bypassSSL = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ida:ByparseSSL"] ?? "false").ToLowerInvariant());
            bool setSecurityProtocol = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ida:SetSecurityProtocol"] ?? "false").ToLowerInvariant());
            bool showpii = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["ida:ShowPII"] ?? "false").ToLowerInvariant());

            if (bypassSSL)
            {
                // The callback accepts a server certificate only when sslPolicyErrors is None.
                ServicePointManager.ServerCertificateValidationCallback = (sender, certification, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
            }

            if (setSecurityProtocol)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }

            if (showpii)
            {
                Microsoft.IdentityModel.Logging.IdentityModelEventSource.ShowPII = showpii;
            }

            var provider = new SourceCode.Owin.Security.Authentication.OpenIdConnectProvider(((SourceCode.Hosting.Client.BaseAPI.BaseAPI)ConnectionClass.GetFormsManager()).Connection);
            // Authentication is registered before the redirect middleware, so that middleware sits
            // later in the pipeline.
            AuthenticationConfig.ConfigureAuth(app, provider);
            app.UseAppsRedirect();
        }
    }
}
