/*
 * A script-callable web service that reads workflow process instance data for a viewer and returns
 * it as JSON or small XML fragments. Each web method opens its own workflow connection, either
 * through WorkFlowServer or through a local Connection under impersonation, makes its calls and
 * closes the connection before returning. Except for the designer URL lookup, failures do not
 * reach the caller as faults: the JSON methods return an object with Error and Stack, and
 * GetDefaultViewType returns an Error element. The private helpers fetch view XML per instance,
 * double braces, rewrite Server and Port values, and add default view details to child process
 * entries.
 */
using SourceCode.Json;
using SourceCode.Security.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Viewflow.HTML5Viewer.Model;
using SourceCode.Viewflow.HTML5Viewer.Web.Identity;
using SourceCode.Viewflow.HTML5Viewer.Web.Interfaces;
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using System.Xml;
using System.Xml.Linq;
using System.ComponentModel;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Text.RegularExpressions;

namespace SourceCode.Viewflow.HTML5Viewer.Web
{
    /// <summary>
    /// Summary description for WSViewFlow
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [ScriptService]
    [ToolboxItem(false)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class WSViewFlow : System.Web.Services.WebService
    {
        /// <summary>
        /// Maximum UTF-16 byte size of the view flow JSON, read once when the type is initialized.
        /// A missing PayloadSize becomes 0 through Convert.ToInt32, so any non-empty output would
        /// exceed it.
        /// </summary>
        private static readonly int _Payload = Convert.ToInt32(ConfigurationManager.AppSettings["PayloadSize"]);
        /// <summary>
        /// Replacement values used by UpdateServerAndPortSettings; while empty, that method leaves
        /// Server and Port attributes unchanged.
        /// </summary>
        private string _server;
        private string _port;

        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetViewflowJSON(int procInstID)
        {
            string jsonOutput = string.Empty;

            try
            {
                // Disposing the WorkFlowServer closes the connection and ends impersonation even
                // when a call below throws.
                using (var server = new WorkFlowServer())
                {
                    // An empty view name comes back when the instance has no default view, and it
                    // is still passed to both requests.
                    string viewType = GetViewType(procInstID, server.Connection);

                    var vd1 = new ViewData { ViewName = viewType };
                    vd1.Properties["definitionOnly"] = "true";

                    // The same view is fetched twice: once with definitionOnly true for the
                    // process definition and once with false for the instance values. ViewFlow
                    // combines both into the JSON.
                    string retXMLDef = server.Connection.ViewProcessInstance(procInstID, vd1);

                    var vd2 = new ViewData { ViewName = viewType };
                    vd2.Properties["definitionOnly"] = "false";

                    string retXMLVals = server.Connection.ViewProcessInstance(procInstID, vd2);

                    jsonOutput = new Model.ViewFlow().CreateViewProcess(viewType, retXMLVals, retXMLDef);
                    
                    // Throws when the JSON is too large; the catch below turns that into an error
                    // JSON like any other failure.
                    CheckPayloadSize(jsonOutput);

                    return jsonOutput;
                }
            }
            catch (Exception ex)
            {
                // Any failure inside, including impersonation or connection errors raised while
                // constructing WorkFlowServer, comes back as an error JSON string instead of a
                // fault.
                jsonOutput = SerializeErrorMessgeToJson(ex);
                return jsonOutput;
            }
}

        internal string GetChildProcessNameAndFolder(string name)
        {
            if (String.IsNullOrEmpty(name))
                return name;

            // Drops everything up to and including the first backslash: "Folder\Proc" gives "Proc"
            // and "A\B\C" gives "B\C". A name without a backslash comes back unchanged, as do null
            // and empty.
            var folderIndex = name.IndexOf('\\');
            return folderIndex > -1 ? name.Substring(folderIndex + 1) : name;
        }

        /// <summary>
        /// Gets the type of the view.
        /// </summary>
        /// <param name="procInstID">The proc inst ID.</param>
        /// <param name="cn">The cn.</param>
        /// <returns></returns>
        private string GetViewType(int procInstID, Connection cn)
        {
            string retString = string.Empty;
            try
            {
                // Takes the first view flagged as default, in the order the server lists them; if
                // none is flagged, the result is an empty string. The catch only rethrows, so
                // errors reach the calling web method.
                var Views = cn.GetProcessInstanceViews(procInstID);
                foreach (View view in Views)
                {
                    if (view.Default)
                    {
                        retString = view.Name;
                        break;
                    }
                }
                return retString;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the workflow comment json.
        /// </summary>
        /// <param name="procInstID">The proc inst ID.</param>
        /// <returns></returns>
        [WebMethod]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetWorkflowCommentsJSON(int procInstID)
        {
            string jsonOutput = string.Empty;
            IEnumerable<IWorkflowComment> workflowComments = null;
            try
            {
                // Serialization happens inside the using block, before the connection is disposed.
                using (var server = new WorkFlowServer())
                {
                    workflowComments = server.Connection.GetComments(procInstID);
                    jsonOutput = SerializeGetWorkflowCommentsToJson(workflowComments);
                    return jsonOutput;
                }
            }
            catch (Exception ex)
            {
                jsonOutput = SerializeErrorMessgeToJson(ex);
                return jsonOutput;
            }
            finally
            {
                workflowComments = null;
            }
        }

        /// <summary>
        /// Gets the workflow attachments json.
        /// </summary>
        /// <param name="procInstID">The proc inst ID.</param>
        /// <returns></returns>
        [WebMethod]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetWorkflowAttachmentsJSON(int procInstID)
        {
            string jsonOutput = string.Empty;
            IEnumerable<IWorkflowAttachment> workflowAttachments = null;
            try
            {
                using (var server = new WorkFlowServer())
                {
                    workflowAttachments = server.Connection.GetAttachments(procInstID, false);
                    jsonOutput = SerializeGetWorkflowAttachmentsToJson(workflowAttachments);
                    return jsonOutput;
                }
            }
            catch (Exception ex)
            {
                jsonOutput = SerializeErrorMessgeToJson(ex);
                return jsonOutput;
            }
            finally
            {
                workflowAttachments = null;
            }
        }

        /// <summary>
        /// Serializes the error messge to json.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns></returns>
        internal string SerializeErrorMessgeToJson(Exception exception)
        {
            string jsonOutput = string.Empty;
            var sb = new StringBuilder();
            using (JsonWriter writer = new JsonWriter(sb))
            {
                if (writer == null) throw new ArgumentNullException("writer");

                // Produces one object with Error holding the exception message and Stack its stack
                // trace; every JSON web method here returns this on failure.
                writer.WriteStartObject();
                writer.WriteNameValue("Error", exception.Message.ToString());
                writer.WriteNameValue("Stack", exception.StackTrace.ToString());
                writer.WriteEndObject();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the get workflow attachments to json.
        /// </summary>
        /// <param name="workflowAttachments">The workflow attachments.</param>
        /// <returns></returns>
        internal string SerializeGetWorkflowAttachmentsToJson(IEnumerable<IWorkflowAttachment> workflowAttachments)
        {
            string jsonOutput = string.Empty;
            var sb = new StringBuilder();
            using (JsonWriter writer = new JsonWriter(sb))
            {
                if (writer == null) throw new ArgumentNullException("writer");

                // The shape is {"Attachment":[{...},...]}, with one object per attachment in
                // enumeration order. An empty sequence gives {"Attachment":[]}, and a null one
                // throws in the foreach.
                writer.WriteStartObject();
                writer.WriteName("Attachment");
                writer.WriteStartArray();
                foreach (var workflowAttachment in workflowAttachments)
                {
                    writer.WriteStartObject();
                    writer.WriteNameValue("Id", workflowAttachment.Id);
                    writer.WriteNameValue("ParentId", workflowAttachment.ParentId);
                    writer.WriteNameValue("ActInstDestId", workflowAttachment.ActInstDestId);
                    writer.WriteNameValue("CreatedBy", workflowAttachment.CreatedBy);
                    // CreatedDate is written as the number returned by Helpers.UnixTimestampUTC,
                    // not as a date string.
                    writer.WriteName("CreatedDate");
                    writer.WriteValue(Helpers.UnixTimestampUTC(workflowAttachment.CreatedDate));
                    writer.WriteNameValue("FQN", workflowAttachment.FQN);
                    writer.WriteNameValue("FileName", workflowAttachment.FileName);
                    writer.WriteNameValue("FileSize", workflowAttachment.FileSize);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Serializes the get workflow comments to json.
        /// </summary>
        /// <param name="workflowComments">The workflow comments.</param>
        /// <returns></returns>
        internal string SerializeGetWorkflowCommentsToJson(IEnumerable<IWorkflowComment> workflowComments)
        {
            var sb = new StringBuilder();
            using (JsonWriter writer = new JsonWriter(sb))
            {
                if (writer == null) throw new ArgumentNullException("writer");

                // Same shape as the attachments output but under "Comments", with Message in place
                // of the file name and size.
                writer.WriteStartObject();
                writer.WriteName("Comments");
                writer.WriteStartArray();
                foreach (var comment in workflowComments)
                {
                    writer.WriteStartObject();
                    writer.WriteNameValue("Id", comment.Id);
                    writer.WriteNameValue("ParentId", comment.ParentId);
                    writer.WriteNameValue("ActInstDestId", comment.ActInstDestId);
                    writer.WriteNameValue("CreatedBy", comment.CreatedBy);
                    writer.WriteName("CreatedDate");
                    writer.WriteValue(Helpers.UnixTimestampUTC(comment.CreatedDate));
                    writer.WriteNameValue("FQN", comment.FQN);
                    writer.WriteNameValue("Message", comment.Message);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
                writer.WriteEndObject();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Executes the view process intance xml.
        /// </summary>
        /// <param name="cn">The cn.</param>
        /// <param name="processInstanceID">The process instance ID.</param>
        /// <param name="viewData">The view data.</param>
        /// <param name="includeUserFQN">if set to <c>true</c> [include user FQN].</param>
        /// <returns></returns>
        private string ExecuteViewProcessIntanceXml(Connection cn, int processInstanceID, ViewData viewData, bool includeUserFQN = false)
        {

            String xmlString = string.Empty;
            string updatedXmlString = string.Empty;
            try
            {
                
                // The caller's fully qualified user name is added as the UserID view property only
                // on request.
                if(includeUserFQN)
                    viewData.Properties["UserID"] = cn.User.FQN;

                xmlString = cn.ViewProcessInstance(processInstanceID, viewData);
                // Braces are doubled before the Server and Port rewrite. If the rewrite returns
                // empty, because the input was empty or contains neither word, the brace-doubled
                // XML is returned instead.
                xmlString = ReplaceBraces(xmlString);
                updatedXmlString = UpdateServerAndPortSettings(xmlString);
                
                return string.IsNullOrEmpty(updatedXmlString) ? xmlString : updatedXmlString;
            }
            catch
            {
                throw;
            }
        }

        internal string UpdateServerAndPortSettings(string xmlString)
        {
            var retXML = string.Empty;
            if (string.IsNullOrEmpty(xmlString))
                return retXML;

            // These are plain substring checks: the word anywhere in the text, not only as an
            // attribute name, gets past them.
            if (!xmlString.Contains("Server") && !xmlString.Contains("Port"))
                return retXML;

            retXML = xmlString;
            // The lookbehind and lookahead keep the attribute name and quotes and replace only the
            // text between them. The match is lazy, so it stops at the closing quote: Server="old"
            // becomes Server="new" for every match.
            if (xmlString.Contains("Server") && !string.IsNullOrEmpty(_server))
                retXML = Regex.Replace(retXML, "(?<=Server\\=\\\").*?(?=\\\")", _server);

            // Same rewrite for Port values, applied to the result of the Server step.
            if (retXML.Contains("Port") && !string.IsNullOrEmpty(_port))
                retXML = Regex.Replace(retXML, "(?<=Port\\=\\\").*?(?=\\\")", _port);

            return retXML;

        }

        internal void CheckPayloadSize(string payLoadContent)
        {
            // Counts UTF-16 bytes, two per character for most text. For example, a 1,000-character
            // JSON is 2,000 bytes, so a PayloadSize of 1500 throws with both numbers in the
            // message.
            if (Encoding.Unicode.GetByteCount(payLoadContent) > _Payload )
                throw new InvalidOperationException(
                    string.Format("The View Flow cannot be displayed because the size of this process instance ({0} bytes) exceeds that maximum size this CALRELIO server ({1} bytes) is currently configured to display.",
                    Encoding.Unicode.GetByteCount(payLoadContent), _Payload));

        }

        /// <summary>
        /// Gets the default smart forms designer URL.
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetDefaultSmartFormsDesignerUrl()
        {
            // Fixed field type id, compared with each environment field's FieldTypeId as an exact
            // string, so letter case must match.
            var _smartFormsDesignerUrlFieldTypeId = "34214DE3-C34F-430C-A547-EA60F7CEE448";
            using (var envSettings = new EnvironmentSettingsServer()){
                // Looks only at the default template's default environment and takes the first
                // field with that type id that is also marked as the default field; if none is
                // found, the method returns an empty string. Unlike the other web methods, errors
                // here are not caught.
                var field = envSettings.EnvironmentSettingsManager.EnvironmentTemplates.DefaultTemplate.DefaultEnvironment.EnvironmentFields.Cast<SourceCode.EnvironmentSettings.Client.EnvironmentField>().FirstOrDefault(x => x.FieldTypeId == _smartFormsDesignerUrlFieldTypeId && x.IsDefaultField);
                if(field != null)
                {
                    return field.Value;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Gets the default type of the view.
        /// </summary>
        /// <param name="procInstID">The proc inst ID.</param>
        /// <param name="server">The server.</param>
        /// <returns></returns>
        [WebMethod]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public string GetDefaultViewType(int procInstID, string server)
        {
            // Returned when the instance has no default view; a default view is returned as
            // <Name>view name</Name> straight from the loop.
            string retString = "<Name></Name>";
            WindowsImpersonationContext wic = null;
            var identity = System.Web.HttpContext.Current.User.Identity;
            try
            {
                // Non-claims identities are cast to WindowsIdentity and impersonated for the
                // connection; claims identities connect under the thread's current identity.
                if (!IsClaimsIdentity(identity) )
                {
                    wic = ((WindowsIdentity)identity).Impersonate();
                }

                // The using closes the connection even when the loop returns early.
                using (Connection cn = new Connection())
                {
                    // Connects with HostName and WorkflowServerPort from appSettings, the same
                    // settings WorkFlowServer reads.
                    cn.Open(string.Format("{0}:{1}", ConfigurationManager.AppSettings["HostName"], ConfigurationManager.AppSettings["WorkflowServerPort"]));
                    SourceCode.Workflow.Client.ViewList Views = cn.GetProcessInstanceViews(procInstID);
                    foreach (SourceCode.Workflow.Client.View view in Views)
                    {
                        if (view.Default)
                        {
                            return string.Format("<Name>{0}</Name>", view.Name);
                        }
                    }
                }
                return retString;
            }
            catch (Exception ex)
            {
                // The message goes in through InnerText, which escapes characters such as < and &,
                // giving for example <Error>bad &amp; broken</Error>.
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml("<Error></Error>");
                XmlNode xNode = xDoc.SelectSingleNode("/Error");
                xNode.InnerText = ex.Message.ToString();

                retString = xDoc.OuterXml;

                return retString;
            }
            finally
            {
                // Runs after each return above, so impersonation ends before the method returns,
                // including when it returns from inside the loop.
                if (wic != null)
                {
                    //Return to original user context
                    wic.Undo();
                    wic.Dispose();
                }
            }
        }

        /// <summary>
        /// Determines whether the identity is a federated claims identity.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns></returns>
        internal static bool IsClaimsIdentity(IIdentity identity)
        {
            if (identity == null)
                throw new ArgumentNullException("identity");

            // Same test as IdentityHelper.IsClaimsIdentity: true only for the authentication type
            // Federation, compared without regard to case, on an identity that is not a
            // WindowsIdentity.
            return identity.AuthenticationType.Equals("Federation", StringComparison.OrdinalIgnoreCase) && !(identity is WindowsIdentity);
        }

        /// <summary>
        /// Update the IPC Process Detail Xml with the default views
        /// </summary>
        /// <returns></returns>
        private string GetUpdatedIPCDetailXml(string xml, string viewType)
        {
            // Only XML that mentions DestinationProcessInfo is rebuilt; anything else, including
            // null or empty, comes back as given.
            if (!string.IsNullOrEmpty(xml) && xml.Contains("DestinationProcessInfo"))
            {
                XElement xElement = XElement.Parse(xml);
                XElement xValues = new XElement("ProcessDetails");

                foreach (XElement element in xElement.Elements())
                {
                    // Each child element must carry a numeric ID attribute; otherwise Int32.Parse
                    // throws.
                    int processID = Int32.Parse(element.Attribute("ID").Value);
                    // The second and third attributes, by position, are joined as "second:third"
                    // and passed as the address that ExecuteViewProcessIntance opens; for example,
                    // host1 and 5252 give "host1:5252".
                    var processInstanceName = string.Format("{0}:{1}", element.Attributes().ElementAt(1).Value, element.Attributes().ElementAt(2).Value);

                    var viewData1 = new ViewData();
                    viewData1.ViewName = viewType;
                    viewData1.Properties["Header"] = "GetDefaultProcView"; ;

                    var defaultViewXml = ExecuteViewProcessIntance(processID, processInstanceName, viewData1);

                    if (!string.IsNullOrEmpty(defaultViewXml))
                    {
                        XElement defaultXElement = XElement.Parse(defaultViewXml);

                        // Details are copied only when the returned root has at least two
                        // attributes. Its text becomes ViewType, the first attribute becomes
                        // FullName and, with its folder stripped, Name, and the second attribute
                        // becomes Folio.
                        if (defaultXElement.Attributes().Count() > 1)
                        {
                            element.SetAttributeValue("ViewType", defaultXElement.Value);
                            element.SetAttributeValue("Name", GetChildProcessNameAndFolder(defaultXElement.Attributes().ElementAt(0).Value));
                            element.SetAttributeValue("FullName", defaultXElement.Attributes().ElementAt(0).Value);
                            element.SetAttributeValue("Folio", defaultXElement.Attributes().ElementAt(1).Value);
                        }
                    }
                    // Every child is added to the new ProcessDetails root whether or not it was
                    // updated, so the output keeps one entry per input element.
                    xValues.Add(element);
                }
                return xValues.ToString();
            }
            else
            {
                return xml;
            }
        }

        /// <summary>
        /// Executes the view process intance.
        /// </summary>
        /// <param name="processInstanceID">The process instance ID.</param>
        /// <param name="server">The server.</param>
        /// <param name="viewData">The view data.</param>
        /// <param name="includeUserFQN">if set to <c>true</c> [include user FQN].</param>
        /// <returns></returns>
        private string ExecuteViewProcessIntance(int processInstanceID, string server, ViewData viewData, bool includeUserFQN = false)
        {
            String xmlString = "";
            WindowsImpersonationContext wic = null;
            var identity = System.Web.HttpContext.Current.User.Identity;
            
            try
            {
                // Impersonation covers only opening the connection and fetching the view; the
                // finally block ends it even when the fetch throws.
                if (!IdentityHelper.IsClaimsIdentity(identity) )
                {
                    wic = ((WindowsIdentity)identity).Impersonate();
                }

                using (Connection Conn1 = new Connection())
                {
                    Conn1.Open(server);
                    if (includeUserFQN)
                        viewData.Properties["UserID"] = Conn1.User.FQN;
                    
                    xmlString = Conn1.ViewProcessInstance(processInstanceID, viewData);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (wic != null)
                {
                    //Return to original user context
                    wic.Undo();
                    wic.Dispose();
                }
            }
            
            // Non-empty XML has its braces doubled; an empty result is returned as is.
            if (!string.IsNullOrEmpty(xmlString))
            {
                return ReplaceBraces(xmlString);
            }
            else
            {
                return xmlString;
            }
        }
        /// <summary>
        /// Replaces the braces.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <returns></returns>
        internal string ReplaceBraces(string stringValue)
        {
            // Doubles every brace, so "a{b}" becomes "a{{b}}", the escaped form that string.Format
            // reads back as single braces.
            return stringValue.Replace("{", "{{").Replace("}", "}}");
        }
    }

}
