/*
 * Builds execution plans that delete a document, by file name or by numeric item id, or that
 * delete one version of a document. Each plan method checks its inputs and writes settings onto
 * the shared dynamic plan data of the context. It then adds commands to a new SPExecutionPlan in a
 * fixed order: fetch the list by id, fetch the list item, then delete. Every command is built with
 * the same context, so any plan-data value has to be set before the commands that are built after
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using ListPlansReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.ReadCommands;
using ListItemPlansReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans.ReadCommands;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans
{
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    /// <summary>
    /// Plan factory for document deletes. Each public method reads the input properties held by the
    /// base class and returns one ready plan.
    /// </summary>
    internal class DeletePlanIndex : SPListItemPlanBase
    {
        #region Constructors and Destructors

        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters)
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Deletes the document found by LinkFilename, in the folder given by the input, within the
        /// list whose id is in plan data.
        /// </summary>
        public IExecutionPlan DeleteDocumentExecutionPlan()
        {
            // This is dynamic, so members such as ListId are resolved at runtime. A missing
            // member, or a ListId that cannot convert to Guid, fails only when the line that reads
            // it runs.
            dynamic planData = ClientExecutionPlanContext.PlanData;
            var clientExecutionPlan = new SPExecutionPlan(ClientExecutionPlanContext);
            string fileName = InputProperties.GetPropertyStringValue(SharePointField.LinkFilename);

            // A null or empty name throws before any command is built, so no partial plan is
            // returned.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            // Both flags are read with false as the fallback value and are passed through to the
            // item lookup and the delete commands.
            bool ignoreMissing = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", InputProperties, false);
            bool deleteCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", InputProperties, false);
            string folderName = InputProperties.GetFolderValue();
            Guid listId = planData.ListId;

            // A ListRetrievals set earlier by a caller is kept; only when none exists is it set to
            // Id and Title.
            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                planData.ListRetrievals = new Expression<Func<List, object>>[] { l => l.Id, l => l.Title };
            }

            // The list lookup is told not to ignore a missing list, both here and through the two
            // false arguments below, even when ignoreMissing is true for the document.
            planData.IgnoreMissingList = false;
            SPClientCommand list = ListPlansReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            clientExecutionPlan.Commands.Add(list);

            // These fields give the later commands the file, its checkout state, the list base
            // type and the root folder name, all from the one item load.
            var propertyRetrievals = new Expression<Func<ListItem, object>>[]
                {
                    item => item.Id,
                    item => item.File, 
                    item => item.File.CheckOutType, 
                    item => item.ParentList.BaseType, 
                    item => item.ParentList.RootFolder.Name
                };
            // Unlike ListRetrievals, this replaces any existing ListItemRetrievals without
            // checking for one.
            planData.ListItemRetrievals = propertyRetrievals;

            SPClientCommand getFirstListItem = ListItemPlansReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, fileName, folderName, ignoreMissing, true);
            clientExecutionPlan.Commands.Add(getFirstListItem);

            // Added last, so it follows the item lookup in the command list.
            SPClientCommand deleteDocument = DeleteCommands.DeleteDocumentCommand(ClientExecutionPlanContext, ignoreMissing, deleteCheckedOut, true);
            clientExecutionPlan.Commands.Add(deleteDocument);

            return clientExecutionPlan;
        }

        /// <summary>
        /// Same plan as the name-based delete, but it finds the item by its numeric Id and has no
        /// folder.
        /// </summary>
        public IExecutionPlan DeleteDocumentByIdExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            var clientExecutionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            int id;
            // TryParse fails for null, empty, non-numeric or out-of-range text, for example "abc"
            // or "2147483648". Each of these gets the same null-or-empty error message.
            if (!int.TryParse(
                InputProperties.GetPropertyStringValue(SharePointField.Id),
                out id))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, PropertyDefinitions.Id.DisplayName));
            }

            bool ignoreMissing = ServiceObjectHelper.GetPropertyValue("K2_Int_IgnoreMissingDocument", InputProperties, false);
            bool deleteCheckedOut = ServiceObjectHelper.GetPropertyValue("K2_Int_DeleteCheckedOutDocument", InputProperties, false);
            Guid listId = planData.ListId;

            if (!ClientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
            {
                planData.ListRetrievals = new Expression<Func<List, object>>[] { l => l.Id, l => l.Title };
            }

            planData.IgnoreMissingList = false;
            SPClientCommand list = ListPlansReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            clientExecutionPlan.Commands.Add(list);

            var propertyRetrievals = new Expression<Func<ListItem, object>>[]
                {
                    item => item.Id,
                    item => item.File, 
                    item => item.File.CheckOutType, 
                    item => item.ParentList.BaseType, 
                    item => item.ParentList.RootFolder.Name
                };
            planData.ListItemRetrievals = propertyRetrievals;

            // The folder argument is null because an id lookup does not use a folder.
            SPClientCommand getFirstListItem = ListItemPlansReadCommands.GetListItemByIdCommand(ClientExecutionPlanContext, id, null, ignoreMissing, true);          
            clientExecutionPlan.Commands.Add(getFirstListItem);

            SPClientCommand deleteDocument = DeleteCommands.DeleteDocumentCommand(ClientExecutionPlanContext, ignoreMissing, deleteCheckedOut, true);
            clientExecutionPlan.Commands.Add(deleteDocument);

            return clientExecutionPlan;
        }

        /// <summary>
        /// Deletes one version of a document, chosen by _UIVersionString, from the file named by
        /// LinkFilename. Unlike the other two plans, it sets no list or item retrievals.
        /// </summary>
        public IExecutionPlan DeleteVersionExecutionPlan()
        {
            dynamic planData = ClientExecutionPlanContext.PlanData;
            var clientExecutionPlan = new SPExecutionPlan(ClientExecutionPlanContext);

            string fileName = InputProperties.GetPropertyStringValue("LinkFilename");
            // The folder is read straight from the Folder property here, not through
            // GetFolderValue as in the name-based delete.
            string folderName = InputProperties.GetPropertyStringValue(PropertyDefinitions.Folder.Name);
            string versionLabel = InputProperties.GetPropertyStringValue("_UIVersionString");
            Guid listId = planData.ListId;

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "LinkFilename"));
            }

            if (string.IsNullOrEmpty(versionLabel))
            {
                throw new ArgumentException(string.Format(Properties.Resources.error_FieldNullorEmpty, "_UIVersionString"));
            }

            // Stored in plan data rather than passed as an argument, so it must be set before the
            // plan runs.
            planData.VersionLabel = versionLabel;

            SPClientCommand getList = ListPlansReadCommands.GetListByIdCommand(ClientExecutionPlanContext, listId, false, false);
            // The ignore-missing argument is fixed at false here, where the delete plans pass the
            // input flag.
            SPClientCommand getListItem = ListItemPlansReadCommands.GetListItemByNameCommand(ClientExecutionPlanContext, fileName, folderName, false, true);
            SPClientCommand getDocument = ReadCommands.GetDocumentCommand(ClientExecutionPlanContext, true);
            SPClientCommand deleteVersion = DeleteCommands.DeleteVersionCommand(ClientExecutionPlanContext, true);

            // The commands are added in dependency order: list, item, file, then the version
            // delete.
            clientExecutionPlan.Commands.Add(getList);
            clientExecutionPlan.Commands.Add(getListItem);
            clientExecutionPlan.Commands.Add(getDocument);
            clientExecutionPlan.Commands.Add(deleteVersion);

            return clientExecutionPlan;
        }

        #endregion
    }
}
