/*
 * Builds form rules that show a "New/Edit/Display" title with the SharePoint list name, applies
 * layout styles to generated forms, and runs SmartObject methods and a SQL stored procedure that
 * later steps read results from. SmartObject calls share a pattern: open a client connection with
 * the host server connection string, optionally apply pass-through impersonation, clear stale
 * inputs, assign the caller's inputs by property name, and execute. The people picker search reads
 * the first service object's settings and filter and takes one of three routes. It returns
 * principals matching an ID, members of a scoped group, or users plus SharePoint and other groups.
 * Each route reshapes results into Id, Name and DisplayName columns through the list method
 * executor.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

using SourceCode.SmartObjects.Client;
using FormsMgmt = SourceCode.Forms.Management;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.HostClientAPI;

using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using REST = SourceCode.SmartObjects.Services.SharePoint.Integration.Rest;
using SPList = Microsoft.SharePoint.Client;
using LegacyAPIs = SourceCode.SmartObjects.Services.SharePoint.Integration.LegacyAPIs;

using SMOExecuteFiltersClient = SourceCode.SmartObjects.Client.Filters;
using ProvisioningServices = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using GenerationProperties = SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.GenerationProperties;
using IntLogging = SourceCode.Logging;
using Newtonsoft.Json;

using Client = SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint.ClientOM;
using SharePoint.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

using System.Globalization;
using System.Data.SqlClient;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint.SPFarmOM;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SecurityManagementAPI;
using SourceCode.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Execution;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.PropertyCollection;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using Rest = SourceCode.SmartObjects.Services.SharePoint15.Common.Rest;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint;

using OfficeDev.PnP.Core.Sites;
using OfficeDev.PnP.Core.Entities;
using Extensions.ClientContext;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Maps;
using static SourceCode.SmartObjects.Client.Filters.BinaryExpression;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SharePoint.SPProvider;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Security;
using SourceCode.SmartObjects.Services.SharePoint.Integration.LegacyAPIs.SharePoint.SPProvider;
using Microsoft.XmlAccessServices;
using System.Net.Http;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Rest.REST;
using SourceCode.SmartObjects.Services.SharePoint15.Common.ClientHelper;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Services;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    using Forms = SourceCode.Forms.Authoring;

    public partial class Execute
    {
        #region Private Methods

        /// <summary>
        /// Adds the dynamic view title rules.
        /// </summary>
        /// <param name="formEvent">The form event.</param>
        /// <param name="dlDynamicListTitleControl">The dynamic list title control.</param>
        /// <param name="dynamicListIdExpression">The dynamic list id expression.</param>
        /// <param name="generatedViewFormAreaItemGuid">The generated view form area item unique identifier.</param>
        /// <param name="generatedView">The generated view.</param>
        /// <param name="formType">Type of the form.</param>
        private void AddDynamicViewTitleRules(Forms.Eventing.Event formEvent, Forms.Control dlDynamicListTitleControl, Forms.ControlExpression dynamicListIdExpression, Guid generatedViewFormAreaItemGuid, Forms.View generatedView, SFGeneration.ViewFormType formType)
        {
            //The Title of the view is depending on whether it is a New/Edit/Display form that is shown
            var titleHandler = CreateHandler(Forms.Eventing.HandlerType.Rule, new Forms.Property("Location", "form"));
            // Inserting at index 0 puts the title rule ahead of every handler already on the
            // event. Its location property is "form", so it is a form-level rule.
            formEvent.Handlers.Insert(0, titleHandler);

            //Create the When Rule
            XElement whenElement = new XElement(XName.Get("IsNotBlank"));
            // The condition is an IsNotBlank element wrapping a single Item that points at the
            // dynamic list id expression by its Guid and Name. The rule's actions therefore depend
            // on that expression holding a value.
            whenElement.Add(
                new XElement(XName.Get("Item"),
                new XAttribute(XName.Get("SourceType"), "Expression"),
                    new XAttribute(XName.Get("SourceID"), dynamicListIdExpression.Guid),
                    new XAttribute(XName.Get("SourceName"), dynamicListIdExpression.Name),
                    //SharePoint may send all sorts of values down, including garbage, which will throw an error on Int32
                    new XAttribute(XName.Get("DataType"), "Text")));
            // The XML is serialised to a string, turned into a logical expression, and added as a
            // form-level AdvancedCondition. This gates both actions added below.
            var ruleCondition = CreateLogicalExpression(whenElement.ToString());
            titleHandler.Conditions.Add(CreateCondition(new List<Forms.Property>{new Forms.Property("Location", "Form"), new Forms.Property("Name", "AdvancedCondition")}, ruleCondition));

            //Create Action to get sharepoint list name
            var helperAction = CreateAction(Forms.Eventing.ActionType.Advanced, Forms.Eventing.ActionExecutionType.Synchronous, Guid.Empty, new List<Forms.Property> { new Forms.Property("Location", "Form"), new Forms.Property("ObjectID", SharePointIntegrationHelpersSmoGuid, SharePointIntegrationWorkflowHelpersName, SharePointIntegrationWorkflowHelpersDisplayName), new Forms.Property("Method", "GetSharePointListName", "GetSharePointListName", "Get SharePoint List Name") }, String.Empty);


            // Two Source elements are joined as plain strings, with no common root. The
            // ConcatenatedString mapping below reads them in order: first the RootWebUrl form
            // parameter, then SubsiteRelativeUrl, producing the value for the helper method's
            // SiteUrl input.
            string urlSource = new XElement(XName.Get("Source"),
                    new XAttribute(XName.Get("SourceID"), "RootWebUrl"),
                    new XAttribute(XName.Get("SourceName"), "RootWebUrl"),
                    new XAttribute(XName.Get("SourceType"), "FormParameter")).ToString() +

                new XElement(XName.Get("Source"),
                    new XAttribute(XName.Get("SourceID"), "SubsiteRelativeUrl"),
                    new XAttribute(XName.Get("SourceName"), "SubsiteRelativeUrl"),
                    new XAttribute(XName.Get("SourceType"), "FormParameter")).ToString();

            // Feeds the concatenated URL into the SiteUrl input of GetSharePointListName on the
            // integration helpers SmartObject.
            helperAction.Parameters.Add(CreateMapping(Guid.Empty, "SiteUrl", Forms.Eventing.MappingSourceType.ConcatenatedString, Guid.Empty, string.Empty, Guid.Empty, "SiteURL"
            , Forms.Eventing.MappingTargetType.SmartObjectMethodInputProperty, Guid.Empty, string.Empty, false, urlSource, ""));

            // The List input is taken from the global table source named "ListId", with no extra
            // source XML.
            helperAction.Parameters.Add(CreateMapping(Guid.Empty, "List", Forms.Eventing.MappingSourceType.GlobalTable, Guid.Empty, string.Empty, Guid.Empty, "ListId"
                , Forms.Eventing.MappingTargetType.SmartObjectMethodInputProperty, Guid.Empty, string.Empty, false, "", ""));

            //Results
            string dynamicListTitleControlGuid = dlDynamicListTitleControl.Guid.ToString();

            // The ListName output is written into the dynamic list title control. That control is
            // then read as a source when the title is composed. The set action is added after this
            // one, so the list name is retrieved first.
            helperAction.Results.Add(CreateMapping(Guid.Empty, "ListName", Forms.Eventing.MappingSourceType.SmartObjectMethodOutputProperty, Guid.Empty, string.Empty, Guid.Empty, dynamicListTitleControlGuid
                , Forms.Eventing.MappingTargetType.ControlProperty, Guid.Empty, string.Empty, false, "", ""));
            // This action must stay ahead of the set action in the handler's Actions list, because
            // the title mapping reads the control this action fills.
            titleHandler.Actions.Add(helperAction);


            //Create Action to set the title of the instantiated form
            var setPropertiesOfAreaItemAction = CreateAction(Forms.Eventing.ActionType.Set, Forms.Eventing.ActionExecutionType.Synchronous, Guid.Empty, new List<Forms.Property> { new Forms.Property("Location", "Form"), new Forms.Property("ControlID", generatedViewFormAreaItemGuid.ToString(), generatedView.Name, generatedView.DisplayName), new Forms.Property("InstanceGuid", generatedViewFormAreaItemGuid.ToString(), null, generatedView.Name), new Forms.Property("DesignTemplate", "SetAreaItemProperties") }, string.Empty);

            // Holds the prefix word placed before the list name in the form title.
            string formTypeTitle = string.Empty;
            // Display, Edit and New map to their own words. Any other form type value falls back
            // to "Display", so the prefix is never empty.
            switch (formType)
            {
                case SFGeneration.ViewFormType.Display:
                    formTypeTitle = "Display";
                    break;
                case SFGeneration.ViewFormType.Edit:
                    formTypeTitle = "Edit";
                    break;
                case SFGeneration.ViewFormType.New:
                    formTypeTitle = "New";
                    break;
                default:
                    formTypeTitle = "Display";
                    break;

            }

            // The title is a literal Value source (prefix plus a trailing space) followed by a
            // Control source for the title control. For example, Edit with a list name of "Tasks"
            // concatenates to "Edit Tasks". The space is what separates the two parts.
            var titleSource = new XElement(XName.Get("Source"),
                new XAttribute(XName.Get("SourceType"), "Value"), formTypeTitle + " ").ToString() +
                new XElement(XName.Get("Source"),
                    new XAttribute(XName.Get("SourceID"), dynamicListTitleControlGuid),
                    new XAttribute(XName.Get("SourceName"), dlDynamicListTitleControl.Name),
                    new XAttribute(XName.Get("SourceDisplayName"), dlDynamicListTitleControl.Name),
                    new XAttribute(XName.Get("SourceType"), "Control")).ToString();

            // Targets the Title property of the area item that hosts the generated view, using the
            // area item Guid as the target instance.
            var titleMapping = CreateMapping(Guid.Empty, "Sources", Forms.Eventing.MappingSourceType.ConcatenatedString, Guid.Empty, string.Empty, Guid.Empty, "Title", Forms.Eventing.MappingTargetType.AreaItemProperty, Guid.Empty, generatedViewFormAreaItemGuid.ToString(), false, titleSource, "");
            // Marks the target path as an area item, matching the AreaItemProperty target type
            // used in the mapping.
            titleMapping.TargetPathType = "AreaItem";
            // The mapping has to be on the action before the action joins the handler, so the
            // handler holds a fully configured set step.
            setPropertiesOfAreaItemAction.Parameters.Add(titleMapping);
            titleHandler.Actions.Add(setPropertiesOfAreaItemAction);
        }

        /// <summary>
        /// Sets the form styles.
        /// </summary>
        /// <param name="generatedForm">The generated form.</param>
        /// <param name="paddingWidth">Width of the padding.</param>
        private void SetFormStyles(Forms.Form generatedForm, Unit paddingWidth)
        {
            // Base style: a white, zero-width border; 20px padding; the width passed in by the
            // caller; and a 550px minimum width.
            var style = new Style();
            try
            {

                style.Border.Default = new Border();
                style.Border.Default.Color = "#FFFFFF";
                style.Border.Default.Width = new Unit(0, UnitType.Pixel);
                style.Padding.Default = new Unit(20, UnitType.Pixel);
                style.Width = paddingWidth;
                style.MinWidth = new Unit(550, UnitType.Pixel);
                // The base values are overridden only when the "SPOnlineModernForms" feature is on
                // and IsOffice365 reports true for the generation site URL. In that case padding
                // drops to 0px and the minimum width to 430px.
                if (_serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("SPOnlineModernForms") &&
                    IsOffice365(GenerationProperties.Site.Url))
                {
                    style.Padding.Default = new Unit(0, UnitType.Pixel);
                    style.MinWidth = new Unit(430, UnitType.Pixel);
                }
                // The style takes effect only after it is added to the form's Styles collection.
                // Any change made after this line would still reach the form through the shared
                // object.
                generatedForm.Styles.Add(style);
            }
            finally
            {
                // Clears only the local variable. The form's Styles collection still holds the
                // style object.
                style = null;
            }
        }

        /// <summary>
        /// Loads the site list smart object name.
        /// </summary>
        /// <param name="siteUrl">The site URL.</param>
        /// <param name="listId">The list identifier.</param>
        /// <returns></returns>
        private DataTable LoadSiteListSmartObjectName(string siteUrl, Guid listId)
        {
            // Declared outside the try so the finally block can dispose the connection even if
            // opening or executing fails.
            SqlConnection conn = null;
            try
            {
                SqlCommand cmd;
                SqlDataReader rdr;

                // GetOpenConnection supplies the SQL connection. This method owns it and disposes
                // it in the finally block.
                conn = GetOpenConnection();
                using (cmd = new SqlCommand("[Integration].[ProcessGetSharePointWorkflowSmartObjectName]", conn))
                {

                    // The command text is the stored procedure name, so it is run as a procedure
                    // with the site URL and list id passed as named parameters.
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@SiteURL", siteUrl);
                    cmd.Parameters.AddWithValue("@ListId", listId);

                    rdr = cmd.ExecuteReader();

                    // The result table has one string column, SmartObjectName, and uses the
                    // invariant culture, whatever the server's locale.
                    DataTable resultTable = new DataTable("resultTable");
                    resultTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    resultTable.Columns.Add("SmartObjectName", typeof(string));
                    resultTable.AcceptChanges();

                    // Only the first returned row is read. If the procedure returns no rows, the
                    // table comes back with zero rows; any rows after the first are ignored.
                    if (rdr.Read())
                    {
                        DataRow returnRow = resultTable.NewRow();
                        // ToString turns a database null into an empty string, so a row is added
                        // even when the stored name is null.
                        returnRow["SmartObjectName"] = rdr["SmartObjectName"].ToString();
                        resultTable.Rows.Add(returnRow);

                    }
                    return resultTable;
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Dispose();
                }

            }
        }

        /// <summary>
        /// Sets every input property of the method to null. Values left on a reused SmartObject
        /// definition therefore cannot leak into the next execution. Callers run this before
        /// assigning their own inputs.
        /// </summary>
        private static void ClearInputProperties(PropertyReferenceCollection propertyReferenceCollection)
        {
            foreach (SmartProperty inputSmartObjectProperty in propertyReferenceCollection as System.Collections.ICollection)
            {
                inputSmartObjectProperty.Value = null;
            }
        }

        /// <summary>
        /// Executes a scalar smart object
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="inputProperties">The input properties.</param>
        /// <returns></returns>
        internal SmartObject ExecuteScalarSmo(string smartObjectName, string methodName, Dictionary<string, string> inputProperties)
        {
            //not able to incorporate caching for this method
            var clientServer = new SmartObjectClientServer();

            //create connection...
            using (BaseAPIConnection connection = clientServer.CreateConnection())
            {
                //open connection
                connection.Open(_hostServerConnectionString);

                //get smartobject
                var smartObject = clientServer.GetSmartObject(smartObjectName);
                // The method is looked up by name. Its Name is then set as MethodToExecute, so the
                // executed method is the one whose inputs are filled below.
                var methodInstance = smartObject.Methods[methodName];
                smartObject.MethodToExecute = methodInstance.Name;

                // Null or empty input dictionaries skip assignment. Unlike the read and list
                // paths, existing input values are not cleared first and no impersonation is
                // applied.
                if (inputProperties != null && inputProperties.Count > 0)
                {
                    foreach (string inputPropertyKey in inputProperties.Keys)
                    {
                        methodInstance.InputProperties[inputPropertyKey].Value = inputProperties[inputPropertyKey];
                    }
                }

                // Returns the SmartObject produced by ExecuteScalar. The using block disposes the
                // connection once it returns.
                return clientServer.ExecuteScalar(smartObject);
            }
        }

        /// <summary>
        /// Executes a smartobject read method
        /// </summary>
        /// <param name="smartObjectName"></param>
        /// <param name="methodName"></param>
        /// <param name="inputProperties"></param>
        /// <param name="asService"></param>
        /// <returns></returns>
        internal SmartPropertyCollection ExecuteSmartObjectReadMethod(string smartObjectName,
            string methodName, Dictionary<string, string> inputProperties, bool asService)
        {
            // Passing a null client server makes the private overload create, open and later
            // dispose its own connection.
            return ExecuteSmartObjectReadMethod(null, smartObjectName, methodName, inputProperties, asService);
        }

        /// <summary>
        /// Uses the caller's client server and connection when one is given. Otherwise it creates
        /// one and owns it for the duration of the call.
        /// </summary>
        private SmartPropertyCollection ExecuteSmartObjectReadMethod(SmartObjectClientServer clientServer, string smartObjectName,
            string methodName, Dictionary<string, string> inputProperties, bool asService)
        {
            // Records whether this call owns the connection. Only an owned connection is closed
            // and disposed here, so a caller's shared connection stays open.
            bool closeSmoConn = false;
            // Remembers the input key being assigned. If the SmartObject lacks that input, the
            // KeyNotFoundException handler can tell which property was missing.
            var currentSmoPropertyKey = string.Empty;

            if (clientServer == null)
            {
                closeSmoConn = true;
                clientServer = new SmartObjectClientServer();

                clientServer.CreateConnection();
                clientServer.Connection.Open(_hostServerConnectionString);
            }
            SmartObject smartObject = null;
            try
            {
                // Unless running as the service, the connection calls ImpersonateIfPassThrough
                // with the current session's cookie before anything executes.
                if (!asService)
                {
                    clientServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                }

                //not able to incorporate caching for this method
                smartObject = GetSmartObject(clientServer, smartObjectName);
                smartObject.MethodToExecute = methodName;

                // Inputs are cleared before assignment, so only keys present in the dictionary
                // carry values into this execution.
                ClearInputProperties(smartObject.Methods[methodName].InputProperties);

                if (inputProperties != null)
                {
                    foreach (string inputPropertyKey in inputProperties.Keys)
                    {
                        currentSmoPropertyKey = inputPropertyKey;
                        smartObject.Methods[methodName].InputProperties[currentSmoPropertyKey].Value = inputProperties[inputPropertyKey];
                    }
                }

                // Only the Properties collection of the returned SmartObject is handed back to the
                // caller.
                var returnedCollection = clientServer.ExecuteScalar(smartObject).Properties;
                // An owned connection is closed before returning. The finally block then disposes
                // it.
                if (closeSmoConn)
                {
                    clientServer.Connection.Close();
                }

                // The collection stays with the caller after the connection is disposed.
                return returnedCollection;

            }
            catch (KeyNotFoundException keyNotFoundException)
            {
                //there were issues with the older environments because the GetVelvaDexettings had an extra parameter 
                //(SettingsListExists) which didn't exist in v4 thus the SMO was out of sync. This error message will assist with that.
                //since v4 rc 14 there was also a similar situation with the ManageK2ApplicationForms method (K2AppSiteUrl)
                if ((methodName.Equals("GetVelvaDexettings", StringComparison.InvariantCultureIgnoreCase) &&
                    currentSmoPropertyKey.Equals("SettingsListExists", StringComparison.InvariantCultureIgnoreCase)) ||
                    (methodName.Equals("ManageK2ApplicationForms", StringComparison.InvariantCultureIgnoreCase) &&
                    currentSmoPropertyKey.Equals("K2AppSiteURL", StringComparison.InvariantCultureIgnoreCase)))
                {
                    // Only the two listed method and input-name pairs are rewrapped with the
                    // out-of-sync message, keeping the original exception as the inner one.
                    throw new Exception(string.Format(Resources.error_smoOutOfSyncUpdateApp, methodName), keyNotFoundException);
                }
                // Every other missing-key case is rethrown unchanged, keeping its stack trace.
                throw;

            }
            catch (SourceCode.SmartObjects.Client.SmartObjectNotFoundException ex)
            {
                // A missing SmartObject becomes a general Exception. Its message is formatted with
                // the method name, and the original is kept as the inner exception.
                throw new Exception(string.Format(Resources.error_smoNotFoundExRunRegistrationWiz, methodName), ex);

            }
            finally
            {
                // Dropping the SmartObject reference only affects this local.
                if (smartObject != null)
                {
                    smartObject = null;
                }
                // Disposal happens only for connections created in this call, checked against null
                // first.
                if (closeSmoConn == true)
                {
                    if (clientServer.Connection != null)
                    {
                        clientServer.Connection.Dispose();
                    }
                    clientServer = null;
                }
            }
        }

        /// <summary>
        /// Executes a SmartObject List Method and returns a results DataSet
        /// </summary>
        /// <param name="smartObjectName">Name of the smart object.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="inputProperties">The input properties.</param>
        /// <param name="asService">if set to <c>true</c> [as service].</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        internal DataTable ExecuteSmartObjectListMethod(string smartObjectName,
            string methodName, Dictionary<string, string> inputProperties, bool asService, SMOExecuteFiltersClient.Filter filter = null)
        {
            // Each call creates its own client server. The using block below disposes the
            // connection after the list result is built.
            var clientServer = new SmartObjectClientServer();
            SmartObject smartObject = null;
            try
            {
                //create connection...
                using (BaseAPIConnection connection = clientServer.CreateConnection())
                {
                    //open connection
                    connection.Open(_hostServerConnectionString);

                    // Unless running as the service, pass-through impersonation is applied with
                    // the current session cookie, as in the read path.
                    if (!asService)
                    {
                        clientServer.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);
                    }

                    smartObject = GetSmartObject(clientServer, smartObjectName);
                    smartObject.MethodToExecute = methodName;

                    // A null filter leaves the list method's existing filter as it is. A non-null
                    // filter replaces it before execution.
                    if (filter != null)
                    {
                        smartObject.ListMethods[methodName].Filter = filter;
                    }

                    // Stale inputs are cleared before the caller's values are assigned by property
                    // name.
                    ClearInputProperties(smartObject.ListMethods[methodName].InputProperties);

                    if (inputProperties != null)
                    {
                        foreach (string inputPropertyKey in inputProperties.Keys)
                        {
                            smartObject.ListMethods[methodName].InputProperties[inputPropertyKey].Value = inputProperties[inputPropertyKey];
                        }
                    }

                    // The list result comes back as a DataTable, so callers read rows by column
                    // name.
                    return clientServer.ExecuteListDataTable(smartObject);
                }

            }
            catch (SmartObjectNotFoundException)
            {
                // The message here is formatted with the SmartObject name, and the caught
                // exception is not attached as an inner exception.
                throw new Exception(string.Format(Resources.error_smoNotFoundExRunRegistrationWiz, smartObjectName));
            }
            finally
            {
                if (smartObject != null)
                {
                    smartObject = null;
                }
                // Clears only local references. The connection was already disposed by the using
                // block.
                clientServer = null;
            }

        }

        /// <summary>
        /// A property counts as set when it has a value or is explicitly flagged IsClear. A null
        /// value without IsClear means the property is skipped.
        /// </summary>
        private bool UseSmOProperty(Property targetProperty)
        {
            return (targetProperty.Value != null || targetProperty.IsClear);
        }

        /// <summary>
        /// Converts a property value to the string sent to a SmartObject input, switching on the
        /// property's type name.
        /// </summary>
        private string GetSmOPropertyValue(Property targetProperty)
        {

            switch (targetProperty.Type)
            {
                // A Boolean always yields a parseable string. Null gives "false"; a parseable
                // value is echoed through bool.ToString, so "true" becomes "True"; unparseable
                // text such as "yes" gives "false".
                case "System.Boolean":
                    if (targetProperty.Value == null)
                    {
                        //false by default
                        return "false";
                    }
                    else
                    {
                        bool value;
                        if (bool.TryParse(targetProperty.Value.ToString(), out value))
                        {
                            return value.ToString();
                        }
                        else
                        {
                            return "false";
                        }
                    }

                // For every other type, null becomes an empty string and anything else uses its
                // own ToString.
                default:
                    {
                        if (targetProperty.Value == null)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            return targetProperty.Value.ToString();
                        }
                    }
            }
        }

        /// <summary>
        /// A value that starts with "&lt;" and ends with "&gt;" is treated as XML and parsed into
        /// group ids. Any other value is returned exactly as GetSmOPropertyValue produced it.
        /// </summary>
        private string ParsePropertyToGroupIds(Property property)
        {
            var groupIds = GetSmOPropertyValue(property);

            // Only the first and last characters are checked, so text shaped like XML but
            // malformed reaches XElement.Parse, which throws on it.
            if (groupIds.StartsWith("<") && groupIds.EndsWith(">"))
            {
                groupIds = SourceCode.SharePoint15.Utilities.Common.ParseProcessDesginersToGroupIds(XElement.Parse(groupIds));
                //if group ids is empty then a an invalid item will be created as the items selected param needs a valid xml string. 
                //The value K2_Int_EMPTY is a fake ID which will be added to the xml with the expecration that this will return no items 
                //because no valid "User" would have this as an ID
                if (string.IsNullOrEmpty(groupIds)) groupIds = "K2_Int_EMPTY";
            }

           // The returned value is either the raw property string or the ids produced from the
           // XML.
           return groupIds;
        }

        /// <summary>
        /// Executes the people picker search.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <returns></returns>
        internal DataTable ExecutePeoplePickerSearch(ServiceInstance service)
        {
            // Mode and scope default to empty strings when the first service object's properties
            // are null.
            var userSelectionMode = string.Empty;
            var userSelectionScope = string.Empty;

            // Only the first service object is consulted for settings, the SiteURL and the filter.
            if (service.ServiceObjects[0].Properties["UserSelectionMode"].Value != null)
                userSelectionMode = service.ServiceObjects[0].Properties["UserSelectionMode"].Value.ToString();

            if (service.ServiceObjects[0].Properties["UserSelectionScope"].Value != null)
                userSelectionScope = service.ServiceObjects[0].Properties["UserSelectionScope"].Value.ToString();

            // SiteURL must be set, because its value is converted with ToString without a null
            // check.
            var siteUrlManager = new SiteUrlManager(service.ServiceObjects[0].Properties["SiteURL"].Value.ToString());
            //1. Parse filter to check if a query was performed.
            var searchQuery = service.ServiceObjects[0].Methods[0].Filter;
            // The full logical filter is used only to look for ID values. The users-and-groups
            // route builds its own filter from the same query.
            var fullFilter = FilterObjects.GetLogicalFilter(searchQuery);
            //If filter has "ID" expression then just get users by that ID
            if (FilterObjects.GetValuesByPropertyName(fullFilter, "ID").Any())
            {
                // An ID expression takes priority over both the group scope and the selection
                // mode.
                return GetPrincipals(fullFilter, siteUrlManager);
            }

            //If user task was assigned to a group, then filter only for group members
            else if (!string.IsNullOrEmpty(userSelectionScope) && !userSelectionScope.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                // A scope that is non-empty and not "0" is passed on as the group id, and only
                // that group's members are searched.
                return GetUsersInGroup(fullFilter, siteUrlManager, userSelectionScope);
            }

            //2. Prepare the filter, if this is a lookup, then prepare the filter accordingly if not drop the display name query option the filter
            //DistinguishSourceMode = you are coming from lookup / ProcessSettings 
            else
            {
                // A second logical filter is built from the same query, with the extra false
                // argument, for the users-and-groups search.
                var unionFilter = FilterObjects.GetLogicalFilter(searchQuery, false);
                return GetUsersAndGroups(service, unionFilter, siteUrlManager, userSelectionMode);
            }
        }

        /// <summary>
        /// Runs GetPrincipals on the authentication management SmartObject. Its system name is
        /// generated from the instance site URL. No inputs are sent; only the filter narrows the
        /// results.
        /// </summary>
        private DataTable GetPrincipals(SMOExecuteFiltersClient.Filter filter, SiteUrlManager siteUrlManager)
        {
            var principalResults = ExecuteSmartObjectListMethod(Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(
                    siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Authentication), "GetPrincipals", new Dictionary<string, string>(), false, filter);

            // Copies only the Id, Name and DisplayName columns, so every route returns the same
            // three-column shape.
            using (var resultTable = new DataTable())
            {
                resultTable.Locale = CultureInfo.InvariantCulture;
                resultTable.Columns.Add("Id");
                resultTable.Columns.Add("Name");
                resultTable.Columns.Add("DisplayName");

                foreach (DataRow singleResult in principalResults.Rows)
                {
                    DataRow returnRow = resultTable.NewRow();
                    returnRow["Id"] = singleResult["Id"];
                    returnRow["Name"] = singleResult["Name"];
                    returnRow["DisplayName"] = singleResult["DisplayName"];
                    resultTable.Rows.Add(returnRow);
                }
                return resultTable;
            }
        }

        /// <summary>
        /// The Label_Name input comes from the label of the service account's fully qualified name.
        /// DisplayName, Name, Description, Manager and Email are added only when the service object
        /// has a non-null value for them.
        /// </summary>
        private DataTable GetUsersAndGroups(ServiceInstance service, SMOExecuteFiltersClient.Filter filter, SiteUrlManager siteUrlManager, string userSelectionMode)
        {
            var userProperties = new Dictionary<string, string>();
            var serviceUser = new SourceCode.Hosting.Server.Interfaces.FQName(service.ServiceConfiguration.ServiceAuthentication.UserName);
            userProperties.Add("Label_Name", serviceUser.Label);

            foreach (var propertyName in new[] { "DisplayName", "Name", "Description", "Manager", "Email" })
            {
                var propertyValue = service.ServiceObjects[0].Properties[propertyName].Value;
                if (propertyValue != null)
                    userProperties.Add(propertyName, propertyValue.ToString());
            }

            //Query SmartObject to retrieve users...
            var userResponsesTable = ExecuteSmartObjectListMethod("UMUser", "Get_Users", userProperties, false, filter);
            // Adds an Id column and copies each user's FQN into it, so users and groups share one
            // identifier column.
            userResponsesTable.Columns.Add("Id");
            userResponsesTable.AcceptChanges();
            foreach (DataRow user in userResponsesTable.Rows)
            {
                user["Id"] = user["FQN"];
            }

            // Unless the mode is exactly "PeopleAndGroups" (case-sensitive), only users are
            // returned.
            if (!userSelectionMode.Equals("PeopleAndGroups"))
                return userResponsesTable;

            //1. Get SharePoint Groups
            var spGroupsFilter = CreateGroupsFilter(filter, "Title");
            // SharePoint groups come from the authentication management SmartObject, filtered on
            // Title. Each group's ID becomes Id, and its Title fills both Name and DisplayName.
            var spGroupResults = ExecuteSmartObjectListMethod(
                Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Authentication),
                "GetGroups", new Dictionary<string, string>(), false, spGroupsFilter);
            foreach (DataRow spGroup in spGroupResults.Rows)
            {
                DataRow userResponseRow = userResponsesTable.NewRow();
                userResponseRow["Id"] = spGroup["ID"];
                userResponseRow["Name"] = spGroup["Title"];
                userResponseRow["DisplayName"] = spGroup["Title"];
                userResponsesTable.Rows.Add(userResponseRow);
            }

            //2. Get AD Groups
            var adGroupsFilter = CreateGroupsFilter(filter, "Name");
            // Other groups come from UMGroup GetGroups for the service account's label, with the
            // filter built against Name.
            var adGroupResults = ExecuteSmartObjectListMethod("UMGroup",
                "GetGroups", new Dictionary<string, string> { { "labelName", serviceUser.Label } }, false, adGroupsFilter);
            foreach (DataRow adGroup in adGroupResults.Rows)
            {
                var fqnResult = new SourceCode.Hosting.Server.Interfaces.FQName(adGroup["FQN"].ToString());
                // Groups whose FQN label is "SP" (compared case-insensitively) are skipped. Every
                // other group uses its Name for all three columns.
                if (!fqnResult.Label.Equals("SP", StringComparison.InvariantCultureIgnoreCase))
                {
                    DataRow userResponseRow = userResponsesTable.NewRow();
                    userResponseRow["Id"] = adGroup["Name"];
                    userResponseRow["Name"] = adGroup["Name"];
                    userResponseRow["DisplayName"] = adGroup["Name"];
                    userResponsesTable.Rows.Add(userResponseRow);
                }
            }

            // Rows are appended in a fixed order: users, then SharePoint groups, then other
            // groups.
            return userResponsesTable;
        }

        /// <summary>
        /// Fetches members of one group by id from the authentication management SmartObject. The
        /// incoming filter is first reshaped by CreateUsersInGroupFilter.
        /// </summary>
        private DataTable GetUsersInGroup(SMOExecuteFiltersClient.Filter filter, SiteUrlManager siteUrlManager, string groupId)
        {
            var usersInGroupFilter = CreateUsersInGroupFilter(filter);
            var groupUsers = ExecuteSmartObjectListMethod(Common.Helpers.ConfigHelper.GenerateManagmentSmartObjectSystemName(
                    siteUrlManager.InstanceSiteUrl, ManagmentSmartObjectType.Authentication), "GetUsersForGroupById", new Dictionary<string, string>() { { "Id", groupId } }, false, usersInGroupFilter);
            using (var groupUsersResult = new DataTable())
            {
                groupUsersResult.Locale = System.Globalization.CultureInfo.InvariantCulture;
                groupUsersResult.Columns.Add("Id");
                groupUsersResult.Columns.Add("Name");
                groupUsersResult.Columns.Add("DisplayName");

                // The source columns User ID, User Login Name and User Title are mapped onto Id,
                // Name and DisplayName.
                foreach (DataRow singleResult in groupUsers.Rows)
                {
                    DataRow returnRow = groupUsersResult.NewRow();
                    returnRow["Id"] = singleResult["User ID"];
                    returnRow["Name"] = singleResult["User Login Name"];
                    returnRow["DisplayName"] = singleResult["User Title"];
                    groupUsersResult.Rows.Add(returnRow);
                }
                return groupUsersResult;
            }
        }

        #endregion
    }
}
