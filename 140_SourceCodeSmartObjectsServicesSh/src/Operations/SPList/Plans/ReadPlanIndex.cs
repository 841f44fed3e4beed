/*
 * Builds SharePoint read execution plans for lists, list collections, content types, fields, item
 * field values and list-existence checks, driven by the values in the input property list. Each
 * public method reads and validates its inputs, writes settings into the shared context's
 * PlanData, builds commands that receive that same context, and returns an SPExecutionPlan holding
 * them. Commands run in the order they are added, so list-template commands are added ahead of
 * list commands wherever templates are needed. Retrieval settings are put into PlanData before the
 * commands that use the context are built, and PlanData persists across calls made on the same
 * context.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Enumerations;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    /// <summary>
    /// One instance wraps one input set and one context; calling several methods on the same
    /// instance accumulates values in PlanData (for example ReturnOnlyLibraries stays true once
    /// set), so each method sees what earlier calls left behind.
    /// </summary>
    public class ReadPlanIndex
   {
        /// <summary>
        /// Input values are only read from this list, never changed; missing properties surface as
        /// null or empty strings that the methods check before use.
        /// </summary>
        private IList<Property> _inputProperties;
        /// <summary>
        /// Shared by every plan and command built here; its PlanData is a dynamic bag that the
        /// methods write settings into before creating commands.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Gets the list collection execution plan, specifically for PAndD (PnP Package and Deploy) scenario.
        /// </summary>
        /// <param name="returnOnlyLibraries">if set to <c>true</c> [return only libraries].</param>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListForPAndDExecutionPlan(bool returnOnlyLibraries = false)
        {
            // SpecifiedPropertiesByIdOrTitle selects how the list is located ("Title" or "Id"),
            // and the Value property carries the title text or the Guid text.
            var listTitle = _inputProperties.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitle.Name);
            var listTitleValue = _inputProperties.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue.Name);
            var ignoreMissingList = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IgnoreMissingList.Name, _inputProperties, false);

            // Only ever set to true, never cleared, so passing false leaves any earlier value in
            // PlanData unchanged.
            if (returnOnlyLibraries)
                _clientExecutionPlanContext.PlanData.ReturnOnlyLibraries = true;


            // Overwrites any ListRetrievals already present, unlike GetListsExecutionPlan, which
            // keeps retrievals supplied earlier.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetPAndDListRetrievals();


            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            SPClientCommand listTitleCommand;

            // Ordinal case-insensitive match, so "title" or "TITLE" also choose this branch; a
            // null selector matches neither branch and reaches the ArgumentException.
            if (StringComparer.OrdinalIgnoreCase.Equals(listTitle, "Title"))
            {
                listTitleCommand = ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, listTitleValue, ignoreMissingList, true);
            }
            else if (StringComparer.OrdinalIgnoreCase.Equals(listTitle, "Id"))
            {
                // The Guid constructor throws FormatException for malformed text and
                // ArgumentNullException for null, rather than the ArgumentException the
                // TryParse-based methods raise.
                Guid listIdParsed = new Guid(listTitleValue);
                listTitleCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listIdParsed, ignoreMissingList, true);
            }
            else
            {
                throw new ArgumentException(Properties.Resources.error_SpecifiedInputPropertiesIdOrTitleInvalid);
            }

            // The list command was created first but is appended after the templates, so the
            // templates run before it; order in Commands, not creation order, decides execution.
            executionPlan = AddListTemplatesToExecutionPlan(executionPlan, false);

            executionPlan.Commands.Add(listTitleCommand);

            return executionPlan;
        }

        /// <summary>
        /// Gets the lists collection execution plan, specifically for PAndD (PnP Package and Deploy) scenario.
        /// </summary>
        /// <param name="returnOnlyLibraries">if set to <c>true</c> [return only libraries].</param>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListsForPAndDExecutionPlan(bool returnOnlyLibraries = false)
        {
            // properties to match for
            var searchQueryFields = this._inputProperties.GetQueryFieldsFromSearchProperties();

            // The plan holds the context at construction, so the PlanData settings written below
            // are still visible to its commands.
            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // PackageAndDeployment is set only in this collection method, not in
            // GetListForPAndDExecutionPlan.
            _clientExecutionPlanContext.PlanData.PackageAndDeployment = true;

            if (returnOnlyLibraries)
                _clientExecutionPlanContext.PlanData.ReturnOnlyLibraries = true;

            // Add getting list templates
            executionPlan = AddListTemplatesToExecutionPlan(executionPlan, false);

            // Assigned after the template commands are added but before the lists command is
            // built, which is the command that receives these retrievals through the context.
            this._clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetPAndDListRetrievals();

            // searchQueryFields, taken from the search input properties, are passed here to filter
            // the returned lists.
            SPClientCommand getListsCommand = ReadCommands.GetListsCommand(_clientExecutionPlanContext, searchQueryFields, true);


            executionPlan.Commands.Add(getListsCommand);
            // Reassigns the same context object the plan was constructed with.
            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;


            return executionPlan;
        }

        /// <summary>
        /// Gets the lists collection execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListsExecutionPlan(bool returnOnlyLibraries = false)
        {
            // properties to match for
            var searchQueryFields = this._inputProperties.GetQueryFieldsFromSearchProperties();

            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);


            if (returnOnlyLibraries)
                _clientExecutionPlanContext.PlanData.ReturnOnlyLibraries = true;


            // Add getting list templates
            _clientExecutionPlanContext.PlanData.ListTemplateRetrievals = SPListTemplate.Plans.PropertyRetrievals.GetMinimalListTemplateCollectionRetrievals();

            foreach (SPClientCommand listTemplatesCommand in SPListTemplate.Plans.ReadCommands.GetAllListTemplatesCommand(_clientExecutionPlanContext, false))
            {
                executionPlan.Commands.Add(listTemplatesCommand);
            }

            // if no retrievals provided by other sources, add some base retrievals
            if (!_clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultListRetrievals();
            }

            SPClientCommand getListsCommand = ReadCommands.GetListsCommand(_clientExecutionPlanContext, searchQueryFields, true);


            executionPlan.Commands.Add(getListsCommand);

            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;


            return executionPlan;
        }

        /// <summary>
        /// Gets the list by identifier execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListByIdExecutionPlan()
        {
            Guid listId;

            // TryParse rejects null, empty and malformed text; the message is formatted with the
            // Id display name so the user sees which input failed.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }

            // The ignore-missing flag is read from the inputs on every call rather than cached.
            return GetListExecutionPlan(ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, GetIgnoreMissingList(), true));
        }

        /// <summary>
        /// Gets the list by title execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListByTitleExecutionPlan()
        {
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            // IsNullOrEmpty lets a whitespace-only title through to the command.
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Title.DisplayName));
            }

            return GetListExecutionPlan(ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, title, GetIgnoreMissingList(), true));
        }

        /// <summary>
        /// Gets the list by name (the url segment of its root folder) execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListByNameExecutionPlan()
        {
            var name = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Name.Name);
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Name.DisplayName));
            }

            // The command below wraps ListFunctions.GetListByName and is given only the context,
            // so the name and the ignore flag travel to it through PlanData.
            _clientExecutionPlanContext.PlanData.ListName = name;
            _clientExecutionPlanContext.PlanData.IgnoreMissingList = GetIgnoreMissingList();
            // GetListExecutionPlan calls SetListRetrievals again; that second call changes nothing
            // because ListRetrievals then exists.
            SetListRetrievals();

            return GetListExecutionPlan(new SPClientCommand(true, new RunResultQuery<List>(new ListFunctions().GetListByName), _clientExecutionPlanContext));
        }

        /// <summary>
        /// Gets the content types of the list given by its identifier.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetContentTypesByListIdExecutionPlan()
        {
            Guid listId;

            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }

            // Content-type lookups overwrite ListRetrievals unconditionally and pass false for
            // ignore-missing whatever the IgnoreMissingList input says.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetContentTypeListRetrievals();
            return GetContentTypesExecutionPlan(ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true));
        }

        /// <summary>
        /// Gets the content types of the list given by its title.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetContentTypesByListTitleExecutionPlan()
        {
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Title.DisplayName));
            }

            // Same retrievals and fixed false ignore flag as the by-Id variant; only the lookup
            // key differs.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetContentTypeListRetrievals();
            return GetContentTypesExecutionPlan(ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, title, false, true));
        }

        /// <summary>
        /// Reads the IgnoreMissingList input with false as the value given to the helper alongside
        /// the property name.
        /// </summary>
        private bool GetIgnoreMissingList()
        {
            return ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IgnoreMissingList.Name, _inputProperties, false);
        }

        /// <summary>
        /// Fills in default list retrievals only when none are present, so retrievals chosen by an
        /// earlier step survive.
        /// </summary>
        private void SetListRetrievals()
        {
            if (!_clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultListRetrievals();
            }
        }

        /// <summary>
        /// Shared tail for the by-Id, by-Title and by-Name reads: it makes sure retrievals exist,
        /// then appends templates and the given list command in that order.
        /// </summary>
        private IExecutionPlan GetListExecutionPlan(SPClientCommand getListCommand)
        {
            SetListRetrievals();

            // The templates are read first, as for the list collection, so the list's template
            // can be named in its result.
            var executionPlan = AddListTemplatesToExecutionPlan(new SPExecutionPlan(_clientExecutionPlanContext), false);
            executionPlan.Commands.Add(getListCommand);
            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            return executionPlan;
        }

        private IExecutionPlan GetContentTypesExecutionPlan(SPClientCommand getListCommand)
        {
            // Typed as dynamic so the five settings below can be assigned onto PlanData as named
            // members.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.IncludeFolderContentType = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IncludeFolderContentType.Name, _inputProperties, false);
            planData.IncludeHiddenContentTypes = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IncludeHiddenContentTypes.Name, _inputProperties, false);
            planData.IncludeInvalidRedirectContentTypes = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IncludeInvalidRedirectContentTypes.Name, _inputProperties, false);
            // ContentTypeId and ContentTypeName are passed on as read, possibly null or empty; no
            // check is made here.
            planData.ContentTypeId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ContentTypeId.Name);
            planData.ContentTypeName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ContentTypeName.Name);

            // Built after the PlanData settings above are in place; it wraps
            // ListFunctions.GetListContentTypes and receives only the context.
            var getContentTypesCommand = new SPClientCommand(true, new RunResultQuery<IEnumerable<ContentType>>(new ListFunctions().GetListContentTypes), _clientExecutionPlanContext);

            // The collection initializer adds the list command before the content-types command,
            // and unlike GetListExecutionPlan no template commands are included.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListCommand, getContentTypesCommand }
            };
        }

        /// <summary>
        /// Gets the check list is supported execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetIsListSupportedExecutionPlan()
        {
            Guid listId;

            // Same Guid validation and message as GetListByIdExecutionPlan.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidIdFormat, PropertyDefinitions.Id.DisplayName));
            }

            // Same default-retrieval rule as SetListRetrievals, written inline.
            if (!_clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultListRetrievals();
            }
            // Ignore-missing is fixed to false here regardless of the inputs.
            var getListCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListCommand }
            };
        }

        /// <summary>
        /// Checks the list exists by identifier execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan CheckListExistsByIdExecutionPlan()
        {
            Guid listGUID;

            // Parse failure raises the error_ListItemIdNotValid message instead of the Id format
            // message used by the other by-Id methods.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name), out listGUID))
            {
                throw new ArgumentException(Properties.Resources.error_ListItemIdNotValid);
            }

            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // The Guid is stored in PlanData as ListId and also passed directly to the command
            // below.
            _clientExecutionPlanContext.PlanData.ListId = listGUID;

            // No retrievals or template commands are set up for this check; the plan holds this
            // single command.
            SPClientCommand create = ReadCommands.CheckListExistsByIdCommand(_clientExecutionPlanContext, listGUID, true);

            executionPlan.Commands.Add(create);

            return executionPlan;
        }

        #region GetListFieldByIdExecutionPlan

        /// <summary>
        /// Gets the list field by idexecution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListFieldByIdExecutionPlan()
        {
            // Delegates to PrepareFieldsByIdExecutionPlan; the single-field filter comes from the
            // optional Title, FieldTypeAsString, FieldInternalName and ContentTypeId inputs, not
            // from this method.
            return PrepareFieldsByIdExecutionPlan();
        }

        #endregion

        #region GetListItemFieldValuesByIdExecutionPlan

        /// <summary>
        /// Gets the list item field values by idexecution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListItemFieldValuesByIdExecutionPlan()
        {
            // Delegates to PrepareFieldValuesByIdExecutionPlan, which needs both a list Guid and
            // an item id.
            return PrepareFieldValuesByIdExecutionPlan();
        }

        #endregion

        #region GetListFieldsByIdExecutionPlan

        /// <summary>
        /// Gets the list fields by identifier execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListFieldsByIdExecutionPlan()
        {
            // Same plan as GetListFieldByIdExecutionPlan; the plural and singular names give
            // identical results for identical inputs.
            return PrepareFieldsByIdExecutionPlan();
        }

        #endregion
        #region GetListFieldByInternalNameExecutionPlan

        /// <summary>
        /// Gets the list field by internal name execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListFieldByInternalNameExecutionPlan()
        {
            // Also delegates to PrepareFieldsByIdExecutionPlan; the internal name takes effect
            // only through the FieldInternalName input.
            return PrepareFieldsByIdExecutionPlan();
        }

        #endregion

        /// <summary>
        /// Gets the list by specified properties execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        public IExecutionPlan GetListWithSpecifiedPropertiesPropertiesExecutionPlan()
        {
            // The selector names how the list is identified and the value holds the identifier;
            // only the selector is checked for emptiness here.
            var propertyToUseForListIdentifier = _inputProperties.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitle.Name);
            var valueToUseForListIdentifier = _inputProperties.GetPropertyStringValue(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue.Name);

            if (string.IsNullOrEmpty(propertyToUseForListIdentifier))
            {
                throw new ArgumentNullException(PropertyDefinitions.SpecifiedPropertiesByIdOrTitleValue.Name);
            }

            // The SpecifiedProperties input is a delimited string that RuntimeHelper splits into
            // individual property names; ToList materialises them before they are handed to the
            // command.
            var specifiedListProperties = RuntimeHelper.GetDelimitedSharePointObjectProperties(_inputProperties.GetPropertyStringValue(PropertyDefinitions.SpecifiedProperties.Name));

            var getListCommand = ReadCommands.GetListWithSpecifiedPropertiesCommand(_clientExecutionPlanContext, propertyToUseForListIdentifier, valueToUseForListIdentifier, specifiedListProperties.ToList(), true);

            // The plan holds only the list command, so no templates are read for this lookup.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListCommand }
            };
        }

        #region PrepareFieldValuesByIdExecutionPlan

        /// <summary>
        /// Prepares the field values by identifier execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// <exception cref="ArgumentException">
        /// </exception>
        private IExecutionPlan PrepareFieldValuesByIdExecutionPlan()
        {
            // Two required inputs: the list Guid from GuidId and the numeric item id from
            // ListItemIdWithoutInternalUse.
            var listIdExpression = _inputProperties.GetPropertyStringValue(PropertyDefinitions.GuidId.Name);
            var idItemExpression = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListItemIdWithoutInternalUse.Name);

            // Checks run in a fixed order: empty list id, bad Guid, empty item id, bad integer, so
            // only the first problem found is reported.
            if (string.IsNullOrEmpty(listIdExpression))
            {
                throw new ArgumentNullException(PropertyDefinitions.GuidId.Name);
            }

            Guid listId;

            if (!Guid.TryParse(listIdExpression, out listId))
            {
                // The message names the Id property, although the Guid text was read from GuidId.
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Id.Name));
            }

            if (string.IsNullOrEmpty(idItemExpression))
            {
                throw new ArgumentNullException(PropertyDefinitions.ListItemIdWithoutInternalUse.Name);
            }

            int listItemId;

            // int.TryParse accepts "42" but rejects "4.2", "abc" and values above int.MaxValue
            // such as "3000000000", all of which raise the ArgumentException.
            if (!int.TryParse(idItemExpression, out listItemId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.ListItemIdWithoutInternalUse.Name));
            }

            _clientExecutionPlanContext.PlanData.ListId = listId;
            // Only minimal list retrievals are requested because this plan reads item field
            // values, not list details.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetMinimalListRetrievals();

            // Unlike the other list lookups, both trailing flags are false here, while the item
            // command is what follows it in the plan.
            var getListCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, false);
            // Set before the item command is created so that command sees these minimal item
            // retrievals through the context.
            _clientExecutionPlanContext.PlanData.ListItemRetrievals = SPListItem.Plans.PropertyRetrievals.GetMinimalListItemRetrievals();

            var getListItemFieldValuesByIdCommand = SPListItem.Plans.ReadCommands.GetListItemFieldValuesByIdCommand(_clientExecutionPlanContext, listItemId);

            // List command first, then the item field-values command, in that execution order.
            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListCommand, getListItemFieldValuesByIdCommand }
            };
        }

        #endregion

        #region PrepareFieldsByIdExecutionPlan

        /// <summary>
        /// Prepares the fields by identifier execution plan.
        /// </summary>
        /// <returns>IExecutionPlan.</returns>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        /// <exception cref="ArgumentException">
        /// </exception>
        private IExecutionPlan PrepareFieldsByIdExecutionPlan()
        {
            var listIdExpression = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            // RebuildListFieldCache is read with true as the value given to the helper, whereas
            // the other flags in this file use false.
            var rebuildListCache = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.RebuildListFieldCache.Name, _inputProperties, true);

            // Title, field type, internal name and content type id are optional filters; they are
            // not validated and may be null or empty when passed on.
            var fieldTitle = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            var fieldType = _inputProperties.GetPropertyStringValue(PropertyDefinitions.FieldTypeAsString.Name);
            var internalName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.FieldInternalName.Name);
            var contentTypeId = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ContentTypeId.Name);

            if (string.IsNullOrEmpty(listIdExpression))
            {
                throw new ArgumentNullException(PropertyDefinitions.Id.Name);
            }

            Guid listId;

            if (!Guid.TryParse(listIdExpression, out listId))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_InvalidRequiredInputProperty, PropertyDefinitions.Id.Name));
            }

            _clientExecutionPlanContext.PlanData.ListId = listId;
            // Overwrites any earlier ListRetrievals with the field-oriented set.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetListFieldRetrievals();

            var getListCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId, false, true);

            // The list Guid and every filter are passed directly as arguments; only ListId and
            // ListRetrievals go through PlanData.
            var getFieldsCommand = ReadCommands.GetListFieldsByIdCommand(_clientExecutionPlanContext, listId, rebuildListCache, fieldType, internalName, fieldTitle, contentTypeId, true);

            return new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands = { getListCommand, getFieldsCommand }
            };
        }

        #endregion

        /// <summary>
        /// Adds the list templates to execution plan.
        /// </summary>
        /// <param name="executionPlan">The execution plan.</param>
        /// <param name="isTerminal">flag to determine if this is a terminal command</param>
        /// <returns>The altered execution plan.</returns>
        private SPExecutionPlan AddListTemplatesToExecutionPlan(SPExecutionPlan executionPlan, bool isTerminal)
        {
            // Add getting list templates
            _clientExecutionPlanContext.PlanData.ListTemplateRetrievals = SPListTemplate.Plans.PropertyRetrievals.GetMinimalListTemplateCollectionRetrievals();

            // GetAllListTemplatesCommand yields a sequence of commands; each is appended in the
            // order returned, after any commands the plan already holds.
            foreach (SPClientCommand listTemplatesCommand in SPListTemplate.Plans.ReadCommands.GetAllListTemplatesCommand(_clientExecutionPlanContext, isTerminal))
            {
                executionPlan.Commands.Add(listTemplatesCommand);
            }
            // Returns the same plan instance it was given, so callers that reassign the result
            // still hold the same object.
            return executionPlan;
        }
    }
}
