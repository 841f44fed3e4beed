using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;
using SharePointRoleProvider = SourceCode.Security.Providers.SharePoint.RoleProvider;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// The SharePoint provider (370) with its group provider, loaded by type name as the security
    /// manager loads a label's providers, resolving a user and a group through the SharePoint web
    /// services (_vti_bin/K2SPUsersGroups.asmx) of a site stand-in on 127.0.0.1.
    /// </summary>
    public sealed class SharePointProviderTests
    {
        /// <summary>
        /// The SOAP service of a site: each call is answered with the result element given for
        /// its action, or a SOAP fault. The calls and their parameters are kept.
        /// </summary>
        sealed class SiteStandIn : IDisposable
        {
            static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
            const string Ns = "http://SourceCode.SharePoint.WebServices/";
            readonly HttpListener _listener = new HttpListener();
            public readonly Dictionary<string, string> Results = new Dictionary<string, string>();
            public readonly List<string> Calls = new List<string>();

            public SiteStandIn()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/sites/team/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public string Url { get; }

            void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    var action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"').Replace(Ns, "");
                    XElement call;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        call = XDocument.Parse(reader.ReadToEnd()).Root.Element(Soap + "Body").Elements().First();
                    lock (Calls)
                        Calls.Add(context.Request.Url.AbsolutePath + " " + action + "(" + string.Join(",", call.Elements().Select(e => e.Value)) + ")");
                    string result;
                    var body = Results.TryGetValue(action, out result)
                        ? "<" + action + "Response xmlns=\"" + Ns + "\"><" + action + "Result>" + result + "</" + action + "Result></" + action + "Response>"
                        : "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>No answer for " + action + "</faultstring></soap:Fault>";
                    var bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
                    context.Response.StatusCode = result != null ? 200 : 500;
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        /// <summary>
        /// The label's role provider and its group provider "SPGroups" for the site, each
        /// created by its type name and given the host's contexts: a security manager that names
        /// the label's group provider, and the identity service, which gives the user of a name.
        /// </summary>
        static (IRoleProvider, IGroupProvider) Providers(string siteUrl)
        {
            var assembly = typeof(SharePointRoleProvider).Assembly;
            var roleProvider = (IRoleProvider)Activator.CreateInstance(assembly.GetType("SourceCode.Security.Providers.SharePoint.RoleProvider"));
            var groupProvider = (IGroupProvider)Activator.CreateInstance(assembly.GetType("SourceCode.Security.Providers.SharePoint.GroupProvider"));
            var securityManager = Fake<ISecurityManager>.Create((name, args) =>
                name == "GetDefaultSecurityLabel" ? "K2" :
                name == "GetLabelGroupProviders" && (string)args[0] == "SP" ? new List<string> { "SPGroups" } :
                name == "GetGroupProviderContext" && (string)args[1] == "SPGroups" ? groupProvider : (object)null);
            var identityService = Fake<IIdentityService>.Create((name, args) =>
            {
                var fqn = (FQName)args[0];
                return name == "GetIdentityFromName" ? Fake<ICachedIdentity>.Create((member, _) =>
                    member == "get_UserID" ? fqn.FQN : member == "get_UserName" ? fqn.FullName : null, typeof(IUser)) : null;
            });
            var logger = new SourceCode.Logging.Logger("none");
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "IsServiceHosted" ? (object)((string)args[0] == typeof(SourceCode.Logging.Logger).FullName) :
                name == "GetHostedService" && args[0] as Type == typeof(IIdentityService) ? identityService :
                name == "GetHostedService" && args[0] as string == typeof(SourceCode.Logging.Logger).FullName ? logger : null);
            var server = Fake<IServerMarshaling>.Create((name, args) => securityManager);
            ((IHostableType)roleProvider).Init(services, server);
            ((IHostableType)groupProvider).Init(services, server);
            roleProvider.Init("SP", "<roleprovider />");
            groupProvider.Init("<init><server name=\"" + siteUrl + "\" label=\"SP\" /></init>", roleProvider, "SPGroups");
            return (roleProvider, groupProvider);
        }

        /// <summary>
        /// Runs the provider in an application domain of its own: on Mono the web service proxies
        /// switch their domain's configuration to System.Web's, where the host engine of the other
        /// tests would no longer find its hosted types.
        /// </summary>
        public sealed class Site : MarshalByRefObject
        {
            public string[] ResolveUserAndGroup()
            {
                using (var site = new SiteStandIn())
                {
                    site.Results["GetUser"] = "<LoginName>CORP\\jdoe</LoginName><Name>Jo Doe</Name><Type>User</Type><ClaimInfo><OriginalIssuer /><Value>CORP\\jdoe</Value></ClaimInfo>";
                    site.Results["GetGroup"] = "<LoginName>Site Owners</LoginName><Name>Site Owners</Name><Type>Group</Type><Description>Owners of the team site</Description>";
                    var (roleProvider, groupProvider) = Providers(site.Url);
                    IUser user = roleProvider.GetUser("CORP\\jdoe");
                    IGroup group = groupProvider.GetGroup("SP:Site Owners");
                    return new[] { user.UserID, user.UserName, group.GroupName, (string)group.Properties["Description"] }.Concat(site.Calls).ToArray();
                }
            }
        }

        [Fact]
        public void SharePointProvider_ResolvesAUserAndAGroupThroughTheSitesWebServices()
        {
            var domain = AppDomain.CreateDomain("SharePoint provider", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var site = (Site)domain.CreateInstanceAndUnwrap(typeof(Site).Assembly.FullName, typeof(Site).FullName);
                Assert.Equal(new[]
                {
                    // A Windows account of the site is the user of the default label; a site group
                    // is named under the group provider.
                    "K2:CORP\\jdoe", "CORP\\jdoe", "SPGroups\\Site Owners", "Owners of the team site",
                    "/sites/team/_vti_bin/K2SPUsersGroups.asmx GetUser(CORP\\jdoe,false)",
                    "/sites/team/_vti_bin/K2SPUsersGroups.asmx GetGroup(Site Owners,true,false)"
                }, site.ResolveUserAndGroup());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
