/*
 * Drives the events deployment service and the workflow integration's feature step against a local
 * listener. The listener records each SOAP call to the site's web services and answers it from a
 * function of the call's name. Site picks a free port, listens under a sites/hr path and serves
 * calls on a background task until disposed. Each recorded call is the method element, with the
 * request path added as an attribute. The facts then check which services were called, in what
 * order, and which parameters each call carried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using SourceCode.DeploymentTasks.SharePoint;
using SourceCode.DeploymentTasks.SharePoint.WorkflowIntegration;
using SourceCode.Workflow.Common.SharePoint.Events;
using SourceCode.Workflow.Common.WorkflowIntegration;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint deployment tasks' services (051's EventsService as EventsTask runs it, and the
    /// workflow integration's feature step) through the SharePoint client library
    /// (SourceCode.Workflow.SharePoint.Common) to a local stand-in of the site's K2SP* web services.
    /// </summary>
    public class SharePointDeploymentTasksTests
    {
        /// <summary>
        /// Namespace of the web service method elements and their parameters.
        /// </summary>
        private static readonly XNamespace Ns = "http://SourceCode.SharePoint.WebServices/";

        [Fact]
        public void TheEventsDeployment_AddsTheListEvents_AndTheWorkflowEntry()
        {
            // Returned by GetWeb and expected back in the association parameter.
            var webId = Guid.NewGuid();
            var calls = new List<XElement>();
            // Only GetWeb gets a result; every other call is answered with an empty response
            // element.
            using (var site = Site(calls, name => name == "GetWeb" ? "<GetWebResult><ID>" + webId + "</ID></GetWebResult>" : ""))
            {
                var item = SharePointEventItem.CreateObject("<SPEventItem><EventSourceType>List</EventSourceType><SiteURL>" + site.Url
                    + "</SiteURL><List>Leave</List><ContentType /><Events>ItemUpdating</Events><Folio>Leave|</Folio><MetaData /></SPEventItem>");
                // An empty credential cache is enough for the local site.
                item.CredCache = new CredentialCache();
                new EventsService().Execute(new EventsObject
                {
                    K2ServerName = "k2", K2ManagementServerName = "k2mgmt", SharePointServiceSiteURL = site.Url, WorkflowFullName = "HR\\Leave",
                    SPEventItems = new List<SharePointEventItem> { item }
                });
            }

            // Events are added to the list first, then the web is looked up, then the workflow's
            // list item is written.
            Assert.Equal(new[] { "AddEventsToList", "GetWeb", "AddOrUpdateK2WorkflowListItem" }, calls.Select(c => c.Name.LocalName));
            // Each call goes to its own service under the site path.
            Assert.Equal(new[] { "/sites/hr/_vti_bin/K2SPEvents.asmx", "/sites/hr/_vti_bin/K2SPWebs.asmx", "/sites/hr/_vti_bin/K2SPWorkflowAssociations.asmx" },
                calls.Select(c => (string)c.Attribute("path")));
            // The updating event brings its updated event with it.
            Assert.Equal(new[] { "ItemUpdating", "ItemUpdated" }, calls[0].Element(Ns + "eventTypes").Elements().Select(e => e.Value));
            Assert.Equal("Leave", (string)calls[0].Element(Ns + "listTitle"));
            // The same two events appear again as one comma-separated string.
            Assert.Equal("ItemUpdating, ItemUpdated", (string)calls[2].Element(Ns + "events"));
            // The association is a comma followed by the web id in D format.
            Assert.Equal("," + webId.ToString("D"), (string)calls[2].Element(Ns + "association"));
        }

        [Fact]
        public void TheEventsDeployment_GroupsListNamesThatDifferOnlyInCase_WithAllTheirEvents()
        {
            var calls = new List<XElement>();
            using (var site = Site(calls, name => name == "GetWeb" ? "<GetWebResult><ID>" + Guid.NewGuid() + "</ID></GetWebResult>" : ""))
            {
                // Two items whose list names differ only in letter case, each with its own event.
                var items = new[] { "<List>Leave</List><ContentType /><Events>ItemAdding</Events>", "<List>LEAVE</List><ContentType /><Events>ItemDeleting</Events>" }
                    .Select(xml => SharePointEventItem.CreateObject("<SPEventItem><EventSourceType>List</EventSourceType><SiteURL>" + site.Url + "</SiteURL>" + xml
                        + "<Folio>Leave|</Folio><MetaData /></SPEventItem>")).ToList();
                items.ForEach(i => i.CredCache = new CredentialCache());
                new EventsService().Execute(new EventsObject
                {
                    K2ServerName = "k2", K2ManagementServerName = "k2mgmt", SharePointServiceSiteURL = site.Url, WorkflowFullName = "HR\\Leave",
                    SPEventItems = items
                });
            }

            // One list, registered once, with the events of both items.
            var events = calls.Single(c => c.Name.LocalName == "AddEventsToList").Element(Ns + "eventTypes").Elements().Select(e => e.Value).ToList();
            Assert.Contains("ItemAdding", events);
            Assert.Contains("ItemDeleting", events);
        }

        [Fact]
        public void TheWorkflowIntegration_AddsTheWorkflowFeature_WithItsInfoPathForms()
        {
            var featureId = Guid.NewGuid();
            var calls = new List<XElement>();
            // Every call answers with featureId inside its result element, so AddFeature's return
            // value can only have come from the response.
            using (var site = Site(calls, name => "<" + name + "Result>" + featureId + "</" + name + "Result>"))
            {
                // InfoPath forms with default sources and empty page paths for the association,
                // instantiation and task forms.
                var integration = new IntegrationObject
                {
                    SiteURL = site.Url, WorkflowFullName = "HR\\Leave", FormsTechnology = FormsTechnologies.InfoPath,
                    AssociationForm = new WorkflowFormEventItem { FormsSource = FormsSources.Default, PagePath = "" },
                    InstantiationForm = new WorkflowFormEventItem { FormsSource = FormsSources.Default, PagePath = "" },
                    TaskForms = new List<WorkflowFormEventItem> { new WorkflowFormEventItem { FormsSource = FormsSources.Default, PagePath = "", TaskType = 2 } }
                };

                Assert.Equal(featureId, new ConfigureEvent().AddFeature(integration));
            }

            // The feature is added with exactly one call.
            var call = calls.Single();
            Assert.Equal("AddWorkflowFeature", call.Name.LocalName);
            // Default sources for every form give isDefaultForms true.
            Assert.Equal("true", (string)call.Element(Ns + "isDefaultForms"));
            Assert.Equal("InfoPath", (string)call.Element(Ns + "startForms").Element(Ns + "FormsType"));
            // The single task form keeps its TaskType of 2.
            Assert.Equal("2", (string)call.Element(Ns + "taskForms").Elements().Single().Element(Ns + "TaskType"));
        }

        /// <summary>
        /// A local SharePoint site whose K2SP* web services record each call (with the path it came
        /// to) and answer it with the result the function gives for the call's name.
        /// </summary>
        internal static SiteStandIn Site(List<XElement> calls, Func<string, string> result)
        {
            // Binding to port 0 picks a free port, which is released so the HttpListener can take
            // it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var site = new SiteStandIn { Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/sites/hr/" };
            probe.Stop();
            // The prefix includes the site path, so only requests under sites/hr reach the
            // listener.
            site.Listener.Prefixes.Add(site.Url);
            site.Listener.Start();
            Task.Run(() =>
            {
                // Runs until GetContext throws after the listener is closed.
                while (true)
                {
                    HttpListenerContext context;
                    try { context = site.Listener.GetContext(); } catch (Exception) { return; }
                    // The first element in the service namespace inside the envelope is the method
                    // element, and its children are the parameters.
                    var call = XElement.Load(context.Request.InputStream).Descendants().First(e => e.Name.Namespace == Ns);
                    // The copy keeps the method name and parameters and adds the request path. The
                    // list is locked because the test thread reads it.
                    lock (calls) calls.Add(new XElement(call.Name, new XAttribute("path", context.Request.Url.AbsolutePath), call.Nodes()));
                    var name = call.Name.LocalName;
                    // The result is wrapped in an element named after the method plus Response, in
                    // the service namespace.
                    var body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><"
                        + name + "Response xmlns=\"" + Ns + "\">" + result(name) + "</" + name + "Response></soap:Body></soap:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return site;
        }

        /// <summary>
        /// Holds the listener and the site URL for Site; Dispose closes the listener, which ends
        /// the serving task.
        /// </summary>
        internal sealed class SiteStandIn : IDisposable
        {
            public readonly HttpListener Listener = new HttpListener();
            public string Url;

            public void Dispose()
            {
                Listener.Close();
            }
        }
    }
}
