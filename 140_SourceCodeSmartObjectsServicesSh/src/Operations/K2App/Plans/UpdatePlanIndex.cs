/*
 * Builds SharePoint client execution plans for app activation, list form urls, web parts and
 * hidden settings and tracking lists; no method here runs a plan, each returns it to its caller. A
 * plan method reads its inputs from the property list, stores values on the dynamic PlanData of
 * the shared context, builds SPClientCommand objects from command factories that receive that same
 * context, and adds them to a new SPExecutionPlan in a fixed order. Because every method writes to
 * one PlanData object, values assigned by one builder stay there when another builder is called on
 * the same context. Most list plans first ensure a hidden list exists and remove it from recent
 * navigation, then read, write or delete its items.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Configuration;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans
{
    /// <summary>
    /// Turns one set of input properties into execution plans; each public or internal method
    /// yields a separate plan, and all of them share the one context and its PlanData, so calling
    /// several builders on one instance piles their PlanData values on top of each other.
    /// </summary>
    public class UpdatePlanIndex
    {
        /// <summary>
        /// The input properties supplied by the caller; every plan method reads its values from
        /// here by PropertyDefinitions name, through ServiceObjectHelper.
        /// </summary>
        IList<Property> _inputProperties;

        /// <summary>
        /// The context handed to every command factory and plan constructor; its PlanData object
        /// carries the values that the plan methods set for the commands.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        /// <summary>
        /// Stores both arguments as given, with no null checks, so a null context first fails when
        /// a plan method reads its PlanData.
        /// </summary>
        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            this._clientExecutionPlanContext = clientExecutionPlanContext;
            this._inputProperties = inputProperties;
        }

        internal IExecutionPlan DeactivateSiteExecutionPlan()
        {
            // PlanData is dynamic, so every property name assigned on it is bound only at run time
            // and a misspelled name is not caught by the compiler.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            //Initializing SPExecution using clientExecutionPlanContext and then adding the commands to SPExecutionPlan
            SPExecutionPlan spBackupPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The same WebProvisioned event type is set in both deactivation plans before their
            // commands are built.
            planData.EventType = EventReceiverType.WebProvisioned;

            // The custom actions command is built with false and the event receiver command with
            // true; both go into one plan in that order.
            SPClientCommand siteDeleteUserCustomActionsCommand = Operations.SPSite.Plans.UpdateCommands.RemoveSiteRibbonUserCustomActionsCommand(_clientExecutionPlanContext, false);

            SPClientCommand siteDeleteEventReceiverCommand = Operations.SPSite.Plans.UpdateCommands.DeleteSiteEventReceiverCommand(_clientExecutionPlanContext, true);

            // Custom actions are removed before the event receiver, matching the order the
            // commands were built in.
            spBackupPlan.Commands.Add(siteDeleteUserCustomActionsCommand);
            spBackupPlan.Commands.Add(siteDeleteEventReceiverCommand);

            return spBackupPlan;
        }

        internal IExecutionPlan DeactivateSiteCollectionExecutionPlan()
        {
            // Same start as the site deactivation plan, but it targets the site collection and the
            // event receiver step is optional.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            //Initializing SPExecution using clientExecutionPlanContext and then adding the commands to SPExecutionPlan
            SPExecutionPlan spBackupPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The event type is set here too, even when the event receiver command ends up
            // skipped.
            planData.EventType = EventReceiverType.WebProvisioned;

            // The site collection custom actions command is always added; only the event receiver
            // step depends on configuration.
            SPClientCommand siteDeleteUserCustomActionsCommand = Operations.SPSite.Plans.UpdateCommands.RemoveSiteCollectionRibbonUserCustomActionsCommand(_clientExecutionPlanContext, false);

            spBackupPlan.Commands.Add(siteDeleteUserCustomActionsCommand);

            //we need to check the App.config to determine if we need to upload or remove event receivers 
            string appConfigSetting = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["SkipRER"]?.Value;
            // Examples traced: key missing or empty adds the delete command; "false" or "False"
            // adds it; "true" skips it; any other text, such as "yes", makes bool.Parse throw a
            // FormatException and no plan is returned.
            if (string.IsNullOrEmpty(appConfigSetting) || !bool.Parse(appConfigSetting))
            {
                // Built only on this branch, so when the step is skipped no event receiver command
                // exists at all.
                SPClientCommand siteDeleteEventReceiverCommand = Operations.SPSite.Plans.UpdateCommands.DeleteSiteCollectionEventReceiverCommand(_clientExecutionPlanContext, true);
                spBackupPlan.Commands.Add(siteDeleteEventReceiverCommand);
            }

            return spBackupPlan;
        }

        public IExecutionPlan SetListFormsUrlExecutionPlan()
        {
            // Value is converted with ToString before parsing, so a null Value throws a
            // NullReferenceException here, while a non-Guid text such as "abc" makes TryParse fail
            // and leads to the ArgumentException below.
            if (!Guid.TryParse(ServiceObjectHelper.GetProperty(PropertyDefinitions.ListId.Name, _inputProperties).Value.ToString(), out Guid listId))
            {
                // The message comes from the resource string, with "List ID" filled into its
                // placeholder.
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "List ID"));
            }

            // The three form urls are read as strings and passed to SetCTFormUrls unchanged; this
            // method does not check whether any of them is empty.
            string newFormUrl = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.NewFormUrl.Name, _inputProperties);
            string editFormUrl = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.EditFormUrl.Name, _inputProperties);
            string displayFormUrl = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.DisplayFormUrl.Name, _inputProperties);
            // An empty or missing content type id switches the plan to the list's default content
            // type further down.
            string listContentTypeId = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ListContentTypeId.Name, _inputProperties);

            // Both retrieval arrays are stored on PlanData rather than passed to a command
            // directly.
            Expression<Func<ContentType, object>>[] _contentTypeRetrievalsForListWithId = PropertyRetrievals.GetK2AppContentTypeRetrievals();
            Expression<Func<List, object>>[] _listRetrievalsForListWithId = PropertyRetrievals.GetK2AppListRetrievals(); //This retrieves the Content Type ID 

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.ContentTypeRetrievals = _contentTypeRetrievalsForListWithId;
            planData.ListRetrievals = _listRetrievalsForListWithId;

            // The plan is created only after PlanData holds the retrievals, so the context it
            // receives already carries them.
            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // Built first but added third; what counts for the plan is the order of the Add calls
            // below, not the order of construction.
            SPClientCommand findSettingsListCommand = Operations.SPList.Plans.ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, "CALRELIO Settings", false, false);

            // Unlike the call in the XML variant, this lookup passes true as its last argument.
            SPClientCommand getListWithIdCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true);

            // CreateAllItemsQuery gives a CAML query with no filter, so the items command that
            // follows is built against every item of the list it reads.
            CamlQuery camlQuery = CamlQuery.CreateAllItemsQuery();

            planData.CamlQuery = camlQuery;

            // All six optional arguments are null; only the final flag is set, and the query comes
            // from PlanData.CamlQuery assigned just above.
            SPClientCommand getListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // Declared without a value and assigned on exactly one of the two branches below, so
            // it is always set before it is used.
            SPClientCommand setListDefaultContentTypeCommand;

            //If list content type is null or empty, then we need to get the list default content type, otherwise we will need to get content type with its id
            if (string.IsNullOrEmpty(listContentTypeId))
            {
                // Example: ListContentTypeId "" or null takes this branch; any non-empty id such
                // as "0x0100AB" takes the id lookup instead, whether or not that id exists on the
                // list.
                setListDefaultContentTypeCommand = Operations.SPList.Plans.ReadCommands.GetListDefaultContentTypeCommand(_clientExecutionPlanContext, false);
            }
            else
            {
                setListDefaultContentTypeCommand = Operations.SPList.Plans.ReadCommands.GetListContentTypeByIdCommand(_clientExecutionPlanContext, listContentTypeId, false);
            }

            // Both flags are set after the content type command is built and before the form url
            // command, and they stay set on the shared PlanData after this method returns.
            planData.StoreContentTypeOriginalFormUrl = true;
            planData.ResetReadOnlyContentType = true;

            // Receives the three form url strings read from the inputs; it is added last so that
            // every lookup above comes before it.
            SPClientCommand setListNeedUpdateCommand = Operations.SPContentTypes.Plans.UpdateCommands.SetCTFormUrls(_clientExecutionPlanContext, newFormUrl, editFormUrl, displayFormUrl, true);

            // Final order: list by id, content type, settings list, its items, then the form url
            // update.
            spUpdatePlan.Commands.Add(getListWithIdCommand);
            spUpdatePlan.Commands.Add(setListDefaultContentTypeCommand);
            spUpdatePlan.Commands.Add(findSettingsListCommand);
            spUpdatePlan.Commands.Add(getListItemsCommand);
            spUpdatePlan.Commands.Add(setListNeedUpdateCommand);

            return spUpdatePlan;
        }

        public IExecutionPlan SetListFormsUrlFromXmlExecutionPlan()
        {
            // Same List ID check as the plain variant: a null Value throws while converting, and
            // unparsable text raises the ArgumentException.
            if (!Guid.TryParse(ServiceObjectHelper.GetProperty(PropertyDefinitions.ListId.Name, _inputProperties).Value.ToString(), out Guid listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "List ID"));
            }

            // The whole form url set arrives as one XML string; the plan passes it as is and
            // leaves its parsing to the command.
            string formsUrlXml = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.FormsUrlXml.Name, _inputProperties);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            Expression<Func<ContentType, object>>[] contentTypeRetrievals = PropertyRetrievals.GetK2AppContentTypeRetrievals();
            Expression<Func<List, object>>[] listRetrievals = PropertyRetrievals.GetK2AppListRetrievals();
            // Unlike the other form url plans, this one also stores list item retrievals, taken
            // from the list item operations instead of this namespace's PropertyRetrievals.
            Expression<Func<ListItem, object>>[] listItemRetrievals = Operations.SPListItem.Plans.PropertyRetrievals.GetMinimalListItemRetrievals();

            planData.ListItemRetrievals = listItemRetrievals;
            planData.ListRetrievals = listRetrievals;
            planData.ContentTypeRetrievals = contentTypeRetrievals;

            SPClientCommand findSettingsListCommand = Operations.SPList.Plans.ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, "CALRELIO Settings", false, false);

            // Here the last argument is false, where the plain and reset variants pass true.
            SPClientCommand getListWithIdCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, false);

            // The all-items query is shared through PlanData with the items command built next.
            CamlQuery camlQuery = CamlQuery.CreateAllItemsQuery();

            planData.CamlQuery = camlQuery;

            SPClientCommand getListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // No content type lookup is added in this variant; the command goes straight from the
            // settings items to the XML-driven update.
            SPClientCommand setCTFormUrlsFromXmlCommand = Operations.SPContentTypes.Plans.UpdateCommands.SetCTFormUrlFromXmlCommand(_clientExecutionPlanContext, formsUrlXml, true);


            // Order: list by id, settings list, its items, XML form url update.
            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);
            spUpdatePlan.Commands.Add(getListWithIdCommand);
            spUpdatePlan.Commands.Add(findSettingsListCommand);
            spUpdatePlan.Commands.Add(getListItemsCommand);
            spUpdatePlan.Commands.Add(setCTFormUrlsFromXmlCommand);

            return spUpdatePlan;
        }

        public IExecutionPlan RemoveAppExecutionPlan()
        {
            // The app product id must parse as a Guid; a null Value throws while converting and
            // non-Guid text raises the ArgumentException, as for List ID.
            if (!Guid.TryParse(ServiceObjectHelper.GetProperty(PropertyDefinitions.AppProductId.Name, _inputProperties).Value.ToString(), out Guid appProductId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "CALRELIO App ID"));
            }

            // The parsed Guid goes straight to the command factory, and the plan holds this one
            // command.
            SPClientCommand removeAppCommand = Operations.SPSite.Plans.UpdateCommands.RemoveAppCommand(_clientExecutionPlanContext, appProductId, true);

            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);
            spUpdatePlan.Commands.Add(removeAppCommand);

            return spUpdatePlan;
        }

        internal IExecutionPlan AddWebRibbonUserCustomActionsExecutionPlan()
        {
            // Read as an object without ToString, so a null Value is stored on PlanData as null
            // instead of throwing here.
            object k2appSiteUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2AppSiteUrl.Name, this._inputProperties).Value;

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // The PlanData member is spelled K2AppSiteURL, with upper-case URL; the same spelling
            // is used in the site collection variant.
            planData.K2AppSiteURL = k2appSiteUrl;

            // The only command of this plan; the site url reaches it through PlanData, not through
            // an argument.
            SPClientCommand webAddUserCustomActionsCommand = Operations.SPSite.Plans.UpdateCommands.AddWebRibbonUserCustomActionsCommand(_clientExecutionPlanContext, true);

            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);
            spUpdatePlan.Commands.Add(webAddUserCustomActionsCommand);

            return spUpdatePlan;
        }

        internal IExecutionPlan AddSiteCollRibbonUserCustomActionsExecutionPlan()
        {
            // Same input handling as the web variant: the raw Value, possibly null, is put on
            // PlanData.
            object k2appSiteUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2AppSiteUrl.Name, this._inputProperties).Value;

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.K2AppSiteURL = k2appSiteUrl;

            // Site collection counterpart of the web command, again the only command of its plan.
            SPClientCommand siteAddUserCustomActionsCommand = Operations.SPSite.Plans.UpdateCommands.AddSiteCollRibbonUserCustomActionsCommand(_clientExecutionPlanContext, true);

            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);
            spUpdatePlan.Commands.Add(siteAddUserCustomActionsCommand);

            return spUpdatePlan;
        }

        internal IExecutionPlan UploadK2WebPartsExecutionPlan()
        {
            // Unlike the custom action plans, this calls ToString on the Value, so a missing value
            // throws here and the url is passed to each upload command directly.
            string k2AppSiteUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2AppSiteUrl.Name, this._inputProperties).Value.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;

            //This will make sure the chaining is on for these commands.
            planData.IsChained = true;
            // A new SPClientCommandChain is assigned on every call, so a chain left on PlanData by
            // an earlier call on this context is replaced.
            planData.UploadK2WebPartChain = new SPClientCommandChain();

            SPExecutionPlan spUpdatePlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // ChainPosition is set just before each command is built: 0 for the first upload and 1
            // for the second, and after the method returns PlanData holds 1.
            planData.ChainPosition = 0;
            // UpdateCommands here resolves to this namespace's own factory, not the SPSite one
            // named in full elsewhere.
            SPClientCommand uploadK2WorklistWebPartCommand = UpdateCommands.UploadK2WebPartCommand(_clientExecutionPlanContext, "CALRELIO Worklist", k2AppSiteUrl, true);
            uploadK2WorklistWebPartCommand.IsChained = true; //Must be chained, this is indicated by the command position number
            spUpdatePlan.Commands.Add(uploadK2WorklistWebPartCommand);

            planData.ChainPosition = 1;
            // The second web part upload uses the same site url and true flag; only its title and
            // chain position differ.
            SPClientCommand uploadSolsaTixViewerWebPartCommand = UpdateCommands.UploadK2WebPartCommand(_clientExecutionPlanContext, "CALRELIO SmartForms Viewer", k2AppSiteUrl, true);
            uploadSolsaTixViewerWebPartCommand.IsChained = true; //Must be chained, this is indicated by the command position number

            // Two commands in all, added in chain order 0 then 1.
            spUpdatePlan.Commands.Add(uploadSolsaTixViewerWebPartCommand);

            return spUpdatePlan;
        }

        internal IExecutionPlan GetK2TrackingSettingsExecutionPlan()
        {
            //Set up the parameters for the list to be found
            dynamic planData = _clientExecutionPlanContext.PlanData;
            // List creation settings go on PlanData; this plan sets the template and quick launch
            // options but no ListBaseType.
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;

            // One condition, Hidden equal to true, handed to the list creation command together
            // with the field definitions.
            List<QueryField> trackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Both columns are required single-line Note fields without rich text: SiteCollURL and
            // K2URL.
            List<string> trackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='SiteCollURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            // The list title "CALRELIO Tracking" is repeated in each tracking plan and in the
            // navigation commands; all copies must match for the steps to refer to one list.
            SPClientCommand createK2TrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", trackingListQueryFields, trackingListFieldXmls, true);

            // Sets the built-in Title column's Required attribute to "false", given as a string in
            // the attribute dictionary.
            SPClientCommand k2TrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            // Recent navigation nodes are fetched by the list title and then handed to the remove
            // command that follows, which uses the same title.
            SPClientCommand k2TrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Tracking", true);

            SPClientCommand k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Tracking", false);

            // The all-items query is assigned after the list commands are built and before the
            // items command.
            planData.CamlQuery = CamlQuery.CreateAllItemsQuery();

            SPClientCommand getK2TrackingListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // Order: ensure list, relax Title, read recent nodes, remove the list node, read every
            // item.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2TrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2TrackingListItemsCommand);
            return getK2SettingsPlan;
        }

        internal IExecutionPlan GetK2TrackingSettingExecutionPlan()
        {
            // Site collection url is required: a null Value throws while converting to a string.
            string siteCollectionUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.SiteCollectionUrl.Name, this._inputProperties).Value.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.SiteCollectionUrl = siteCollectionUrl;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            // This and the later tracking plans also set ListBaseType, which the all-items
            // tracking plan leaves unset.
            planData.ListBaseType = BaseType.GenericList;

            // Same Hidden condition as every other tracking and settings list in this class.
            List<QueryField> trackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Same two column definitions as the other CALRELIO Tracking plans.
            List<string> trackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='SiteCollURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            // Same list creation call as in the other tracking plans.
            SPClientCommand createK2TrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", trackingListQueryFields, trackingListFieldXmls, true);

            SPClientCommand k2TrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            SPClientCommand k2TrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Tracking", true);

            SPClientCommand k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Tracking", false);

            // Looks up the item whose SiteCollURL field equals the given url, instead of reading
            // every item; no CAML query is set for it.
            SPClientCommand getK2TrackingSettingCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByFieldTitleCommand(_clientExecutionPlanContext, "SiteCollURL", siteCollectionUrl, true, true);

            // Order matches the all-items plan except that the final step reads the single
            // matching item.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2TrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2TrackingSettingCommand);
            return getK2SettingsPlan;
        }

        internal IExecutionPlan GetK2TrackingSettingsForK2ServerExecutionPlan()
        {
            // The CALRELIO URL is required here; it goes to PlanData only, and the final read
            // takes no filter argument.
            string k2Url = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2Url.Name, this._inputProperties).Value.ToString();

            // K2Url is stored even though the list is then read with the all-items query built
            // further down.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.K2Url = k2Url;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> trackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Same two columns as the other tracking plans.
            List<string> trackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='SiteCollURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            SPClientCommand createK2TrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", trackingListQueryFields, trackingListFieldXmls, true);

            SPClientCommand k2TrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            SPClientCommand k2TrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Tracking", true);

            SPClientCommand k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Tracking", false);

            // All items are read; this plan adds no filter on K2URL of its own.
            planData.CamlQuery = CamlQuery.CreateAllItemsQuery();

            SPClientCommand getK2TrackingSettingsForK2ServerCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // Same order as the all-items tracking plan.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2TrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2TrackingSettingsForK2ServerCommand);
            return getK2SettingsPlan;
        }

        /// <summary>
        /// Deletes the tracking items for a site collection. When a CALRELIO URL is also given, only
        /// items that match both URLs are deleted.
        /// </summary>
        internal IExecutionPlan RemoveK2TrackingSettingExecutionPlan()
        {
            // Site collection url is required and throws on a null Value; the CALRELIO URL below
            // is optional because of the null-conditional.
            string siteCollectionUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.SiteCollectionUrl.Name, this._inputProperties).Value.ToString();
            // A null Value yields a null k2Url, which the check further down treats the same as an
            // empty string.
            string k2Url = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2Url.Name, this._inputProperties).Value?.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // Only SiteCollectionUrl is stored on PlanData; k2Url goes only into the field filter.
            planData.SiteCollectionUrl = siteCollectionUrl;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> trackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            List<string> trackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='SiteCollURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            SPClientCommand createK2TrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", trackingListQueryFields, trackingListFieldXmls, true);

            SPClientCommand k2TrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            List<RuntimeField> trackingSettingFields = new List<RuntimeField>
            {
                new RuntimeField("SiteCollURL", siteCollectionUrl)
            };

            // With no CALRELIO URL, the filter is SiteCollURL alone, so every server link for that
            // site collection matches and is deleted. With both URLs, only that single pairing
            // matches.
            if (!string.IsNullOrEmpty(k2Url))
            {
                // Added after the site collection field, so the filter list keeps SiteCollURL
                // first.
                trackingSettingFields.Add(new RuntimeField("K2URL", k2Url));
            }

            // Built through ReadCommands although its variable name speaks of removal; it reads
            // the matching items and the delete command comes last.
            SPClientCommand removeSiteCollectionK2TrackingSetting = Operations.SPListItem.Plans.ReadCommands.GetListItemsByFieldsCommand(_clientExecutionPlanContext, trackingSettingFields, true);

            SPClientCommand k2TrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Tracking", true);

            SPClientCommand k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Tracking", false);

            // Takes only the context; it receives no item list as an argument.
            SPClientCommand removeK2TrackingSetting = Operations.SPListItem.Plans.DeleteCommands.DeleteListItemsCommand(_clientExecutionPlanContext);


            // Order: ensure list, relax Title, read matching items, read recent nodes, remove list
            // node, delete items.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2TrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(removeSiteCollectionK2TrackingSetting);
            getK2SettingsPlan.Commands.Add(k2TrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2TrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(removeK2TrackingSetting);
            return getK2SettingsPlan;
        }

        internal IExecutionPlan GetK2ServerTrackingSettingsExecutionPlan()
        {
            // The K2S Tracking list plans set the same creation options as the CALRELIO Tracking
            // ones.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;

            List<QueryField> K2STrackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Four columns here, including an optional VanityURL; the other K2S Tracking plans in
            // this class define three and leave it out.
            List<string> K2STrackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='Default' Required='false' Type='Boolean' />",
                "<Field DisplayName='SFRuntimeURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='VanityURL' Required='false' Type='Note' RichText='false' NumLines='1' />"
            };

            // The title "K2S Tracking" must match the navigation commands below and the other
            // server tracking plans.
            SPClientCommand createK2STrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "K2S Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", K2STrackingListQueryFields, K2STrackingListFieldXmls, true);

            SPClientCommand k2STrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            SPClientCommand k2STrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "K2S Tracking", true);

            SPClientCommand k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "K2S Tracking", false);

            // Every server item is read, with no filter on K2URL.
            planData.CamlQuery = CamlQuery.CreateAllItemsQuery();

            SPClientCommand getK2STrackingListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // Same five-step order as the CALRELIO Tracking all-items plan.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2STrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2STrackingListItemsCommand);
            return getK2SettingsPlan;
        }

        internal IExecutionPlan GetK2ServerTrackingSettingExecutionPlan()
        {
            // A null CALRELIO URL Value throws while converting, so the single-item lookup always
            // gets a non-null string.
            string k2Url = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2Url.Name, this._inputProperties).Value.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.K2Url = k2Url;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> K2STrackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Three columns, without VanityURL; Default is the only optional one and the only
            // Boolean.
            List<string> K2STrackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='Default' Required='false' Type='Boolean' />",
                "<Field DisplayName='SFRuntimeURL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            SPClientCommand createK2STrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "K2S Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", K2STrackingListQueryFields, K2STrackingListFieldXmls, true);

            SPClientCommand k2STrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            SPClientCommand k2STrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "K2S Tracking", true);

            SPClientCommand k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "K2S Tracking", false);

            // Finds the server item whose K2URL field equals the given url.
            SPClientCommand getK2STrackingSettingCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByFieldTitleCommand(_clientExecutionPlanContext, "K2URL", k2Url, true, true);

            // Order: ensure list, relax Title, read recent nodes, remove list node, read the item
            // for the url.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2STrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2STrackingSettingCommand);
            return getK2SettingsPlan;
        }

        /// <summary>
        /// Deletes the server tracking item for the given CALRELIO URL and then updates the Default
        /// flag on the remaining items.
        /// </summary>
        internal IExecutionPlan RemoveK2ServerTrackingSettingExecutionPlan()
        {
            // The CALRELIO URL is required; its Value must not be null.
            string k2Url = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2Url.Name, this._inputProperties).Value.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // Stored on PlanData as well as passed to the lookup command.
            planData.K2Url = k2Url;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> K2STrackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            List<string> K2STrackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='Default' Required='false' Type='Boolean' />",
                "<Field DisplayName='SFRuntimeURL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            SPClientCommand createK2STrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "K2S Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", K2STrackingListQueryFields, K2STrackingListFieldXmls, true);

            SPClientCommand k2STrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, false);

            // The lookup is built before the navigation commands and is added right after the
            // Title update, ahead of them.
            SPClientCommand getK2STrackingSettingCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemByFieldTitleCommand(_clientExecutionPlanContext, "K2URL", k2Url, true, true);

            SPClientCommand k2STrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "K2S Tracking", true);

            SPClientCommand k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "K2S Tracking", false);

            // Named through the SPListItem namespace directly, without the Operations prefix used
            // elsewhere; both arguments are true.
            SPClientCommand removeK2STrackingSettingCommand = SPListItem.Plans.DeleteCommands.DeleteListItemCommand(_clientExecutionPlanContext, true, true);

            // Set to false before the default update command is built, so every plan built here
            // starts the Default reassignment with that flag false.
            planData.HasSetNewDefaultListItem = false;
            // Added after the delete, so the Default flag is updated once the item for this url is
            // gone.
            SPClientCommand removeDefaultFromK2S = SPListItem.Plans.UpdateCommands.UpdateDefaultListItemCommand(_clientExecutionPlanContext, true);


            // Order: ensure list, relax Title, find the item, read recent nodes, remove list node,
            // delete the item, update Default.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2STrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(getK2STrackingSettingCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(removeK2STrackingSettingCommand);
            getK2SettingsPlan.Commands.Add(removeDefaultFromK2S);
            return getK2SettingsPlan;
        }

        internal IExecutionPlan CreateOrUpdateK2ServerTrackingSettingExecutionPlan()
        {
            // CALRELIO URL and runtime url are required and throw on a null Value; the default
            // server flag is optional.
            string k2Url = ServiceObjectHelper.GetProperty(PropertyDefinitions.K2Url.Name, this._inputProperties).Value.ToString();
            // Kept as a string, possibly null, and passed to EnsureDefaultValueCommand without
            // being parsed here.
            string defaultServer = ServiceObjectHelper.GetProperty(PropertyDefinitions.DefaultServer.Name, this._inputProperties).Value?.ToString();
            string smartFormsRuntimeUrl = ServiceObjectHelper.GetProperty(PropertyDefinitions.SmartFormsRuntimeUrl.Name, this._inputProperties).Value.ToString();

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.K2Url = k2Url;
            // Stored on PlanData only; no command below takes the runtime url as an argument.
            planData.SmartFormsRuntimeUrl = smartFormsRuntimeUrl;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> K2STrackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // Same three columns as the other server tracking plans, with the XML written without
            // a space before the closing slash.
            List<string> K2STrackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1'/>",
                "<Field DisplayName='Default' Required='false' Type='Boolean'/>",
                "<Field DisplayName='SFRuntimeURL' Required='true' Type='Note' RichText='false' NumLines='1'/>"
            };

            SPClientCommand createK2STrackingListCommand = Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "K2S Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", K2STrackingListQueryFields, K2STrackingListFieldXmls, true);

            // The Title update and the navigation removal pass true here, where the read and
            // remove server plans pass false.
            SPClientCommand k2STrackingListUpdateTitleFieldCommand = Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, true);

            SPClientCommand k2STrackingListGetRecentNavigationNodesCommand = Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "K2S Tracking", true);

            SPClientCommand k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand = Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "K2S Tracking", true);

            // All items are loaded first, so that the item for this CALRELIO URL can be picked from
            // them and the default can be checked across every server.
            planData.CamlQuery = CamlQuery.CreateAllItemsQuery();

            SPClientCommand getK2STrackingListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);

            // Receives the CALRELIO URL so that its item can be picked out of the items loaded by
            // the previous command.
            SPClientCommand getSpecificListItemCommand = UpdateCommands.GetSpecificListItemCommand(_clientExecutionPlanContext, k2Url, true);

            // Placed between picking the item and writing it, so Default is settled before the
            // create or update command runs.
            SPClientCommand ensureDefaultValueSetCommand = UpdateCommands.EnsureDefaultValueCommand(_clientExecutionPlanContext, defaultServer, true);

            // Keyed by the K2Url property name, so an existing item for that server is updated and
            // a missing one is created.
            SPClientCommand createOrUpdateK2ServerTrackingSettingCommand = UpdateCommands.CreateOrUpdateK2ListItemCollectionCommand(_clientExecutionPlanContext, "K2S Tracking", PropertyDefinitions.K2Url.Name, true);

            // Eight commands: ensure list, relax Title, read recent nodes, remove list node, read
            // all items, pick the item, settle Default, create or update.
            SPExecutionPlan getK2SettingsPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            getK2SettingsPlan.Commands.Add(createK2STrackingListCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListUpdateTitleFieldCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListGetRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(k2STrackingListRemoveListNodeFromRecentNavigationNodesCommand);
            getK2SettingsPlan.Commands.Add(getK2STrackingListItemsCommand);
            getK2SettingsPlan.Commands.Add(getSpecificListItemCommand);
            getK2SettingsPlan.Commands.Add(ensureDefaultValueSetCommand);
            getK2SettingsPlan.Commands.Add(createOrUpdateK2ServerTrackingSettingCommand);
            return getK2SettingsPlan;
        }

        /// <summary>
        /// Builds the Title/Value items for the settings list, one dictionary entry per setting
        /// keyed by its property name, with Title holding that name and Value the input text; any
        /// setting whose input is null or empty is left out, so the result holds between zero and
        /// nine entries.
        /// </summary>
        private IDictionary<string, IList<RuntimeField>> BuildK2HiddenListCreateOrUpdateFields()
        {
            IDictionary<string, IList<RuntimeField>> resultDictionary = new Dictionary<string, IList<RuntimeField>>();

            //Smartforms Runtime URL
            IList<RuntimeField> smartFormsRuntimeURLFields = new List<RuntimeField>();

            // The Title field holds the property's own name, so the items are told apart by
            // setting name, not by value.
            RuntimeField smartFormsRuntimeURLTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SmartFormsRuntimeUrl.Name);

            // GetPropertyValue returns the input as a string, and that string becomes the Value
            // field.
            RuntimeField smartFormsRuntimeURLValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SmartFormsRuntimeUrl.Name, _inputProperties));

            smartFormsRuntimeURLFields.Add(smartFormsRuntimeURLTitleField);
            smartFormsRuntimeURLFields.Add(smartFormsRuntimeURLValueField);

            if (!string.IsNullOrEmpty(smartFormsRuntimeURLValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SmartFormsRuntimeUrl.Name, smartFormsRuntimeURLFields);
            }

            //Solution Designers
            IList<RuntimeField> solutionDesignersFields = new List<RuntimeField>();

            RuntimeField solutionDesignersTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SolutionDesigners.Name);

            RuntimeField solutionDesignersValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SolutionDesigners.Name, _inputProperties));

            solutionDesignersFields.Add(solutionDesignersTitleField);
            solutionDesignersFields.Add(solutionDesignersValueField);

            // Same rule for every block below: the fields are always built, but the entry is added
            // only when its value text is non-empty.
            if (!string.IsNullOrEmpty(solutionDesignersValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SolutionDesigners.Name, solutionDesignersFields);
            }

            //Solution Participants
            IList<RuntimeField> solutionParticipantsFields = new List<RuntimeField>();

            RuntimeField solutionParticipantsTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SolutionParticipants.Name);

            RuntimeField solutionParticipantsValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SolutionParticipants.Name, _inputProperties));

            solutionParticipantsFields.Add(solutionParticipantsTitleField);
            solutionParticipantsFields.Add(solutionParticipantsValueField);

            // This check leaves out the null-conditional on the field itself; the field is created
            // just above, so it is never null at this point.
            if (!string.IsNullOrEmpty(solutionParticipantsValueField.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SolutionParticipants.Name, solutionParticipantsFields);
            }

            //Smartforms Runtime Field Name
            IList<RuntimeField> smartFormsRuntimeFieldNameFields = new List<RuntimeField>();

            RuntimeField smartFormsRuntimeFieldNameTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SmartFormsRuntimeFieldName.Name);

            RuntimeField smartFormsRuntimeFieldNameValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SmartFormsRuntimeFieldName.Name, _inputProperties));

            smartFormsRuntimeFieldNameFields.Add(smartFormsRuntimeFieldNameTitleField);
            smartFormsRuntimeFieldNameFields.Add(smartFormsRuntimeFieldNameValueField);

            if (!string.IsNullOrEmpty(smartFormsRuntimeFieldNameValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SmartFormsRuntimeFieldName.Name, smartFormsRuntimeFieldNameFields);
            }

            //Smartforms Designer Field Name
            IList<RuntimeField> smartFormsDesignerFieldName = new List<RuntimeField>();

            RuntimeField smartFormsDesignerFieldNameTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SmartFormsDesignerFieldName.Name);

            RuntimeField smartFormsDesignerFieldNameValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SmartFormsDesignerFieldName.Name, _inputProperties));

            smartFormsDesignerFieldName.Add(smartFormsDesignerFieldNameTitleField);
            smartFormsDesignerFieldName.Add(smartFormsDesignerFieldNameValueField);

            if (!string.IsNullOrEmpty(smartFormsDesignerFieldNameValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SmartFormsDesignerFieldName.Name, smartFormsDesignerFieldName);
            }

            //ApplicationFullControl
            IList<RuntimeField> applicationFullControlFields = new List<RuntimeField>();

            RuntimeField applicationFullControlTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.ApplicationFullControl.Name);

            RuntimeField applicationFullControlValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ApplicationFullControl.Name, _inputProperties));

            applicationFullControlFields.Add(applicationFullControlTitleField);
            applicationFullControlFields.Add(applicationFullControlValueField);

            // ApplicationFullControl is stored as the raw input text, not parsed to a bool as
            // EnsureK2ApplicationForms does.
            if (!string.IsNullOrEmpty(applicationFullControlValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.ApplicationFullControl.Name, applicationFullControlFields);
            }

            //FormsBaseUrl
            IList<RuntimeField> formsBaseUrlFields = new List<RuntimeField>();

            RuntimeField formsBaseUrlTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.FormsBaseUrl.Name);

            RuntimeField formsBaseUrlValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.FormsBaseUrl.Name, _inputProperties));

            formsBaseUrlFields.Add(formsBaseUrlTitleField);
            formsBaseUrlFields.Add(formsBaseUrlValueField);

            if (!string.IsNullOrEmpty(formsBaseUrlValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.FormsBaseUrl.Name, formsBaseUrlFields);
            }

            //ApplicationVersion
            IList<RuntimeField> applicationVersionFields = new List<RuntimeField>();
            RuntimeField applicationVersionTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.ApplicationVersion.Name);

            RuntimeField applicationVersionValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ApplicationVersion.Name, _inputProperties));

            applicationVersionFields.Add(applicationVersionTitleField);
            applicationVersionFields.Add(applicationVersionValueField);

            // ApplicationVersion is written as text; no format is checked here.
            if (!string.IsNullOrEmpty(applicationVersionValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.ApplicationVersion.Name, applicationVersionFields);
            }

            //SiteCollectionAutoActivate
            IList<RuntimeField> siteCollectionAutoActivateFields = new List<RuntimeField>();

            RuntimeField siteCollectionAutoActivatTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.SiteCollectionAutoActivate.Name);

            RuntimeField siteCollectionAutoActivateValueField = new RuntimeField("Value", "Text", false, false, ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SiteCollectionAutoActivate.Name, _inputProperties));

            siteCollectionAutoActivateFields.Add(siteCollectionAutoActivatTitleField);
            siteCollectionAutoActivateFields.Add(siteCollectionAutoActivateValueField);

            // The last of the nine settings; all nine use the same Title/Value shape.
            if (!string.IsNullOrEmpty(siteCollectionAutoActivateValueField?.Value?.ToString()))
            {
                resultDictionary.Add(PropertyDefinitions.SiteCollectionAutoActivate.Name, siteCollectionAutoActivateFields);
            }


            // An empty dictionary is returned when every input is empty; the caller passes it on
            // as is.
            return resultDictionary;
        }

        /// <summary>
        /// Builds the two form settings, full control and forms base url, as Title/Value items and
        /// puts them on PlanData under the backup or the regular names; the command it returns
        /// receives null fields, so the dictionary reaches it only through PlanData.
        /// </summary>
        private SPClientCommand SetApplicationSettingsListValuesForForms(bool fullControlApp, string formsBaseUrlValue, bool useBackupPlan)
        {
            dynamic contextPlanData = _clientExecutionPlanContext.PlanData;
            // Unlike BuildK2HiddenListCreateOrUpdateFields, both entries are always added, even
            // when the url is null or empty.
            IDictionary<string, IList<RuntimeField>> runtimeFields = new Dictionary<string, IList<RuntimeField>>();

            IList<RuntimeField> FullControlAppRuntimeFields = new List<RuntimeField>();
            RuntimeField fullControlAppTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.ApplicationFullControl.Name);
            // The bool itself is given as the field value, not converted to text first.
            RuntimeField fullControlAppValueField = new RuntimeField("Value", "Text", false, false, fullControlApp);
            FullControlAppRuntimeFields.Add(fullControlAppTitleField);
            FullControlAppRuntimeFields.Add(fullControlAppValueField);
            runtimeFields.Add(PropertyDefinitions.ApplicationFullControl.Name, FullControlAppRuntimeFields);

            IList<RuntimeField> FormsBaseUrlRuntimeFields = new List<RuntimeField>();
            RuntimeField formsBaseUrlTitleField = new RuntimeField("Title", "Text", false, false, PropertyDefinitions.FormsBaseUrl.Name);
            RuntimeField formsBaseUrlValueField = new RuntimeField("Value", "Text", false, false, formsBaseUrlValue);
            FormsBaseUrlRuntimeFields.Add(formsBaseUrlTitleField);
            FormsBaseUrlRuntimeFields.Add(formsBaseUrlValueField);
            runtimeFields.Add(PropertyDefinitions.FormsBaseUrl.Name, FormsBaseUrlRuntimeFields);

            //This is used by the back out plan and does require some additional data
            if (useBackupPlan)
            {
                contextPlanData.BackupPlanFullControlApp = fullControlApp;
                contextPlanData.BackupPlanFormsBaseUrlValue = formsBaseUrlValue;
                contextPlanData.BackupPlanCreateOrUpdateFields = runtimeFields;
            }
            else
            {
                contextPlanData.FullControlApp = fullControlApp;
                contextPlanData.FormsBaseUrlValue = formsBaseUrlValue;
                contextPlanData.CreateOrUpdateFields = runtimeFields;
            }

            // Keyed by Title on "CALRELIO Settings"; passes null for the fields and two further
            // trailing nulls.
            return SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.CreateCommands.CreateOrUpdateListItemCollectionCommand(_clientExecutionPlanContext, "CALRELIO Settings", null, "Title", true, null, null);
        }
    

        /// <summary>
        /// Ensures the hidden settings list, then writes the settings (those of the inputs when
        /// none are given) as Title/Value items and marks the cached settings stale.
        /// </summary>
        internal IExecutionPlan EnsureK2SettingsListExecutionPlan(IDictionary<string, IList<RuntimeField>> createOrUpdateFields)
        {
            // Starts from the three commands that ensure the settings list, then adds the write
            // and the stale flag after them.
            var settingsPlan = EnsureSettingsListPlan();
            // Example: passing null builds the fields from the inputs; passing an empty dictionary
            // uses it as is, and nothing is read from the inputs.
            settingsPlan.Commands.Add(SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.CreateCommands.CreateOrUpdateListItemCollectionCommand(_clientExecutionPlanContext, "CALRELIO Settings", createOrUpdateFields ?? BuildK2HiddenListCreateOrUpdateFields(), "Title", true));
            // The site url comes from the context, not from the inputs, and this command is added
            // after the write.
            settingsPlan.Commands.Add(ReadCommands.FlagK2SettingsListForDirtyCommand(_clientExecutionPlanContext, _clientExecutionPlanContext.Context.SiteUrl, true));
            return settingsPlan;
        }

        /// <summary>
        /// Ensures the hidden settings list, then writes whether the app has full control and the
        /// base url of its forms, which the method returns.
        /// </summary>
        internal IExecutionPlan EnsureK2ApplicationForms()
        {
            // TryParse leaves false on failure, so "yes", "" or a null value all count as false;
            // "True" and "true" give true.
            bool fullControlApp;
            bool.TryParse(ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ApplicationFullControl.Name, _inputProperties), out fullControlApp);
            // The base url is passed on without any check; an empty value is still written.
            string formsBaseUrlValue = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.FormsBaseUrl.Name, _inputProperties);

            // Same list setup as EnsureK2SettingsListExecutionPlan, followed by the two form
            // settings instead of the full settings set.
            var settingsPlan = EnsureSettingsListPlan();
            // Passing false stores the values on the regular PlanData names, not the backup ones.
            settingsPlan.Commands.Add(SetApplicationSettingsListValuesForForms(fullControlApp, formsBaseUrlValue, false));
            settingsPlan.Commands.Add(ReadCommands.FlagK2SettingsListForDirtyCommand(_clientExecutionPlanContext, _clientExecutionPlanContext.Context.SiteUrl, true));
            return settingsPlan;
        }

        /// <summary>
        /// Same flow as SetListFormsUrlExecutionPlan, ending with the reset of the content type's
        /// form urls to those it had before the app set them.
        /// </summary>
        public IExecutionPlan ResetListFormsUrlExecutionPlan()
        {
            // Here the null-conditional sends a null Value into TryParse as null, which fails and
            // raises the ArgumentException instead of a NullReferenceException.
            if (!Guid.TryParse(ServiceObjectHelper.GetProperty(PropertyDefinitions.ListId.Name, _inputProperties).Value?.ToString(), out Guid listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, "List ID"));
            }

            // Same content type choice as when setting the urls: empty gives the list default,
            // otherwise the id lookup.
            string listContentTypeId = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ListContentTypeId.Name, _inputProperties);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.ContentTypeRetrievals = PropertyRetrievals.GetK2AppContentTypeRetrievals();
            planData.ListRetrievals = PropertyRetrievals.GetK2AppListRetrievals();
            // Set to false explicitly here; the set plans leave IgnoreMissingList untouched.
            planData.IgnoreMissingList = false;
            // Unlike the set plan, StoreContentTypeOriginalFormUrl is not set; only
            // ResetReadOnlyContentType is.
            planData.ResetReadOnlyContentType = true;

            SPClientCommand getListWithIdCommand = Operations.SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true);
            // The conditional picks the same two content type lookups as the if/else in
            // SetListFormsUrlExecutionPlan.
            SPClientCommand getContentTypeCommand = string.IsNullOrEmpty(listContentTypeId)
                ? Operations.SPList.Plans.ReadCommands.GetListDefaultContentTypeCommand(_clientExecutionPlanContext, false)
                : Operations.SPList.Plans.ReadCommands.GetListContentTypeByIdCommand(_clientExecutionPlanContext, listContentTypeId, false);
            SPClientCommand findSettingsListCommand = Operations.SPList.Plans.ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, "CALRELIO Settings", false, false);
            // Assigned after the settings list command is built and before the items command,
            // matching the set plan.
            planData.CamlQuery = CamlQuery.CreateAllItemsQuery();
            SPClientCommand getListItemsCommand = Operations.SPListItem.Plans.ReadCommands.GetListItemsCommand(_clientExecutionPlanContext, null, null, null, null, null, null, true);
            // Built directly from the ResetFormUrls function of ContentTypeFunctions, wrapped as a
            // void query, instead of through a command factory.
            SPClientCommand resetFormUrlsCommand = new SPClientCommand(true, new SourceCode.SharePoint15.Client.CSOMFunctions.RunVoidQuery(new SourceCode.SharePoint15.Client.CSOMFunctions.ContentTypeFunctions().ResetFormUrls), _clientExecutionPlanContext);

            // The collection initializer adds the five commands in the listed order, the same as
            // the Add calls in the set plan with the url update replaced by the reset.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListWithIdCommand, getContentTypeCommand, findSettingsListCommand, getListItemsCommand, resetFormUrlsCommand }
            };
        }

        /// <summary>
        /// Adds or updates the tracking item that pairs a site collection with a CALRELIO URL,
        /// keyed by the site collection. Both urls are required; the executable object reports a
        /// missing one.
        /// </summary>
        internal IExecutionPlan CreateOrUpdateK2TrackingSettingExecutionPlan()
        {
            // GetPropertyValue returns strings, so a missing url arrives here as a string that may
            // be null, without an exception at this point.
            string siteCollectionUrl = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.SiteCollectionUrl.Name, _inputProperties);
            string k2Url = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.K2Url.Name, _inputProperties);

            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.SiteCollectionUrl = siteCollectionUrl;
            planData.K2Url = k2Url;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> trackingListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            List<string> trackingListFieldXmls = new List<string>()
            {
                "<Field DisplayName='SiteCollURL' Required='true' Type='Note' RichText='false' NumLines='1' />",
                "<Field DisplayName='K2URL' Required='true' Type='Note' RichText='false' NumLines='1' />"
            };

            // A dictionary key cannot be null, so a null site collection url is keyed as an empty
            // string while its SiteCollURL field keeps the null.
            IDictionary<string, IList<RuntimeField>> trackingSettingFields = new Dictionary<string, IList<RuntimeField>>
            {
                {
                    siteCollectionUrl ?? string.Empty,
                    new List<RuntimeField>
                    {
                        new RuntimeField("SiteCollURL", "Note", false, false, siteCollectionUrl),
                        new RuntimeField("K2URL", "Note", false, false, k2Url)
                    }
                }
            };

            // Five commands: ensure list, relax Title, read recent nodes, remove list node, create
            // or update keyed on SiteCollURL; the last four pass true.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Tracking", string.Empty, QuickLaunchOptions.Off, true, "Custom List", trackingListQueryFields, trackingListFieldXmls, true),
                    Operations.SPList.Plans.UpdateCommands.UpdateListColumnCommand(_clientExecutionPlanContext, "Title", new Dictionary<string, string>() { { "Required", "false" } }, true),
                    Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Tracking", true),
                    Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Tracking", true),
                    Operations.SPListItem.Plans.CreateCommands.CreateOrUpdateListItemCollectionCommand(_clientExecutionPlanContext, "CALRELIO Tracking", trackingSettingFields, "SiteCollURL", true)
                }
            };
        }

        /// <summary>
        /// The commands that ensure the hidden settings list, whose items are Title/Value pairs,
        /// and keep it off the recent navigation.
        /// </summary>
        private SPExecutionPlan EnsureSettingsListPlan()
        {
            // Sets the same list creation options as the tracking plans, with ListBaseType
            // included.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.ListTemplateType = ListTemplateType.GenericList;
            planData.ListQuickLaunchOptions = QuickLaunchOptions.Off;
            planData.ListBaseType = BaseType.GenericList;

            List<QueryField> settingsListQueryFields = new List<QueryField>()
            {
                new QueryField() { PropertyName = "Hidden", PropertyValue = true, QueryFieldOperator = QueryFieldOperator.Equal }
            };

            // The only extra column is an optional single-line Value Note; the setting name lives
            // in the built-in Title column.
            List<string> settingsListFieldXmls = new List<string>()
            {
                "<Field DisplayName='Value' Required='false' Type='Note' RichText='false' NumLines='1' />"
            };

            // Callers append their own commands to this plan, so these three always run ahead of
            // the settings writes.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    Operations.SPList.Plans.CreateCommands.CreateListCommand(_clientExecutionPlanContext, "CALRELIO Settings", string.Empty, QuickLaunchOptions.Off, true, "Custom List", settingsListQueryFields, settingsListFieldXmls, true),
                    Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, "CALRELIO Settings", true),
                    Operations.SPSite.Plans.UpdateCommands.RemoveListNodeFromRecentNavigationNode(_clientExecutionPlanContext, "CALRELIO Settings", true)
                }
            };
        }
    }
}
