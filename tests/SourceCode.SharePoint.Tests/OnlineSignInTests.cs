/*
 * Runs MsOnlineClaimsHelper end to end against two local HTTP listeners. The first acts as the
 * sign-in service: it checks the user name, password and site address in the security token
 * request and answers with either a token or a fault. The second acts as the site's sign-in form
 * and trades that token for two cookies. The helper must report valid credentials and hold both
 * cookies for paths under the site. Listen serves each listener on a background thread until the
 * listener is closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SourceCode.SharePoint15.Client.Authentication;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// The Office 365 claims sign-in against a local sign-in service (at the address of the test's
    /// App.config) that issues a token for ann's password, and a local site whose sign-in form
    /// trades that token for its cookies.
    /// </summary>
    public class OnlineSignInTests
    {
        /// <summary>
        /// WS-Security namespace of the Username and Password elements in the token request.
        /// </summary>
        private static readonly XNamespace Security = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// Writes the answer function's text as the body; the function may set the status and
        /// headers before the body is written.
        /// </summary>
        private static HttpListener Listen(string prefix, Func<HttpListenerContext, string, string> answer)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once the listener is closed at the end of the using block,
                    // and that ends the thread.
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] data = Encoding.UTF8.GetBytes(answer(context, new StreamReader(context.Request.InputStream).ReadToEnd()));
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string SignInService(HttpListenerContext context, string body, string site)
        {
            XElement request = XElement.Parse(body);
            // The password contains markup characters, so the helper must escape them in the
            // request XML. The request must also name the site as the address the token is for.
            bool valid = (string)request.Descendants(Security + "Username").Single() == "ann@team.test" && (string)request.Descendants(Security + "Password").Single() == "s3cret<&>"
                && request.Descendants().Any(e => e.Name.LocalName == "Address" && e.Value == site);
            // A request that fails any check gets status 500 and a SOAP fault.
            context.Response.StatusCode = valid ? 200 : 500;
            return valid
                ? "<S:Envelope xmlns:S=\"http://www.w3.org/2003/05/soap-envelope\"><S:Body><wst:RequestSecurityTokenResponse xmlns:wst=\"http://schemas.xmlsoap.org/ws/2005/02/trust\"><wst:RequestedSecurityToken>"
                  + "<wsse:BinarySecurityToken xmlns:wsse=\"" + Security + "\">t=ann-token</wsse:BinarySecurityToken></wst:RequestedSecurityToken></wst:RequestSecurityTokenResponse></S:Body></S:Envelope>"
                : "<S:Envelope xmlns:S=\"http://www.w3.org/2003/05/soap-envelope\"><S:Body><S:Fault><S:Reason><S:Text>Invalid user</S:Text></S:Reason></S:Fault></S:Body></S:Envelope>";
        }

        private static string SignInForm(HttpListenerContext context, string body)
        {
            // Only a post of the exact token text to the form path, with the wsignin1.0 query, is
            // accepted.
            if (context.Request.Url.PathAndQuery == "/_forms/default.aspx?wa=wsignin1.0" && body == "t=ann-token")
            {
                context.Response.AppendHeader("Set-Cookie", "FedAuth=ann-session; path=/");
                context.Response.AppendHeader("Set-Cookie", "rtFa=ann-tenant; path=/");
                // Both cookies are set on a 302 redirect back to the site root.
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = "/";
            }
            else
            {
                context.Response.StatusCode = 403;
            }
            return string.Empty;
        }

        [Fact]
        public void TheSiteCookiesComeFromTheTokenTheSignInServiceIssues()
        {
            // Binding to port 0 picks a free port for the site, which is then released for the
            // HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string site = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            // The sign-in service must listen at the fixed address the helper reads from
            // App.config, while the site uses the free port.
            using (HttpListener service = Listen("http://127.0.0.1:6334/", (c, b) => SignInService(c, b, site)), form = Listen(site, SignInForm))
            {
                var helper = new MsOnlineClaimsHelper("ann@team.test", "s3cret<&>", site);
                Assert.True(helper.IsValidCredentials);
                // Cookies set with path / must also apply to a page below the site root.
                CookieCollection cookies = helper.CookieContainer.GetCookies(new Uri(site + "sites/team/"));
                Assert.Equal("ann-session|ann-tenant", cookies["FedAuth"].Value + "|" + cookies["rtFa"].Value);
            }
        }
    }
}
