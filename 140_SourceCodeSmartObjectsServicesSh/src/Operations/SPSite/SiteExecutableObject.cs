/*
 * Runs SharePoint site operations for a broker call and returns their results as DataTables.
 * ExecuteObject reads the method type from the operation context and hands off to a create, read,
 * update, delete or list handler, which picks the work by method name. Most handlers run the
 * context's execution plan through a TransientPlanExecutor and turn the returned Web or
 * RecycleBinItem objects into rows whose columns are named by PropertyDefinitions. The context's
 * Context is disposed in ExecuteObject's finally block, so each context serves a single execution.
 * Listing subsites can also filter by activation status through a SmartObject list call on its own
 * host server connection.
 */
using Microsoft.CSharp.RuntimeBinder;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite
{
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
    using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;
    using RegionalSettings = SourceCode.SharePoint15.Client.Shared.RegionalSettings;
    /// <summary>
    /// Executable object for site-level broker methods, bound to one IOperationContext that
    /// supplies the method, execution plan, client context and return-property schema.
    /// </summary>
    public class SiteExecutableObject : IExecutableObject
    {
        /// <summary>
        /// Set by the constructor; a null value makes ExecuteObject throw before any work or
        /// disposal happens.
        /// </summary>
        public IOperationContext OperationContext { get; set; }
        public SiteExecutableObject(IOperationContext siteExecutionContextInfo)
        {
            OperationContext = siteExecutionContextInfo;
        }

        /// <summary>
        /// Returns null for Delete methods and for any method type not matched below, since
        /// brokerResult keeps its initial value in those cases.
        /// </summary>
        public DataTable ExecuteObject()
        {
            // This check sits outside the try, so a null context never reaches the finally block's
            // Dispose call.
            if (OperationContext == null)
            {
                throw new ArgumentException(Resources.error_ExecutionContextNotInstantiated);
            }

            try
            {
                DataTable brokerResult = null;

                // Each handler then switches on Method.Name, so type and name together select the
                // operation.
                switch (OperationContext.Method.Type)
                {
                    case MethodType.Create:
                        brokerResult = CallCreateMethod();
                        break;

                    case MethodType.Read:
                        brokerResult = CallReadMethod();
                        break;

                    case MethodType.Update:
                        brokerResult = CallUpdateMethod();
                        break;

                    case MethodType.Delete:
                        CallDeleteMethod();
                        break;

                    case MethodType.List:
                        brokerResult = CallListMethod();
                        break;
                }

                return brokerResult;
            }
            catch (Exception exc)
            {
                string broker = OperationContext.Method.Name;
                // Tags the exception with the failing method name before rethrowing; the bare
                // throw keeps the original stack trace.
                exc.Data.Add("Broker Method", broker);
                throw;
            }
            finally
            {
                // Runs on success and failure alike, after the catch has rethrown, so the client
                // context cannot be reused for a second call.
                OperationContext.Context.Dispose();
            }
        }

        /// <summary>
        /// A method name not listed here yields an empty invariant-culture table with no columns
        /// rather than an error.
        /// </summary>
        private DataTable CallListMethod()
        {
            DataTable listDataTable = new DataTable { Locale = CultureInfo.InvariantCulture };

            switch (OperationContext.Method.Name)
            {
                case "GetSubSites":
                    listDataTable = GetSubSites();
                    break;

                case "GetRecycleBinItems":
                    listDataTable = GetRecycleBinItems();
                    break;

                case "GetSites":
                    listDataTable = GetSites();
                    break;
            }

            return listDataTable;
        }

        /// <summary>
        /// Every Create method name leads to site creation; the name is not checked.
        /// </summary>
        private DataTable CallCreateMethod()
        {
            return CreateSite();
        }

        /// <summary>
        /// The plan's own result is discarded; the caller gets an empty table shaped by the
        /// method's return properties. Names outside the list skip plan execution but still get
        /// that empty table.
        /// </summary>
        private DataTable CallUpdateMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "AddGroupOrUserPermissionToSite":
                case "RemoveUserOrGroupPermissionFromSite":
                case "DeleteUniquePermissionsFromSite":
                case "StopInheritingPermissionsFromSite":
                case "UpdateSite":
                    ExecutePlanWithoutResultTable();
                    break;
            }

            return RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Unknown read names get an empty table with the expected columns instead of throwing.
        /// </summary>
        private DataTable CallReadMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "GetSite":
                    return GetSite();

                case "GetSubSite":
                    return GetSubSite();

                default:
                    return RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }
        }

        /// <summary>
        /// DeleteSite goes through WebFunctions on the client context, the other two through the
        /// execution plan; any other name does nothing.
        /// </summary>
        private void CallDeleteMethod()
        {
            switch (OperationContext.Method.Name)
            {
                case "DeleteSite":
                    DeleteSite();

                    break;

                case "DeleteRecycleBinItems":
                case "DeleteSubSite":
                    ExecutePlanWithoutResultTable();
                    break;
            }
        }

        /// <summary>
        /// Builds one row per recycle-bin item into a table whose columns come from the given
        /// return properties.
        /// </summary>
        internal DataTable BuildRecycleBinTable(IEnumerable<Microsoft.SharePoint.Client.RecycleBinItem> itemCol, IList<Property> returns)
        {
            DataTable dt = RuntimeHelper.InstantiateResultTable(returns);
            foreach (Microsoft.SharePoint.Client.RecycleBinItem node in itemCol)
            {
                CreateRecycleBinTableRows(dt, node);
            }

            return dt;
        }

        private void CreateRecycleBinTableRows(DataTable dt, Microsoft.SharePoint.Client.RecycleBinItem rbi)
        {
            DataRow dr = dt.NewRow();

            // The Id is stored as its string form, unlike the web rows, which store the raw Id
            // value.
            dr[PropertyDefinitions.Id.Name] = rbi.Id.ToString();
            dr[PropertyDefinitions.Title.Name] = rbi.Title;
            dr[PropertyDefinitions.LeafName.Name] = rbi.LeafName;
            dr[PropertyDefinitions.DeletedBy.Name] = rbi.DeletedBy.LoginName;
            // The deletion time is converted using the time zone id held in the shared SharePoint
            // regional settings, not the server's local zone.
            dr[PropertyDefinitions.DeletedDate.Name] = DateTimeFunctions.ConvertFromSharePointDateTime(rbi.DeletedDate, RegionalSettings.SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// The plan creates the web and returns it; the remaining columns echo the request values
        /// read from the plan data.
        /// </summary>
        private DataTable CreateSite()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            Microsoft.SharePoint.Client.Web newWeb = planExecutor.ExecutePlan().Value as Microsoft.SharePoint.Client.Web;

            DataTable returnTable = RuntimeHelper.InstantiateResultTable(OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());

            // Plan data is dynamic, so each member below is bound at runtime and a misnamed member
            // fails only when its line executes.
            dynamic clientData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;

            string serverRelativeUrl = clientData.RelativeUrl;
            string templateTitle = clientData.WebTemplateTitle;
            bool? parentQuicklaunch = clientData.DisplayOnParentQuickLaunch;
            bool? parentTopNav = clientData.DisplayOnParentTopLinkBar;
            bool? parentTopNavUse = clientData.UseParentTopLinkBar;
            bool? ignoreWebIfExist = clientData.IgnoreSiteIfExists;

            DataRow dr = returnTable.NewRow();
            dr[PropertyDefinitions.Id.Name] = newWeb.Id;
            dr[PropertyDefinitions.Title.Name] = newWeb.Title;
            dr[PropertyDefinitions.Description.Name] = newWeb.Description;
            // Taken from the requested relative URL, not from the created web's ServerRelativeUrl.
            dr[PropertyDefinitions.RelativeUrl.Name] = serverRelativeUrl.GetFormattedRelativeUrl(true, false).EscapeUrl();
            dr[PropertyDefinitions.WebTemplate.Name] = templateTitle;
            dr[PropertyDefinitions.InheritPermissions.Name] = !newWeb.HasUniqueRoleAssignments;
            Uri uri = new Uri(OperationContext.Context.ClientContext.Web.Url);
            string docRoot = uri.Scheme + "://" + uri.Authority;
            // Host root plus the new web's server-relative URL gives the full address of the
            // created site.
            dr[PropertyDefinitions.Url.Name] = (docRoot.GetFormattedUrl(false) + newWeb.ServerRelativeUrl).EscapeUrl();
            // Optional flags that were not supplied are reported with these defaults: quick launch
            // false, top link bar true, use parent bar false, ignore-if-exists false.
            dr[PropertyDefinitions.DisplayOnParentQuickLaunch.Name] = parentQuicklaunch ?? false;
            dr[PropertyDefinitions.DisplayOnParentTopLinkBar.Name] = parentTopNav ?? true;
            dr[PropertyDefinitions.UseParentTopLinkBar.Name] = parentTopNavUse ?? false;
            dr[PropertyDefinitions.IgnoreIfExist.Name] = ignoreWebIfExist ?? false;
            // The parent path comes from the created web's actual server-relative URL, normalised
            // both before and after the parent lookup.
            string parentPath = RuntimeHelper.GetSiteParentWebServerRelativeUrl(newWeb.ServerRelativeUrl.GetFormattedRelativeUrl(true, false)).GetFormattedRelativeUrl(true, false);
            dr[PropertyDefinitions.SubSiteRelativeUrl.Name] = parentPath.UnEscapeUrl();
            returnTable.Rows.Add(dr);
            return returnTable;
        }

        private void ExecutePlanWithoutResultTable()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            planExecutor.ExecutePlan();
        }

        /// <summary>
        /// If the plan result is not a Web, BuildWebTable receives null and returns an empty table.
        /// </summary>
        private DataTable GetSite()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            return BuildWebTable(planExecutor.ExecutePlan().Value as Microsoft.SharePoint.Client.Web, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable GetSites()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The plan result must be a HashSet of Web; any other type, or an empty set, ends in
            // an empty table through the null branch.
            HashSet<Microsoft.SharePoint.Client.Web> items = planExecutor.ExecutePlan().Value as HashSet<Microsoft.SharePoint.Client.Web>;
            return (items != null && items.Any())
                ? BuildWebsTable(items, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties())
                : BuildWebsTable(null, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        private DataTable GetSubSite()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            // The result is cast to IList, matching the cast BuildSubWebsTable performs; other
            // collection types give an empty table.
            IList<Microsoft.SharePoint.Client.Web> items = planExecutor.ExecutePlan().Value as IList<Microsoft.SharePoint.Client.Web>;

            return (items != null && items.Any())
            ? BuildSubWebsTable(items, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties())
            : BuildSubWebsTable(null, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Lists child sites without app webs, optionally restricted to sites reported as activated
        /// by a helper SmartObject.
        /// </summary>
        private DataTable GetSubSites()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IEnumerable<Microsoft.SharePoint.Client.Web> items = planExecutor.ExecutePlan().Value as IEnumerable<Microsoft.SharePoint.Client.Web>;

            if (items != null)
            {
                // ToList matters here: BuildSubWebsTable only accepts an IList, so a lazy Where
                // sequence would come out as an empty table.
                IEnumerable<Microsoft.SharePoint.Client.Web> webs = items
                    .Where(web => !web.WebTemplate.Equals("APP", System.StringComparison.OrdinalIgnoreCase))
                    .ToList();

                // Are we filtering by only activated sites?
                dynamic clientData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
                // Evaluated dynamically against the plan data, so the value must convert to bool
                // at runtime.
                if (clientData.ReturnActivatedSitesOnly)
                {
                    // The site collection URL comes from the service instance's "Site Url"
                    // configuration value.
                    var siteStatuses = ExecuteSmartObjectListMethod(
                        smartObjectName: "SharePoint_Integration_Workflow_Helper_Methods",
                        methodName: "GetSiteActivationStatus",
                        inputProperties: new Dictionary<string, string>()
                        {
                            { "SiteCollURL", OperationContext.ServiceAssemblyBase.Service.ServiceConfiguration["Site Url"].ToString() }
                        });

                    // A null or empty status result sets webs to null, which returns an empty
                    // table rather than the unfiltered list.
                    if (siteStatuses != null && siteStatuses.Rows.Count > 0)
                    {
                        // Read all the URLs of the returned, activated sites from the helper method,
                        // converted to a list.
                        var activatedWebUrls = siteStatuses
                            .AsEnumerable()
                            .Select(r => r.Field<string>("SiteURL"))
                            .ToList();

                        // Filter the sites available in the webs list by checking if the URL
                        // of the current item from the list can be found in the activated web URLs.
                        var filteredWebs = webs.ToList();
                        // Walking backwards keeps RemoveAt from shifting unvisited items; with
                        // three webs where index 1 is removed, index 0 is still read correctly
                        // afterwards.
                        for (int i = filteredWebs.Count - 1; i >= 0; i--)
                        {
                            // Compare case-insensitively, host names may differ in casing.
                            if (!activatedWebUrls.Contains(filteredWebs[i].Url, StringComparer.OrdinalIgnoreCase))
                            {
                                filteredWebs.RemoveAt(i);
                            }
                        }

                        // AsEnumerable returns the same List reference, so the IList cast in
                        // BuildSubWebsTable still succeeds.
                        webs = filteredWebs.AsEnumerable<Microsoft.SharePoint.Client.Web>();
                    }
                    else
                    {
                        // Filtering was requested but no site is activated, so nothing is
                        // returned.
                        webs = null;
                    }
                }

                return BuildSubWebsTable(webs, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            }

            // Reached when the plan result is not an enumerable of Web.
            return BuildSubWebsTable(null, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Deletes the web bound to the current client context without using the execution plan.
        /// </summary>
        private void DeleteSite()
        {
            WebFunctions webFunctions = new WebFunctions(OperationContext.Context);

            webFunctions.DeleteWeb();
        }

        private DataTable GetRecycleBinItems()
        {
            TransientPlanExecutor planExecutor = new TransientPlanExecutor(OperationContext.ExecutionPlan);
            IEnumerable<Microsoft.SharePoint.Client.RecycleBinItem> recycleBinColl = planExecutor.ExecutePlan().Value as IEnumerable<Microsoft.SharePoint.Client.RecycleBinItem>;
            return BuildRecycleBinTable(recycleBinColl, OperationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
        }

        /// <summary>
        /// Row layout for a single site read: includes InheritPermissions, the inverse of
        /// HasUniqueRoleAssignments. A null web adds no row.
        /// </summary>
        internal static void CreateWebTableRows(DataTable dt, Microsoft.SharePoint.Client.Web web)
        {
            if (web == null)
            {
                return;
            }

            DataRow dr = dt.NewRow();

            string serverRelativeUrl = web.ServerRelativeUrl.GetFormattedRelativeUrl(true, false);

            dr[PropertyDefinitions.Id.Name] = web.Id;
            dr[PropertyDefinitions.Title.Name] = web.Title;
            dr[PropertyDefinitions.Description.Name] = web.Description;
            dr[PropertyDefinitions.InheritPermissions.Name] = !web.HasUniqueRoleAssignments;
            dr[PropertyDefinitions.Url.Name] = web.Url.UnEscapeUrl();
            dr[PropertyDefinitions.SubSiteRelativeUrl.Name] = serverRelativeUrl.UnEscapeUrl();
            dr[PropertyDefinitions.WebTemplate.Name] = web.WebTemplate;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Same as CreateWebTableRows but without the InheritPermissions column, for the multi-site
        /// list.
        /// </summary>
        internal static void CreateWebsTableRows(DataTable dt, Microsoft.SharePoint.Client.Web web)
        {
            if (web == null)
            {
                return;
            }

            DataRow dr = dt.NewRow();

            string serverRelativeUrl = web.ServerRelativeUrl.GetFormattedRelativeUrl(true, false);

            dr[PropertyDefinitions.Id.Name] = web.Id;
            dr[PropertyDefinitions.Title.Name] = web.Title;
            dr[PropertyDefinitions.Description.Name] = web.Description;
            dr[PropertyDefinitions.Url.Name] = web.Url.UnEscapeUrl();
            dr[PropertyDefinitions.SubSiteRelativeUrl.Name] = serverRelativeUrl.UnEscapeUrl();
            dr[PropertyDefinitions.WebTemplate.Name] = web.WebTemplate;
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Splits the web's server-relative URL into its parent path and the part after it; both
        /// are written unescaped.
        /// </summary>
        internal static void CreateSubWebTableRows(DataTable dt, Microsoft.SharePoint.Client.Web web)
        {
            if (web == null)
            {
                return;
            }

            DataRow dr = dt.NewRow();

            string serverRelativeUrl = web.ServerRelativeUrl.GetFormattedRelativeUrl(true, false);
            string parentPath = RuntimeHelper.GetSiteParentWebServerRelativeUrl(serverRelativeUrl).GetFormattedRelativeUrl(true, false);
            // Relies on parentPath being a prefix of serverRelativeUrl: if they were "/sites/a/b/"
            // and "/sites/a/", Remove(0, 9) leaves "b/".
            string relativeUrl = serverRelativeUrl.Remove(0, parentPath.Length);

            dr[PropertyDefinitions.Id.Name] = web.Id;
            dr[PropertyDefinitions.Title.Name] = web.Title;
            dr[PropertyDefinitions.Description.Name] = web.Description;
            dr[PropertyDefinitions.InheritPermissions.Name] = !web.HasUniqueRoleAssignments;
            dr[PropertyDefinitions.Url.Name] = web.Url.UnEscapeUrl();
            dr[PropertyDefinitions.RelativeUrl.Name] = relativeUrl.UnEscapeUrl();
            dr[PropertyDefinitions.SubSiteRelativeUrl.Name] = parentPath.UnEscapeUrl();
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// Sets invariant culture on the result-property table and adds at most one row.
        /// </summary>
        private static DataTable BuildWebTable(Microsoft.SharePoint.Client.Web web, IList<Property> returns)
        {
            using (DataTable dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;

                if (web == null)
                {
                    return dt;
                }

                CreateWebTableRows(dt, web);

                return dt;
            }
        }

        /// <summary>
        /// One row per web in the set; a null set gives a table with columns and no rows.
        /// </summary>
        private static DataTable BuildWebsTable(HashSet<Microsoft.SharePoint.Client.Web> web, IList<Property> returns)
        {
            using (DataTable dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;
                if (web == null)
                {
                    return dt;
                }

                foreach (Microsoft.SharePoint.Client.Web node in web)
                {
                    CreateWebsTableRows(dt, node);
                }

                return dt;
            }
        }

        /// <summary>
        /// Only IList inputs are used; null, empty or non-list sequences all return a table with
        /// columns and no rows.
        /// </summary>
        private static DataTable BuildSubWebsTable(IEnumerable<Microsoft.SharePoint.Client.Web> webs, IList<Property> returns)
        {
            using (DataTable dt = RuntimeHelper.InstantiateResultTable(returns))
            {
                dt.Locale = CultureInfo.InvariantCulture;

                IList<Microsoft.SharePoint.Client.Web> itemsCol = webs as IList<Microsoft.SharePoint.Client.Web>;
                if (itemsCol == null || !itemsCol.Any())
                {
                    return dt;
                }

                foreach (Microsoft.SharePoint.Client.Web w in itemsCol)
                {
                    CreateSubWebTableRows(dt, w);
                }

                return dt;
            }
        }

        /// <summary>
        /// Runs a named SmartObject list method on the host server and returns its rows as a
        /// DataTable; the connection is closed when the using block ends.
        /// </summary>
        private static DataTable ExecuteSmartObjectListMethod(string smartObjectName, string methodName, Dictionary<string, string> inputProperties, Filter filter = null)
        {
            var client = new SourceCode.SmartObjects.Client.SmartObjectClientServer();

            using (var conn = client.CreateConnection())
            {
                conn.Open(SharePointService.Configuration.HostServerConnString);

                // Get the SmartObject
                SourceCode.SmartObjects.Client.SmartObject so = client.GetSmartObject(smartObjectName);

                // MethodToExecute must name a list method, because the filter and inputs below are
                // set through ListMethods with the same name.
                so.MethodToExecute = methodName;

                if (filter != null)
                {
                    // The filter is optional; the single call in this class passes none.
                    so.ListMethods[methodName].Filter = filter;
                }

                foreach (var inputProperty in inputProperties)
                {
                    // Each dictionary key names an input property of the method and receives its
                    // value as a string.
                    so.ListMethods[methodName].InputProperties[inputProperty.Key].Value = inputProperty.Value;
                }

                return client.ExecuteListDataTable(so);
            }
        }
    }
}
