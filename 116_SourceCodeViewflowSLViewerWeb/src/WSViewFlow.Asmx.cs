/*
 * Exposes process-instance view data to the viewer as XML strings. Each call impersonates the
 * caller unless the identity is claims-based, opens a Connection to the given server, and either
 * asks for a view through ViewProcessInstance or reads views, comments or attachments directly.
 * For ViewProcessInstance, a ViewData property named Header selects which query runs. Most
 * failures come back as an Error XML document instead of a thrown fault. ExecuteViewProcessIntance
 * is the shared path for the Header-based calls, and GetIPCDestinationProcInfo chains two of those
 * calls across servers.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.Services;
using System.Xml;
using System.Security.Principal;

using System.Xml.Linq;
using System.Linq;

using SourceCode.Workflow.Client;
using SCM=SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Viewflow.SLViewer.Web
{
    /// <summary>
    /// Summary description for WSViewFlow
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ToolboxItem(false)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class WSViewFlow : System.Web.Services.WebService
    {
        /// <summary>
        /// Asking with definitionOnly set to true returns the process layout without instance
        /// state. The finally block undoes impersonation on every path, including failure.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetLayoutXML(int procInstID, string viewType, string server)
        {
            var layoutXml = "";
            WindowsImpersonationContext context = null;
            var identity = System.Web.HttpContext.Current.User.Identity;

            try
            {
                // Federated claims identities are not WindowsIdentity objects, so the cast would
                // fail. For them impersonation is skipped and the call runs without it.
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity)identity).Impersonate();
                }
                using (Connection connection = new Connection())
                {
                    connection.Open(server);

                    ViewData viewData = new ViewData();
                    viewData.ViewName = viewType;
                    viewData.Properties["definitionOnly"] = "true";

                    // The using block disposes the connection before finally reverts
                    // impersonation, so the connection is closed while still running as the
                    // caller.
                    layoutXml = connection.ViewProcessInstance(procInstID, viewData);
                }
            }
            catch (Exception e)
            {
                // Setting InnerText escapes the message, so a message such as a<b becomes
                // <Error>a&lt;b</Error> and the result stays well-formed.
                XmlDocument xResult = new XmlDocument();
                xResult.LoadXml("<Error></Error>");
                xResult.SelectSingleNode("/Error").InnerText = e.Message.ToString();
                layoutXml = xResult.OuterXml;
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
            }
            return layoutXml;
        }


        /// <summary>
        /// Same flow as GetLayoutXML, but definitionOnly is false, so the view includes the
        /// instance's runtime state as well as its definition.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetInstanceXML(int procInstID, string viewType, string server)
        {
            string instanceXml = "";
            WindowsImpersonationContext context = null;
            IIdentity identity = System.Web.HttpContext.Current.User.Identity;

            try
            {
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity)identity).Impersonate();
                }
                using (Connection connection = new Connection())
                {
                    connection.Open(server);

                    ViewData viewData = new ViewData();
                    viewData.ViewName = viewType;
                    viewData.Properties["definitionOnly"] = "false";

                    instanceXml = connection.ViewProcessInstance(procInstID, viewData);

                }
            }
            catch (Exception e)
            {
                XmlDocument xResult = new XmlDocument();
                xResult.LoadXml("<Error></Error>");
                xResult.SelectSingleNode("/Error").InnerText = e.Message.ToString();
                instanceXml = xResult.OuterXml;
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
            }
            return instanceXml;

        }

        /// <summary>
        /// Runs two steps. First, it asks the source server for the destination processes of an
        /// activity instance. Second, it asks each destination's own server for that process's
        /// default view, name and folio. It returns a ProcessDetails element that holds one
        /// enriched child per destination.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetIPCDestinationProcInfo(int procInstID, int actInstID, string viewType, string server)
        {
            string returnValue = string.Empty;
            try
            {
                var viewData = new ViewData { ViewName = viewType };
                viewData.Properties["Header"] = "GetIPCDestProcInfo";
                viewData.Properties["ActInstID"] = actInstID.ToString();

                returnValue = ExecuteViewProcessIntance(procInstID, server, viewData);

                // first step
                // get destination proc inst id and connstr
                if (!String.IsNullOrEmpty(returnValue) && returnValue.Contains("DestinationProcessInfo"))
                {
                    var xRoot = XElement.Parse(returnValue);
                    var xResultItem = new XElement("ProcessDetails");

                    // Each child must have an ID attribute and at least three attributes.
                    // Attributes are taken by position, so the second and third form the
                    // connection string: with values 12, srv and 5252, destProcInstID is 12 and
                    // connStr is srv:5252.
                    foreach (XElement xChild in xRoot.Elements())
                    {
                        // ConnStr 
                        var destProcInstID = Int32.Parse(xChild.Attribute("ID").Value);
                        var connStr = string.Format("{0}:{1}", xChild.Attributes().ElementAt(1).Value, xChild.Attributes().ElementAt(2).Value);

                        // second step
                        // get the default viewType using destprocinstid and connstr
                        viewData = new ViewData { ViewName = viewType };
                        viewData.Properties["Header"] = "GetDefaultProcView";

                        // When the reply's root has more than one attribute, its text becomes
                        // ViewType, its first attribute becomes Name and its second becomes Folio.
                        // An Error reply has no attributes, so the child is passed on unchanged.
                        var thirdResult = ExecuteViewProcessIntance(destProcInstID, connStr, viewData);
                        if (!String.IsNullOrEmpty(thirdResult))
                        {
                            var thirdRoot = XElement.Parse(thirdResult);
                            if (thirdRoot.Attributes().Count() > 1)
                            {
                                xChild.SetAttributeValue("ViewType", thirdRoot.Value);
                                xChild.SetAttributeValue("Name", thirdRoot.Attributes().ElementAt(0).Value);
                                xChild.SetAttributeValue("Folio", thirdRoot.Attributes().ElementAt(1).Value);

                            }
                        }
                        // Third step
                        // build actual xml response

                        xResultItem.Add(xChild);
                    }

                    returnValue = xResultItem.ToString();
                }
                else
                {
                    var xResultItem = new XElement(XName.Get("Errors"));
                    var xResultItemChild = new XElement(XName.Get("Error"));
                    xResultItemChild.SetValue("Could not determine destination process instance ID.");
                    xResultItem.Add(xResultItemChild);

                    // This failure uses an Errors root wrapping an Error element, which differs
                    // from the single Error root returned elsewhere.
                    return xResultItem.ToString();
                }
            }
            catch
            {
                // Exceptions from parsing, such as a non-numeric ID, are rethrown and reach the
                // client as a service fault, not as Error XML.
                throw;
            }
            return returnValue;
        }


        /// <summary>
        /// Fetches data for one activity instance; the activity ID travels as a string property.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetActivityInstanceData(int procInstID, int actInstID, string viewType, string server)
        {
            var viewData = new ViewData { ViewName = viewType };
            viewData.Properties["Header"] = "GetActivityInstanceData";
            viewData.Properties["ActInstID"] = actInstID.ToString();

            return ExecuteViewProcessIntance(procInstID, server, viewData);
        }

        /// <summary>
        /// Fetches process-level data; no activity ID is needed.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetProcessInstanceData(int procInstID, string viewType, string server)
        {
            var viewData = new ViewData { ViewName = viewType };
            viewData.Properties["Header"] = "GetProcessInstanceData";

            return ExecuteViewProcessIntance(procInstID, server, viewData);
        }

        /// <summary>
        /// Fetches participant information. Passing true makes the helper add the connected user's
        /// FQN as UserID, so the reply can be evaluated for the caller.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetActivityInstanceParticipants(int procInstID, int actInstID, string viewType, string server)
        {
            var viewData = new ViewData { ViewName = viewType };
            viewData.Properties["Header"] = "GetActivityInstanceParticipantInfo";
            viewData.Properties["ActInstID"] = actInstID.ToString();

            return ExecuteViewProcessIntance(procInstID, server, viewData, true);
        }

        /// <summary>
        /// Returns the first view flagged as default, wrapped in a Name element. If no view is
        /// flagged, it returns the empty &lt;Name&gt;&lt;/Name&gt; set above. Returning from inside
        /// using and try still runs the finally block, so impersonation is undone.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetDefaultViewType(int procInstID, string server)
        {
            string viewFlowResult = "<Name></Name>";
            WindowsImpersonationContext context = null;
            IIdentity identity = System.Web.HttpContext.Current.User.Identity;

            try
            {
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity) identity).Impersonate();
                }

                using (Connection connection = new Connection())
                {
                    connection.Open(server);
                    ViewList processViews = connection.GetProcessInstanceViews(procInstID);

                    foreach (View view in processViews)
                    {
                        if (view.Default == true)
                            return "<Name>" + view.Name + "</Name>";
                    }

                }
            }
            catch (Exception e)
            {
                XmlDocument xResult = new XmlDocument();
                xResult.LoadXml("<Error></Error>");
                xResult.SelectSingleNode("/Error").InnerText = e.Message.ToString();
                viewFlowResult = xResult.OuterXml;
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
            }
            return viewFlowResult;
        }

        /// <summary>
        /// Builds a Comments document with one Comment element per comment on the instance; an
        /// instance without comments yields an empty Comments element. Free text is wrapped in
        /// CDATA, and dates use a sortable 24-hour format such as 2020-01-31 14:05:00. On failure
        /// it returns an Error element whose message is in CDATA.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetWorkflowComments(int procInstID, string server)
        {
            WindowsImpersonationContext context = null;
            IIdentity identity = System.Web.HttpContext.Current.User.Identity;
            XDocument xRoot = null;
            XElement xItems = null;
            XElement xItemChild = null;

            try
            {
                xRoot = new XDocument();
                xItems = new XElement("Comments");

                // impersonation
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity)identity).Impersonate();
                }

                // execution
                using (Connection connection = new Connection())
                {
                    connection.Open(server);

                    var comments = connection.GetComments(procInstID);

                    // processing
                    foreach (var item in comments)
                    {
                        xItemChild = new XElement("Comment");
                        xItemChild.Add(new XElement("Id", item.Id));
                        xItemChild.Add(new XElement("ParentId", item.ParentId));
                        xItemChild.Add(new XElement("ActInstDestId", item.ActInstDestId));
                        xItemChild.Add(new XElement("CreatedBy", new XCData(item.CreatedBy)));
                        xItemChild.Add(new XElement("CreatedDate", item.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss")));
                        xItemChild.Add(new XElement("FQN", new XCData(item.FQN)));
                        xItemChild.Add(new XElement("Message", new XCData(item.Message)));

                        xItems.Add(xItemChild);
                    }

                    // save state
                    xRoot.Add(xItems);
                    return xRoot.ToString();
                }
            }
            catch (Exception ex)
            {
                xRoot = new XDocument();
                xItems = new XElement("Error", new XCData(ex.Message));

                xRoot.Add(xItems);

                return xRoot.ToString();
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
                xRoot = null;
                xItems = null;
                xItemChild = null;
            }
        }

        /// <summary>
        /// Same shape as GetWorkflowComments, with an Attachments root that adds FileName in CDATA
        /// and FileSize instead of Message.
        /// </summary>
        [WebMethod, PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetWorkflowAttachments(int procInstID, string server)
        {
            WindowsImpersonationContext context = null;
            IIdentity identity = System.Web.HttpContext.Current.User.Identity;
            XDocument xRoot = null;
            XElement xItems = null;
            XElement xItemChild = null;

            try
            {
                xRoot = new XDocument();
                xItems = new XElement("Attachments");

                // impersonation
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity)identity).Impersonate();
                }

                // execution
                using (Connection connection = new Connection())
                {
                    connection.Open(server);
                    var attachments = connection.GetAttachments(procInstID, false);

                    // processing
                    foreach (var item in attachments)
                    {
                        xItemChild = new XElement("Attachment");
                        xItemChild.Add(new XElement("Id", item.Id));
                        xItemChild.Add(new XElement("ParentId", item.ParentId));
                        xItemChild.Add(new XElement("ActInstDestId", item.ActInstDestId));
                        xItemChild.Add(new XElement("CreatedBy", new XCData(item.CreatedBy)));
                        xItemChild.Add(new XElement("CreatedDate", item.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss")));
                        xItemChild.Add(new XElement("FQN", new XCData(item.FQN)));
                        xItemChild.Add(new XElement("FileName", new XCData(item.FileName)));
                        xItemChild.Add(new XElement("FileSize", item.FileSize));

                        xItems.Add(xItemChild);
                    }

                    // save state
                    xRoot.Add(xItems);
                    return xRoot.ToString();
                }
            }
            catch (Exception ex)
            {
                xRoot = new XDocument();
                xItems = new XElement("Error", new XCData(ex.Message));

                xRoot.Add(xItems);

                return xRoot.ToString();
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
                xRoot = null;
                xItems = null;
                xItemChild = null;
            }
        }

        /// <summary>
        /// Shared helper for the Header-based queries: it impersonates, opens the connection, runs
        /// ViewProcessInstance and turns any exception into an Error document. When includeUserFQN
        /// is true it writes UserID into the caller's viewData, so that object is modified.
        /// </summary>
        private string ExecuteViewProcessIntance(int processInstanceID, string server, ViewData viewData, bool includeUserFQN = false)
        {
            var viewFlowResult = "";
            WindowsImpersonationContext context = null;
            var identity = System.Web.HttpContext.Current.User.Identity;

            try
            {
                if (!IsClaimsIdentity(identity))
                {
                    context = ((WindowsIdentity)identity).Impersonate();
                }

                using (var connection = new Connection())
                {
                    connection.Open(server);
                    if (includeUserFQN)
                    {
                        // UserID is set after Open because it is read from the opened connection's
                        // User.
                        viewData.Properties["UserID"] = connection.User.FQN;
                    }

                    viewFlowResult = connection.ViewProcessInstance(processInstanceID, viewData);
                }
            }
            catch (Exception e)
            {
                var xResult = new XmlDocument();
                xResult.LoadXml("<Error></Error>");
                xResult.SelectSingleNode("/Error").InnerText = e.Message.ToString();
                viewFlowResult = xResult.OuterXml;
            }
            finally
            {
                if (context != null)
                {
                    context.Undo();
                    context.Dispose();
                }
            }

            return viewFlowResult;
        }

        /// <summary>
        /// Returns true only when the authentication type is Federation, compared without case, and
        /// the identity is not a WindowsIdentity. A null identity throws ArgumentNullException.
        /// Callers cast to WindowsIdentity whenever this returns false.
        /// </summary>
        internal static bool IsClaimsIdentity(IIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException(nameof(identity));
            return
                identity.AuthenticationType.Equals(
                    "Federation",
                    StringComparison.OrdinalIgnoreCase) &&
                !(identity is WindowsIdentity);
        }
    }
}
