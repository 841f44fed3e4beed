/*
 * Runs the SharePoint functions broker through BrokerHost against a local SOAP service that
 * answers every call with the same canned result. Site logs each call as its path, operation name
 * and argument values, then wraps the given result XML in an operation-named Response and Result
 * element in the operation's namespace. Describe sets up an instance with explicit service account
 * credentials, and each test executes one method and checks the rows and the logged calls. Two
 * tests first call Init with fake marshalling objects that hand out fake identity and security
 * services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Endpoints.Tests;
using SourceCode.SmartObjects.Services.SharePointFunctions;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint functions broker (252) loaded by the SmartObjects broker (339), against a
    /// site on 127.0.0.1 that answers the SharePoint-side web services' SOAP calls.
    /// </summary>
    public class SharePointFunctionsBrokerTests
    {
        /// <summary>
        /// The SOAP envelope namespace; Site reads the request body and writes the answer envelope
        /// in it.
        /// </summary>
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        private static LocalService Site(List<string> requests, string result)
        {
            return new LocalService((request, body) =>
            {
                // Single requires exactly one operation element inside the SOAP body, and throws
                // otherwise.
                var call = XElement.Parse(body).Element(Soap + "Body").Elements().Single();
                lock (requests)
                    requests.Add(request.Url.AbsolutePath + " " + call.Name.LocalName + " " + string.Join(",", call.Elements().Select(e => e.Value)));
                // The result text is parsed inside a wrapper r in the operation's namespace, so
                // its unprefixed elements take that namespace. They are then placed as the
                // children of the Result element.
                var answer = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                    new XElement(Soap + "Body", new XElement(call.Name + "Response",
                        new XElement(call.Name.Namespace + (call.Name.LocalName + "Result"), XElement.Parse("<r xmlns='" + call.Name.NamespaceName + "'>" + result + "</r>").Elements()))));
                return Tuple.Create(200, "text/xml; charset=utf-8", answer.ToString());
            });
        }

        /// <summary>
        /// Describes an instance for one FunctionType with impersonation turned off and a fixed
        /// user name and password under a named security provider.
        /// </summary>
        private static XElement Describe(string functionType)
        {
            // The service account's own credentials (a security provider with a user name), as
            // default credentials are not sent for Negotiate here.
            return BrokerHost.Describe(typeof(SharePointFunctionsService), new Dictionary<string, string> { ["FunctionType"] = functionType }, config =>
            {
                var authentication = config.Element("serviceauthentication");
                authentication.SetAttributeValue("impersonate", "false");
                authentication.SetAttributeValue("securityprovider", "K2");
                authentication.SetElementValue("username", "corp\\svc");
                authentication.SetElementValue("password", "secret");
            });
        }

        [Fact]
        public void TheMetaDataFunctions_ReadAListItemColumn_ResolvingAUserValue()
        {
            var requests = new List<string>();
            using (var site = Site(requests, "<K2SPField><InternalName>Title</InternalName><Type>Text</Type><Value>Buy milk</Value></K2SPField>"
                + "<K2SPField><InternalName>AssignedTo</InternalName><Type>User</Type><Value>3;#Jane Doe</Value></K2SPField>"))
            {
                var instance = Describe("MetaData");

                var doc = new XmlDocument();
                // InternalName is given in lower case while the matching field is AssignedTo, so a
                // value coming back shows the column lookup ignores case.
                var result = BrokerHost.Execute(typeof(SharePointFunctionsService), instance, "SharePoint Metadata", "LoadListColumnValue", doc,
                    new Dictionary<string, string> { ["SharePointSiteURL"] = site.Url + "sites/team", ["ListName"] = "Tasks", ["ID"] = "7", ["InternalName"] = "assignedto" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                // The User value has the form id;#name, and only the part after the separator is
                // returned.
                Assert.Equal("Jane Doe", BrokerHost.Rows(result).Single()["Value"]);
                // Exactly one call is made, passing the list name, the item id as text and a
                // trailing true.
                Assert.Equal(new[] { "/sites/team/_vti_bin/K2SPListItems.asmx GetListItemDetailsFromListNameItemId Tasks,7,true" }, requests);
            }
        }

        [Fact]
        public void TheGroupsFunctions_ListTheUsersOfTheGroupsOnce()
        {
            var requests = new List<string>();
            using (var site = Site(requests, "<K2SPUser><LoginName>corp\\jane</LoginName><Name>Jane</Name><Email>jane@corp</Email><IsDomainGroup>false</IsDomainGroup></K2SPUser>"))
            {
                var instance = Describe("Groups");

                var doc = new XmlDocument();
                // GroupName holds XML listing three groups, one of them with an empty name; the
                // site returns the same user for every group.
                var result = BrokerHost.Execute(typeof(SharePointFunctionsService), instance, "SharePoint Groups", "GetUsersInGroups", doc,
                    new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["SharePointSiteURL"] = site.Url + "sites/team", ["GroupName"] = "<Groups><Group Name=\"Owners\"/><Group Name=\"\"/><Group Name=\"Members\"/></Groups>" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                var row = BrokerHost.Rows(result).Single();
                Assert.Equal("corp\\jane", row["FQDN"]);
                Assert.Equal("jane@corp", row["Email"]);
                // The third space-separated part of each logged call is its argument list, whose
                // first value is the group name. The empty name is skipped, so there are two
                // calls, and the user both calls return appears as a single row.
                Assert.Equal(new[] { "Owners", "Members" }, requests.Select(r => r.Split(' ')[2].Split(',')[0]));
            }
        }

        [Fact]
        public void TheGroupsFunctions_ListTheUsersBesideADomainGroupTheIdentityServiceDoesNotKnow()
        {
            var requests = new List<string>();
            using (var site = Site(requests, "<K2SPUser><LoginName>corp\\sales</LoginName><Name>Sales</Name><Email></Email><IsDomainGroup>true</IsDomainGroup></K2SPUser>"
                + "<K2SPUser><LoginName>corp\\jane</LoginName><Name>Jane</Name><Email>jane@corp</Email><IsDomainGroup>false</IsDomainGroup></K2SPUser>"))
            {
                // The identity service fake returns null for every call, so it resolves no one.
                var identity = Fake<IIdentityService>.Create((name, args) => null);
                // The security manager fake gives a default label and an empty issuer map, and
                // null for anything else.
                var security = Fake<ISecurityManager>.Create((name, args) => name == "GetDefaultSecurityLabel" ? "K2" : name == "OriginalIssuerToSecurityLabelMap" ? new Dictionary<string, string>() : null);
                // The service marshalling fake returns the identity fake only when its first
                // argument is a Type. The server marshalling fake returns the security manager
                // fake only for GetSecurityManagerContext.
                new SharePointFunctionsService().Init(Fake<IServiceMarshalling>.Create((name, args) => args[0] is Type ? identity : null), Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null));
                var instance = Describe("Groups");

                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(SharePointFunctionsService), instance, "SharePoint Groups", "GetUsersInGroup", doc,
                    new Dictionary<string, string>(), new Dictionary<string, string> { ["SharePointSiteURL"] = site.Url + "sites/team", ["GroupName"] = "Owners" });

                Assert.True(result.Status, BrokerHost.Messages(doc));
                // Only the user comes back; the domain group entry, which the identity service
                // cannot resolve, is left out of the rows.
                Assert.Equal("corp\\jane", BrokerHost.Rows(result).Single()["FQDN"]);
            }
        }

        [Fact]
        public void TheUsersFunctions_ResolveAClaimsLoginThroughTheSharePointRoleProvider()
        {
            // As the host server hosts the type: its security manager, whose SharePoint role
            // provider knows one user.
            var user = Fake<IUser>.Create((name, args) => name == "get_UserID" ? "SP:i:0#.w|corp\\jane" : name == "get_UserName" ? "corp\\jane"
                : name == "get_Properties" ? new Dictionary<string, object> { ["DisplayName"] = "Jane Doe", ["Email"] = "jane@corp", ["Manager"] = null } : null);
            // The role provider resolves only the exact claims login, which has no SP prefix; any
            // other name gives null.
            var roleProvider = Fake<IRoleProvider>.Create((name, args) => name == "GetUser" && (string)args[0] == "i:0#.w|corp\\jane" ? user : null);
            var labels = new List<string>();
            // Records the label of each role provider the broker asks for; every other call
            // returns null.
            var security = Fake<ISecurityManager>.Create((name, args) =>
            {
                if (name != "GetRoleProviderContext")
                    return null;
                labels.Add((string)args[0]);
                return roleProvider;
            });
            // Here service marshalling returns null for everything, so no identity service is
            // handed out.
            new SharePointFunctionsService().Init(Fake<IServiceMarshalling>.Create((name, args) => null), Fake<IServerMarshaling>.Create((name, args) => name == "GetSecurityManagerContext" ? security : null));

            var instance = Describe("Users");
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(SharePointFunctionsService), instance, "SharePointUsers", "GetK2UserFromClaimsLoginName", doc,
                new Dictionary<string, string>(), new Dictionary<string, string> { ["LoginName"] = "i:0#.w|corp\\jane" });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            var row = BrokerHost.Rows(result).Single();
            // The fully qualified name is the user's UserID, label prefix included.
            Assert.Equal("SP:i:0#.w|corp\\jane", row["K2Fqn"]);
            Assert.Equal("Jane Doe", row["DisplayName"]);
            // The null Manager property comes back as an empty string.
            Assert.Equal("", row["Manager"]);
            // Exactly one role provider lookup is made, under the label SP.
            Assert.Equal(new[] { "SP" }, labels);
        }
    }
}
