/*
 * Helper members of the partial Execute class that back individual service methods and SmartForms
 * generation. Most service helpers read inputs from the first service object and return a one-row
 * DataTable. Calls to the workflow server, the OAuth management host and SQL run under the process
 * identity, and Thread.CurrentPrincipal is restored afterwards. Category helpers gather view and
 * form GUIDs from a category's data list and query the forms manager. GetSmartObject depends on
 * SetupCaching having created the shared static SmartObject cache whenever common caching is on.
 * The form initializers write into the shared GenerationProperties and
 * ContentTypeFormsContainerCollection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.EnterpriseServices;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using SourceCode.Categories.Client;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Framework.Workflow;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.SecurityManagementAPI;
using SourceCode.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System.Security.Cryptography;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.WebDesigner.Management;
using SourceCode.Security.UserRoleManager.Management;
using SourceCode.Logging;
using SourceCode.Logging.Diagnostics;
using SourceCode.EnvironmentLibrary.Management;
using CoreFramework = SourceCode.Framework;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Objects;
using SourceCode.SmartObjects.Services.SPCommon;
using SourceCode.Data;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Framework.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Integration.ActionItemEvents;
using SourceCode.Workflow.Plugins.Forms;
using Constants = SourceCode.SmartObjects.Services.SharePoint.Integration.Constants;
using Helper = SourceCode.SmartObjects.Services.SharePoint.Integration.Helper;
using Link = SourceCode.Forms.Management.Link;
using ProcessInstance = CoreFramework.Workflow.Runtime.ProcessInstance;
using VerbCollection = SourceCode.SmartObjects.Services.ServiceSDK.Types.VerbCollection;
using Moss2010=Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client;
using Site = Microsoft.SharePoint.Client.Site;
using SourceCode.Framework.Utilities;
using Newtonsoft.Json;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Management.Automation.Language;
using SourceCode.SharePoint15.EventBus.RemoteEventRecorder.EventBusHelpers;
using ForEach = SourceCode.SmartObjects.Services.SharePoint.Integration.Constants.ForEach;
using System.Runtime.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.SPCaching;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Reads WorkflowName and ProjectName from the first service object, so at least one
        /// service object must exist. It returns a single-row table whose ReturnName column holds
        /// GenerateWorkflowName's result for those two values.
        /// </summary>
        internal System.Data.DataTable GetWorkflowName(ServiceInstance Service)
        {
            string workflowName = string.Empty;
            string projectName = string.Empty;
            DataRow row = null;

            try
            {
                // A null property value becomes an empty string, so GenerateWorkflowName always
                // receives non-null arguments.
                workflowName = Service.ServiceObjects[0].Properties["WorkflowName"].Value != null ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : string.Empty;
                projectName = Service.ServiceObjects[0].Properties["ProjectName"].Value != null ? Service.ServiceObjects[0].Properties["ProjectName"].Value.ToString() : string.Empty;

                System.Data.DataTable resultTable = new System.Data.DataTable("resultTable")
                {
                    Locale = CultureInfo.InvariantCulture,
                    Columns = { { "ReturnName", typeof(string) } }
                };

                row = resultTable.NewRow();
                row["ReturnName"] = GenerateWorkflowName(workflowName, projectName);
                resultTable.Rows.Add(row);

                return resultTable;
            }
            finally
            {
                row = null;
            }
        }

        /// <summary>
        /// Looks up the permissions of Username on the workflow server and reports whether any
        /// entry for the process named by the WorkflowName property grants Start or Admin rights.
        /// </summary>
        internal System.Data.DataTable CheckUserWorkflowStartRights(ServiceInstance Service)
        {
            string username = Service.ServiceObjects[0].Properties["Username"].Value != null ? Service.ServiceObjects[0].Properties["Username"].Value.ToString() : string.Empty;
            string fullName = Service.ServiceObjects[0].Properties["WorkflowName"].Value != null ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : string.Empty;
            SourceCode.Workflow.Management.WorkflowManagementServer workManager = null;
            bool hasStartRights = false;
            bool hasRightsFound = false;
            // The caller's principal is saved here so the finally block can put it back after the
            // thread principal is switched to the process account.
            IPrincipal ss = Thread.CurrentPrincipal;

            try
            {
                DataTable resultTable = new DataTable("resultTable");
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("HasStartRights", typeof(string));

                // Impersonating the zero token reverts to the process identity for this block. The
                // management connection therefore opens as the service account, not as the calling
                // user.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    workManager = new SourceCode.Workflow.Management.WorkflowManagementServer();

                    using (workManager.CreateConnection())
                    {
                        workManager.Connection.Open(_workflowServerConnectionString);

                        // Each ProcSetPermissions entry describes the user's rights on one process
                        // set. A null result leaves both flags false, which is reported as "Not
                        // found".
                        SourceCode.Workflow.Management.Permissions userPermissions = workManager.GetUserPermissions(username, true);
                        if (userPermissions != null)
                        {
                            foreach (SourceCode.Workflow.Management.ProcSetPermissions permission in userPermissions)
                            {
                                // The process name match is case-sensitive. A matching entry
                                // without Start or Admin only marks the process as found, and the
                                // loop keeps scanning in case a later entry for the same name
                                // grants the right.
                                if (permission.ProcessFullName.Equals(fullName))
                                {
                                    hasRightsFound = true;
                                    if (permission.Start || permission.Admin)
                                    {
                                        hasStartRights = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                DataRow row = resultTable.NewRow();
                // bool.ToString gives "True" or "False". The string "Not found" separates "no
                // entry for this process" from "entry without start rights".
                if (hasRightsFound)
                    row["HasStartRights"] = hasStartRights.ToString();
                else
                    row["HasStartRights"] = "Not found";
                resultTable.Rows.Add(row);

                return resultTable;
            }
            finally
            {
                // The saved principal is restored even when the permission lookup throws, so the
                // thread does not keep running as the process account.
                if (ss != null)
                {
                    Thread.CurrentPrincipal = ss;
                    ss = null;
                }

                workManager = null;
            }
        }

        /// <summary>
        /// Opens the OAuth management connection as the process identity, then creates or updates
        /// the OAuth resource. It writes one value set per OAuth parameter and returns the
        /// resource's id. The caller's thread principal is restored whatever happens.
        /// </summary>
        private Guid ManageOAuthRersource(SourceCode.Security.OAuth.OAuthManagement oauthManagement, string authEndpointUrl, string tokenEndpointUrl, string clientId, string clientSecret, string redirectUri, string resource, string realm, string oldResourceName, string resourceName, string resourceType)
        {
            Guid oAuthResourceId;
            // The API version comes from the MSOnlineApiVersion app setting. It is read before
            // impersonation and passed as all three values of the api_version parameter.
            string cloudApiVersion = GetAppSetting("MSOnlineApiVersion", false);
            IPrincipal callerPrincipal = Thread.CurrentPrincipal;

            try
            {
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // The connection must be created and opened before the using block takes
                // ownership. Every ManageOAuthResourceValue call depends on it being open.
                oauthManagement.CreateConnection();
                oauthManagement.Connection.Open(_hostServerConnectionString);

                using (oauthManagement.Connection)
                {
                    // The resource id returned here ties each parameter row written below to this
                    // resource.
                    oAuthResourceId = ManageOAuthResource(oauthManagement, oldResourceName, resourceName, resourceType, authEndpointUrl, tokenEndpointUrl, true);

                    // Each call supplies one parameter name and three values, and the pattern
                    // varies per parameter. For example, grant_type gets an empty string,
                    // "authorization_code" and "refresh_token", while client_id repeats the client
                    // id in all three.
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "client_id", clientId, clientId, clientId);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "client_secret", string.Empty, clientSecret, clientSecret);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "grant_type", string.Empty, "authorization_code", "refresh_token");
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "redirect_uri", redirectUri, redirectUri, string.Empty);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "resource", resource, resource, resource);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "response_type", "code", string.Empty, string.Empty);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "scope", string.Empty, string.Empty, string.Empty);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "api_version", cloudApiVersion, cloudApiVersion, cloudApiVersion);
                    ManageOAuthResourceValue(oauthManagement, resourceName, oAuthResourceId, resourceType, "entity_id", string.Empty, realm, string.Empty);
                }
            }
            }
            finally
            {
                // Restoring here also covers a failing Open or resource call, so the caller's
                // principal is never lost.
                Thread.CurrentPrincipal = callerPrincipal;
            }

            return oAuthResourceId;
        }

        /// <summary>
        /// Returns the semicolon-separated ids from idsToValidate that also appear in existingIds,
        /// in idsToValidate order. For example, existing ["3","7"] and "7;5;3" give "7;3".
        /// </summary>
        private string GetExistingSPGroupIds(List<string> existingIds, string idsToValidate)
        {
            string existingSPGroupIds = string.Empty;
            string[] existingIdArr = existingIds.ToArray();
            // Items are neither trimmed nor case-folded, so " 3" does not match "3". An empty
            // input splits into one empty item, which matches only an empty existing id.
            string[] idsToValidateArr = idsToValidate.Split(Convert.ToChar(";"));

            for (int t = 0; t < idsToValidateArr.Length; t++)
            {
                for (int u = 0; u < existingIdArr.Length; u++)
                {
                    // Each equal pair appends once. A duplicate on either side therefore repeats
                    // the id in the result: "3;3" against ["3"] gives "3;3".
                    if (idsToValidateArr[t] == existingIdArr[u])
                    {
                        existingSPGroupIds = existingSPGroupIds + idsToValidateArr[t] + ";";
                    }
                }
            }

            // TrimEnd drops the trailing separator left by the loop. With no matches the result is
            // an empty string.
            existingSPGroupIds = existingSPGroupIds.TrimEnd(Convert.ToChar(";"));
            return existingSPGroupIds;
        }

        /// <summary>
        /// Wraps a single result string in a one-row table with the k2_Int_Result column, which
        /// service methods use as their return shape.
        /// </summary>
        private DataTable GetResultTable(string result)
        {
            DataTable resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture, Columns = { { "k2_Int_Result", typeof(string) } } };
            DataRow row = resultTable.NewRow();
            row["k2_Int_Result"] = result;
            resultTable.Rows.Add(row);
            return resultTable;
        }

        /// <summary>
        /// Collects the GUIDs of all view entries in the category's data list and resolves them
        /// through the forms manager in one GetViews call.
        /// </summary>
        private List<ViewInfo> GetViewsForCategory(CategoryServer categoryServer, FormsManager formsManager, int categoryId)
        {
            List<ViewInfo> viewList = new List<ViewInfo>();
            Category category = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(categoryId);
            List<Guid> viewGuids = new List<Guid>();

            foreach (CategoryData categoryData in category.DataList)
            {
                // A category's data list mixes entry types, so only view entries are kept. The
                // Guid constructor throws FormatException if an entry's data is not a GUID string.
                if (categoryData.DataType == CategoryServer.dataType.view)
                {
                    viewGuids.Add(new Guid(categoryData.Data));
                }
            }

            // The list follows the order GetViews returns, not the order of the category entries.
            foreach (ViewInfo view in formsManager.GetViews(viewGuids).Views)
            {
                viewList.Add(view);
            }

            return viewList;
        }

        /// <summary>
        /// Renames the category when the name differs and returns its full path with the new name.
        /// For example, path "Lists\Sales" and name "Orders" give "Lists\Sales\Orders".
        /// </summary>
        private string RenameCategory(CategoryServer categoryServer, int categoryId, string name)
        {
            Category category = categoryServer.GetCategoryManager(1, false, true).Categories.GetCategoryById(categoryId);

            // The comparison ignores case, so a case-only change such as "orders" to "Orders" is
            // not saved to the server. The returned path still uses the casing passed in.
            if (!category.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                category.Metadata.DisplayName = name;
                category.Name = name;
                categoryServer.UpdateCategory(category);
            }

            // A category with no path is at the root, so only the name is returned.
            if (!string.IsNullOrEmpty(category.Path))
            {
                return category.Path + @"\" + name;
            }

            return name;
        }

        /// <summary>
        /// Returns true as soon as any view or form listed in the category is checked out, and
        /// false if none is.
        /// </summary>
        private bool CheckViewsFormsAreCheckedOutByCategory(CategoryServer categoryServer, FormsManager formsManager, int categoryId)
        {
            Category category = categoryServer.GetCategoryManager(1, true).Categories.GetCategoryById(categoryId);

            List<Guid> viewGuids = new List<Guid>();
            List<Guid> formGuids = new List<Guid>();

            foreach (CategoryData categoryData in category.DataList)
            {
                if (categoryData.DataType == CategoryServer.dataType.view)
                {
                    viewGuids.Add(new Guid(categoryData.Data));
                }
                if (categoryData.DataType == CategoryServer.dataType.form)
                {
                    formGuids.Add(new Guid(categoryData.Data));
                }
            }

            // Views are checked before forms. A checked-out view returns without fetching the
            // forms at all.
            foreach (ViewInfo view in formsManager.GetViews(viewGuids).Views)
            {
                if (view.IsCheckedOut)
                {
                    return true;
                }
            }

            foreach (FormInfo form in formsManager.GetForms(formGuids).Forms)
            {
                if (form.IsCheckedOut)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With common caching on, it serves SmartObjects from the shared static cache and always
        /// hands the caller a deep clone. A caller's changes therefore never reach the cached copy.
        /// With common caching off, it uses the client server's own caching.
        /// </summary>
        private static SmartObject GetSmartObject(SmartObjectClientServer smartObjectClientServer, string name)
        {
            if (_enableCommonSmartObjectCaching)
            {
                // The client server's own cache is switched off while the shared cache is in use,
                // so each SmartObject is kept in only one cache.
                smartObjectClientServer.UseSmartObjectCaching = false;

                SmartObject smartObject = _smartObjectCommonCache[name];
                // The cache indexer returns null on a miss, as this check shows. On a hit a fresh
                // clone is returned.
                if (smartObject != null)
                    return smartObject.DeepClone() as SmartObject;

                // On a miss the fetched object is cloned before it is stored, and the caller gets
                // a second clone. The stored copy is never shared with the client server or with
                // any caller.
                var realSmartObject = smartObjectClientServer.GetSmartObject(name).DeepClone() as SmartObject;
                _smartObjectCommonCache.Add(name, realSmartObject);
                return realSmartObject.DeepClone() as SmartObject;
            }

            // Without the shared cache, the client server's caching is turned back on, and its
            // object is returned without cloning.
            smartObjectClientServer.UseSmartObjectCaching = true;
            return smartObjectClientServer.GetSmartObject(name);
        }

        /// <summary>
        /// Disposes caches whose setting is off and creates missing ones when it is on. A disposed
        /// cache field is set to null, so turning caching off and back on creates a new
        /// instance.
        /// </summary>
        private void SetupCaching()
        {
            // Turning the setting off disposes the existing cache instance, so the next call with
            // the setting on starts empty.
            if (!_enableCommonSmartObjectCaching)
            {
                ClearCache("SmartObjectCommonCache");
            }
            else if (_smartObjectCommonCache == null)
            {
                // The expiration is read only when the cache is created. Changing the expiration
                // while caching stays on keeps the existing instance and its old expiration.
                _smartObjectCommonCache = new Cache<SmartObject>("SmartObjectCommonCache", _commonSmartObjectCachingExpiration);
            }

            // Both list caches follow the single unsupported-list setting and share one
            // expiration, so they are always enabled or disabled together.
            if (!_enableUnsupportedListCaching)
            {
                ClearCache("IsListSupportedCache");
                ClearCache("ListUnsupportedFieldsCache");
            }
            else
            {
                if (_isListSupportedCache == null)
                {
                    _isListSupportedCache = new Cache<string>("IsListSupportedCache", _unsupportedListCachingExpiration);
                }
                if (_listUnsupportedFieldsCache == null)
                {
                    _listUnsupportedFieldsCache = new Cache<string>("ListUnsupportedFieldsCache", _unsupportedListCachingExpiration);
                }
            }
        }

        /// <summary>
        /// Disposes and nulls the named cache field. The null check makes repeated calls harmless.
        /// </summary>
        private void ClearCache(string cacheName)
        {
            // Names are upper-cased before matching, so any casing of the three cache names works.
            // An unknown name is ignored.
            switch (cacheName.ToUpper())
            {
                case "SMARTOBJECTCOMMONCACHE":
                    if (_smartObjectCommonCache != null)
                        _smartObjectCommonCache.Dispose();
                    _smartObjectCommonCache = null;
                    break;
                case "ISLISTSUPPORTEDCACHE":
                    if (_isListSupportedCache != null)
                        _isListSupportedCache.Dispose();
                    _isListSupportedCache = null;
                    break;
                case "LISTUNSUPPORTEDFIELDSCACHE":
                    if (_listUnsupportedFieldsCache != null)
                        _listUnsupportedFieldsCache.Dispose();
                    _listUnsupportedFieldsCache = null;
                    break;
            }
        }

        /// <summary>
        /// Opens a connection with _sqlConnectionString under the process identity and returns it
        /// still open. The caller owns it and must dispose it.
        /// </summary>
        internal static SqlConnection GetOpenConnection()
        {
            SqlConnection sqlConnection = new SqlConnection(_sqlConnectionString);

            // The return runs inside the reverted context, and the context is undone only
            // afterwards. Any Windows authentication during Open uses the process account.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                sqlConnection.Open();
                return sqlConnection;
            }
        }

        /// <summary>
        /// Same as GetOpenConnection but uses the designer connection string. The caller disposes
        /// the returned open connection.
        /// </summary>
        private static SqlConnection GetDesignerOpenConnection()
        {
            SqlConnection sqlConnection = new SqlConnection(_sqlDesignerConnectionString);

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                sqlConnection.Open();
                return sqlConnection;
            }
        }

        /// <summary>
        /// Builds a byDay recurrence attribute such as day, weekday, weekend_day or su..sa set to
        /// "TRUE". The input must be a value GetByDayValue recognizes, because the empty name
        /// returned for anything else is rejected by XAttribute.
        /// </summary>
        private XAttribute GetByDayAttribute(string byDayValue)
        {
            return new XAttribute(GetByDayValue(byDayValue), "TRUE");
        }

        /// <summary>
        /// Maps display day names, compared case-insensitively, to recurrence attribute names. For
        /// example, "Weekend Day" gives "weekend_day" and "Monday" gives "mo". Unrecognized input
        /// gives an empty string, and null input throws.
        /// </summary>
        private string GetByDayValue(string byDayValue)
        {
            string data = string.Empty;
            switch (byDayValue.ToLower())
            {
                case ("day"):
                    data = "day";
                    break;
                case ("weekday"):
                    data = "weekday";
                    break;
                case ("weekend day"):
                    data = "weekend_day";
                    break;
                case ("sunday"):
                    data = "su";
                    break;
                case ("monday"):
                    data = "mo";
                    break;
                case ("tuesday"):
                    data = "tu";
                    break;
                case ("wednesday"):
                    data = "we";
                    break;
                case ("thursday"):
                    data = "th";
                    break;
                case ("friday"):
                    data = "fr";
                    break;
                case ("saturday"):
                    data = "sa";
                    break;
            }

            return data;
        }

        /// <summary>
        /// Reverses GetByDayValue by reading which attribute is "true" (case-insensitive) and
        /// returning its display name. Each match overwrites the earlier result, so the last true
        /// attribute in check order wins.
        /// </summary>
        private string GetByDay(XElement byDay)
        {
            string info = string.Empty;

            // Attributes that are missing or not "true" leave the result unchanged. With none set,
            // the result is an empty string.
            if (byDay.Attribute("day") != null)
                if (byDay.Attribute("day").Value.ToLower() == "true")
                    info = "day";

            if (byDay.Attribute("weekday") != null)
                if (byDay.Attribute("weekday").Value.ToLower() == "true")
                    info = "weekday";

            if (byDay.Attribute("weekend_day") != null)
                if (byDay.Attribute("weekend_day").Value.ToLower() == "true")
                    info = "weekend day";

            // day is tested again after weekday and weekend_day and returns "Day". A true day
            // attribute therefore overrides both, and any true weekday attribute from su to sa
            // overrides all three.
            if (byDay.Attribute("day") != null)
                if (byDay.Attribute("day").Value.ToLower() == "true")
                    info = "Day";

            if (byDay.Attribute("su") != null)
                if (byDay.Attribute("su").Value.ToLower() == "true")
                    info = "Sunday";

            if (byDay.Attribute("mo") != null)
                if (byDay.Attribute("mo").Value.ToLower() == "true")
                    info = "Monday";

            if (byDay.Attribute("tu") != null)
                if (byDay.Attribute("tu").Value.ToLower() == "true")
                    info = "Tuesday";

            if (byDay.Attribute("we") != null)
                if (byDay.Attribute("we").Value.ToLower() == "true")
                    info = "Wednesday";

            if (byDay.Attribute("th") != null)
                if (byDay.Attribute("th").Value.ToLower() == "true")
                    info = "Thursday";

            if (byDay.Attribute("fr") != null)
                if (byDay.Attribute("fr").Value.ToLower() == "true")
                    info = "Friday";

            if (byDay.Attribute("sa") != null)
                if (byDay.Attribute("sa").Value.ToLower() == "true")
                    info = "Saturday";

            return info;
        }

        /// <summary>
        /// Builds an attribute with the given name whose value is the month number. For example,
        /// "March" gives "3", and an unknown month gives an empty value.
        /// </summary>
        private XAttribute GetByMonthAttribute(string sAttributeName, string sMonthValue)
        {
            return new XAttribute(sAttributeName, GetByMonthValue(sMonthValue));
        }

        /// <summary>
        /// Month names are compared case-insensitively and mapped to unpadded numbers, "january" to
        /// "1" up to "december" to "12".
        /// </summary>
        private string GetByMonthValue(string sMonthValue)
        {
            string data = string.Empty;
            switch (sMonthValue.ToLower())
            {
                case ("january"):
                    data = "1";
                    break;
                case ("february"):
                    data = "2";
                    break;
                case ("march"):
                    data = "3";
                    break;
                case ("april"):
                    data = "4";
                    break;
                case ("may"):
                    data = "5";
                    break;
                case ("june"):
                    data = "6";
                    break;
                case ("july"):
                    data = "7";
                    break;
                case ("august"):
                    data = "8";
                    break;
                case ("september"):
                    data = "9";
                    break;
                case ("october"):
                    data = "10";
                    break;
                case ("november"):
                    data = "11";
                    break;
                case ("december"):
                    data = "12";
                    break;
            }

            return data;
        }

        /// <summary>
        /// Reverses GetByMonthValue. Only the unpadded strings "1" to "12" match, so "03" gives an
        /// empty string rather than "March".
        /// </summary>
        private string GetByValueByMonth(string sMonthValue)
        {
            string data = string.Empty;
            switch (sMonthValue.ToLower())
            {
                case ("1"):
                    data = "January";
                    break;
                case ("2"):
                    data = "February";
                    break;
                case ("3"):
                    data = "March";
                    break;
                case ("4"):
                    data = "April";
                    break;
                case ("5"):
                    data = "May";
                    break;
                case ("6"):
                    data = "June";
                    break;
                case ("7"):
                    data = "July";
                    break;
                case ("8"):
                    data = "August";
                    break;
                case ("9"):
                    data = "September";
                    break;
                case ("10"):
                    data = "October";
                    break;
                case ("11"):
                    data = "November";
                    break;
                case ("12"):
                    data = "December";
                    break;
            }

            return data;
        }

        /// <summary>
        /// Creates the New, Edit and Display form/view pairs for one content type. The container is
        /// registered in ContentTypeFormsContainerCollection, and each pair is added to it before
        /// being initialized.
        /// </summary>
        private void InitializeNewEditDisplayForms(ISFContentType sfContentType)
        {
            List<string> propsToExclude = SmartObjectMethodPropsToExcludeFromSmartForms();
            string sfRuntimeUrl = GetSmartFormsRuntimeUrl(GenerationProperties.SiteUrlManager.InstanceSiteUrl);
            SFContentTypeContainer sfContentTypeContainer = new SFContentTypeContainer(sfContentType);
            
            // The container is registered before any pair is built, so it is already in the
            // collection when the forms are filled in.
            ContentTypeFormsContainerCollection.Add(sfContentTypeContainer);
            
            #region New Forms
            SFForm sfFormNew = new SFForm();
            SFView sfViewNew = new SFView();
            sfContentTypeContainer.ViewFormCollection.Add(new SFViewFormContainer(sfFormNew, sfViewNew));

            InitializeNewForm(sfFormNew, sfViewNew, sfContentType, sfRuntimeUrl, propsToExclude);
            #endregion

            #region Edit Forms
            SFForm sfFormEdit = new SFForm();
            SFView sfViewEdit = new SFView();
            sfContentTypeContainer.ViewFormCollection.Add(new SFViewFormContainer(sfFormEdit, sfViewEdit));
            
            InitializeEditForm(sfFormEdit, sfViewEdit, sfContentType, sfRuntimeUrl, propsToExclude);
            #endregion

            #region Display Forms
            SFForm sfFormDisplay = new SFForm();
            SFView sfViewDisplay = new SFView();
            sfContentTypeContainer.ViewFormCollection.Add(new SFViewFormContainer(sfFormDisplay, sfViewDisplay));

            // The display view copies the edit view's property list. This must follow
            // InitializeEditForm; copying earlier would give an empty list.
            sfViewDisplay.SetProperties(sfViewEdit.Properties);

            InitializeDisplayForm(sfFormDisplay, sfViewDisplay, sfContentType, sfRuntimeUrl, propsToExclude);
            #endregion
        }

        /// <summary>
        /// Fills the New view with the input properties of the list's new-form method, skipping
        /// excluded names, and sets the form and view names, title, URL and method.
        /// </summary>
        private void InitializeNewForm(ISFForm sfForm, ISFView sfView, ISFContentType sfContentType, string sfRuntimeUrl, List<string> propsToExclude)
        {
            foreach (SmartProperty smartProperty in GenerationProperties.SmartObject.Methods[GenerationProperties.List.NewFormMethodName].InputProperties)
            {
                // A "folder" input property, in any casing, switches on FoldersEnabled in the
                // shared GenerationProperties. This side effect persists for later generation
                // steps.
                if (!GenerationProperties.List.FoldersEnabled && smartProperty.Name.Equals("folder", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    GenerationProperties.List.FoldersEnabled = true;
                }

                // Exclusion uses List.Contains, so a property is skipped only when its name
                // matches an excluded name exactly, including case.
                if (!propsToExclude.Contains(smartProperty.Name))
                {
                    sfView.Properties.Add(smartProperty.Name);
                }
            }

            // The system name comes from the SmartObject name, while the display name comes from
            // the list title plus content type. The two can differ for the same form.
            sfForm.Name = GenerateSFObjectSystemName(ViewFormType.New, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.Form);
            sfForm.DisplayName = GenerateSFObjectName(ViewFormType.New, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfForm.SetTitle(GenerationProperties.List.Title, GenerationProperties.List.IsDocLib, GenerationProperties.List.DefaultOrFirstSupportedContentType, sfContentType.Name, Properties.Resources.label_New);
            sfForm.Url = sfRuntimeUrl;
            // UrlName labels the runtime URL for the New form. The Edit form uses "EditFormUrl" so
            // the two can be told apart.
            sfForm.UrlName = "NewFormUrl";
            sfForm.MethodName = GenerationProperties.List.NewFormMethodName;
            sfForm.ViewFormType = ViewFormType.New;

            sfView.Name = GenerateSFObjectSystemName(ViewFormType.New, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.View);
            sfView.DisplayName = GenerateSFObjectName(ViewFormType.New, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfView.MethodName = GenerationProperties.List.NewFormMethodName;
            sfView.AddMethodButton = true;
        }

        /// <summary>
        /// Fills the Edit view with the input properties of the edit/display method, skipping
        /// excluded names, and sets the Edit form and view metadata in the same way as the New
        /// form.
        /// </summary>
        private void InitializeEditForm(ISFForm sfForm, ISFView sfView, ISFContentType sfContentType, string sfRuntimeUrl, List<string> propsToExclude)
        {
            foreach (SmartProperty smartProperty in GenerationProperties.SmartObject.Methods[GenerationProperties.List.EditDisplayFormMethodName].InputProperties)
            {
                if (!propsToExclude.Contains(smartProperty.Name))
                {
                    sfView.Properties.Add(smartProperty.Name);
                }
            }

            // For document libraries only, LinkToItem is added when it is the method's first
            // return property. Later return properties are not checked, and this addition bypasses
            // propsToExclude.
            if (GenerationProperties.List.IsDocLib && GenerationProperties.SmartObject.Methods[GenerationProperties.List.EditDisplayFormMethodName].ReturnProperties.Count > 0)
            {
                SmartProperty returnProperty = GenerationProperties.SmartObject.Methods[GenerationProperties.List.EditDisplayFormMethodName].ReturnProperties[0];
                if (returnProperty.Name.Equals("LinkToItem", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    sfView.Properties.Add("LinkToItem");
                }
            }

            sfForm.Name = GenerateSFObjectSystemName(ViewFormType.Edit, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.Form);
            sfForm.DisplayName = GenerateSFObjectName(ViewFormType.Edit, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfForm.SetTitle(GenerationProperties.List.Title, GenerationProperties.List.IsDocLib, GenerationProperties.List.DefaultOrFirstSupportedContentType, sfContentType.Name, Properties.Resources.label_Edit);
            sfForm.Url = sfRuntimeUrl;
            sfForm.UrlName = "EditFormUrl";
            sfForm.MethodName = GenerationProperties.List.EditDisplayFormMethodName;
            sfForm.ViewFormType = ViewFormType.Edit;

            sfView.Name = GenerateSFObjectSystemName(ViewFormType.Edit, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.View);
            sfView.DisplayName = GenerateSFObjectName(ViewFormType.Edit, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfView.MethodName = GenerationProperties.List.EditDisplayFormMethodName;
            sfView.AddMethodButton = true;
        }
    }
}
