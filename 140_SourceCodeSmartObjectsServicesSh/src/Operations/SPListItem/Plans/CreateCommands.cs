using SourceCode.SharePoint15.Client;
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Microsoft.SharePoint.Client.Taxonomy;
using Field = Microsoft.SharePoint.Client.Field;
using Microsoft.SharePoint.Client;
using SPList = Microsoft.SharePoint.Client.List;
using System.Data.SqlClient;
using Microsoft.SharePoint.Client.Utilities;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    /// <summary>
    /// Static factory for the list item commands. Each method writes its settings onto the shared
    /// plan data of the context it is given, so later commands built on the same context see those
    /// values too.
    /// </summary>
    public static class CreateCommands
    {
        /// <summary>
        /// Creates the an SPClientCommand for creating a list item.
        /// </summary>
        /// <param name="clientExecutionPlanContext"> The execution plan context.</param>
        /// <param name="inputs">The input properties.</param>
        /// <param name="queryFields">The query fields.</param>
        /// <param name="isTerminal">If this command should commit the client context.</param>
        /// <param name="contentType">The content type if provided will set the save command to be set as that content type.</param>
        /// <param name="folder">The folder path where the file should be set to.</param>
        /// <returns>SPClientCommands.</returns>
        public static SPClientCommand CreateListItem(ClientExecutionPlanContext clientExecutionPlanContext,
                                                    IList<Property> inputs,
                                                    IList<RuntimeField> queryFields,
                                                    bool isTerminal,
                                                    string folder = null,
                                                    ContentType contentType = null)
        {
            // Plan data is dynamic, so a misspelt property name is only caught when the command
            // runs.
            dynamic planData = clientExecutionPlanContext.PlanData;
            // A null content type leaves any content type already on the plan data in place,
            // rather than clearing it.
            if (contentType != null)
            {
                planData.ContentType = contentType;
            }
            // A null or empty folder also leaves the earlier folder untouched. The item then goes
            // wherever the plan data already points.
            if (!string.IsNullOrEmpty(folder))
            {
                planData.Folder = folder;
            }

            // Retrievals already on the plan data are kept as they are. Only a plan with none gets
            // this default set, so a caller can load different item properties by setting them
            // beforehand.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
            {
                // Folder.Name is loaded because the folder execution statement has no overload
                // that takes a relative url. ContentType.Id is listed so the item's content type
                // is actually loaded, and the parent list's root folder url and id are loaded
                // along with it.
                planData.ListItemRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[] { li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id };
                //"ListItemRetrievals" is specifically set to be Folder.Name as currently the Folder execution statement has a overload with no variables 
                //i.e. there is no Folder(“Relative url as a string”) thus we need to specify Name 
                // "li.ContentType.Id" is specifically set to be that so it also actually retrieves the list item content type as well, its normally not retrieved properly
            }

            // Inputs and fields are always overwritten, unlike the content type and folder above.
            // Passing null here clears them.
            planData.InputProperties = inputs;
            planData.Fields = queryFields;

            #region Generating ListItem Execution Statement
            // The item is not created yet. This only wraps the function that the command runs
            // later.
            var function = new RunResultQuery<Microsoft.SharePoint.Client.ListItem>(new ListItemFunctions().CreateListItem);
            // When isTerminal is true, this command commits the client context.
            return new SPClientCommand(isTerminal, function, clientExecutionPlanContext);

            #endregion
        }

        public static SPClientCommand CopyListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                   Context foreignContext,
                                                   bool isTerminal,
                                                   bool isCopyTo,
                                                   string folder = null,
                                                   ContentType contentType = null)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The foreign context is always set, even when it is null, so a copy never reuses a
            // context left by an earlier command.
            planData.ForeignContext = foreignContext;

            if (contentType != null)
            {
                planData.ContentType = contentType;
            }
            if (!string.IsNullOrEmpty(folder))
            {
                planData.Folder = folder;
            }
            // ListItemRetrievals retrieve RootFolder.Name so the Folder retrievals are correct.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
            {
                planData.ListItemRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[] { li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id };
            }

            #region Generating ListItem Execution Statement
            // Copy/To types use hosting context and need separate function to differentiate
            var function = new ListItemFunctions();
            // isCopyTo chooses the direction of the copy. True copies the item to the foreign site
            // and false copies it from there. Both use the same retrievals and plan data.
            var listItemFunction = isCopyTo ? new RunResultQuery<Microsoft.SharePoint.Client.ListItem>(function.CopyListItem) : new RunResultQuery<Microsoft.SharePoint.Client.ListItem>(function.CopyListItemFrom);

            return new SPClientCommand(isTerminal, listItemFunction, clientExecutionPlanContext);
            #endregion
        }
        /// <summary>
        /// Creates the or update listItem collection command.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client excution plan context.</param>
        /// <param name="listTitle">The title of the list to create or update the items in.</param>
        /// <param name="createOrUpdateFields">The fields collection to create or update.</param>
        /// <param name="identifierField">The identifier field.</param>
        /// <param name="isTerminal">If this command should commit the client context.</param>
        /// <returns>SPClientCommand.</returns>
        public static SPClientCommand CreateOrUpdateListItemCollectionCommand(ClientExecutionPlanContext clientExecutionPlanContext,
                                                                              string listTitle,
                                                                              IDictionary<string, IList<RuntimeField>> createOrUpdateFields,
                                                                              string identifierField,
                                                                              bool isTerminal,
                                                                              string folder = null,
                                                                              ContentType contentType = null)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            if (contentType != null)
            {
                planData.ContentType = contentType;
            }
            if (!string.IsNullOrEmpty(folder))
            {
                planData.Folder = folder;
            }

            //Retrieves the Root folder info to be able to set the Folder name to all list items to create or updated.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListItemRetrievals"))
            {
                // Unlike the single-item default, this set also loads li.Id. This lets the items
                // created or updated in the batch be identified afterwards.
                planData.ListItemRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[] { li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id, li => li.Id };
            }
            // The list title and identifier field are always written, even when null. They replace
            // any values already on the plan data.
            planData.CreateOrUpdateListTitle = listTitle;
            planData.IdentifierField = identifierField;
            // A null field collection leaves earlier CreateOrUpdateFields on the plan data. A
            // non-null one replaces them completely rather than merging.
            if (createOrUpdateFields != null)
            {
                planData.CreateOrUpdateFields = createOrUpdateFields;
            }
            

            #region Generating ListItem Execution Statement
            var function = new ListItemFunctions();
            // A void query is used because the batch returns no single list item, unlike the other
            // commands here.
            var SPListItemExecutionFunction = new RunVoidQuery(function.CreateOrUpdateListItemCollection);
            return new SPClientCommand(isTerminal, SPListItemExecutionFunction, clientExecutionPlanContext);
            #endregion
        }

        /// <summary>
        /// Nothing is set on the plan data here. The document set function reads whatever earlier
        /// steps left on the context.
        /// </summary>
        public static SPClientCommand CreateDocumentSet(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            
            var function = new DocumentSetFunctions();
            var SPListItemExecutionFunction = new RunResultQuery<Microsoft.SharePoint.Client.ListItem>(function.CreateDocumentSet);
            return new SPClientCommand(isTerminal, SPListItemExecutionFunction, clientExecutionPlanContext);
        }
    }
}
