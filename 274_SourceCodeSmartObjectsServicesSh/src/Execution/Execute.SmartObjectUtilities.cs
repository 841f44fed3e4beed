/*
 * Implements service-side utility calls for SharePoint list integration. Each takes a
 * ServiceInstance and reads its input properties by name from the first service object. It then
 * hands the work to a string-based overload or to a management SmartObject method. Most methods
 * return their answer as a DataTable. List ids have their braces stripped before use. Several
 * methods run as the process identity by calling WindowsIdentity.Impersonate(IntPtr.Zero) and
 * replace Thread.CurrentPrincipal, restoring the saved principal in a finally block. List
 * comparison starts in CompareServiceObjectsByModifiedDate, which uses a stored list hash or
 * modified dates as a shortcut, and continues into CompareServiceObjects, which compares the
 * stored service object with a freshly generated one and can record the new hash.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Security.Principal;
using System.Threading;
using ServiceInstance = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance;
using ServiceObject = SourceCode.SmartObjects.Authoring.ServiceObject;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{

    /// <summary>
    /// Execute class. Class that operates with execute calls.
    /// </summary>

    public partial class Execute
    {
        #region SmartObject Methods

        #region Smartobject Utility Calls

        #region GetListUnsupportedContentTypes

        /// <summary>
        /// Checks if the SP List has any unsupported Content Types: External, Lookup, TaxonomyMNSingle, TaxonomyMNMulti
        /// </summary>
        /// <param name="service">SmartObject service</param>
        /// <returns>DataTable with "ContentTypeNames" Column for unsupported types found</returns>

        internal DataTable GetListUnsupportedContentTypes(ServiceInstance service)
        {
            // Builds a one-row table whose single cell holds whatever the string-based overload
            // returns for the list. InvariantCulture keeps the table's formatting independent of
            // the server culture.
            var dataSet = new DataTable("resultTable");
            dataSet.Locale = CultureInfo.InvariantCulture;
            dataSet.Columns.Add("ContentTypeNames", typeof(System.String));

            var newRow = dataSet.NewRow();
            // SiteUrl and ListId come from the first service object. Braces are removed, so
            // "{0f8fad5b-d9cb-469f-a165-70867728950e}" reaches the overload as
            // "0f8fad5b-d9cb-469f-a165-70867728950e". A null property value throws at ToString.
            newRow["ContentTypeNames"] =
     this.GetListUnsupportedContentTypes(service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString(),
                                                            service.ServiceObjects[0].Properties["ListId"].Value.ToString().Replace("{", "").Replace("}", ""));
            dataSet.Rows.Add(newRow);

            return dataSet;

        }

        #endregion

        #region GetUnsupportedFields

        /// <summary>
        /// Checks if the SP List has any unsupported Field: External, Lookup, TaxonomyMNSingle, TaxonomyMNMulti
        /// </summary>
        /// <param name="service">SmartObject service</param>
        /// <returns>DataTable with "Title" Column for unsupported fields found</returns>

        internal DataTable GetListUnsupportedFields(ServiceInstance service)
        {

            // Same one-row shape as GetListUnsupportedContentTypes but with a Title column. The
            // finally block only clears locals; clearing dataSet there does not affect the
            // reference already handed back by the return.
            var dataSet = new DataTable("resultTable");
            DataRow row = null;

            try
            {
                dataSet.Locale = CultureInfo.InvariantCulture;
                dataSet.Columns.Add("Title", typeof(System.String));

                row = dataSet.NewRow();
                // The string returned by the overload is stored as-is in the single Title cell, so
                // several field names arrive as one value.
                row["Title"] =
                    this.GetListUnsupportedFields(service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString(),
                                                  service.ServiceObjects[0].Properties["ListId"].Value.ToString().
                                                                           Replace("{",
                                                                                   "").
                                                                           Replace("}",
                                                                                   ""));
                dataSet.Rows.Add(row);

                return dataSet;
            }
            finally
            {
                dataSet = null;
                row = null;
            }
        }
        #endregion

        #region IsFormsGenerationSupported

        /// <summary>
        /// Checks if SmartForms can be generated for the selected list
        /// </summary>
        /// <param name="service">SmartObject service</param>
        /// <returns>DataTable with "IsFormsGenerationSupported" and "ContentTypeNames" Columns</returns>

        internal DataTable IsFormsGenerationSupported(ServiceInstance service)
        {
            DataTable dataSet;

            try
            {
                // The output has two text columns whose values are copied from the first row of
                // the overload's own result table.
                dataSet = new DataTable("resultTable");
                dataSet.Locale = CultureInfo.InvariantCulture;
                dataSet.Columns.Add("IsFormsGenerationSupported", typeof(System.String));
                dataSet.Columns.Add("ContentTypeNames", typeof(System.String));

                // The overload returns a disposable table. The using disposes it once the return
                // value has been taken, so only the two copied values leave this method. That
                // table must have at least one row, or Rows[0] throws.
                using (var formsSupport = this.IsFormsGenerationSupported(service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString(),
                                                                                         service.ServiceObjects[0].Properties["ListId"].Value.ToString().
                                                                                                                  Replace("{",
                                                                                                                          "").
                                                                                                                  Replace("}",
                                                                                                                          "")))
                {
                    var row = dataSet.NewRow();
                    row["IsFormsGenerationSupported"] =
                        formsSupport.Rows[0]["IsFormsGenerationSupported"];
                    row["ContentTypeNames"] = formsSupport.Rows[0]["ContentTypeNames"];
                    dataSet.Rows.Add(row);

                    return dataSet;

                }

            }
            finally
            {
                dataSet = null;
            }
        }
        #endregion

        #region IsListSupported

        /// <summary>
        /// Checks if SmartObjects can be generated for the selected list
        /// </summary>
        /// <param name="service">SmartObject service</param>
        /// <returns>DataTable with "Is Supported" Column with values non-empty value if list is unsupported and empty if supported</returns>

        internal DataTable IsListSupported(ServiceInstance service)
        {
            // One text column. Its value is produced entirely by the string-based overload below.
            var dataSet = new DataTable("resultTable");
            DataRow row = null;

            try
            {
                dataSet.Locale = CultureInfo.InvariantCulture;
                dataSet.Columns.Add("Is Supported", typeof(System.String));

                row = dataSet.NewRow();
                // The overload receives the site URL, the brace-free list id and the
                // SharePointList management type.
                row["Is Supported"] =
                    this.IsListSupported(service.ServiceObjects[0].Properties["SiteUrl"].Value.ToString(),
                                         service.ServiceObjects[0].Properties["ListId"].Value.ToString().
                                                                  Replace("{",
                                                                          "").
                                                                  Replace("}",
                                                                          ""),
                                                                          ManagmentSmartObjectType.SharePointList);
                dataSet.Rows.Add(row);

                return dataSet;
            }
            finally
            {
                dataSet = null;
                row = null;
            }
        }
        #endregion

        #region GetSharePointSiteGroups

        /// <summary>
        /// Gets the SharePoint site groups.
        /// </summary>
        /// <param name="Service">The service.</param>
        internal DataTable GetSharePointSiteGroups(ServiceInstance Service)
        {
            // Saves the caller's principal before it is replaced so the finally block can restore
            // it. If it was null, no restore happens.
            var impersonationContext = Thread.CurrentPrincipal;
            var dataSet = new DataTable("resulTable");

            DataRow row = null;

            try
            {
                // Column names are fixed. Each row maps Id, Title and Description from the Web
                // management SmartObject's result.
                dataSet.Columns.Add("k2_Int_SP_Group_Id", typeof(System.String));
                dataSet.Columns.Add("k2_Int_SP_Group_Title", typeof(System.String));
                dataSet.Columns.Add("k2_Int_SP_Group_Desc", typeof(System.String));

                // Impersonating the zero token reverts the thread to the process identity until
                // the using block ends. The principal is then set to match that identity, so code
                // that checks Thread.CurrentPrincipal sees the same account.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    // SiteUrlManager parses K2_Int_SiteUrl. Its InstanceSiteUrl decides which
                    // management SmartObject name is generated.
                    var webURL = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());

                    // Lists groups through GetGroups on the Web management SmartObject, passing no
                    // parameters. An empty result yields a table with its three columns and zero
                    // rows.
                    using (var resultTable = this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(webURL.InstanceSiteUrl, ManagmentSmartObjectType.Web), "GetGroups",
                                                               new Dictionary<String, String>(),
                                                               false))
                    {
                        foreach (DataRow drow in resultTable.Rows)
                        {
                            row = dataSet.NewRow();
                            row["k2_Int_SP_Group_Id"] = drow["Id"];
                            row["k2_Int_SP_Group_Title"] = drow["Title"];
                            row["k2_Int_SP_Group_Desc"] = drow["Description"];
                            dataSet.Rows.Add(row);

                        }

                        // Returning inside the nested usings still runs their disposal and then
                        // the finally block, so the principal is restored before the caller
                        // receives the table.
                        return dataSet;

                    }

                }
            }
            finally
            {
                if (impersonationContext != null)
                {
                    Thread.CurrentPrincipal = impersonationContext;
                    impersonationContext = null;
                }

                dataSet = null;
                row = null;
            }
        }

        #endregion

        #region CreateEmptySharePointServiceInstance

        internal DataTable CreateEmptySharePointServiceInstance(ServiceInstance Service)
        {
            var webUrl = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString().TrimEnd('/').ToLower();

            // Missing OAuth properties fall back to empty strings instead of failing at ToString.
            var OAuthResource = "";
            var OAuthRequiredReturnUri = "";

            if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value != null)
            {
                OAuthResource = Service.ServiceObjects[0].Properties["K2_Int_OAuth_Resource"].Value.ToString();
            }

            if (Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value != null)
            {
                OAuthRequiredReturnUri = Service.ServiceObjects[0].Properties["K2_Int_OAuth_AuthRequired_ReturnUri"].Value.ToString();
            }

            // Unlike the OAuth values, this property is required; a null value throws here.
            string k2SiteId = Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString();

            // The root site URL is trimmed of slashes on both ends and lowercased, so "/Sites/A/"
            // becomes "sites/a". k2_Int_O365 must read "true" or "false" in any letter case, or
            // Boolean.Parse throws FormatException.
            return this.EnsureSharePointServiceInstance(k2SiteId, webUrl,
              Service.ServiceObjects[0].Properties["k2_Int_Root_Site_Url"].Value.ToString().TrimStart('/').TrimEnd('/').ToLower(), Boolean.Parse(Service.ServiceObjects[0].Properties["k2_Int_O365"].Value.ToString()), OAuthResource, GetResourceAudience(webUrl), OAuthRequiredReturnUri);
        }
        #endregion

        #region ManageSharePointManagementSmartObjects

        internal void ManageSharePointManagementSmartObjects(ServiceInstance Service)
        {
            // Only K2_Int_SiteUrl is forwarded to the string overload.
            ManageSharePointManagementSmartObjects(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
        }

        #endregion

        #region CompareServiceObjectsByModifiedDate

        internal DataTable CompareServiceObjectsByModifiedDate(ServiceInstance Service)
        {
            // Uses the same three-column schema as CompareServiceObjects, so either method can
            // supply the table that is finally returned.
            var dtResult = new DataTable("resultTable");

            dtResult.Locale = CultureInfo.InvariantCulture;
            dtResult.Columns.Add("k2_Int_Result", typeof(System.Boolean));
            dtResult.Columns.Add("k2_Int_Reason", typeof(System.Int16));
            dtResult.Columns.Add("k2_Int_PDActive", typeof(System.Boolean));

            var newRow = dtResult.NewRow();

            var webURL = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());
            string listId = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString().Replace("{", "").Replace("}", "");

            // The hash of the current list is computed up front. It serves the equality shortcut
            // and is handed to CompareServiceObjects when the date path runs a full comparison.
            string newListHash = this.GetNewListHash(webURL, listId);

            // A management server connection is opened against the host connection string. It
            // impersonates the caller when pass-through applies, using the current session cookie.
            // The using block below disposes the connection.
            var server = new SmartObjectManagementServer();

            //get PD status
            bool pdStatus = false;

            server.CreateConnection();
            server.Connection.Open(_hostServerConnectionString);
            server.Connection.ImpersonateIfPassThrough(this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

            using (server.Connection)
            {
                // Reads the list by id. Title, ServerRelativeUrl and EntityTypeName build the
                // generated service object name, and LastItemModifiedDate feeds the date check.
                var SOClientResult = ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(webURL.InstanceSiteUrl, ManagmentSmartObjectType.SharePointList), "GetListById",
                                                                         new Dictionary<String, String>
                                                                             {
                                                                                 {
                                                                                     "K2_Int_SubSiteRelativeUrl"
                                                                                     																							   ,webURL.SubSiteRelativeUrl
                                                                                 },
                                                                                 {
                                                                                     "Id"
                                                                                     								  ,listId
                                                                                 }
                                                                             },
                                                                         false);

                // The name the SmartObject for this list would have been generated with; the
                // existing SmartObject is looked up by this name.
                var smartObjectSystemName = ConfigHelper.GenerateSmartObjectSystemName(webURL.InstanceSiteUrl,
                                                                  ConfigHelper.GenerateServiceObjectSystemName(webURL.InstanceSiteUrl,
                                                                                                corePropertiesValue: SOClientResult["Title"].Value,
                                                                                                subsitePropertiesValue: SOClientResult["ServerRelativeUrl"].Value,
                                                                                                objectMethodValue: SOClientResult["EntityTypeName"].Value));

                // Only the first match in this collection is examined further.
                SmartObjectInfoCollection existingSmartObjectsCollection = server.GetSmartObjects(smartObjectSystemName).SmartObjects;

                // The "P&D.WebUI" feature status is read once and written to k2_Int_PDActive on
                // every path that builds its row here.
                pdStatus = _serviceAssembly._serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("P&D.WebUI");

                if (existingSmartObjectsCollection.Count > 0)
                {
                    var existingSmartObject = existingSmartObjectsCollection[0];

                    //convert to ServiceObject so we can copmare
                    var existingServiceObject = ServiceObject.Create(server.GetServiceInstanceServiceObject(
                        existingSmartObject.ServiceInstanceGuid, existingSmartObject.ServiceObjectName));

                    //get Hash value from exsiting SO
                    if (existingServiceObject.Metadata.ServiceElements.ContainsName("ListHash"))
                    {
                        // The hash stored on the existing service object's metadata is compared
                        // with the freshly computed one.
                        var hash = existingServiceObject.Metadata.ServiceElements["ListHash"];
                        if (hash != null && !string.IsNullOrEmpty(hash.Value))
                        {
                            // A matching hash means the list is treated as unchanged, so no
                            // field-by-field comparison runs and the reason is 0.
                            if (hash.Value == newListHash)
                            {
                                //hash is the same, no need to check further
                                newRow["k2_Int_Result"] = "True";
                                newRow["k2_Int_Reason"] = 0;
                                newRow["k2_Int_PDActive"] = pdStatus;
                                dtResult.Rows.Add(newRow);
                                return dtResult;
                            }

                            // A different hash triggers a full comparison without a hash. The
                            // comparer is then built with false, and AddHash is not reached.
                            return this.CompareServiceObjects(Service);
                        }
                    }
                    else
                    {
                        // With no ListHash element, the check falls back to dates. Both values are
                        // rebuilt as DateTimeKind.Local from raw ticks, so they compare tick by
                        // tick; DateTime.Parse uses the current culture. Example: list modified at
                        // 10:05 and SmartObject modified at 10:00 leads to a full comparison that
                        // may store newListHash, while 09:55 falls through.
                        var NewLastModifiedDate = new DateTime(DateTime.Parse(SOClientResult["LastItemModifiedDate"].Value).Ticks, DateTimeKind.Local);
                        var StoreLastModifiedDate = new DateTime(existingSmartObject.ModifiedDate.Ticks, DateTimeKind.Local);

                        //if the list was modified after the SmartObject
                        if (NewLastModifiedDate > StoreLastModifiedDate)
                        {
                            //check everything else
                            return this.CompareServiceObjects(Service as ServiceInstance, newListHash);
                        }
                    }
                }
                // if no SmartObject was listed, confim there is not a SmartObject
                else if (!server.CheckSmartObjectExists(smartObjectSystemName))
                {
                    // Raised only when the listing returned nothing and a direct existence check
                    // also fails. If the SmartObject exists but was not listed, execution falls
                    // through.
                    throw new System.Exception("SmartObject not found");
                }
            }

            // Fall-through cases end here: list not newer, stored hash empty, or SmartObject
            // present but unlisted. k2_Int_Result and k2_Int_Reason stay DBNull, and only PDActive
            // is set.
            newRow["k2_Int_PDActive"] = pdStatus;
            dtResult.Rows.Add(newRow);
            return dtResult;
        }

        #endregion

        #region CompareServiceObjects

        internal DataTable CompareServiceObjects(ServiceInstance Service)
        {
            // A null hash makes the comparer run with false and keeps AddHash from being called.
            return CompareServiceObjects(Service, null);
        }

        internal DataTable CompareServiceObjects(ServiceInstance Service, string listHashToAdd)
        {
            // Result schema matches CompareServiceObjectsByModifiedDate.
            var dtResult = new DataTable("resultTable");
            DataRow newRow = null;
            SharePointService clientAssembly = null;
            SharePointServiceInstance serviceInstance = null;
            ServiceObject serviceObject = null;

            dtResult.Locale = CultureInfo.InvariantCulture;
            dtResult.Columns.Add("k2_Int_Result", typeof(System.Boolean));
            dtResult.Columns.Add("k2_Int_Reason", typeof(System.Int16));
            dtResult.Columns.Add("k2_Int_PDActive", typeof(System.Boolean));

            newRow = dtResult.NewRow();

            var onListId = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString().Replace("{", "").Replace("}", "");
            var webURL = new SiteUrlManager(Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString());

            // The SharePointService client is built from this assembly's instance and type ids and
            // XML. It, and the service instance loaded from it, are disposed when their using
            // blocks end.
            using (clientAssembly = new SharePointService(SharePointService.SharePointServiceTypeId, _hostServerConnectionString, _serviceAssembly.ServiceInstanceGuid,
                                                          _serviceAssembly.ServiceTypeGuid, _serviceAssembly.ServiceInstanceXml, _serviceAssembly.ServiceTypeXml))
            {
                var instanceSystemName = ConfigHelper.GenerateInstanceSystemName(webURL.InstanceSiteUrl);
                // Finds the registered instance by a system name derived from the site URL.
                // Guid.Empty means none is registered, and the else branch throws a formatted
                // error.
                var serviceInstanceGuid = clientAssembly.GetServiceInstanceGuid(instanceSystemName);

                if (serviceInstanceGuid != Guid.Empty)
                {
                    using (serviceInstance = clientAssembly.LoadServiceInstance(serviceInstanceGuid))
                    {
                        // A freshly generated service object definition for the list comes back as
                        // XML in ServiceObjectXml from GetSPListServiceObjectXml and is parsed
                        // with ServiceObject.Create.
                        var listInObjectSmartObject = ServiceObject.Create(
                            this.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(webURL.InstanceSiteUrl, ManagmentSmartObjectType.ManageListResults), "GetSPListServiceObjectXml",
                                                              new Dictionary<String, String>
                                                             {
                                                                 {
                                                                     "K2_Int_SubSiteRelativeUrl"
                                                                     																							   , webURL.SubSiteRelativeUrl
                                                                 },
                                                                 {
                                                                     "ListId"
                                                                     								, onListId
                                                                 }
                                                             },
                                                              false)["ServiceObjectXml"].Value);

                        // Stored and generated objects are matched by name. If the instance has no
                        // object of that name, the row is added with every column DBNull.
                        if (serviceInstance.ServiceInstance.ServiceObjects.ContainsName(listInObjectSmartObject.Name))
                        {
                            serviceObject = serviceInstance.ServiceInstance.ServiceObjects[listInObjectSmartObject.Name];
                            // The comparer's flag is true only when a hash was supplied by the
                            // caller.
                            var serviceObjectComp = new ServiceObjectComparer(listHashToAdd != null);
                            newRow["k2_Int_Result"] = serviceObjectComp.Equals(listInObjectSmartObject, serviceObject);
                            // The change reason is stored in an Int16 column, so its value must
                            // fit in that range.
                            newRow["k2_Int_Reason"] = serviceObjectComp.GetChangeReason();
                            newRow["k2_Int_PDActive"] = _serviceAssembly._serverMarshalling
                                .GetConfigurationManagerContext().GetFeatureStatus("P&D.WebUI");

                            // The hash is persisted only when three things hold: the reason
                            // includes ListHashAdded, the objects compare equal, and a hash was
                            // supplied. Once stored, the next call to
                            // CompareServiceObjectsByModifiedDate can take the hash shortcut.
                            if (((Change)serviceObjectComp.GetChangeReason()).HasFlag(Change.ListHashAdded))
                            {

                                if (serviceObjectComp.Equals(listInObjectSmartObject, serviceObject) && listHashToAdd != null)
                                {
                                    this.AddHash(serviceInstance, webURL.SubSiteRelativeUrl, onListId, listHashToAdd);
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception(string.Format(Resources.error_RetrievingObject, "Service Instance", instanceSystemName));
                }
            }

            dtResult.Rows.Add(newRow);

            return dtResult;
        }
        #endregion

        #region ManageSharePointListSmartObject

        internal DataTable ManageSharePointListSmartObject(ServiceInstance Service)
        {
            // The brace-free list id is also parsed as a Guid further down, so it must be a valid
            // GUID when renaming runs.
            var listToManageLookups = Service.ServiceObjects[0].Properties["K2_Int_ListId"].Value.ToString().Replace("{", "").Replace("}", "");
            // A null scope is passed on as an empty string.
            var scope = Service.ServiceObjects[0].Properties["k2_Int_LinkSmOScope"].Value == null ?
                string.Empty : Service.ServiceObjects[0].Properties["k2_Int_LinkSmOScope"].Value.ToString();
            var webURL = Service.ServiceObjects[0].Properties["K2_Int_SiteUrl"].Value.ToString();
            var renameAndRegen = string.Empty;

            // Contains is checked first, so instances without this property still work.
            if (Service.ServiceObjects[0].Properties.Contains("k2_Int_RenameAndRegen") && Service.ServiceObjects[0].Properties["k2_Int_RenameAndRegen"].Value != null)
            {
                renameAndRegen = Service.ServiceObjects[0].Properties["k2_Int_RenameAndRegen"].Value.ToString();
            }

            // Overwrite defaults to true. Only a non-empty value is parsed, and Boolean.Parse
            // accepts "true" or "false" in any case; other text throws FormatException.
            bool overWriteExisting = true;

            if (Service.ServiceObjects[0].Properties.Contains("K2_Int_OverwriteExistingSmartObjects") && Service.ServiceObjects[0].Properties["K2_Int_OverwriteExistingSmartObjects"].Value != null
                && !string.IsNullOrEmpty((Service.ServiceObjects[0].Properties["K2_Int_OverwriteExistingSmartObjects"].Value.ToString())))
            {
                overWriteExisting = Boolean.Parse(Service.ServiceObjects[0].Properties["K2_Int_OverwriteExistingSmartObjects"].Value.ToString());
            }

            var resultDataSet = this.ManageSharePointListSmartObject(webURL, listToManageLookups, scope, overWriteExisting, true);

            // Renaming and regeneration run only when the property reads "true", ignoring case.
            if (!string.IsNullOrEmpty(renameAndRegen) && renameAndRegen.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                // The second column of the first result row is taken as the service object name.
                // It is later converted to an integer and used as a category id, so it must be
                // numeric.
                var serviceObjectName = resultDataSet.Rows[0].ItemArray[1].ToString();

                RenameSharePointListArtifacts(Service, serviceObjectName);

                // The integration setting is read before it is updated, so the old CategoryId is
                // still available below.
                var categoryPropertiesResultSet = this.GetSharePointIntegrationSettingWithoutId(webURL, new System.Guid(listToManageLookups));

                // Only the final argument, the new category id, is given a value; every other
                // positional value is passed as null.
                this.UpdateSharePointIntegrationSetting(null, webURL, new System.Guid(listToManageLookups), null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, Convert.ToInt32(serviceObjectName));

                // Uses the same connection pattern as the management server: open, impersonate if
                // pass-through, then dispose through using.
                var server = new SourceCode.Categories.Client.CategoryServer();
                server.CreateConnection();
                server.Connection.Open(_hostServerConnectionString);
                server.Connection.ImpersonateIfPassThrough(this._serverMarshalling, this._serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                using (server.Connection)
                {
                    var categoryId = categoryPropertiesResultSet.Rows[0]["CategoryId"].ToString();
                    // Loads both the old category and the new one identified by the service object
                    // name.
                    var categoryHolder = server.GetCategoryExplorer(1, true, new List<int>() { Int32.Parse(categoryId), Int32.Parse(serviceObjectName) });

                    // Category data is carried over only when the old category is found.
                    if (categoryHolder.Categories.GetCategoryById(System.Int32.Parse(categoryId)) != null)
                    {
                        var categoryData = categoryHolder.Categories.GetCategoryById(System.Int32.Parse(categoryId)).DataList;
                        var newCategory = server.GetCategoryManager(1, false, true).Categories.GetCategoryById(Convert.ToInt32(serviceObjectName));

                        // The iteration count is fixed from the old category's data list before
                        // the loop starts. After the updates, the old category is deleted by id.
                        for (int x = categoryData.Count, i = 0; i < x; i++)
                        {
                            server.UpdateCategoryData(newCategory, categoryData[0]);
                        }
                        server.DeleteCategory(Convert.ToInt32(categoryId));
                    }
                }
            }

            return resultDataSet;
        }

        #endregion

        #region IsUserInAnyOneGroup

        internal DataTable IsUserInAnyOneGroup(ServiceInstance Service)
        {
            SiteUrlManager webURL = null;
            var dataSet = new DataTable("resultTable");
            DataRow row = null;

            try
            {
                // This method reads "SiteURL", while the list methods above read "SiteUrl".
                webURL = new SiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
                dataSet.Locale = CultureInfo.InvariantCulture;
                dataSet.Columns.Add("InGroup", typeof(System.Boolean));

                row = dataSet.NewRow();
                // Passes the instance site URL, the login name and the GroupIds text as given. The
                // overload's answer is converted to text before it is stored in the Boolean
                // InGroup column.
                row["InGroup"] = this.IsUserInAnyOneGroup(webURL.InstanceSiteUrl,
                                                          Service.ServiceObjects[0].Properties["UserLogInName"].Value.ToString(),
                                                          Service.ServiceObjects[0].Properties["GroupIds"].Value.ToString()).ToString();
                dataSet.Rows.Add(row);

                return dataSet;
            }
            finally
            {
                webURL = null;
                dataSet = null;
                row = null;
            }
        }
        #endregion

        #region GetSolutionParticipants

        internal DataTable GetSolutionParticipants(ServiceInstance Service)
        {
            // Declared outside the try so the finally block can dispose it. The null-conditional
            // call there covers a failure before construction.
            K24SPAppSettings siteProvision = null;
            var solutionParticipants = string.Empty;
            var impersonationContext = Thread.CurrentPrincipal;
            var dataSet = new DataTable("resultTable");

            try
            {
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The principal is replaced before K24SPAppSettings is constructed, so the
                    // settings load runs under the process identity.
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                    siteProvision = new K24SPAppSettings(Service.ServiceObjects[0].Properties["k2_Int_K2_App_Site_URL"].Value.ToString(),
                        this, Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString(), this.K2SPVersion, true, true);

                    solutionParticipants = siteProvision.SolutionParticipants;

                    // When participants are configured, group titles come from
                    // GetGroupTitlesForIds on the Web management SmartObject. That table is
                    // returned directly, so its schema is set by that method.
                    if (!string.IsNullOrEmpty(solutionParticipants))
                    {
                        return this.ExecuteSmartObjectListMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(siteProvision.SiteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Web), "GetGroupTitlesForIds",
                                                                 new Dictionary<string, string>
                                                                     {
                                                                         {
                                                                             "GroupIds", solutionParticipants
                                                                         }
                                                                     }, true);
                    }

                    // With no participants, an empty table with only a Title column and zero rows
                    // is returned.
                    dataSet.Locale = CultureInfo.InvariantCulture;
                    dataSet.Columns.Add("Title", typeof(System.String));

                    return dataSet;
                }
            }
            finally
            {
                // Disposal and principal restore both happen after the return value has been
                // computed, on every path.
                siteProvision?.Dispose();

                if (impersonationContext != null)
                {
                    Thread.CurrentPrincipal = impersonationContext;
                    impersonationContext = null;
                }

                dataSet = null;
            }
        }
        #endregion

        #region RegisterSharePointEvents

        internal void RegisterSharePointEvents(ServiceInstance Service)
        {
            // These property reads and the Guid parse sit outside the try. A missing property or
            // malformed ListId therefore propagates to the caller instead of being logged below.
            var webURL = this._dataService.GetSiteUrlManager(Service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            var remoteReceiverTypes = Service.ServiceObjects[0].Properties["RemoteReceiverTypes"].Value.ToString();
            var listId = new System.Guid(Service.ServiceObjects[0].Properties["ListId"].Value.ToString());
            var remoteEventReceiverURL = Service.ServiceObjects[0].Properties["RemoteEventReceiverURL"].Value.ToString();
            var extraData = remoteEventReceiverURL + ";";
            DataTable dt;
            var impersonationContext = Thread.CurrentPrincipal;

            try
            {
                bool hostServerFeature = false;
                bool o365 = false;
                System.Guid subscriptionId = System.Guid.Empty;

                //get the client ID for the SP instance.
                dt = this._dataService.GetSharepointServiceInstance(listId);

                // The first row of the instance lookup supplies the client id, subscription id and
                // host-server flag. A missing row or unparsable value throws and is handled by the
                // outer catch.
                System.Guid clientId = new System.Guid(dt.Rows[0]["ServiceInstance"].ToString());
                subscriptionId = new System.Guid(dt.Rows[0]["subscriptionId"].ToString());
                hostServerFeature = bool.Parse(dt.Rows[0]["hostServerFeature"].ToString());

                //isOffice365 flag from database.
                o365 = this._dataService.GetOffice365Value(clientId);

                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // The webhook path runs only when the host-server feature is on and the
                    // instance is Office 365. Otherwise a remote event receiver is registered
                    // through the List management SmartObject.
                    if(hostServerFeature && o365)
                    {
                        // An empty subscription id means no list subscription exists yet, so one
                        // is created through the hosted EventProcessor service.
                        if (subscriptionId == System.Guid.Empty)
                        {
                            string webHookURL = this._dataService.GetWebHookServiceUrl();
                            try
                            {
                                IEventProcessor workProvider = (IEventProcessor)this._serviceMarshalling.GetHostedService("SourceCode.Hosting.Server.Services.EventProcessor");
                                workProvider.CreateListSubscription(listId, webURL.OriginalSiteUrl, webHookURL);
                            }
                            catch (Exception ex)
                            {
                                // Failures are logged with the "Execute.ActivateSiteCollection"
                                // label and rethrown, and the outer catch then logs them again.
                                this._logger.LogErrorMessage("Execute.ActivateSiteCollection", ex.Message + ex.StackTrace);
                                throw ex;
                            }
                        }

                        // The principal is replaced only after the subscription call, so that call
                        // runs with the caller's principal still set.
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());

                        //update the process schedule info for the subscription
                        this._dataService.UpdateProcessScheduleInfo(subscriptionId);
                    }
                    else
                    {
                        Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                        // A null subsite URL is sent as an empty string. The receiver types,
                        // receiver URL and ExtraData are passed unchanged.
                        this._dataService.ExecuteSmartObjectReadMethod(ConfigHelper.GenerateManagmentSmartObjectSystemName(webURL.InstanceSiteUrl, ManagmentSmartObjectType.List), "RegisterEvent",
                                                                  new Dictionary<string, string>
                                                                   {
                                                                       {
                                                                           "K2_Int_SubSiteRelativeUrl",
                                                                           webURL.SubSiteRelativeUrl ?? string.Empty
                                                                       },
                                                                       {
                                                                           "ListId",
                                                                           listId.ToString()
                                                                       },
                                                                       {
                                                                           "RemoteReceiverTypes",
                                                                           remoteReceiverTypes
                                                                       },
                                                                       {
                                                                           "RemoteEventReceiverURL",
                                                                           remoteEventReceiverURL
                                                                       },
                                                                        {
                                                                           "ExtraData",
                                                                           extraData
                                                                       }
                                                                   },
                                                                  true);
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from inside the try are logged and not rethrown, so the caller gets
                // no signal that registration failed.
                string message = "Register SharePoint Events";
                this.LogException(ex, message, "");
            }
            finally
            {
                // Restores the saved principal whether registration succeeded or was logged as a
                // failure.
                if (impersonationContext != null)
                {
                    Thread.CurrentPrincipal = impersonationContext;
                    impersonationContext = null;
                }
            }
        }

        #endregion

        #endregion
        #endregion
    }
}
