/*
 * Works out unused workflow names and answers SharePoint list-support questions for the partial
 * Execute class. GenerateWorkflowName cleans the workflow and project names, then raises a numeric
 * suffix until the name is free both in the workflow server's project folder and in the Designer
 * database. The support checks come as overload pairs: one asks a management SmartObject on the
 * site, the other reads flags already on a list model, and both can share the same per-list caches
 * when unsupported-list caching is on. The delete-cleanup methods find the workflow by name, drop
 * remote event receivers that no other workflow on the list still uses, and then delete the stored
 * event rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web;
using SourceCode.Exceptions;
using SourceCode.Framework;
using SourceCode.Framework.Configuration;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SharePoint15;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Integration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Caching;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Services;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Telemetry;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.Web;
using System.Runtime.InteropServices;
using SharePointSync = SourceCode.SmartObjects.Services.SharePoint.Implementation.Helpers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Converters;
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.Streams;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.Http.Extension;
using WebApplication = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.WebApplication;
using Function = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Function;
using FarmModel = SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Farm;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.JObjectExtension;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.K2TypeConverter;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.TypeMapping;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.SPList;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.SPListItem;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.SPWeb;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPI;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Helpers.Http;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.WorkflowManagementServer;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Workflow.Management;
using SourceCode.SmartObjects.Client;
using SourceCode.Data.UnsafeNativeMethods;
using SourceCode.SmartObjects.Authoring;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions;

#pragma warning disable 162

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Returns a workflow display name that is not yet taken. The name is cleaned and given the
        /// workflow label from resources. Its suffix then grows in two passes: first against the
        /// process sets in the project's folder on the workflow server, then against the Designer
        /// database. Example: name "Leave.Request" with label L becomes "Leave Request L". If that
        /// set exists and "Leave Request L 1" does not, count is 1. If the database already holds
        /// "Project\Leave Request L 1", it moves to 2. The result carries no project prefix.
        /// </summary>
        private string GenerateWorkflowName(string workflowName, string projectName)
        {
            WorkflowManagementServer wfServer = null;
            ProcessFolder processFolder = null;
            ProcessSet processSet = null;
            // The current principal is saved here and put back in the finally block, because the
            // body replaces it with the process identity.
            var originalPrincipal = Thread.CurrentPrincipal;
            var count = 0;
            var found = true;
            var generateCompleteWorkflowName = "";
            SqlConnection sqlConnection = null;
            SqlCommand selectCommand = null;
            SqlDataReader reader = null;

            workflowName = GetWFNameCharCleanUp(workflowName);
            projectName = GetCleanName(projectName);
            try
            {
                // Impersonating a zero token reverts the thread to the process identity for the
                // server and database calls. Disposing the context at the end of the using block
                // restores the caller's Windows identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    wfServer = new WorkflowManagementServer();

                    // The label is appended only once, so a name that already ends with it is not
                    // labelled twice.
                    if (!workflowName.EndsWith(" " + Resources.label_WorkflowForDisplayName))
                        workflowName = string.Format("{0} {1}", workflowName, Resources.label_WorkflowForDisplayName);

                    generateCompleteWorkflowName = workflowName;
                    using (wfServer.CreateConnection())
                    {
                        wfServer.Connection.Open(_workflowServerConnectionString);
                        // Opening the connection is not enough for pass-through setups. The
                        // session cookie of the current request is used to impersonate the caller
                        // on this connection.
                        wfServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                        try
                        {
                            // The folder is matched without regard to case. A failed folder lookup
                            // is swallowed and simply skips the workflow-server pass, leaving
                            // count at 0.
                            processFolder = wfServer.GetProcessFolders().OfType<ProcessFolder>().FirstOrDefault(x => x.FolderName.Equals(projectName, StringComparison.OrdinalIgnoreCase));
                            if (processFolder == null)
                            {
                                found = false;
                                processFolder = null;
                            }
                        }
                        catch
                        {
                            found = false;
                            processFolder = null;
                        }

                        if (processFolder != null)
                        {
                            try
                            {
                                // An indexer lookup that throws is read as "name is free" and ends
                                // the search. A non-null set means the bare name is taken, so
                                // numbering starts at 1.
                                processSet = processFolder.ProcessSets[generateCompleteWorkflowName];
                            }
                            catch
                            {
                                found = false;
                                processSet = null;
                            }

                            if (processSet != null)
                            {
                                found = true;
                                count++;
                            }
                            // Each pass tries "name count". The loop stops at the first suffix
                            // whose lookup throws, and that suffix is the value left in count.
                            while (found)
                            {
                                generateCompleteWorkflowName = string.Format("{0} {1}", workflowName, count);

                                try
                                {
                                    processSet = processFolder.ProcessSets[generateCompleteWorkflowName];
                                }
                                catch
                                {
                                    found = false;
                                    processSet = null;
                                }
                                if (processSet != null)
                                {
                                    found = true;
                                }
                                if (found)
                                    count++;
                            }
                        }
                    }

                    // The Designer database stores processes as "project\name", so the second pass
                    // checks the prefixed form.
                    workflowName = string.Format("{0}\\{1}", projectName, workflowName);

                    if (count > 0)
                    {
                        generateCompleteWorkflowName = string.Format("{0} {1}", workflowName, count);
                    }
                    else
                    {
                        count = 0;
                        generateCompleteWorkflowName = workflowName;
                    }

                    // The second pass starts from whatever suffix the workflow server left. It
                    // only ever raises count, so the final name is free in both places.
                    sqlConnection = GetDesignerOpenConnection();
                    do
                    {
                        using (selectCommand = new SqlCommand("[Designer].[ProcessCheckIfProcessExists]", sqlConnection))
                        {
                            selectCommand.CommandType = CommandType.StoredProcedure;
                            selectCommand.Parameters.Clear();
                            selectCommand.Parameters.AddWithValue("@ProcessName", generateCompleteWorkflowName);

                            // Only one open reader is allowed on this connection. That is why the
                            // reader is closed at the end of each taken-name pass before the next
                            // ExecuteReader. On the free-name path the break skips Close, and the
                            // finally block disposes the reader.
                            reader = selectCommand.ExecuteReader();

                            // Any returned row means the process name exists, so the suffix goes
                            // up and the check repeats.
                            if (reader.Read())
                            {
                                count++;
                                generateCompleteWorkflowName = string.Format("{0} {1}", workflowName, count);

                                found = true;
                            }
                            else
                            {
                                found = false;
                                break;
                            }
                            reader.Close();
                        }
                    } while (found);

                    // Both cleanup methods remove backslashes from their inputs, so the only
                    // backslash left is the project separator. Taking the second part therefore
                    // leaves just the workflow name.
                    if (generateCompleteWorkflowName.Contains('\\'))
                    {
                        generateCompleteWorkflowName = generateCompleteWorkflowName.Split('\\')[1];
                    }

                    return generateCompleteWorkflowName;
                }
            }
            finally
            {
                wfServer = null;
                processFolder = null;
                processSet = null;
                // The reader and connection are disposed whether the method returns or throws.
                // Disposing the connection also closes it.
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (sqlConnection != null)
                {
                    sqlConnection.Dispose();
                }
                sqlConnection = null;
                selectCommand = null;
                reader = null;

                if (originalPrincipal != null)
                    Thread.CurrentPrincipal = originalPrincipal;
            }
        }

        /// <summary>
        /// Cleans a workflow name character by character. Each '.' becomes a space and every
        /// character in the invalid list is dropped. Example: "Leave.Req_st?" gives "Leave Reqst".
        /// A null name throws when its Length is read.
        /// </summary>
        public string GetWFNameCharCleanUp(string workflowName)
        {
            var invalidCharList = "&!@#$%^&*()+=[]\\\';,/{}|\":<>?_";

            // Cleaning Up Workflow name. 
            var stringAfterCharClean = new StringBuilder();
            var invalidChar = false;

            for (var j = 0; j < workflowName.Length; j++)
            {
                // The dot is handled before the list scan, which keeps words apart, as in "v1.2"
                // becoming "v1 2".
                if (workflowName[j] == '.')
                {
                    stringAfterCharClean.Append(" ");
                }
                else
                {
                    invalidChar = false;
                    for (var i = 0; i < invalidCharList.Length; i++)
                    {
                        if (workflowName[j] == invalidCharList[i])
                        {
                            invalidChar = true;
                            break;
                        }
                    }
                    if (!invalidChar)
                    {
                        stringAfterCharClean.Append(workflowName[j]);
                    }
                }
            }
            return stringAfterCharClean.ToString();
        }
        /// <summary>
        /// Keeps only ASCII digits and letters, spaces and hyphens, and turns each '.' into a
        /// space. All other characters, including accented letters, are removed. Example:
        /// "Café.v2!" gives "Caf v2".
        /// </summary>
        private static string RemoveSpecialCharacters(string str)
        {
            var sb = new StringBuilder();
            for (var i = 0; i < str.Length; i++)
            {
                if ((str[i] >= '0' && str[i] <= '9')
                    || (str[i] >= 'A' && str[i] <= 'Z')
                    || (str[i] >= 'a' && str[i] <= 'z')
                    || (str[i] == ' ' || str[i] == '-'))
                {
                    sb.Append(str[i]);
                }
                if (str[i] == '.')
                {
                    sb.Append(" ");
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Unlike GetWFNameCharCleanUp, replaces each invalid character with a space rather than
        /// dropping it, and '.' is in this list. Example: "HR_Team.2" gives "HR Team 2". Because
        /// '\\' is replaced, a cleaned project name never holds the separator that
        /// GenerateWorkflowName later splits on.
        /// </summary>
        private static string GetCleanName(string input)
        {
            var invalidCharList = "&!@#$%^&*()+=[]\\\';,./{}|\":<>?_";
            var result = input;
            var charArray = invalidCharList.ToCharArray();

            if (charArray.Length != 0)
            {
                for (var i = 0; i < charArray.Length; i++)
                {
                    result = result.Replace(charArray[i], ' ');
                }
            }

            return result;
        }
        /// <summary>
        /// Asks the site's management SmartObject whether a list or library is supported. When
        /// caching is on, the answer is stored per list GUID. A cached value that does not parse as
        /// a boolean counts as unsupported.
        /// </summary>
        private bool IsListSupported(string siteUrl, string listGuid, ManagmentSmartObjectType type)
        {
            SiteUrlManager siteUrlManager = null;
            SmartPropertyCollection result = null;
            string method = string.Empty;
            bool isSupported;
            var originalPrincipal = Thread.CurrentPrincipal;
            // The cache is checked before any impersonation or remote call, so a cached answer
            // costs no round trip.
            if (_enableUnsupportedListCaching && _isListSupportedCache[listGuid] != null)
            {
                bool isSupported2 = false;
                if (bool.TryParse(_isListSupportedCache[listGuid].ToString(), out isSupported2))
                {
                    return isSupported2;
                }
                return false;
            }
            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    siteUrlManager = new SiteUrlManager(siteUrl);
                    // The method name depends on the object type, but the answer is always read
                    // from the IsListSupported property of the result.
                    method = type.Equals(ManagmentSmartObjectType.List) ? "IsListSupported" : "IsLibrarySupported";
                    result = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, type), method, new Dictionary<string, string>{ { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl }, { "ID", listGuid } }, isReadOnlyMode: true);

                    // An empty result or a value that does not parse falls through and is cached
                    // and returned as false.
                    if (result.Count > 0 && bool.TryParse(result["IsListSupported"].Value, out isSupported))
                    {
                        if (_enableUnsupportedListCaching)
                        {
                            _isListSupportedCache.Add(listGuid, isSupported.ToString());
                        }
                        return isSupported;
                    }
                }

                if (_enableUnsupportedListCaching)
                {
                    _isListSupportedCache.Add(listGuid, false.ToString());
                }
                return false;
            }
            finally
            {
                siteUrlManager = null;
                if (originalPrincipal != null)
                {
                    Thread.CurrentPrincipal = originalPrincipal;
                    originalPrincipal = null;
                }
                result = null;
            }
        }
        /// <summary>
        /// Same check as the site overload, but it reads the list model's Supported flag and shares
        /// the same cache keyed by the model's Id. A list marked supported is cached as "True".
        /// Anything else is cached and returned as false.
        /// </summary>
        private bool IsListSupported(K2List list)
        {
            if (_enableUnsupportedListCaching && _isListSupportedCache[list.GetProperty<string>("Id")] != null)
            {
                bool isSupported2 = false;
                if (bool.TryParse(_isListSupportedCache[list.GetProperty<string>("Id")].ToString(), out isSupported2))
                {
                    return isSupported2;
                }
                return false;
            }
            if (list.GetProperty<bool>("Supported"))
            {
                if (_enableUnsupportedListCaching)
                {
                    _isListSupportedCache.Add(list.GetProperty<string>("Id"), true.ToString());
                }
                return list.GetProperty<bool>("Supported");
            }
            else
            {
                if (_enableUnsupportedListCaching)
                {
                    _isListSupportedCache.Add(list.GetProperty<string>("Id"), false.ToString());
                }
                return false;
            }
        }
        /// <summary>
        /// Returns the titles of a list's unsupported fields as one comma-separated string. The
        /// list comes from the site management SmartObject's GetUnsupportedFieldsByListId method.
        /// When caching is on, the string is cached per list id. The cache lookup checks only for
        /// null, so a cached empty string is returned without another call.
        /// </summary>
        internal string GetListUnsupportedFields(string siteUrl, string targetListId)
        {
            string unsupportedFields = string.Empty;
            var originalPrincipal = Thread.CurrentPrincipal;
            try
            {
                if (_enableUnsupportedListCaching && _listUnsupportedFieldsCache[targetListId] != null)
                {
                    return _listUnsupportedFieldsCache[targetListId];
                }

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {

                    var _siteUrlManager = new SiteUrlManager(siteUrl);

                    var _managementSmartObject = ConfigHelper.GenerateManagmentSmartObjectSystemName((string)_siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Site);
                    var _methodName = "GetUnsupportedFieldsByListId";
                    var _inputs = new Dictionary<string, string>();
                    _inputs.Add("ListID", targetListId);
                    _inputs.Add("K2_Int_SubSiteRelativeUrl", (string)_siteUrlManager.SubSiteRelativeUrl);

                    var _result = ExecuteSmartObjectListMethod(_managementSmartObject, _methodName, _inputs);
                    foreach (DataRow _listItemRow in _result.Rows)
                    {
                        // Titles are compared in upper case, so the six excluded system columns
                        // are skipped whatever their casing. Example: rows "Guid", "Rating", "App
                        // Created By" give "Rating".
                        var _columnTitle = _listItemRow["Title"].ToString().ToUpperInvariant();

                        if (_columnTitle != "GUID" && _columnTitle != "WORKFLOW INSTANCE ID" &&
                                                _columnTitle != "ITEM CHILD COUNT" && _columnTitle != "FOLDER CHILD COUNT" &&
                                                _columnTitle != "APP CREATED BY" && _columnTitle != "APP MODIFIED BY")
                        {
                            unsupportedFields += _listItemRow["Title"] + ",";
                        }

                    }
                }
                if (_enableUnsupportedListCaching)
                {
                    // The trailing comma from the loop is trimmed before caching and returning, so
                    // an empty result is an empty string.
                    _listUnsupportedFieldsCache.Add(targetListId, unsupportedFields.TrimEnd(new char[] { ',' }));
                }
                return unsupportedFields.TrimEnd(new char[] { ',' });
            }
            finally
            {
                if (originalPrincipal != null)
                    Thread.CurrentPrincipal = originalPrincipal;
            }
        }
        /// <summary>
        /// Model-based twin of the site overload, sharing the same cache. Only fields that carry a
        /// Supported flag set to false are counted. Fields without the flag are treated as
        /// supported. The same six system titles are excluded.
        /// </summary>
        internal string GetListUnsupportedFields(K2List list)
        {
            string unsupportedFields = string.Empty;
            if (_enableUnsupportedListCaching && _listUnsupportedFieldsCache[list.GetProperty<string>("Id")] != null)
            {
                return _listUnsupportedFieldsCache[list.GetProperty<string>("Id")];
            }
            bool supported = true;
            foreach (var field in list.Fields.Where(f => { return f.TryGetProperty<bool>("Supported", out supported) && !supported; }))
            {

                var _columnTitle = field.GetProperty<string>("Title").ToString().ToUpperInvariant();

                if (_columnTitle != "GUID" && _columnTitle != "WORKFLOW INSTANCE ID" &&
                                        _columnTitle != "ITEM CHILD COUNT" && _columnTitle != "FOLDER CHILD COUNT" &&
                                        _columnTitle != "APP CREATED BY" && _columnTitle != "APP MODIFIED BY")
                {
                    unsupportedFields += field.GetProperty<string>("Title") + ",";
                }
            }

            if (_enableUnsupportedListCaching)
            {
                _listUnsupportedFieldsCache.Add(list.GetProperty<string>("Id"), unsupportedFields.TrimEnd(new char[] { ',' }));
            }

            return unsupportedFields.TrimEnd(new char[] { ',' });
        }
        /// <summary>
        /// Asks the site management SmartObject whether forms can be generated for a list. It
        /// returns a one-row table whose ContentTypeNames column carries the result's
        /// UnsupportedContentTypes value. Unlike the other site calls here, it runs under the
        /// current identity with no impersonation.
        /// </summary>
        internal DataTable IsFormsGenerationSupported(string siteUrl, string targetListId)
        {
            var siteUrlManager = new SiteUrlManager(siteUrl);
            var result = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName((string)siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Site), "IsFormsGenerationSupported", new Dictionary<string, string>() { { "ListID", targetListId }, { "K2_Int_SubSiteRelativeUrl", siteUrlManager.SubSiteRelativeUrl } });

            var resultTable = new DataTable { Columns = { { "IsFormsGenerationSupported", typeof(string) }, { "ContentTypeNames", typeof(string) } } };
            DataRow row = resultTable.NewRow();
            row["IsFormsGenerationSupported"] = result["IsFormsGenerationSupported"].Value;
            row["ContentTypeNames"] = result["UnsupportedContentTypes"].Value;
            resultTable.Rows.Add(row);

            return resultTable;
        }
        /// <summary>
        /// Builds the same one-row table from the list model. The supported column holds the
        /// model's FormsGenerationSupported flag. ContentTypeNames lists, comma-joined, the titles
        /// of content types whose flag read below is present and false.
        /// </summary>
        internal DataTable IsFormsGenerationSupported(K2List list)
        {
            var resultTable = new DataTable { Columns = { { "IsFormsGenerationSupported", typeof(string) }, { "ContentTypeNames", typeof(string) } } };
            DataRow row = resultTable.NewRow();
            row["IsFormsGenerationSupported"] = list.GetProperty<bool>("FormsGenerationSupported");
            bool contentTypeSupport = true;
            row["ContentTypeNames"] = string.Join(",",
                list.ContentTypes.Where(ct =>
                {
                    return ct.TryGetProperty<bool>("Inputs", out contentTypeSupport) && !contentTypeSupport;
                })
                .Select(ct => { return ct.GetProperty<string>("Title"); }));

            resultTable.Rows.Add(row);
            return resultTable;
        }
        /// <summary>
        /// Lists the forms of one category as rows with id, system name, display name, runtime URL,
        /// default flag and SPFormType.
        /// </summary>
        private DataTable GetFormsPerCategory(string siteUrl, int categoryId, bool isDocLib, IEnumerable<string> spFormTypes)
        {
            DataTable resultTable = null;
            DataRow dRow = null;

            bool isDefaultForm = false;
            bool AddForm;
            // The runtime base URL is resolved once per call and reused for every form URL.
            string smartFormsRuntimeurl = GetSmartFormsRuntimeUrl(siteUrl);

            resultTable = new DataTable("resultTable") { Locale = System.Globalization.CultureInfo.InvariantCulture };
            resultTable.Columns.Add("FormID", typeof(Guid));
            resultTable.Columns.Add("K2_Int_FormSystemName", typeof(string));
            resultTable.Columns.Add("FormName", typeof(string));
            resultTable.Columns.Add("FormURL", typeof(string));
            resultTable.Columns.Add("K2_Int_DefaultForm", typeof(bool));
            resultTable.Columns.Add("SPFormType", typeof(string));

            foreach (SourceCode.Forms.Authoring.Form form in GetCategoryForms(categoryId))
            {
                AddForm = true;

                // With no type filter, report forms are always left out, and NEW forms are also
                // left out for document libraries. With a filter, only forms whose SPFormType,
                // upper-cased, is in spFormTypes are kept, so the filter entries must be upper
                // case.
                if (spFormTypes == null)
                {
                    if (form.Properties.Contains("SPFormType"))
                    {
                        if (isDocLib && (form.Properties["SPFormType"].Equals("NEW", StringComparison.InvariantCultureIgnoreCase)))
                        {
                            AddForm = false;
                        }
                        if (form.Properties["SPFormType"].Equals("REPORT", StringComparison.InvariantCultureIgnoreCase))
                        {
                            AddForm = false;
                        }
                    }
                }
                else
                {
                    if (!form.Properties.Contains("SPFormType") || !spFormTypes.Contains(form.Properties["SPFormType"].ToUpper()))
                    {
                        AddForm = false;
                    }
                }

                if (AddForm)
                {
                    isDefaultForm = false;
                    #region set default form flag
                    // For a document library the SPDefaultForm value alone decides. For a list,
                    // only a NEW form can be the default. Boolean.Parse throws on any value other
                    // than "true" or "false" in any casing.
                    if (form.Properties.Contains("SPDefaultForm"))
                    {
                        if (isDocLib)
                        {
                            isDefaultForm = Boolean.Parse(form.Properties["SPDefaultForm"]);
                        }
                        else
                        {
                            isDefaultForm = form.Properties["SPFormType"].ToUpper(CultureInfo.InvariantCulture).Equals("NEW") && Boolean.Parse(form.Properties["SPDefaultForm"]);
                        }
                    }
                    #endregion
                    dRow = resultTable.NewRow();
                    dRow["FormID"] = form.Guid.ToString();
                    dRow["K2_Int_FormSystemName"] = form.Name;
                    dRow["FormName"] = form.DisplayName;
                    // The form URL is the runtime base plus "/Form/" and the vanity-encoded system
                    // name, not the display name.
                    dRow["FormURL"] = smartFormsRuntimeurl + "/Form/" + SourceCode.Forms.Utilities.UrlHelper.VanityEncode(form.Name);
                    dRow["K2_Int_DefaultForm"] = isDefaultForm.ToString();
                    dRow["SPFormType"] = form.Properties["SPFormType"];
                    resultTable.Rows.Add(dRow);
                }
            }

            return resultTable;
        }
        /// <summary>
        /// Reads SharePoint workflow event rows through a stored procedure, with three nullable
        /// filters passed as given. DeleteRemoteEventsInternal sets either only the workflow id, or
        /// the setting id and event together. Each row's ids are re-parsed into Guids, so a value
        /// that is not a GUID throws FormatException.
        /// </summary>
        internal DataTable ExecuteWorkflowEventGetListInternal(Guid? settingId, Guid? workflowId, int? eventId)
        {
            SqlConnection sqlConnection = null;
            DataTable resultTable = null;
            try
            {
                SqlCommand selectCommand = null;
                SqlDataReader reader = null;
                sqlConnection = this.GetOpenConnection();
                using (selectCommand = new SqlCommand("[Integration].[ProcessListSharePointWorkflowEvent]", sqlConnection))
                {
                    selectCommand.CommandType = CommandType.StoredProcedure;
                    selectCommand.Parameters.Clear();

                    selectCommand.Parameters.AddWithValue("@SettingId", settingId);
                    selectCommand.Parameters.AddWithValue("@WorkflowId", workflowId);
                    selectCommand.Parameters.AddWithValue("@Event", eventId);
                    reader = selectCommand.ExecuteReader();

                    resultTable = new DataTable("resultTable") { Locale = System.Globalization.CultureInfo.InvariantCulture };
                    resultTable.Columns.Add("SettingId", typeof(Guid));
                    resultTable.Columns.Add("WorkflowId", typeof(Guid));
                    resultTable.Columns.Add("Event", typeof(string));
                    resultTable.Columns.Add("ConditionalStartRule", typeof(string));
                    resultTable.Columns.Add("IsWebhookEvent", typeof(bool));
                    // AcceptChanges runs on the empty schema before rows are added, so the rows
                    // that follow still show as Added.
                    resultTable.AcceptChanges();
                    while (reader.Read())
                    {
                        DataRow newRow = resultTable.NewRow();
                        newRow["SettingId"] = new Guid(reader["SettingId"].ToString());
                        newRow["WorkflowId"] = new Guid(reader["WorkflowId"].ToString());
                        newRow["Event"] = reader["Event"].ToString();
                        newRow["ConditionalStartRule"] = reader["ConditionalStartRule"].ToString();
                        newRow["IsWebhookEvent"] = reader["IsWebhookEvent"];

                        resultTable.Rows.Add(newRow);
                    }
                }

                return resultTable;
            }
            finally
            {
                // Clearing the local does not affect the caller, because the return value was
                // already taken. Disposing the connection also closes the reader opened on it.
                resultTable = null;

                if (sqlConnection != null)
                {
                    sqlConnection.Dispose();
                }
            }
        }
        /// <summary>
        /// Entry point for workflow delete cleanup. It reads DeleteRemoteEvents, SiteURL, ListId
        /// and WorkflowName from the first service object. A missing flag counts as "false". An
        /// unparsable flag skips cleanup entirely. A parsed false still calls the internal method,
        /// which then does nothing.
        /// </summary>
        public void ManageWorkflowDeleteCleanup(ServiceInstance Service)
        {
            if (Service == null)
            {
                throw new ArgumentNullException("Service");
            }

            var _deleteRemoteEvents = (Service.ServiceObjects[0].Properties["DeleteRemoteEvents"].Value != null)
                ? Service.ServiceObjects[0].Properties["DeleteRemoteEvents"].Value.ToString() : "false";
            bool deleteRemoteEvents = false;
            if (Boolean.TryParse(_deleteRemoteEvents, out deleteRemoteEvents))
            {
                var _siteUrl = (Service.ServiceObjects[0].Properties["SiteURL"].Value != null) ? Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString() : string.Empty;
                var _listId = (Service.ServiceObjects[0].Properties["ListId"].Value != null) ? Service.ServiceObjects[0].Properties["ListId"].Value.ToString() : string.Empty;
                var _workflowName = (Service.ServiceObjects[0].Properties["WorkflowName"].Value != null) ? Service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString() : string.Empty;
                ManageWorkflowDeleteCleanupInternal(deleteRemoteEvents, _siteUrl, _listId, _workflowName, false);
            }
        }
        /// <summary>
        /// Does the cleanup only when deleteRemoteEvents is true, and then all three values are
        /// required. The workflow is looked up by name, and only the first row's Id is used. Remote
        /// receivers are removed before the event rows are deleted, because
        /// DeleteRemoteEventsInternal reads those rows to decide what to remove. With isWebHooks
        /// true, only the event rows are deleted.
        /// </summary>
        public void ManageWorkflowDeleteCleanupInternal(bool deleteRemoteEvents, string siteUrl, string listId, string workflowName, bool isWebHooks = false)
        {
            //Remove remote receivers on Source list/library.
            if (deleteRemoteEvents)
            {
                if (string.IsNullOrWhiteSpace(siteUrl))
                {
                    throw new ArgumentNullException("SiteURL", String.Format(Resources.WorkflowDeleteCleanUp_RequiredParameterMissing, "SiteURL"));
                }

                if (string.IsNullOrWhiteSpace(listId))
                {
                    throw new ArgumentNullException("ListId", String.Format(Resources.WorkflowDeleteCleanUp_RequiredParameterMissing, "ListId"));
                }
                if (string.IsNullOrWhiteSpace(workflowName))
                {
                    throw new ArgumentNullException("WorkflowName", String.Format(Resources.WorkflowDeleteCleanUp_RequiredParameterMissing, "WorkflowName"));
                }
                var _result = this.ExecuteWorkflowLoadWithWorkflowNameInternal(workflowName);

                if (_result.Rows.Count > 0)
                {
                    var workflowId = _result.Rows[0]["Id"].ToString();
                    if (!string.IsNullOrEmpty(workflowId))
                    {
                        if (!isWebHooks)
                        {
                            DeleteRemoteEventsInternal(siteUrl, workflowId, listId, workflowName);
                        }
                        //Delete workflow events
                        this.ExecuteWorkflowEventDeleteInternal(workflowId);
                    }
                }
            }
        }
        /// <summary>
        /// Removes remote event receivers from the list only for event types no other workflow on
        /// the same integration setting still uses. Example: if this workflow has events 1 and 2,
        /// and another workflow on the list also has event 1, only "2;" is sent to
        /// RemoveSpecificEvents. Nothing happens if no setting matches the site and list.
        /// </summary>
        private void DeleteRemoteEventsInternal(string siteUrl, string workflowId, string listId, string workflowName)
        {

            // listId must be a GUID string, since new Guid throws FormatException otherwise. Every
            // other setting filter is null, so the match is made on site URL and list id.
            var workflowResult = this.GetSharePointIntegrationSettingWithoutId(siteUrl: siteUrl, listId: new Guid(listId), isIntegrationEnabled: null, webUrl: null, isWorkflowGenerationEnabled: null, workflowId: null, isDefaultAssociation: null, isFormGenerationEnabled: null, hasWorkflowGenerationFailed: null, hasFormGenerationFailed: null, workflowGenerationStarted: null, workflowGenerationCompleted: null, formGenerationStarted: null, formGenerationCompleted: null, projectId: null, processOverviewFormId: null, triggerWorkflowGenerationFlag: null, fullSync: null, siteWeburl: null, state: null, estimatedNumberOfItems: null);
            if (workflowResult.Rows.Count > 0)
            {
                var settingId = workflowResult.Rows[0]["Id"].ToString();
                workflowResult = null;
                workflowResult = this.ExecuteWorkflowEventGetListInternal(settingId: null, workflowId: new Guid(workflowId), eventId: null);

                var eventTypesToRemove = string.Empty;
                foreach (DataRow row in workflowResult.Rows)
                {
                    var eventType = row["Event"].ToString();
                    // Counts the rows for this setting and event type. A count of exactly one
                    // means only the workflow being deleted uses that receiver. Event is stored as
                    // text and must parse as an int.
                    if (this.ExecuteWorkflowEventGetListInternal(settingId: new Guid(settingId), workflowId: null, eventId: int.Parse(eventType)).Rows.Count == 1)
                    {
                        eventTypesToRemove += eventType + ";";
                    }
                }
                // The types are sent as one semicolon-separated string, trailing separator
                // included, in a single management SmartObject call.
                if (eventTypesToRemove.Length > 0)
                {
                    //Remove events
                    var _siteUrlManager = new SiteUrlManager(siteUrl);
                    this.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName((string)_siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.List), "RemoveSpecificEvents", new Dictionary<string, string>()
                    {
                        { "K2_Int_SubSiteRelativeUrl", _siteUrlManager.SubSiteRelativeUrl },
                        { "ListId", listId.ToString() },
                        {"RemoteReceiverTypes", eventTypesToRemove}
                    });
                }
            }
        }
        /// <summary>
        /// Returns the names of a list's unsupported content types, comma-joined, taken from the
        /// "Content Type Name" column of the site management SmartObject's list method. It runs
        /// under the process identity, and the saved principal is put back after the impersonation
        /// block. The result is not cached.
        /// </summary>
        private string GetListUnsupportedContentTypes(string siteUrl, string targetListId)
        {

            var unsupportedContentTypes = "";
            var originalPrincipal = Thread.CurrentPrincipal;

            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                var _siteUrlManager = new SiteUrlManager(siteUrl);

                var _managementSmartObject = ConfigHelper.GenerateManagmentSmartObjectSystemName((string)_siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Site);
                var _methodName = "GetUnsupportedContentTypesByListId";
                var _inputs = new Dictionary<string, string>();
                _inputs.Add("ListID", targetListId);
                _inputs.Add("K2_Int_SubSiteRelativeUrl", (string)_siteUrlManager.SubSiteRelativeUrl);

                var _result = ExecuteSmartObjectListMethod(_managementSmartObject, _methodName, _inputs, isReadOnlyMode: true);
                foreach (DataRow _listItemRow in _result.Rows)
                {
                    unsupportedContentTypes += _listItemRow["Content Type Name"] + ",";
                }
                unsupportedContentTypes = unsupportedContentTypes.TrimEnd(new char[] { ',' });
            }
            if (originalPrincipal != null)
                Thread.CurrentPrincipal = originalPrincipal;
            return unsupportedContentTypes;
        }
        /// <summary>
        /// Model-based twin that joins the titles of content types carrying a Supported flag set to
        /// false. Content types without the flag are treated as supported. An empty list yields an
        /// empty string.
        /// </summary>
        private string GetListUnsupportedContentTypes(K2List list)
        {
            string unsupportedContentTypes = string.Empty;
            bool supported = true;
            foreach (var ct in list.ContentTypes.Where(ct => { return ct.TryGetProperty<bool>("Supported", out supported) && !supported; }))
            {

                unsupportedContentTypes += ct.GetProperty<string>("Title") + ",";
            }
            return unsupportedContentTypes.TrimEnd(new char[] { ',' });
        }
    }
}
#pragma warning restore
