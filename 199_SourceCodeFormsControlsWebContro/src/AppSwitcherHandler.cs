/*
 * Serves the application switcher's Ajax calls from the query string. A Method of
 * GetAuthorizedSites, matched in any case, returns a JSON map of which of the three sites the
 * current user may open. Any other value runs a SmartObject method named in the query and returns
 * its rows as JSON. Each authorization check calls a SmartObject through the shared AppFramework
 * connection, and any failure is logged and turned into false, so one failed check does not fail
 * the whole reply. The data path and the top-level dispatch instead answer failures with a 500
 * status and an error body built by ExceptionHandler.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.ControlPack.Properties;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// The Ajax Handler for the application switcher.
    /// </summary>
    [ClientAjaxHandler("SourceCode.Forms.Controls.Web.ControlPack.AppSwitcherHandler.handle")]
    public class AppSwitcherHandler : IHttpHandler
    { 
        /// <summary>
        /// These are the permission values that grant Management access. They are compared
        /// case-insensitively against the returned ManagementSitePermission value.
        /// </summary>
        private const string ServerAdmin = "SERVERADMIN";
        private const string WorkflowAdmin = "WORKFLOWADMIN";
        private const string SecurityWorkflowAdmin = "SECURITYWORKFLOWADMIN";
        private const string SecurityAdmin = "SECURITYADMIN";

        /// <summary>
        /// Gets if IsReusable
        /// </summary>
        public bool IsReusable
        {
            // The handler holds only constants and no per-request fields, so ASP.NET may reuse one
            // instance for many requests.
            get { return true; }
        }

        /// <summary>
        /// Main entry point of the ajax call.
        /// </summary>
        /// <param name="context">The <see cref="HttpContext">HttpContext</see> object.</param>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                NameValueCollection requestParams = context.Request.QueryString;
                // These defaults apply when the query omits a parameter or leaves it empty: no
                // Method means the data path, and no CurrentApp means Workspace.
                string method = "Default";
                string currentApp = "Workspace";
                if (!string.IsNullOrEmpty(requestParams["Method"]))
                {
                    method = requestParams["Method"];
                }

                if (!string.IsNullOrEmpty(requestParams["CurrentApp"]))
                {
                    currentApp = requestParams["CurrentApp"];
                }

                // Upper-casing makes the match case-insensitive, so getAuthorizedSites and
                // GETAUTHORIZEDSITES both reach the sites check. Every other value, including
                // Default, goes to GetWorkspaceData.
                string upperCaseMethod = method.ToUpper();
                if (upperCaseMethod == "GETAUTHORIZEDSITES")
                {
                    GetAuthorizedSites(currentApp, context);
                }
                else
                {                    
                    GetWorkspaceData(requestParams, context);
                }
            }
            catch (Exception ex)
            {
                // TrySkipIisCustomErrors keeps IIS from replacing this body with its own error
                // page, so the client receives the built error text together with the 500 status.
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                context.Response.TrySkipIisCustomErrors = true;
                context.Response.SetNoCaching();
                context.Response.Write(ExceptionHandler.BuildError(ex, NavigationResources.Error_SmartObjectException, LoggingCategoryType.Application, true));
            }
        } 

        private void GetAuthorizedSites(string currentApp, HttpContext context)
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            // Being in Management already counts as access, and the short-circuit skips the
            // SmartObject call in that case.
            result.Add("Management", currentApp == "Management" || IsManagementAuthorized());
            result.Add("Designer", IsDesignerAuthorized(currentApp));
            result.Add("Workspace", IsWorkspaceAuthorized());
            // The result serializes as a JSON object, for example
            // {"Management":false,"Designer":true,"Workspace":true}.
            JavaScriptSerializer serializer = new JavaScriptSerializer();            

            context.Response.SetNoCaching();
            context.Response.Write(serializer.Serialize(result));
        }

        private bool IsManagementAuthorized()
        {
            try
            {
                var client = AppFramework.ConnectionClass.GetSmartObjectClient();
                // This runs a scalar method on a fixed SmartObject and grants access when the
                // returned permission equals any of the four admin values. Case is ignored, so
                // "workflowadmin" matches WorkflowAdmin.
                SmartObject smartObject = client.GetSmartObject(new Guid("fa0e62bb-6c2b-404c-9913-06e5ab376be3"));
                smartObject.MethodToExecute = "GetCurrentUserManagementSitePermission";
                SmartObject so = client.ExecuteScalar(smartObject);
                if (so.Properties["ManagementSitePermission"].Value.Equals(ServerAdmin, StringComparison.InvariantCultureIgnoreCase)
                    || so.Properties["ManagementSitePermission"].Value.Equals(WorkflowAdmin, StringComparison.InvariantCultureIgnoreCase) 
                    || so.Properties["ManagementSitePermission"].Value.Equals(SecurityWorkflowAdmin, StringComparison.InvariantCultureIgnoreCase)
                    || so.Properties["ManagementSitePermission"].Value.Equals(SecurityAdmin, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure here, including a missing property, is logged and reported as no
                // access rather than failing the request.
                Logger.Log(NavigationResources.Logger_TitleAppSwitcherHandler, string.Format(CultureInfo.CurrentCulture, "Error Occured: {0} Message: {1}", NavigationResources.Error_UnableToDetermineAuthorizationManagement, ex.Message));
                return false;
            }
        }

        private bool IsDesignerAuthorized(string currentApp)
        {
            try
            {
                // Which SmartObject answers the check depends on the caller's current app. Both
                // are asked through their Read method for View rights on the Designer Site class.
                string siteGuid = currentApp == "Management" ? "5e3ceec8-6aaa-48d6-914d-619c0437059d" : "5e3ceec8-6aaa-48d6-914d-619c0437059e";
                string methodName = "Read";
                string propertyName = "IsAuthorized";

                var client = AppFramework.ConnectionClass.GetSmartObjectClient();
                SmartObject smartObject = client.GetSmartObject(new Guid(siteGuid));
                smartObject.MethodToExecute = methodName;
                smartObject.Properties["ClassName"].Value = "Designer Site";
                smartObject.Properties["Rights"].Value = "View";
                SmartObject so = client.ExecuteScalar(smartObject);
                // Convert.ToBoolean turns the returned value into the answer. A value it cannot
                // convert throws, ends in the catch below, and gives false.
                return Convert.ToBoolean(so.Properties[propertyName].Value);                
            }
            catch (Exception ex)
            {
                Logger.Log(NavigationResources.Logger_TitleAppSwitcherHandler, string.Format(CultureInfo.CurrentCulture, "Error Occured: {0} Message: {1}", NavigationResources.Error_UnableToDetermineAuthorizationDesigner, ex.Message));
                return false;
            }
        }

        private bool IsWorkspaceAuthorized()
        {
            // Workspace access is not checked; it is reported as true on every call.
            return true;
        }

        private void GetWorkspaceData(NameValueCollection nvc, HttpContext context)
        {
            try
            {
                // SmartObjectId must be a GUID string. A missing or malformed one throws at new
                // Guid below and produces the 500 response.
                string smartObjectId = nvc["SmartObjectId"];
                string smartObjectMethod = nvc["SmartObjectMethod"];
                string pageSize = string.Empty;
                string pageNumber = string.Empty;
                Dictionary<string, string> smoParams = new Dictionary<string, string>();
                JavaScriptSerializer serializer = new JavaScriptSerializer();

                // Paging applies only when both pageNumber and pageSize are present and non-empty.
                // Either one alone leaves the list unpaged.
                if (nvc["pageNumber"] != null)
                {
                    pageNumber = nvc["pageNumber"];
                }

                if (nvc["pageSize"] != null)
                {
                    pageSize = nvc["pageSize"];
                }

                // smoParams is a JSON object of string values, such as {"UserName":"x"}. Its
                // entries are mapped onto the method's input properties by name.
                if (nvc["smoParams"] != null)
                {
                    smoParams = serializer.Deserialize<Dictionary<string, string>>(nvc["smoParams"]);
                }

                // When this ControlHelper setting is on, the method name is decrypted using the
                // SmartObject id, so the lookups below use the plain name.
                if (ControlHelper.ObfuscateMethodNames)
                {
                    smartObjectMethod = ControlHelper.DecryptSmartObjectMethodName(smartObjectMethod, smartObjectId);
                }
                
                DataTable dt = new DataTable();
                SmartObjectClientServer client = AppFramework.ConnectionClass.GetSmartObjectClient();
                SmartObject smartObject = client.GetSmartObject(new Guid(smartObjectId));
                bool isPagingEnabled = false;
                smartObject.MethodToExecute = smartObjectMethod;
                SmartMethodBase method;
                // The name is looked up among list methods first and then among the other methods.
                // In both cases the object is executed through ExecuteListDataTable.
                if (smartObject.ListMethods.Contains(smartObjectMethod)) 
                {
                 method = smartObject.ListMethods[smartObjectMethod];
                }
                else
                {
                    method = smartObject.Methods[smartObjectMethod];
                }
                if (smoParams != null)
                {
                    foreach (var item in smoParams)
                    {
                        // Keys that are not input properties of the chosen method are ignored.
                        if (method.InputProperties.Contains(item.Key))
                        {
                            method.InputProperties[item.Key].Value = item.Value;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(pageNumber) && !string.IsNullOrEmpty(pageSize))
                {
                    // The paged path sorts by the Name property in ascending order. It also
                    // filters to rows whose IsVisible is true, reading that filter from the XML
                    // fragment below into an Equals filter.
                    ExecuteListOptions options = new ExecuteListOptions();
                    options.PageNumber = Int32.Parse(pageNumber);
                    options.PageSize = Int32.Parse(pageSize);
                    ((SmartListMethod)method).OrderBy.Add(smartObject.Properties["Name"], OrderByDirection.ASC);

                    Equals equalsFilter = new Equals();
                    using (XmlReader reader = XmlReader.Create(new StringReader("<equals><left><propertyexp name=\"IsVisible\" sotype=\"YesNo\" /></left><right><valueexp sotype=\"yesno\">true</valueexp></right></equals>")))
                    {
                        // Read() positions the reader on the equals element before the filter
                        // consumes its XML.
                        reader.Read();
                        ((IXmlSerializable)equalsFilter).ReadXml(reader);
                    }

                    ((SmartListMethod)method).Filter = equalsFilter;
                    dt = client.ExecuteListDataTable(smartObject, options);
                    // More pages exist when the total count exceeds the rows covered up to this
                    // page. With pageNumber 2 and pageSize 10, 25 records gives 25 > 20, which is
                    // true, while 20 records gives false.
                    isPagingEnabled = client.GetNumberOfRecords(smartObject) >
                                                (Int32.Parse(pageNumber) * Int32.Parse(pageSize));
                }
                else
                {
                    // The unpaged path returns the rows with no added sort or filter.
                    dt = client.ExecuteListDataTable(smartObject);
                }
                
                List<Dictionary<string, object>> searchResults = new List<Dictionary<string, object>>();
                // Each row becomes a column-name-to-value dictionary, so the serializer emits an
                // array of JSON objects. An empty table gives [].
                foreach (DataRow dr in dt.Rows)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        row.Add(dc.ColumnName, dr[dc]);
                    }

                    // The flag is repeated on every row, and it keys on pageSize alone. A pageSize
                    // with no pageNumber therefore still adds hasMorePages, set to false because
                    // paging never ran.
                    if (!string.IsNullOrEmpty(pageSize))
                    {
                        row.Add("hasMorePages", isPagingEnabled);
                    }

                    searchResults.Add(row);
                }

                var result = serializer.Serialize(searchResults);

                context.Response.SetNoCaching();
                context.Response.Write(result);
            }
            catch (Exception ex)
            {
                // Errors here are answered directly, so the catch in ProcessRequest does not run
                // for them.
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                context.Response.TrySkipIisCustomErrors = true;
                context.Response.SetNoCaching();
                context.Response.Write(ExceptionHandler.BuildError(ex, NavigationResources.Error_SmartObjectException, LoggingCategoryType.Application, true));
            }
        }
    }
}
