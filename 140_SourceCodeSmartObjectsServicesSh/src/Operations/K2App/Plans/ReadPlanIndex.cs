/*
 * Builds SharePoint execution plans for the app-level read methods. Each public method reads its
 * inputs from the property list given at construction and checks identifiers such as the list id.
 * It writes retrieval settings or flags into the shared context's PlanData, then returns an
 * SPExecutionPlan whose Commands are listed in the order they are added. Several methods hand off
 * to the list, user and group plan indexes. Six methods share one private list-reading plan.
 * PlanData is written before the commands that receive the same context are created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans
{
    using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
    /// <summary>
    /// One instance can build any of its plans. Each build writes to the one shared PlanData, so
    /// building a second plan from the same context overwrites values such as ListRetrievals and
    /// IgnoreMissingList that the first one set.
    /// </summary>
    public class ReadPlanIndex
    {
        #region --[ Members ]------------------------------------------------------------------

        /// <summary>
        /// Input properties that every plan method reads its identifiers and options from. The list
        /// is kept as given.
        /// </summary>
        private IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> _inputProperties;
        /// <summary>
        /// Passed to every command and plan created here. Its PlanData carries the retrievals, ids
        /// and flags these methods set.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        #endregion

        #region --[ Constructors ]-------------------------------------------------------------

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<SourceCode.SmartObjects.Services.ServiceSDK.Objects.Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        #endregion

        /// <summary>
        /// Get a List as a form
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetListFormsUrlExecutionPlan()
        {
            // The content type id and name are both optional. Together they choose which content
            // type command joins the plan.
            string contentTypeId = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ListContentTypeId.Name, _inputProperties);
            string contentTypeName = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ListContentTypeName.Name, _inputProperties);

            Guid listId;

            // ListId is required. Missing or non-GUID text, for example "abc", fails TryParse and
            // throws an ArgumentException that names the property's display name.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.ListId.Name), out listId))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.ListId.DisplayName));
            }

            //Select our expressed parameters, ensuring we don't retrieve any more than necessary.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetK2AppListRetrievals();

            // Created after ListRetrievals is set, so the list command receives a context that
            // already holds the app list retrievals.
            SPClientCommand getListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true);

            SPClientCommand getContentTypeCmd;

            // The id takes precedence over the name, and the name is ignored when both are given.
            // When both are null or empty, the list's default content type is read instead.
            if (!string.IsNullOrEmpty(contentTypeId))
            {
                getContentTypeCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListContentTypeByIdCommand(_clientExecutionPlanContext, contentTypeId, true);
            }
            else if (!string.IsNullOrEmpty(contentTypeName))
            {
                getContentTypeCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListContentTypeByNameComand(_clientExecutionPlanContext, contentTypeName, true);
            }
            else
            {
                getContentTypeCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListDefaultContentTypeCommand(_clientExecutionPlanContext, true);
            }

            // The component properties command comes after the content type command in the plan.
            SPClientCommand getClientSideComponentPropertiesCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans.ReadCommands.GetClientSideComponentProperties(_clientExecutionPlanContext, true);

            // Commands run as list, then content type, then client-side component properties.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {getListCmd, getContentTypeCmd, getClientSideComponentPropertiesCommand}
            };
        }

        public IExecutionPlan GetFormNamesForCurrentListExecutionPlan()
        {
            Guid listId;
            // Reads ListId by its literal name and converts its Value to text before parsing. A
            // non-GUID value throws with the invalid id format message.
            if (!Guid.TryParse(ServiceObjectHelper.GetProperty("ListId",_inputProperties).Value.ToString(), out listId))
            {
                throw new ArgumentException(Resources.error_InvalidIdFormat);
            }

            // Copied into PlanData before the list command is created, so the command gets a
            // context that carries the subsite path.
            var subSiteRelativeUrl = ServiceObjectHelper.GetProperty("K2_Int_SubSiteRelativeUrl", _inputProperties).Value;
            _clientExecutionPlanContext.PlanData.SubSiteRelativeUrl = subSiteRelativeUrl;

            // Semicolon-delimited selection. The slash paths reach into the list's RootFolder and
            // ContentTypes, so only those nested values are requested along with Title and
            // EntityTypeName.
            var selectProperties = RuntimeHelper.GetDelimitedSharePointObjectProperties("Title;EntityTypeName;RootFolder/ServerRelativeUrl;RootFolder/ContentTypeOrder;ContentTypes/Name;ContentTypes/Id;ContentTypes/Hidden");
            // The list is matched on its "Id" field, using the parsed GUID's string form as the
            // value.
            SPClientCommand getListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListWithSpecifiedPropertiesCommand(_clientExecutionPlanContext, "Id", listId.ToString(), selectProperties.ToList(), true);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {getListCmd}
            };
        }

        public IExecutionPlan GetServiceObjectXmlExecutionPlan()
        {
            Guid listId;
            // On failure the message uses the fixed text "List ID" rather than a property display
            // name.
            if (!Guid.TryParse(ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ListId.Name, _inputProperties), out listId))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, "List ID"));
            }

            //Select our expressed parameters, ensuring we don't retrieve any more than necessary.
            List<string> selectProperties,expandProperties;
            // Fills both lists through out parameters. This is the variant without folders, unlike
            // the one used for the temporary list below.
            SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans.PropertyRetrievals.GetPartialDescribeListRESTRetrievalsWithoutFolders(out selectProperties, out expandProperties);

            // A single REST read of the list by id, using the select and expand lists just filled.
            SPClientCommand getListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommandREST(_clientExecutionPlanContext, listId, selectProperties, expandProperties);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {getListCmd}
            };
        }

        /// <summary>
        /// The plan reads the list templates, creates a temporary list from the requested template,
        /// then reads that list back by its title. It marks PlanData for cleanup because the plan
        /// creates a list.
        /// </summary>
        public IExecutionPlan GetSmartObjetMethodsDefinitionExecutionPlan()
        {
            var planData = _clientExecutionPlanContext.PlanData;
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            #region Get ListTemplates


            // The template name passed to the create command. It is not checked here, so an empty
            // value reaches the create command as it is.
            string contentTemplateName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListTemplate.Name);
            // A new GUID string on each call gives the temporary list a fresh title. The same
            // value links the create command to the read-back command.
            string listTitle = System.Guid.NewGuid().ToString();

            //Select our expressed parameters, ensuring we don't retrieve any more than necessary.
            planData.ListTemplateRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans.PropertyRetrievals.GetMinimalListTemplateCollectionRetrievals();
            // GetAllListTemplatesCommand yields a sequence of commands. Each one is appended in
            // order, ahead of the create command, using the minimal template retrievals set just
            // above.
            foreach (var readListTemplates in SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans.ReadCommands.GetAllListTemplatesCommand(_clientExecutionPlanContext, true))
            {
                plan.Commands.Add(readListTemplates);
            }
            #endregion

            #region Create new temporary List

            //Create new list
            SPClientCommand createTempListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.CreateCommands.CreateListCommand(
               _clientExecutionPlanContext,
               listTitle,
               string.Empty,
               QuickLaunchOptions.Off,
               false,
               contentTemplateName,
               null,
               null,
               true);

            // Added after the template reads. The list has an empty description, quick launch off,
            // the input template name and null for the two remaining optional arguments.
            plan.Commands.Add(createTempListCmd);

            #endregion

            #region Get List Properties

            //Select our expressed parameters, ensuring we don't retrieve any more than necessary.
            List<string> selectProperties;
            List<string> expandProperties;
            // The full partial-describe retrievals are used here, including folders, unlike the
            // variant in GetServiceObjectXmlExecutionPlan.
            SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans.PropertyRetrievals.GetPartialDescribeListRESTRetrievals(out selectProperties, out expandProperties);

            // Reads the new list back by its generated title, so this command must stay after the
            // create command.
            SPClientCommand getTempListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByTitleCommandREST(_clientExecutionPlanContext, listTitle, selectProperties, expandProperties);
            plan.Commands.Add(getTempListCmd);
            #endregion

            // Set after all three stages are added. It flags that the plan leaves a created list
            // behind.
            planData.RequiresCleanup = true;

            return plan;
        }

        public IExecutionPlan GetListSchemaHashExecutionPlan()
        {
            Guid listId;
            // Looks the property up by name and parses its Value's text. On failure the exception
            // message is just the property name.
            if (!Guid.TryParse(_inputProperties.GetPropertyByName(PropertyDefinitions.ListId.Name).Value.ToString(), out listId))
            {
                throw new ArgumentException(PropertyDefinitions.ListId.Name);
            }

            // Only the list's schema XML is selected, and no expansions are passed (null) to the
            // REST command.
            List<string> selectProperties = new List<string>
            { Constants.SharePointList.SchemaXml };

            SPClientCommand getListCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommandREST(_clientExecutionPlanContext, listId, selectProperties, null);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {getListCmd}
            };
        }

        /// <summary>
        /// Narrows ListRetrievals to five values: id, title, parent web title, root folder name and
        /// base type. It then delegates to the list plan index with the same context and inputs, so
        /// the delegated plan receives a context already holding these retrievals.
        /// </summary>
        public IExecutionPlan GetVelvaDexettingsListByIdExecutionPlan()
        {
            //Select our expressed parameters, ensuring we don't retrieve any more than necessary.
            _clientExecutionPlanContext.PlanData.ListRetrievals = new Expression<Func<List, object>>[]
            {
                 l => l.Id,
                 l => l.Title,
                 l => l.ParentWeb.Title,
                 l => l.RootFolder.Name,
                 l => l.BaseType,
            };

            return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListByIdExecutionPlan();
        }

        /// <summary>
        /// Get K2 formatted user names given an enumerable list of user ids.
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetK2FQNForSharePointUsersExecutionPlan()
        {
            // Delegates to the user plan index. GetK2EmailsForSharePointUsers below returns the
            // same plan, built from the same inputs.
            return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetUsersByIdsExecutionPlan();
        }

        /// <summary>
        /// Get K2EmailsForSharePointUsers an enumerable list of user ids.
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetK2EmailsForSharePointUsers()
        {
            // The same delegated plan as GetK2FQNForSharePointUsersExecutionPlan.
            return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPUser.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetUsersByIdsExecutionPlan();
        }

        /// <summary>
        /// Gets All the Users/Users/Email for the SPGroup's IDs.
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetK2EmailsForSharePointGroupMembersExecutionPlan()
        {
            // The group ids are stored in PlanData.IDs even when they are null or empty.
            var groupIds = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GroupIds.Name);
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            _clientExecutionPlanContext.PlanData.IDs = groupIds;

            #region Get Principal Information
            //Get a principal from SharePoint for each SPGroup ID specified
            if (!string.IsNullOrEmpty(groupIds))
            {
                //Create command for returning all principals referred to by the input propertie's identifier information.
                SPClientCommand getPrincipalsCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans.ReadCommands.GetPrincipalsCommmand(_clientExecutionPlanContext, _inputProperties);

                // The principals command is added first, so the users-for-principal command
                // follows it in the plan. With no group ids, the plan is returned with no
                // commands.
                plan.Commands.Add(getPrincipalsCmd);


                SPClientCommand getUsersForPrincipalCmd = SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans.ReadCommands.GetUsersForGroupByPrincipalCommmand(_clientExecutionPlanContext, true);


                plan.Commands.Add(getUsersForPrincipalCmd);
            }
            #endregion

            return plan;
        }

        public IExecutionPlan GetK2FQNForSharePointGroupsExecutionPlan()
        {

            // Delegates to the group plan index, which builds the group titles plan from the same
            // inputs.
            return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetGroupTitlesForIdsExecutionPlan();
        }
    

        /// <summary>
        /// The list, its settings, content types and fields, for the forms details.
        /// </summary>
        public IExecutionPlan GetSmartFormsDetailsExecutionPlan()
        {
            // This and the next five methods all return the same plan from
            // GetAppListExecutionPlan.
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The list with its web, root folder and content types, for the form details.
        /// </summary>
        public IExecutionPlan GetK2ForSharePointFormDetailsExecutionPlan()
        {
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The list with its fields, whose lookups, choices and content types are refreshed with it.
        /// </summary>
        public IExecutionPlan GetListRelationshipsForRefreshExecutionPlan()
        {
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The list whose content types and fields decide if forms can be made for it.
        /// </summary>
        public IExecutionPlan IsFormsGenerationSupportedExecutionPlan()
        {
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The list whose fields are checked for support.
        /// </summary>
        public IExecutionPlan GetUnSupportedFieldsByListIdExecutionPlan()
        {
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The list whose content types are checked for support.
        /// </summary>
        public IExecutionPlan GetUnsupportedContentTypesByListIdExecutionPlan()
        {
            return GetAppListExecutionPlan();
        }

        /// <summary>
        /// The settings of the app on this site, from the cache while they are clean, else read
        /// from the settings list, which refreshes the cache.
        /// </summary>
        public IExecutionPlan GetVelvaDexettingsExecutionPlan()
        {
            // The site URL is the cache key, so each site has its own cached settings.
            string siteUrl = _clientExecutionPlanContext.Context.SiteUrl;
            var cachedSettings = ReadCommands.GetK2SettingsListFromCache(siteUrl);
            // The cache is used only when an entry exists and is not dirty. A missing or dirty
            // entry falls through to reading the settings list.
            if (cachedSettings != null && !cachedSettings.IsDirty)
            {
                return new SPExecutionPlan(_clientExecutionPlanContext)
                {
                    Commands = { ReadCommands.GetVelvaDexettingsFromCacheCommand(_clientExecutionPlanContext, siteUrl, true) }
                };
            }

            // Set to false before the list read, so the list looked up by title is not treated as
            // optional.
            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;
            // The settings list is looked up by the title "CALRELIO Settings" first, then the
            // settings command follows it in the same plan.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, "CALRELIO Settings", false, false),
                    ReadCommands.GetVelvaDexettingsCommand(_clientExecutionPlanContext, true)
                }
            };
        }

        /// <summary>
        /// Reads the list given by the ListId input with the values the app methods use.
        /// </summary>
        private IExecutionPlan GetAppListExecutionPlan()
        {
            Guid listId;
            // Same ListId check as GetListFormsUrlExecutionPlan: text that is not a GUID throws
            // with the display name.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.ListId.Name), out listId))
            {
                throw new ArgumentException(string.Format(Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.ListId.DisplayName));
            }

            // Written before the command is created, so the single list-by-id command gets a
            // context holding the app list retrievals with IgnoreMissingList set to false.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetK2AppListRetrievals();
            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true) }
            };
        }
    }
}
