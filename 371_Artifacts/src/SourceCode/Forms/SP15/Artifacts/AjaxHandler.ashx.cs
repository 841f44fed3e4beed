/*
 * Handles AJAX POST requests from list-integration pages. ProcessRequest reads the form fields,
 * falling back to the referring page's query string for the app URL, and dispatches on the action
 * field. Each action calls a helper that either runs a named SmartObject method or deletes forms,
 * views, SmartObjects and workflows, and the helper's string is written back as the response. Most
 * helpers open and dispose their own SmartObject client. The deletion paths share one lazily
 * created connection through the Connection property, which the finally block disposes after the
 * response is written. Helpers that return JSON set _contentType, so the response's content type
 * depends on which helper ran.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace SourceCode.Forms.SP15.Artifacts
{
    [ValidateAntiXSRFTokenAttribute]
    public class AjaxHandler : IHttpHandler
    {
        private Designer.Client.BeltaTiaManagementClient _beltaTiaManager;
        /// <summary>
        /// Created on first access and bound to the shared Connection, so it works over the same
        /// connection that ProcessRequest's finally block disposes.
        /// </summary>
        private Designer.Client.BeltaTiaManagementClient BeltaTiaManager
        {
            get
            {
                if (_beltaTiaManager == null)
                {
                    _beltaTiaManager = new Designer.Client.BeltaTiaManagementClient();
                    _beltaTiaManager.Connection = this.Connection;
                }
                return _beltaTiaManager;
            }
        }
        private DesignerFramework _framework;
        /// <summary>
        /// Created on first use without being given the shared Connection; the DeleteWorkflow
        /// overloads rely on it to look up processes by id or name and to delete them.
        /// </summary>
        private DesignerFramework Framework
        {
            get
            {
                if (_framework == null)
                {
                    _framework = new DesignerFramework();
                }
                return _framework;
            }
        }
        private SourceCode.SmartObjects.Management.SmartObjectManagementServer _smartObjectManagementServer;
        private WebDesigner.Management.WebDesignerManagementServer _webDesignerManager;
        private SourceCode.Forms.Management.FormsManager _formsManager;
        /// <summary>
        /// Backs the Connection property and is shared by SmartObjectManager, FormsManager,
        /// WebDesignerManager and BeltaTiaManager; it is disposed and cleared at the end of every
        /// ProcessRequest call.
        /// </summary>
        private Hosting.Client.BaseAPI.BaseAPIConnection _connection;
        /// <summary>
        /// Empty means the response is sent as text/xml; the helpers that build JSON set it to
        /// application/json before returning.
        /// </summary>
        private string _contentType = "";
        /// <summary>
        /// Pipe-separated option names from the request, read only by the DeleteWorkflow overloads,
        /// e.g. "DeleteDeployed|DeleteLogs".
        /// </summary>
        private string _options = "";
        /// <summary>
        /// Site URL and list id are kept in fields because the DeleteWorkflow(int) and
        /// DeleteWorkflow(string) overloads read them here instead of taking them as parameters.
        /// </summary>
        private string _siteUrl = "";
        private string _listId = "";
        private string _RenameAndRegen = "";
        /// <summary>
        /// A non-POST request skips the form parsing, so action stays empty, no case matches, and
        /// the default "&lt;result/&gt;" is written.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Stays the response for unknown actions and for actions whose helper returns nothing
            // (executesmo, generate_forms, delete).
            string response = @"<result/>";
            string action = "";
            string id = "";
            string siteTitle = "";
            string source = "";
            string guidS = "";
            string spAppUrl = "";
            string objectsXML = "";
            string isDocLib = "";
            Guid guid = Guid.Empty;
            string datatype = "";
            // Key is (id, element text, legacy flag) and value is the datatype, in the shape built
            // by ParseObjectXml; it stays empty unless the objects field was posted.
            Dictionary<Tuple<string, string, bool>, string> objects = new Dictionary<Tuple<string, string, bool>, string>();

            try
            {

                if (context != null && context.Request.HttpMethod == "POST")
                {
                    // Each missing field becomes an empty string, so the switches and SmartObject
                    // property assignments below never receive null from the request.
                    action = context.Request.Form["action"] != null ? context.Request.Form["action"] : "";
                    id = context.Request.Form["id"] != null ? context.Request.Form["id"] : "";
                    _listId = context.Request.Form["listid"] != null ? context.Request.Form["listid"] : "";
                    string listTitle = context.Request.Form["listtitle"] != null ? context.Request.Form["listtitle"] : "";
                    _siteUrl = context.Request.Form["siteurl"] != null ? context.Request.Form["siteurl"] : "";
                    _RenameAndRegen = context.Request.Form["renameAndRegen"] != null ? context.Request.Form["renameAndRegen"] : "";
                    siteTitle = context.Request.Form["sitetitle"] != null ? context.Request.Form["sitetitle"] : "";
                    source = context.Request.Form["source"] != null ? context.Request.Form["source"] : "";
                    _options = context.Request.Form["options"] != null ? context.Request.Form["options"] : "";
                    isDocLib = context.Request.Form["isdoclib"] != null ? context.Request.Form["isdoclib"] : "";
                    objectsXML = context.Request.Form["objects"] != null ? context.Request.Form["objects"] : "";
                    if (context.Request.Form["guid"] != null)
                    {
                        // A malformed guid makes the Guid constructor throw a FormatException,
                        // which the catch block turns into an error response before any action
                        // runs.
                        guid = new Guid(context.Request.Form["guid"]);
                    }

                    datatype = context.Request.Form["datatype"] != null ? context.Request.Form["datatype"] : "";

                    //store AppWebUrl for each element that can be deleted
                    if (!string.IsNullOrEmpty(context.Request.Form["spAppUrl"]))
                    {
                        spAppUrl = context.Request.Form["spAppUrl"];
                    }
                    else if (!string.IsNullOrEmpty(context.Request.Form["spappurl"]))
                    {
                        spAppUrl = context.Request.Form["spappurl"];
                    }
                    else
                    {
                        // When neither spelling of the form field is present, the app URL is taken
                        // from the referring page's query string.
                        var referrerUri = context.Request.UrlReferrer;
                        if (referrerUri != null)
                        {
                            // Uri.Query keeps its escaped form, so the extracted value stays
                            // URL-encoded; e.g. "?a=1&spappurl=x%2Fy" splits into "a=1" and
                            // "spappurl=x%2Fy", giving "x%2Fy".
                            var queryValues = referrerUri.Query.Replace("?", "").Split('&');
                            for (int i = 0; i < queryValues.Length; i++)
                            {
                                // The Contains test matches the key anywhere in a segment, and a
                                // later matching segment overwrites an earlier one, so the last
                                // match wins.
                                if (queryValues[i].Contains("spappurl"))
                                    spAppUrl = queryValues[i].Replace("spappurl=", "");
                                else if (queryValues[i].Contains("spAppUrl"))
                                    spAppUrl = queryValues[i].Replace("spAppUrl=", "");
                            }
                        }
                    }
                }
                // Parsed before dispatch for every action, so malformed objects XML fails the
                // request through the catch block; only the delete action's fallback branch reads
                // the result.
                if (!string.IsNullOrEmpty(objectsXML))
                {
                    objects = ParseObjectXml(objectsXML);
                }

                switch (action)
                {
                    case "executesmo":
                        // Resets the settings record with this id; the response stays the default
                        // "<result/>".
                        SPIntegrationDeleteSettings(id);
                        break;

                    case "rename_artifacts":
                        response = RenameArtifacts(_listId, _siteUrl, spAppUrl);
                        break;

                    case "refresh_list_smartobject":
                        response = RefreshListSmartObject(_listId, _siteUrl, _RenameAndRegen);
                        break;

                    case "generate_forms":
                        GenerateForms(_siteUrl, siteTitle, _listId, source, spAppUrl);
                        break;

                    case "check_list_changes":
                        response = CheckListChanges(_siteUrl, _listId);
                        break;

                    case "delete":
                        // The access check runs before any deletion; a false result throws, and
                        // the catch block converts that into the error response.
                        if (!CheckAccess(_siteUrl, spAppUrl))
                        {
                            throw new AppFramework.UnauthorizedAccessException(Resources.ErrorUnauthorizedDelete);
                        }

                        // A known datatype deletes one item by guid or numeric id; any other
                        // value, including an empty one, falls back to the batch in the objects
                        // XML.
                        switch (datatype)
                        {
                            case "form":
                                // If no guid field was posted, guid is still Guid.Empty here.
                                FormsManager.DeleteForms(new Guid[] { guid });
                                break;
                            case "view":
                                FormsManager.DeleteViews(new Guid[] { guid });
                                break;
                            case "workflow":
                                if (id != "")
                                {
                                    // Int32.Parse throws on a non-numeric id, which ends in the
                                    // catch block; an empty id deletes nothing.
                                    DeleteWorkflow(Int32.Parse(id));
                                }
                                break;
                            default:
                                // With no parsed objects, a delete request with an unknown
                                // datatype does nothing and returns "<result/>".
                                if (objects.Count > 0)
                                {
                                    DeleteObjects(objects);
                                }
                                break;
                        }
                        break;

                    case "load_settings":
                        response = LoadSettings(id);
                        break;

                    case "get_forms_per_category":
                        response = GetFormsPerCategory(_listId, isDocLib, _siteUrl);
                        break;

                    case "get_forms_per_category_as_current_user":
                        // Always passes "true" so that report forms are included in the list.
                        response = GetFormsPerCategoryAsCurrentUser(_listId, isDocLib, _siteUrl, "true");
                        break;

                    case "get_list_details":
                        response = GetListDetails(_listId, _siteUrl);
                        break;
                }
            }

            catch (Exception ex)
            {
                // The failure is logged first; ParseException then builds the body that is sent to
                // the caller.
                Logging.Instance.WriteToLog(LoggingCategoryType.Wizard, Resources.error_ExecuteSO + ex.Message, LogType.Error);

                response = ExceptionHandler.ParseException(ex, null, LoggingCategoryType.Wizard, false, LogType.Error);

                // If no error body could be built, the exception is rethrown; the finally block
                // still runs first and writes the empty response.
                if (string.IsNullOrEmpty(response))
                {
                    throw ex;
                }
            }

            finally
            {
                if (context != null)
                {
                    // text/xml is used unless a JSON helper set _contentType earlier in this
                    // request.
                    context.Response.ContentType = string.IsNullOrEmpty(_contentType) ? "text/xml" : _contentType;
                    // NoCache stops browsers and proxies from serving a stored copy of a response
                    // to a later identical POST.
                    context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    context.Response.Write(response);
                }

                // Only set if some lazily created manager used the shared connection; clearing it
                // keeps a later Connection access from returning a disposed object.
                if (_connection != null)
                {
                    _connection.Dispose();
                    _connection = null;
                }
            }
        }

        /// <summary>
        /// Deletes in a fixed order: forms and views as one batch of contexts, then SmartObjects by
        /// guid, then workflows. Type names are compared case-insensitively. For example, entries
        /// (g1):"Form", (g2):"SmartObject" and ("12","",false):"workflow" produce one Forms context
        /// for g1, one SmartObject deletion for g2, and DeleteWorkflow(12).
        /// </summary>
        private void DeleteObjects(Dictionary<Tuple<string, string, bool>, string> objects)
        {
            var contexts = new ContextCollection();

            #region Delete FormAndViews
            foreach (var o in objects)
            {
                var type = o.Value.ToLowerInvariant();
                if (type.Equals("form") || type.Equals("view"))
                {
                    // Form and view ids must be GUID strings; any other id throws a
                    // FormatException and stops the whole batch before anything is deleted.
                    var g = new Guid(o.Key.Item1);

                    if (!contexts.Contains(g))
                    {
                        contexts.Add(new Context(type.Equals("form") ? ContextType.Forms : ContextType.View, g));
                    }

                }
            }

            if (contexts.Count > 0)
            {
                // All forms and views go to the server in one DeleteContexts call.
                FormsManager.DeleteContexts(contexts);
            }
            #endregion

            #region SmartObjects
            // Guid.Parse throws on a non-GUID id, after forms and views have already been deleted.
            var deleteSmartObjects = objects.Where(o => o.Value.ToLowerInvariant() == "smartobject").Select(o => Guid.Parse(o.Key.Item1)).ToList();
            if (deleteSmartObjects.Any())
            {
                DeleteSmartObjects(deleteSmartObjects);
            }
            #endregion

            #region Processes
            var deleteProcesses = objects.Where(o => o.Value.ToLowerInvariant() == "workflow").Select(o => o.Key).ToList();
            if (deleteProcesses.Any())
            {
                foreach (var o in deleteProcesses)
                {
                    // An entry with empty element text treats its id as a numeric process id;
                    // otherwise the element text is used as the process name. For example,
                    // ("12","",false) calls DeleteWorkflow(12) and ("0","MyProc",false) calls
                    // DeleteWorkflow("MyProc").
                    if (String.IsNullOrEmpty(o.Item2))
                    {
                        DeleteWorkflow(Int32.Parse(o.Item1));
                    }
                    else
                    {
                        DeleteWorkflow(o.Item2);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs LoadWithId on the settings SmartObject and returns every property of the loaded
        /// record as JSON under a "settings" key, e.g.
        /// {"settings":{"Id":"5","DefaultFormName":"..."}}.
        /// </summary>
        private string LoadSettings(string id)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject SPIntegrationSettingsSmartObject = server.GetSmartObject("SharePointIntegrationSetting_SharePoint_Integration");
            SPIntegrationSettingsSmartObject.MethodToExecute = "LoadWithId";
            SPIntegrationSettingsSmartObject.Properties["Id"].Value = id;
            // The results are read back from the same SmartObject instance after execution, which
            // the JSON projection below relies on.
            server.ExecuteScalar(SPIntegrationSettingsSmartObject);

            _contentType = "application/json";

            //Create SmartProperties JSON
            JObject obj = new JObject(
                new JProperty("settings", new JObject(
                    from p in SPIntegrationSettingsSmartObject.Properties.Cast<SourceCode.SmartObjects.Client.SmartProperty>()
                    select new JProperty(p.Name, p.Value)
                ))
            );

            // Only DefaultFormName is rewritten through UrlHelper.VanityEncode; the other property
            // values are returned as loaded.
            var paramToken = obj["settings"]["DefaultFormName"];
            if (paramToken != null)
            {
                obj["settings"]["DefaultFormName"] = UrlHelper.VanityEncode((string)paramToken);
            }

            // Disposes the connection of the client this method obtained itself, which is separate
            // from the shared Connection field.
            server.Connection.Dispose();

            return obj.ToString();
        }

        /// <summary>
        /// Lists the forms for a category and returns them as hand-built XML, one Form element per
        /// row. An empty list yields "&lt;result&gt;&lt;/result&gt;".
        /// </summary>
        private static string GetFormsPerCategory(string categoryId, string isDocLib, string siteUrl)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject FormsSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            FormsSmartObject.MethodToExecute = "GetFormsPerCategory";
            FormsSmartObject.Properties["CategoryId"].Value = categoryId;
            FormsSmartObject.Properties["IsDocLib"].Value = isDocLib;
            FormsSmartObject.Properties["K2_Int_SiteUrl"].Value = siteUrl;

            var formsList = server.ExecuteList(FormsSmartObject);

            //Create result XML
            StringBuilder XmlResult = new StringBuilder();
            XmlResult.Append("<result>");

            if (formsList.SmartObjectsList.Count > 0)
            {
                foreach (var form in formsList.SmartObjectsList)
                {
                    XmlResult.Append("<Form>");
                    XmlResult.Append("<FormID>" + form.Properties["FormID"].Value.ToString() + "</FormID>");
                    XmlResult.Append("<K2_Int_FormSystemName>" + form.Properties["K2_Int_FormSystemName"].Value.ToString() + "</K2_Int_FormSystemName>");
                    // Only FormName is URL-encoded, and the other values are inserted as returned;
                    // for example "Edit Item" becomes "Edit+Item", because HttpUtility.UrlEncode
                    // turns spaces into plus signs.
                    XmlResult.Append("<FormName>" + System.Web.HttpUtility.UrlEncode(form.Properties["FormName"].Value.ToString()) + "</FormName>");
                    XmlResult.Append("<FormURL>" + form.Properties["FormURL"].Value.ToString() + "</FormURL>");
                    XmlResult.Append("<SPFormType>" + form.Properties["SPFormType"].Value.ToString() + "</SPFormType>");
                    XmlResult.Append("<k2_Int_DefaultForm>" + form.Properties["k2_Int_DefaultForm"].Value.ToString() + "</k2_Int_DefaultForm>");
                    XmlResult.Append("</Form>");
                }
            }

            XmlResult.Append("</result>");
            server.Connection.Dispose();
            server = null;

            return XmlResult.ToString();
        }

        /// <summary>
        /// Produces the same XML shape as GetFormsPerCategory. It differs only in the SmartObject
        /// method it calls and the extra IncludeReportForms input.
        /// </summary>
        private static string GetFormsPerCategoryAsCurrentUser(string categoryId, string isDocLib, string siteUrl, string includeReportForms)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject FormsSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            FormsSmartObject.MethodToExecute = "GetFormsPerCategoryAsCurrentUser";
            FormsSmartObject.Properties["CategoryId"].Value = categoryId;
            FormsSmartObject.Properties["IsDocLib"].Value = isDocLib;
            FormsSmartObject.Properties["IncludeReportForms"].Value = includeReportForms;
            FormsSmartObject.Properties["K2_Int_SiteUrl"].Value = siteUrl;

            var formsList = server.ExecuteList(FormsSmartObject);

            //Create result XML
            StringBuilder XmlResult = new StringBuilder();
            XmlResult.Append("<result>");

            if (formsList.SmartObjectsList.Count > 0)
            {
                foreach (var form in formsList.SmartObjectsList)
                {
                    XmlResult.Append("<Form>");
                    XmlResult.Append("<FormID>" + form.Properties["FormID"].Value.ToString() + "</FormID>");
                    XmlResult.Append("<K2_Int_FormSystemName>" + form.Properties["K2_Int_FormSystemName"].Value.ToString() + "</K2_Int_FormSystemName>");
                    XmlResult.Append("<FormName>" + System.Web.HttpUtility.UrlEncode(form.Properties["FormName"].Value.ToString()) + "</FormName>");
                    XmlResult.Append("<FormURL>" + form.Properties["FormURL"].Value.ToString() + "</FormURL>");
                    XmlResult.Append("<SPFormType>" + form.Properties["SPFormType"].Value.ToString() + "</SPFormType>");
                    XmlResult.Append("<k2_Int_DefaultForm>" + form.Properties["k2_Int_DefaultForm"].Value.ToString() + "</k2_Int_DefaultForm>");
                    XmlResult.Append("</Form>");
                }
            }

            XmlResult.Append("</result>");
            server.Connection.Dispose();
            server = null;

            return XmlResult.ToString();
        }

        /// <summary>
        /// Runs two SmartObject methods in sequence. The first generates forms for the list and
        /// outputs an XML of form URLs, and the second stores those URLs against the list. The
        /// second step depends on the first step's output, so the order cannot change.
        /// </summary>
        private static void GenerateForms(string siteurl, string sitetitle, string listid, string source, string spAppUrl)
        {
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();

            string formUrlsXml = "";

            // execute SmartObject
            SourceCode.SmartObjects.Client.SmartObject GenerateFormsSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            GenerateFormsSmartObject.MethodToExecute = "GenerateSmartFormsForSharePointList";
            GenerateFormsSmartObject.Properties["K2_Int_SiteUrl"].Value = siteurl;
            GenerateFormsSmartObject.Properties["k2_Int_K2_App_Site_URL"].Value = spAppUrl;
            GenerateFormsSmartObject.Properties["K2_Int_SiteTitle"].Value = sitetitle;
            GenerateFormsSmartObject.Properties["K2_Int_ListId"].Value = listid;
            GenerateFormsSmartObject.Properties["K2_Int_SourceUrl"].Value = source;
            // The SmartObject name is looked up before generation; if the list's settings have no
            // name, GetSmartObjectNameForList throws and nothing is generated.
            GenerateFormsSmartObject.Properties["K2_Int_SmartObjectSystemName"].Value = GetSmartObjectNameForList(listid, server);

            server.ExecuteScalar(GenerateFormsSmartObject);

            // Read back from the executed instance; this is the output of the generate step that
            // feeds the next method.
            formUrlsXml = GenerateFormsSmartObject.Properties["K2_Int_formsUrlXml"].Value;

            // Re-fetched, so the second method starts from a new instance instead of one still
            // holding the first call's property values.
            GenerateFormsSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            GenerateFormsSmartObject.MethodToExecute = "SetSharePointListFormsUrlFromXml";
            GenerateFormsSmartObject.Properties["K2_Int_SiteUrl"].Value = siteurl;
            GenerateFormsSmartObject.Properties["K2_Int_ListId"].Value = listid;
            GenerateFormsSmartObject.Properties["K2_Int_FormsUrlXml"].Value = formUrlsXml;

            server.ExecuteScalar(GenerateFormsSmartObject);

            server.Connection.Dispose();
            server = null;
        }

        /// <summary>
        /// Runs ManageSharePointListSmartObject for the list. The request's renameAndRegen value is
        /// passed through unchanged, and all resulting properties come back as JSON under
        /// "settings".
        /// </summary>
        private string RefreshListSmartObject(string listId, string siteUrl, string RenameAndRegen)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject RefreshListSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            RefreshListSmartObject.MethodToExecute = "ManageSharePointListSmartObject";
            RefreshListSmartObject.Properties["K2_Int_SiteUrl"].Value = siteUrl;
            RefreshListSmartObject.Properties["K2_Int_ListId"].Value = listId;
            RefreshListSmartObject.Properties["k2_Int_RenameAndRegen"].Value = RenameAndRegen;
            server.ExecuteScalar(RefreshListSmartObject);

            _contentType = "application/json";

            //Create SmartProperties JSON
            JObject obj = new JObject(
                new JProperty("settings", new JObject(
                    from p in RefreshListSmartObject.Properties.Cast<SourceCode.SmartObjects.Client.SmartProperty>()
                    select new JProperty(p.Name, p.Value)
                ))
            );

            server.Connection.Dispose();
            server = null;

            return obj.ToString();
        }

        /// <summary>
        /// Runs GetSharePointListDetails and returns every property of the result as JSON under
        /// "settings". The using block disposes the client's connection even when the execution
        /// throws.
        /// </summary>
        private string GetListDetails(string listId, string siteUrl)
        {
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            JObject obj = null;

            // execute SmartObject
            using (server.Connection)
            {
                SourceCode.SmartObjects.Client.SmartObject ListDetailsSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                ListDetailsSmartObject.MethodToExecute = "GetSharePointListDetails";
                ListDetailsSmartObject.Properties["ListId"].Value = listId;
                ListDetailsSmartObject.Properties["SiteURL"].Value = siteUrl;
                server.ExecuteScalar(ListDetailsSmartObject);

                _contentType = "application/json";

                //Create SmartProperties JSON
                obj = new JObject(
                    new JProperty("settings", new JObject(
                        from p in ListDetailsSmartObject.Properties.Cast<SourceCode.SmartObjects.Client.SmartProperty>()
                        select new JProperty(p.Name, p.Value)
                    ))
                );
            }
            server.Connection.Dispose();
            server = null;

            return obj.ToString();
        }

        /// <summary>
        /// Renames the list's artifacts and returns the server's k2_Int_Result value as
        /// {"result":"..."}. The connection is disposed by the using block when the method returns
        /// or throws.
        /// </summary>
        private string RenameArtifacts(string listId, string siteUrl, string spAppUrl)
        {
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            using (server.Connection)
            {
                SourceCode.SmartObjects.Client.SmartObject renameArtifacts = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");

                renameArtifacts.MethodToExecute = "RenameSharePointListArtifacts";
                renameArtifacts.Properties["K2_Int_ListId"].Value = listId;
                renameArtifacts.Properties["K2_Int_SiteUrl"].Value = siteUrl;
                renameArtifacts.Properties["k2_Int_K2_App_Site_URL"].Value = spAppUrl;

                var result = server.ExecuteScalar(renameArtifacts);

                _contentType = "application/json";

                // Unlike the other helpers, this one reads from the object returned by
                // ExecuteScalar rather than from the instance it configured.
                var data = new JObject(new JProperty("result", result.Properties["k2_Int_Result"].Value.ToString())).ToString();
                return data;
            }
        }

        /// <summary>
        /// Runs the settings SmartObject's Reset method for the given id and returns nothing, so
        /// the caller keeps the default response.
        /// </summary>
        private static void SPIntegrationDeleteSettings(string id)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();
            SourceCode.SmartObjects.Client.SmartObject SPIntegrationSettingsSmartObject = server.GetSmartObject("SharePointIntegrationSetting_SharePoint_Integration");
            SPIntegrationSettingsSmartObject.MethodToExecute = "Reset";
            SPIntegrationSettingsSmartObject.Properties["Id"].Value = id;
            server.ExecuteScalar(SPIntegrationSettingsSmartObject);

            server.Connection.Dispose();
        }

        /// <summary>
        /// Uses the caller's client, so the lookup runs on that connection and leaves disposing it
        /// to the caller.
        /// </summary>
        private static string GetSmartObjectNameForList(string listId, SmartObjectClientServer server)
        {
            // execute SmartObject
            SourceCode.SmartObjects.Client.SmartObject SPIntegrationSettingsSmartObject = server.GetSmartObject("SharePointIntegrationSetting_SharePoint_Integration");
            SPIntegrationSettingsSmartObject.MethodToExecute = "LoadWithoutId";
            SPIntegrationSettingsSmartObject.Properties["ListId"].Value = listId;
            SourceCode.SmartObjects.Client.SmartObject result = server.ExecuteScalar(SPIntegrationSettingsSmartObject);

            // An empty or null SmartObjectName means the list has no usable settings, and the
            // method throws instead of returning an empty name.
            if (string.IsNullOrEmpty(result.Properties["SmartObjectName"].Value))
            {
                throw new Exception(Resources.ErrorRetrievingSettings);
            }

            return result.Properties["SmartObjectName"].Value.ToString();
        }

        private void DeleteWorkflow(int id)
        {
            // Looks up the process by numeric id and then applies the request-wide options, site
            // URL and list id.
            var process = Framework.GetProcess(id);
            DeleteWorkflow(process, _options, _siteUrl, _listId);
        }

        private void DeleteWorkflow(string processName)
        {
            var process = Framework.GetProcess(processName);
            DeleteWorkflow(process, _options, _siteUrl, _listId);
        }

        /// <summary>
        /// Parses the pipe-separated options with exact, case-sensitive matching;
        /// "DeleteDeployed|DeleteLogs" removes the deployed workflow together with its logs, while
        /// an empty string splits to [""] and enables nothing. A null process is skipped entirely.
        /// The design-time process is always deleted, whether or not DeleteDeployed is set.
        /// </summary>
        private void DeleteWorkflow(WebDesigner.Management.ProcessInfo process, string options, string siteUrl, string listId)
        {
            bool logs = false;

            string[] OptionsArr = options.Split('|');
            if (OptionsArr.Contains("DeleteLogs"))
            {
                logs = true;
            }

            // check process
            if (process != null)
            {
                #region Delete Deployed Workflow
                // Deployed artifacts are removed only when DeleteDeployed is requested; otherwise
                // only the design-time process below is deleted.
                if (OptionsArr.Contains("DeleteDeployed"))
                {
                    WorkflowManagementServer WorkflowManager = ConnectionClass.GetWorkflowManager(true);
                    SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();

                    // check process process definitions
                    var procSet1 = WorkflowManager.GetProcSet(process.Name);
                    // The deployed definition is deleted only when a process set with this name
                    // exists, so a never-deployed workflow skips this call.
                    if (procSet1 != null)
                    {
                        // delete process definitions
                        WorkflowManager.DeleteProcessDefinition(process.Name, 0, logs);
                    }

                    // AJAX is requesting a list item to be deleted and is set to auto-delete the SharePoint integration workflows
                    // execute SmartObject
                    SourceCode.SmartObjects.Client.SmartObject DeleteSharePointIntegrationWorkflow = server.GetSmartObject("SharePoint_Integration_Workflow");
                    DeleteSharePointIntegrationWorkflow.MethodToExecute = "Delete";
                    DeleteSharePointIntegrationWorkflow.Properties["WorkflowName"].Value = process.Name;
                    // Always asks for the workflow's remote events to be removed along with its
                    // integration record.
                    DeleteSharePointIntegrationWorkflow.Properties["DeleteRemoteEvents"].Value = bool.TrueString;
                    DeleteSharePointIntegrationWorkflow.Properties["SiteURL"].Value = siteUrl;
                    DeleteSharePointIntegrationWorkflow.Properties["ListId"].Value = listId;
                    server.ExecuteScalar(DeleteSharePointIntegrationWorkflow);

                    server.Connection.Dispose();
                    WorkflowManager.Connection.Dispose();
                }
                #endregion

                // Runs after any deployed cleanup, so the design-time process is deleted last.
                Framework.DeleteProcess(process.Name);
            }
        }

        /// <summary>
        /// Deletes the SmartObjects one at a time on the shared connection; an exception on one
        /// guid stops the loop, and the remaining ones are not deleted.
        /// </summary>
        private void DeleteSmartObjects(List<Guid> guids)
        {
            foreach (var g in guids)
            {
                SmartObjectManager.DeleteSmartObject(g, true);
            }
        }

        /// <summary>
        /// Compares the list's service objects by modified date and returns the rows inside a
        /// result element. Each row appends its result, reason and active flag joined by "|", e.g.
        /// one row ("A","B","C") gives "&lt;result&gt;A|B|C&lt;/result&gt;".
        /// </summary>
        private static string CheckListChanges(string siteUrl, string listId)
        {
            // execute SmartObject
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();

            StringBuilder XmlResult = new StringBuilder();
            XmlResult.Append("<result>");

            SourceCode.SmartObjects.Client.SmartObject ListChangesSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            ListChangesSmartObject.MethodToExecute = "CompareServiceObjectsByModifiedDate";
            ListChangesSmartObject.Properties["K2_Int_SiteUrl"].Value = siteUrl;
            ListChangesSmartObject.Properties["K2_Int_ListId"].Value = listId;
            ListChangesSmartObject.Properties["K2_Int_ListTitle"].Value = "notused";
            var ChangesList = server.ExecuteList(ListChangesSmartObject);

            if (ChangesList.SmartObjectsList.Count > 0)
            {
                foreach (var change in ChangesList.SmartObjectsList)
                {
                    XmlResult.Append(change.Properties["K2_Int_Result"].Value.ToString());
                    XmlResult.Append("|");
                    XmlResult.Append(change.Properties["K2_Int_Reason"].Value.ToString());
                    XmlResult.Append("|");
                    XmlResult.Append(change.Properties["K2_Int_PDActive"].Value.ToString());
                }
            }

            XmlResult.Append("</result>");

            server.Connection.Dispose();
            server = null;

            return XmlResult.ToString();
        }

        /// <summary>
        /// Created on first use and bound to the shared Connection, which ProcessRequest disposes
        /// at the end of the request.
        /// </summary>
        private SourceCode.SmartObjects.Management.SmartObjectManagementServer SmartObjectManager
        {
            get
            {
                if (_smartObjectManagementServer == null)
                {
                    _smartObjectManagementServer = new SmartObjects.Management.SmartObjectManagementServer();
                    _smartObjectManagementServer.Connection = this.Connection;
                }
                return _smartObjectManagementServer;
            }
        }

        private WebDesigner.Management.WebDesignerManagementServer WebDesignerManager
        {
            get
            {
                if (_webDesignerManager == null)
                {
                    _webDesignerManager = new WebDesigner.Management.WebDesignerManagementServer();
                    _webDesignerManager.Connection = this.Connection;
                }
                return _webDesignerManager;
            }
        }

        /// <summary>
        /// Used by the delete action for forms, views and context batches. It shares the lazily
        /// created Connection.
        /// </summary>
        private SourceCode.Forms.Management.FormsManager FormsManager
        {
            get
            {
                if (_formsManager == null)
                {
                    _formsManager = new Management.FormsManager();
                    _formsManager.Connection = this.Connection;
                }
                return _formsManager;
            }
        }

        /// <summary>
        /// Takes the connection of a newly obtained SmartObject client and keeps it for the rest of
        /// the request. After the finally block disposes and clears it, the next access creates a
        /// new one.
        /// </summary>
        private Hosting.Client.BaseAPI.BaseAPIConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = ConnectionClass.GetSmartObjectClient().Connection;
                }
                return _connection;
            }
        }

        /// <summary>
        /// Returns false because fields such as _contentType, _options, _siteUrl, _listId and
        /// _connection hold per-request values; a reused instance would start with the previous
        /// request's values.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #region Private Methods
        /// <summary>
        /// Asks the server whether the current user may delete for this site and app URL. HasAccess
        /// is parsed case-insensitively, so "True" gives true, while an empty, null or unrecognised
        /// value such as "yes" gives false.
        /// </summary>
        private bool CheckAccess(string siteURL, string spAppUrl)
        {
            SmartObjectClientServer server = ConnectionClass.GetSmartObjectClient();

            SourceCode.SmartObjects.Client.SmartObject DeleteSmartObject = server.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
            DeleteSmartObject.MethodToExecute = "CheckAccess";
            DeleteSmartObject.Properties["SPSiteUrl"].Value = siteURL;
            DeleteSmartObject.Properties["k2_Int_K2_App_Site_URL"].Value = spAppUrl;
            var result = server.ExecuteScalar(DeleteSmartObject);

            bool bHasAccess = false;
            bool.TryParse(result.Properties["HasAccess"].Value, out bHasAccess);

            server.Connection.Dispose();

            return bHasAccess;
        }

        /// <summary>
        /// Expects XML like &lt;objects&gt;&lt;object id="12" datatype="workflow"
        /// legacy="true"&gt;name&lt;/object&gt;&lt;/objects&gt;. The id and datatype attributes are
        /// required, and a missing one throws a NullReferenceException. The legacy attribute is
        /// optional and defaults to false.
        /// </summary>
        private Dictionary<Tuple<string, string, bool>, string> ParseObjectXml(string objectsXML)
        {
            var dic = new Dictionary<Tuple<string, string, bool>, string>(0);
            XmlDocument data = XmlHelper.CreateXmlDocument(objectsXML);
            XmlNodeList nlItems = data.SelectNodes("objects/object");

            foreach (XmlNode ele in nlItems)
            {
                string id = ele.Attributes["id"].Value;
                string value = ele.InnerText;
                bool legacy = false;
                bool.TryParse((ele.Attributes["legacy"]) != null ? ele.Attributes["legacy"].Value : "", out legacy);
                string datatype = ele.Attributes["datatype"].Value;

                // Tuples compare by value, so two elements with the same id, text and legacy flag
                // form the same key.
                var g = new Tuple<string, string, bool>(id, value, legacy);

                // On a duplicate key the first datatype is kept and later ones are ignored; e.g.
                // two identical workflow elements produce a single deletion.
                if (!dic.ContainsKey(g))
                {
                    dic.Add(g, datatype);
                }
            }

            return dic;
        }

        #endregion
    }
}
