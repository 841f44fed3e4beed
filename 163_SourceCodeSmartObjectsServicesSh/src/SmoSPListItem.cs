/*
 * Exposes one SharePoint list, or one content type within it, as a SmartObject service object.
 * DefineMethods builds the method definitions with their input, required and return properties.
 * Execute runs a call by switching first on the method type and then on the method name. Field
 * metadata comes from SmoSPFields, and the List, ContentType and Context members are shared with
 * the base class; each handler creates its own ListItemFunctions over them to do the SharePoint
 * work. The names used at definition time must match the strings the dispatch handlers compare
 * against, because a name no handler knows returns null.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint.Client;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Common;


using SourceCode.SmartObjects.Services.ServiceSDK;
using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// Pairs two halves. The define half decides which methods a list gets from the list's settings
    /// and the exclusion set. The execute half maps each defined method back to a ListItemFunctions
    /// call and a result-table builder.
    /// </summary>
    public class SmoSPListItem : SmoSPListItemBase
    {
        #region Private Methods

        /// <summary>
        /// Adds the return columns shared by GetAttachments and GetAttachment, in this order: ID,
        /// then Title when present, then LinkFilename, FileLeafRef and LinkToItem. Each First call
        /// throws InvalidOperationException if SmoSPFields has no field with that internal name, so
        /// every field except Title must exist.
        /// </summary>
        private void addReturnProperties(Method method)
        {
            // Title is optional. The query may match nothing, and the Count check below guards the
            // First call that would otherwise throw on an empty sequence.
            IEnumerable<ISmoSPField> filterFields = SmoSPFields.Where(f => f.InternalName.Equals("Title"));

            /* Add return fields */
            method.ReturnProperties.Add(SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty());

            if (filterFields.Count() > 0)
            {
                method.ReturnProperties.Add(filterFields.First().GetProperty());
            }

            method.ReturnProperties.Add(SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty());
            method.ReturnProperties.Add(SmoSPFields.First(f => f.InternalName.Equals("FileLeafRef")).GetProperty());
            method.ReturnProperties.Add(SmoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());
        }

        /// <summary>
        /// List-type method keyed only by the item ID, which is both the single input and a
        /// required property. Its rows are built by executeGetAttachmentsMethod from that item's
        /// attachments.
        /// </summary>
        internal Method defineGetAttachmentsMethod()
        {
            Method getAttachments = new Method("GetAttachments");
            getAttachments.Type = MethodType.List;
            getAttachments.MetaData.DisplayName = Resources.label_GetAttachments;

            // In dynamic mode the method also carries the site URL parameter. Every define method
            // in this class repeats the same check.
            if (ContentService.Settings.Dynamic)
            {
                /* Add Parameter */
                getAttachments.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Property Holder */
            Property inProp = SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            getAttachments.Validation.RequiredProperties.Add((inProp));
            getAttachments.InputProperties.Add(inProp);

            /* Add return fields */
            addReturnProperties(getAttachments);

            return getAttachments;
        }

        /// <summary>
        /// Read-type method for one attachment. Both ID and LinkFilename are required inputs. At
        /// run time, LinkFilename is read as the attachment's file name.
        /// </summary>
        internal Method defineGetAttachmentMethod()
        {
            Method getAttachment = new Method("GetAttachment");
            getAttachment.Type = MethodType.Read;
            getAttachment.MetaData.DisplayName = Resources.label_GetAttachment;

            if (ContentService.Settings.Dynamic)
            {
                /* Add Parameter */
                getAttachment.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Property Holders */
            Property inProp = SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            Property inputProperty = SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty();
            getAttachment.Validation.RequiredProperties.Add((inProp));
            getAttachment.Validation.RequiredProperties.Add((inputProperty));
            getAttachment.InputProperties.Add(inProp);
            getAttachment.InputProperties.Add(inputProperty);

            /* Add return fields */
            addReturnProperties(getAttachment);

            return getAttachment;
        }

        /// <summary>
        /// Create-type method. ID picks the item and FileLeafRef carries the file, and both are
        /// required. The overwrite flag is an optional input that executeAddAttachmentMethod reads
        /// with a default of false. Only LinkToItem is declared as a return property.
        /// </summary>
        public Method defineAddAttachmentMethod()
        {
            Method addAttachment = new Method("AddAttachment");
            addAttachment.Type = MethodType.Create;
            addAttachment.MetaData.DisplayName = Resources.label_AddAttachment;

            if (ContentService.Settings.Dynamic)
            {
                /* Add Parameter */
                addAttachment.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            // The overwrite flag is offered as an input and passed on to AddAttachment.
            addAttachment.InputProperties.Add(ServiceObjectHelper.OverwriteExistingFileProp(Resources.label_OverwriteExistingFile));

            /* Add Input Property Holders */
            Property inProp = SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            Property inputProperty = SmoSPFields.First(f => f.InternalName.Equals("FileLeafRef")).GetProperty();
            addAttachment.Validation.RequiredProperties.Add((inProp));
            addAttachment.Validation.RequiredProperties.Add((inputProperty));
            addAttachment.InputProperties.Add(inProp);
            addAttachment.InputProperties.Add(inputProperty);

            /* Add Return Property Holders */
            addAttachment.ReturnProperties.Add(SmoSPFields.First(f => f.InternalName.Equals("LinkToItem")).GetProperty());

            return addAttachment;
        }

        /// <summary>
        /// Delete-type method that takes ID and the attachment's LinkFilename, both required. It
        /// declares no return properties, which matches executeRemoveAttachmentMethod returning
        /// nothing.
        /// </summary>
        public Method defineRemoveAttachmentMethod()
        {
            Method removeAttachment = new Method("RemoveAttachment");
            removeAttachment.Type = MethodType.Delete;
            removeAttachment.MetaData.DisplayName = Resources.label_RemoveAttachment;

            if (ContentService.Settings.Dynamic)
            {
                /* Add Parameter */
                removeAttachment.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Property Holders */
            Property inProp = SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            Property inputProperty = SmoSPFields.First(f => f.InternalName.Equals("LinkFilename")).GetProperty();
            removeAttachment.Validation.RequiredProperties.Add((inProp));
            removeAttachment.Validation.RequiredProperties.Add((inputProperty));
            removeAttachment.InputProperties.Add(inProp);
            removeAttachment.InputProperties.Add(inputProperty);

            return removeAttachment;
        }

        /// <summary>
        /// Delete-type method keyed by ID alone. callDeleteMethod routes it by the name
        /// RemoveAllAttachments to executeRemoveAttachmentsMethod.
        /// </summary>
        public Method defineRemoveAllAttachmentsMethod()
        {
            Method removeAttachments = new Method("RemoveAllAttachments");
            removeAttachments.Type = MethodType.Delete;
            removeAttachments.MetaData.DisplayName = Resources.label_RemoveAllAttachments;

            if (ContentService.Settings.Dynamic)
            {
                /* Add Parameter */
                removeAttachments.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Property Holder */
            Property inProp = SmoSPFields.First(f => f.InternalName.Equals("ID")).GetProperty();
            removeAttachments.Validation.RequiredProperties.Add((inProp));
            removeAttachments.InputProperties.Add(inProp);

            return removeAttachments;
        }

        /// <summary>
        /// Lists the attachments of one item. The row limit comes from the K2_Int_RowLimit input,
        /// falls back to the ListItemsThrottle setting when that input is absent, and is cast to
        /// uint before GetAttachments receives it.
        /// </summary>
        public DataTable executeGetAttachmentsMethod(Property[] inputs, Property[] returns, Method method)
        {
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            uint iProperty = (uint)ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs, ContentService.Settings.ListItemsThrottle);
            // The ID value is converted to text and then parsed. A non-numeric value makes
            // int.Parse throw FormatException, which Execute rewraps.
            int itemId = int.Parse((ServiceObjectHelper.GetProperty("ID", inputs).Value).ToString());

            return buildAttachmentResultTable(operations.GetAttachments(itemId, iProperty), returns);
        }

        /// <summary>
        /// Uploads one file as an attachment of item ID. The FileLeafRef input must be a
        /// FileProperty, because its FileName and Content are what AddAttachment receives. The
        /// Overwrite flag defaults to false when it is not supplied. The result goes through
        /// buildLinkToAttachmentTable rather than the attachment table builder.
        /// </summary>
        public DataTable executeAddAttachmentMethod(Property[] inputs)
        {
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int itemId = int.Parse((ServiceObjectHelper.GetProperty("ID", inputs).Value).ToString());
            FileProperty fileProp = ServiceObjectHelper.GetProperty("FileLeafRef", inputs) as FileProperty;
            bool overwrite = ServiceObjectHelper.GetPropertyValue("Overwrite", inputs, false);
            return buildLinkToAttachmentTable(operations.AddAttachment(itemId, fileProp.FileName, fileProp.Content, overwrite));
        }

        /// <summary>
        /// Fetches one named attachment. It is wrapped in a one-element array so the table builder
        /// used for GetAttachments produces a single-row result.
        /// </summary>
        public DataTable executeGetAttachmentMethod(Property[] inputs, Property[] returns)
        {
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int itemId = int.Parse((ServiceObjectHelper.GetProperty("ID", inputs).Value.ToString()));
            string fileName = ServiceObjectHelper.GetProperty("LinkFilename", inputs).Value.ToString();
            FileInfoStruct[] attachments = { operations.GetAttachment(itemId, fileName) };

            return buildAttachmentResultTable(attachments, returns);
        }

        /// <summary>
        /// Deletes the attachment whose file name is given in LinkFilename from item ID. It returns
        /// nothing, so the Delete dispatch yields null.
        /// </summary>
        public void executeRemoveAttachmentMethod(Property[] inputs)
        {
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int itemId = int.Parse((ServiceObjectHelper.GetProperty("ID", inputs).Value).ToString());
            string fileName = ServiceObjectHelper.GetProperty("LinkFilename", inputs).Value.ToString();

            operations.DeleteAttachment(itemId, fileName);
        }

        /// <summary>
        /// Deletes every attachment of item ID in one DeleteAllAttachments call. Nothing is
        /// returned.
        /// </summary>
        public void executeRemoveAttachmentsMethod(Property[] inputs)
        {
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int itemId = int.Parse((ServiceObjectHelper.GetProperty("ID", inputs).Value).ToString());

            operations.DeleteAllAttachments(itemId);
        }


        #endregion

        #region Execute

        /// <summary>
        /// Entry point for every call. The switch picks a handler by method.Type, and each handler
        /// then picks by method.Name. A type with no case here, or a name its handler does not
        /// know, leaves ret null, and null is returned.
        /// </summary>
        public DataTable Execute(ServiceSDK.Objects.Property[] inputs, ServiceSDK.Objects.RequiredProperties required, ServiceSDK.Objects.Property[] returns, ServiceSDK.Objects.Method method)
        {
            try
            {
                DataTable ret = null;
                switch (method.Type)
                {
                    case MethodType.Create:
                        ret = callCreateMethod(inputs, method);
                        break;

                    case MethodType.Read:
                        ret = callReadMethod(inputs, method, returns);
                        break;

                    case MethodType.Update:
                        ret = callUpdateMethod(inputs, method);
                        break;

                    case MethodType.Delete:
                        ret = callDeleteMethod(inputs, method);
                        break;

                    case MethodType.List:
                        ret = callListMethod(inputs, method, returns);
                        break;

                    case MethodType.Execute:
                        ret = callExecuteMethod(inputs, method);
                        break;
                }

                return ret;
            }
            catch (Exception ex)
            {
                // Any failure in any handler is replaced by a new Exception. Its message is
                // Resources.error_ExecuteFailed formatted with the class name and the original
                // exception. The original appears only inside that message text; it is not set as
                // InnerException.
                throw new Exception(string.Format(Resources.error_ExecuteFailed, "SmoSPListItem", ex));
            }
        }

        /// <summary>
        /// Create-type dispatch. GetSearchFields turns the inputs into RuntimeFields once, and
        /// CreateListItem writes them to the new item. AddAttachment and CreateFolder read the raw
        /// inputs instead.
        /// </summary>
        private DataTable callCreateMethod(Property[] inputs, Method method)
        {
            DataTable ret = null;
            RuntimeField[] inputFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "CreateListItem":
                    ret = executeCreateListItem(inputs, inputFields);
                    break;

                case "AddAttachment":
                    ret = executeAddAttachmentMethod(inputs);
                    break;

                case "CreateFolder":
                    ret = executeCreateFolder(inputs);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Read-type dispatch. GetListItem reads the input named ID directly; First throws if there
        /// is no such input. The single item is wrapped in an array so buildReturnResultTable can
        /// handle it like a list result.
        /// </summary>
        private DataTable callReadMethod(Property[] inputs, Method method, Property[] returns)
        {
            DataTable ret = null;
            RuntimeField[] filterFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "GetListItem":
                    int itemId = int.Parse((inputs.First(input => input.Name.Equals("ID")).Value).ToString());
                    ListItemFunctions operations = new ListItemFunctions(Context, List);
                    ret = buildReturnResultTable(new ListItem[] { operations.GetListItem(itemId) }, returns);
                    break;

                case "GetAttachment":
                    ret = executeGetAttachmentMethod(inputs, returns);
                    break;

                case "GetVersion":
                    ret = executeGetVersionMethod(inputs, returns, method);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Delete-type dispatch. No branch assigns ret, so every delete returns null and callers
        /// get no rows.
        /// </summary>
        private DataTable callDeleteMethod(Property[] inputs, Method method)
        {
            DataTable ret = null;
            RuntimeField[] filterFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "DeleteListItem":
                    int itemId = int.Parse((inputs.First(input => input.Name.Equals("ID")).Value).ToString());
                       ListItemFunctions operations = new ListItemFunctions(Context, List);
                       operations.DeleteListItem(itemId);
                    break;

                case "RemoveAttachment":
                    executeRemoveAttachmentMethod(inputs);
                    break;

                case "RemoveAllAttachments":
                    executeRemoveAttachmentsMethod(inputs);
                    break;

                case "DeleteFolder":
                    executeDeleteFolder(inputs);
                    break;

                case "DeleteAllVersions":
                    executeDeleteAllVersionsMethod(inputs);
                    break;

                case "DeleteMinorVersions":
                    executeDeleteMinorVersionMethod(inputs);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Update-type dispatch. UpdateListItem receives the RuntimeFields built from the inputs.
        /// RenameFolder reads the raw inputs.
        /// </summary>
        private DataTable callUpdateMethod(Property[] inputs, Method method)
        {
            DataTable ret = null;
            RuntimeField[] inputFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "UpdateListItem":
                    ret = executeUpdateListItem(inputs, inputFields);
                    break;

                case "RenameFolder":
                    ret = executeRenameFolder(inputs);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// List-type dispatch. Unlike the other handlers, GetListItems builds ListItemFunctions
        /// with ContentType as well as Context and List.
        /// </summary>
        private DataTable callListMethod(Property[] inputs, Method method, Property[] returns)
        {
            DataTable ret = null;
            RuntimeField[] filterFields = RuntimeHelper.GetSearchFields(inputs);

            switch (method.Name)
            {
                case "GetListItems":
                    ListItemFunctions operations = new ListItemFunctions(Context, List, ContentType);
                    var folderValue = GetFolderValue(inputs);
                    // The row limit defaults to the ListItemsThrottle setting and the recursion
                    // flag defaults to false when their inputs are absent. Together with the
                    // folder value and the search fields, they go to GetListItems.
                    uint rowLimit = (uint)ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs, ContentService.Settings.ListItemsThrottle);
                    bool recursive = ServiceObjectHelper.GetPropertyValue("K2_Int_Recursive", inputs, false);

                    // A method-level filter is parsed into a logical filter, wrapped in a
                    // CAMLLogicalFilter over runtime fields built from the inputs, and set on
                    // operations before the query runs. With no filter, only the search fields,
                    // folder, row limit and recursion shape the query.
                    if (!String.IsNullOrEmpty(method.Filter))
                    {
                        List<RuntimeField> runtimeFields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputs);
                        var filter = new CAMLLogicalFilter(FilterObjects.GetLogicalFilter(method.Filter), runtimeFields);
                        operations.Filter = filter;
                    }

                    ret = buildReturnResultTable(operations.GetListItems(filterFields, folderValue, rowLimit, recursive), returns);
                    break;

                case "GetAttachments":
                    ret = executeGetAttachmentsMethod(inputs, returns, method);
                    break;

                case "GetFolders":
                    ret = executeGetFolders(inputs);
                    break;

                case "GetVersions":
                    ret = executeGetVersionsMethod(inputs, returns, method);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Execute-type dispatch. The ID input is parsed before the switch, so CopyListItem,
        /// MoveListItem, RestoreVersion and ApproveContent all fail here without an input named ID
        /// that holds a numeric value.
        /// </summary>
        private DataTable callExecuteMethod(Property[] inputs, Method method)
        {
            DataTable ret = null;
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            RuntimeField[] inputFields = RuntimeHelper.GetSearchFields(inputs);
            int itemId = int.Parse((inputs.First(input => input.Name.Equals("ID")).Value).ToString());

            switch (method.Name)
            {
                case "CopyListItem":
                    ret = executeCopyListItem(inputs, inputFields, method);
                    break;

                case "MoveListItem":
                    ret = executeMoveListItem(inputs, inputFields, method);
                    break;

                // RestoreVersion and ApproveContent do not assign ret, so these two calls return
                // null. Only copy and move produce a table.
                case "RestoreVersion":
                    executeRestoreVersionMethod(inputs);
                    break;

                case "ApproveContent":
                    executeApproveContent(itemId, operations, inputs);
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reads the Folder value and resolves the content type name or ID from this object's
        /// ContentType and the inputs. It then creates the item from the runtime fields and returns
        /// a table holding its identifier and link.
        /// </summary>
        private DataTable executeCreateListItem(Property[] inputs, RuntimeField[] inputFields)
        {
            string folderValue = ServiceObjectHelper.GetPropertyValue("Folder", inputs);
            string contentTypeVal = ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs);
            var operations = new ListItemFunctions(Context, List);

            return buildIdAndLinkToItemResultTable(operations.CreateListItem(contentTypeVal, folderValue, inputFields));
        }

        /// <summary>
        /// Parses the ID input into an integer. It then updates that item with the runtime fields
        /// and the resolved content type, and returns the item's identifier and link.
        /// </summary>
        private DataTable executeUpdateListItem(Property[] inputs, RuntimeField[] inputFields)
        {
            int itemId = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));
            string contentTypeVal = ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs);
            ListItemFunctions operations = new ListItemFunctions(Context, List);

            return buildIdAndLinkToItemResultTable(operations.UpdateListItem(itemId, contentTypeVal, inputFields));
        }

        /// <summary>
        /// Copies item ID into the list titled by K2_Int_DestinationListTitle, optionally under
        /// K2_Int_DestinationFolderPath. When the destination site URL is empty, the list is looked
        /// up through the current Context and the site-less CopyListItem overload is used.
        /// Otherwise a Context for that URL performs the lookup.
        /// </summary>
        private DataTable executeCopyListItem(Property[] inputs, RuntimeField[] inputFields, Method method)
        {
            ListFunctions listOps = null;
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int id = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));
            string siteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            string listTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs, null);
            string folderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs, null);

            if (String.IsNullOrEmpty(siteUrl))
            {
                listOps = new ListFunctions(Context);
                // The shared List member is replaced by the destination list and keeps that value
                // after this method returns. The operations object was created from List before
                // this assignment.
                List = listOps.GetListByTitle(listTitle);
                return buildIdAndLinkToItemResultTable(operations.CopyListItem(id, listTitle, folderPath));
            }
            else
            {
                // The new Context is built from the site URL and the current Context. The using
                // block disposes it once CopyListItem has returned and the result table is built.
                using (Context newContext = new Context(siteUrl, Context))
                {
                    listOps = new ListFunctions(newContext);
                    List = listOps.GetListByTitle(listTitle);

                    return buildIdAndLinkToItemResultTable(operations.CopyListItem(id, siteUrl, listTitle, folderPath));
                }
            }
        }

        /// <summary>
        /// Follows the same flow as executeCopyListItem but calls MoveListItem. The list title and
        /// folder path are read with the GetPropertyValue overload that takes no default value.
        /// </summary>
        private DataTable executeMoveListItem(Property[] inputs, RuntimeField[] inputFields, Method method)
        {
            ListFunctions listOps = null;
            ListItemFunctions operations = new ListItemFunctions(Context, List);
            int id = int.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));
            string siteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            string listTitle = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs);
            string folderPath = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);

            if (String.IsNullOrEmpty(siteUrl))
            {
                listOps = new ListFunctions(Context);
                List = listOps.GetListByTitle(listTitle);
                return buildIdAndLinkToItemResultTable(operations.MoveListItem(id, listTitle, folderPath));
            }
            else
            {
                using (Context newContext = new Context(siteUrl, Context))
                {
                    listOps = new ListFunctions(newContext);
                    List = listOps.GetListByTitle(listTitle);

                    return buildIdAndLinkToItemResultTable(operations.MoveListItem(id, siteUrl, listTitle, folderPath));
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// All three constructors only forward to the base class. One builds from an existing
        /// ServiceObject, one from a list, and one from a library together with a content type.
        /// </summary>
        public SmoSPListItem(ContentService broker, Context context, ServiceObject svcObject) : base(broker, context, svcObject){}

        public SmoSPListItem(ContentService broker, Context context, List sourceList) : base(broker, context, sourceList){}

        public SmoSPListItem(ContentService broker, Context context, List sourceLibrary, ContentType contentType) : base(broker, context, sourceLibrary, contentType){}

        #endregion

        #region Define Methods

        /// <summary>
        /// Adds the identifier and LinkToItem return properties used by CreateListItem,
        /// UpdateListItem, CopyListItem and MoveListItem. External lists key items by BdcIdentity
        /// and all other lists by ID. First throws if the chosen field is missing from SmoSPFields.
        /// </summary>
        private void addIdAndLinkReturnProperties(Method method)
        {
            string identifierName = "ID";
            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            Property idProp = SmoSPFields.First(smoField => smoField.InternalName.Equals(identifierName)).GetProperty();
            Property linkProp = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty();
            method.ReturnProperties.Add(idProp);
            method.ReturnProperties.Add(linkProp);
        }

        /// <summary>
        /// Adds methods in a fixed order, and each group is skipped when its type is in
        /// _methodTypesToExclude. ApproveContent also needs moderation enabled on the list. Copy
        /// and move are added or skipped together. base.DefineMethods runs last, after this class's
        /// methods are already in svcObj.
        /// </summary>
        public override void DefineMethods(ServiceObject svcObj)
        {
            if (!_methodTypesToExclude.Contains(MethodTypes.List))
                svcObj.Methods.Add(defineGetListItemsMethod());

            if (!_methodTypesToExclude.Contains(MethodTypes.Read))
            {
                svcObj.Methods.Add(defineGetListItemMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Create))
            {
                svcObj.Methods.Add(defineCreateListItemMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Update))
            {
                svcObj.Methods.Add(defineUpdateListItemMethod());
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.Delete))
            {
                svcObj.Methods.Add(defineDeleteListItemMethod());
            }

            if (List.EnableModeration)
            {
                if (!_methodTypesToExclude.Contains(MethodTypes.Moderation))
                {
                    svcObj.Methods.Add(defineApproveContentMethod());
                }
            }

            if (!_methodTypesToExclude.Contains(MethodTypes.CopyMove))
            {
                svcObj.Methods.Add(defineCopyListItemMethod());
                svcObj.Methods.Add(defineMoveListItemMethod());
            }

            // Attachment methods need four things at once: attachments enabled, a list that is not
            // external, no bound content type or one whose ID lacks the 0x0120 prefix, and
            // Attachments not excluded. When all hold, all five attachment methods are added
            // together.
            if (List.EnableAttachments)
            {
                if (!List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
                {
                    // ContentType == null short-circuits, so the ID test only runs when a content
                    // type is bound. The condition reduces to: no content type, or an ID that does
                    // not start with 0x0120.
                    if (ContentType == null || (ContentType != null && !ContentType.Id.ToString().StartsWith("0x0120")))
                    {
                        if (!_methodTypesToExclude.Contains(MethodTypes.Attachments))
                        {
                            svcObj.Methods.Add(defineGetAttachmentsMethod());
                            svcObj.Methods.Add(defineAddAttachmentMethod());
                            svcObj.Methods.Add(defineGetAttachmentMethod());
                            svcObj.Methods.Add(defineRemoveAttachmentMethod());
                            svcObj.Methods.Add(defineRemoveAllAttachmentsMethod());
                        }
                    }
                }
            }
            base.DefineMethods(svcObj);
        }

        /// <summary>
        /// List-type method. The row limit and recursion inputs come first, then every field except
        /// LinkToItem and FileLeafRef as an optional filter input. No property is marked required,
        /// so a call with no inputs lists items subject only to the row limit.
        /// </summary>
        private Method defineGetListItemsMethod()
        {
            //Create method
            Method getListItems = new Method("GetListItems") {Type = MethodType.List};
            getListItems.MetaData.DisplayName = Resources.label_GetListItems;

            if (ContentService.Settings.Dynamic)
            {
                getListItems.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            //Add rowlimit and recursive properties
            getListItems.InputProperties.Add(ServiceObjectHelper.RowLimitProp(Resources.label_RowLimit));
            getListItems.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));

            //Define the list of input fields
            IEnumerable<ISmoSPField> myQuery = SmoSPFields.Where(field => !field.InternalName.Equals("LinkToItem"));
            // The Where calls chain lazily. Each field test runs only when the foreach below
            // enumerates myQuery, so the conditional filters added next still apply.
            myQuery = myQuery.Where(field => !field.InternalName.Equals("FileLeafRef"));
            // When the list uses content types but this object is not bound to one, ContentType
            // and ContentTypeId are removed from the inputs too.
            if (List.ContentTypesEnabled && List.ContentTypes.Count > 0 && ContentType == null)
            {
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentType"));
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentTypeId"));
            }

            //Define inputs and return values
            foreach (ISmoSPField field in myQuery)
            {
                getListItems.InputProperties.Add(field.GetProperty());
            }

            foreach (ISmoSPField field in getGetListItemMethodReturnFields())
            {
                getListItems.ReturnProperties.Add(field.GetProperty());
            }

            return getListItems;
        }

        /// <summary>
        /// Read-type method keyed by the identifier field: ID, or BdcIdentity on external lists.
        /// That field is the only input and is required. GetProperty is called separately for each
        /// use, and the return fields are the same set GetListItems returns.
        /// </summary>
        public Method defineGetListItemMethod()
        {
            Method getListItem = new Method("GetListItem");
            getListItem.Type = MethodType.Read;
            getListItem.MetaData.DisplayName = Resources.label_GetListItem;
            string identifierName = "ID";

            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            if (ContentService.Settings.Dynamic)
            {
                getListItem.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            var myQuery = SmoSPFields.First(smoField => smoField.InternalName.Equals(identifierName));

            getListItem.Validation.RequiredProperties.Add(myQuery.GetProperty());
            getListItem.InputProperties.Add(myQuery.GetProperty());

            foreach (ISmoSPField field in getGetListItemMethodReturnFields())
            {
                getListItem.ReturnProperties.Add(field.GetProperty());
            }

            return getListItem;
        }

        /// <summary>
        /// Required properties are every field flagged Required and not ReadOnly, taken from all of
        /// SmoSPFields. Inputs come from getCreateMethodInputFields, which applies its own filters,
        /// so the two sets are computed independently. Returns are the identifier and LinkToItem.
        /// </summary>
        private Method defineCreateListItemMethod()
        {
            Method method = new Method("CreateListItem");
            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Resources.label_CreateListItem;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            foreach (ISmoSPField field in SmoSPFields.Where(field => field.Required.Equals(true) && field.ReadOnly.Equals(false)))
            {
                method.Validation.RequiredProperties.Add(field.GetProperty());
            }

            foreach (ISmoSPField field in getCreateMethodInputFields())
            {
                method.InputProperties.Add(field.GetProperty());
            }

            addIdAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Update-type method. The identifier is required and is the first input, followed by the
        /// updatable fields from getUpdateMethodInputFields, which never include ID. Unlike create,
        /// no other field is marked required.
        /// </summary>
        private Method defineUpdateListItemMethod()
        {
            Method method = new Method("UpdateListItem");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_UpdateListItem;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            string identifierName = "ID";
            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            var prop = SmoSPFields.First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(prop.GetProperty());
            method.InputProperties.Add(prop.GetProperty());

            foreach (ISmoSPField field in getUpdateMethodInputFields())
            {
                method.InputProperties.Add(field.GetProperty());
            }

            addIdAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Delete-type method whose only input is the required identifier, chosen the same way as
        /// for GetListItem. It declares no return properties, consistent with callDeleteMethod
        /// returning null.
        /// </summary>
        private Method defineDeleteListItemMethod()
        {
            Method method = new Method("DeleteListItem");
            method.Type = MethodType.Delete;
            method.MetaData.DisplayName = Resources.label_DeleteListItem;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            string identifierName = "ID";
            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            var prop = SmoSPFields.First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(prop.GetProperty());
            method.InputProperties.Add(prop.GetProperty());

            return method;
        }

        /// <summary>
        /// Execute-type method. ID is required. The inputs are ID, _ModerationComments and
        /// _ModerationStatus in the order they appear in SmoSPFields, because Where keeps source
        /// order. Absent moderation fields are simply not added, but a missing ID or LinkToItem
        /// makes First throw.
        /// </summary>
        private Method defineApproveContentMethod()
        {
            Method method = new Method("ApproveContent");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_ApproveContent;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Property Holder */
            ISmoSPField id = SmoSPFields.First(smoField => smoField.InternalName.Equals("ID"));
            method.Validation.RequiredProperties.Add(id.GetProperty());

            foreach (ISmoSPField field in SmoSPFields.Where(smoField => smoField.InternalName.Equals("ID") || smoField.InternalName.Equals("_ModerationComments") || smoField.InternalName.Equals("_ModerationStatus")))
            {
                method.InputProperties.Add(field.GetProperty());
            }

            /* Add return fields */
            ISmoSPField linkToItem = SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItem.GetProperty());

            return method;
        }

        /// <summary>
        /// Execute-type method. The destination site URL, list title and folder path inputs come
        /// before the identifier. The site URL and list title are also required, while the folder
        /// path stays optional.
        /// </summary>
        private Method defineCopyListItemMethod()
        {
            Method method = new Method("CopyListItem");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CopyListItem;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Parameter Holders */
            Property destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            Property destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            Property destinationFolderPath = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            method.InputProperties.Add(destinationSiteUrl);
            method.InputProperties.Add(destinationListTitle);
            method.InputProperties.Add(destinationFolderPath);

            string identifierName = "ID";
            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            var iProp = SmoSPFields.First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(iProp.GetProperty());
            method.InputProperties.Add(iProp.GetProperty());

            method.Validation.RequiredProperties.Add(destinationSiteUrl);
            method.Validation.RequiredProperties.Add(destinationListTitle);

            addIdAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Mirrors defineCopyListItemMethod with the same inputs, the same required set and the
        /// same identifier and link returns. Only the method name and display label differ.
        /// </summary>
        private Method defineMoveListItemMethod()
        {
            Method method = new Method("MoveListItem");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_MoveListItem;

            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            /* Add Input Parameter Holders */
            Property destinationSiteUrl = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            Property destinationListTitle = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            Property destinationFolderPath = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            method.InputProperties.Add(destinationSiteUrl);
            method.InputProperties.Add(destinationListTitle);
            method.InputProperties.Add(destinationFolderPath);

            string identifierName = "ID";
            if (List.BaseTemplate.Equals((int)ListTemplateType.ExternalList))
            {
                identifierName = "BdcIdentity";
            }

            var iProp = SmoSPFields.First(field => field.InternalName.Equals(identifierName));

            method.Validation.RequiredProperties.Add(iProp.GetProperty());
            method.InputProperties.Add(iProp.GetProperty());

            method.Validation.RequiredProperties.Add(destinationSiteUrl);
            method.Validation.RequiredProperties.Add(destinationListTitle);

            addIdAndLinkReturnProperties(method);

            return method;
        }

        #endregion

        #region Misc Methods

        /// <summary>
        /// Return fields for GetListItem and GetListItems: every field except FileLeafRef.
        /// LinkFilename is also dropped when a content type is bound whose ID lacks the 0x0120
        /// prefix. With no content type bound, LinkFilename stays.
        /// </summary>
        private ISmoSPField[] getGetListItemMethodReturnFields()
        {
            IEnumerable<ISmoSPField> myQuery = SmoSPFields.Where(field => !field.InternalName.Equals("FileLeafRef"));
            if (ContentType != null && !ContentType.Id.ToString().StartsWith("0x0120"))
            {
                myQuery = myQuery.Where(field => !field.InternalName.Equals("LinkFilename"));
            }
            return myQuery.ToArray();
        }

        /// <summary>
        /// Builds the create inputs from writable, visible fields other than LinkToItem, ID and
        /// Attachments. It then applies the folder rule and the content-type rule below, and
        /// materializes the result with ToArray so the lazy filters run once.
        /// </summary>
        private ISmoSPField[] getCreateMethodInputFields()
        {
            /* Shows or hides folder metadata based on whether or not there are folders 
             * other than the Attachments folder in the root */
            bool enableFolderCreation = List.EnableFolderCreation;
            IEnumerable<ISmoSPField> myQuery = SmoSPFields.Where(field => field.InternalName != "LinkToItem");
            myQuery = myQuery.Where(field => field.InternalName != "ID");
            myQuery = myQuery.Where(field => field.ReadOnly.Equals(false));
            myQuery = myQuery.Where(field => field.Hidden.Equals(false));
            myQuery = myQuery.Where(field => !field.InternalName.Equals("Attachments"));

            if (!enableFolderCreation)
            {
                // Runs only when the list does not allow folder creation. The root's subfolders
                // other than Attachments are loaded in one ExecuteQuery round trip, and folder
                // metadata is kept if there are more such folders than content types. Example: 2
                // content types and 3 loaded folders give 2 < 3, so enableFolderCreation becomes
                // true.
                FolderCollection folders = List.RootFolder.Folders;
                Context.ClientContext.Load(folders, folderC => folderC.Where(folder => folder.Name != "Attachments"));
                Context.ClientContext.ExecuteQuery();

                if (List.ContentTypes.Count < List.RootFolder.Folders.Count)
                {

                    //There are folders to create, ensure Folderneeds to be there!
                    enableFolderCreation = true;
                }
            }

            // Without a bound content type, or with one not prefixed 0x0120, service-defined
            // fields are removed, except Folder when folder creation applies. For a
            // 0x0120-prefixed content type, service-defined fields stay in the inputs.
            if ((ContentType == null) || (ContentType != null && !ContentType.Id.ToString().StartsWith("0x0120")))
            {
                if (enableFolderCreation)
                {
                    //Enabled: Don't hide folder metadata
                    myQuery = myQuery.Where(field => (field.ServiceDefined == false) || (field.InternalName.Equals("Folder")));
                }
                else
                {
                    //Disable (Hide) folder metadata
                    myQuery = myQuery.Where(field => !field.ServiceDefined);
                }

            }

            // ContentType and ContentTypeId are removed when this object is bound to a content
            // type. This is the opposite of GetListItems, which removes them only when no content
            // type is bound.
            if (List.ContentTypesEnabled && List.ContentTypes.Count > 0 && ContentType != null)
            {
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentType"));
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentTypeId"));
            }

            return myQuery.ToArray();
        }

        /// <summary>
        /// Applies the same base filters as create. For items without a 0x0120-prefixed content
        /// type, every service-defined field is dropped; here there is no Folder exception and no
        /// folder lookup, so no query is sent to SharePoint.
        /// </summary>
        private ISmoSPField[] getUpdateMethodInputFields()
        {
            IEnumerable<ISmoSPField> myQuery = SmoSPFields.Where(field => field.InternalName != "LinkToItem");
            myQuery = myQuery.Where(field => field.InternalName != "ID");
            myQuery = myQuery.Where(field => field.ReadOnly.Equals(false));
            myQuery = myQuery.Where(field => field.Hidden.Equals(false));
            myQuery = myQuery.Where(field => !field.InternalName.Equals("Attachments"));


            if ((ContentType == null) ||
                (ContentType != null && !ContentType.Id.ToString().StartsWith("0x0120")))
            {
                myQuery = myQuery.Where(field => !field.ServiceDefined);
            }

            // Uses the same content-type rule as create: a bound content type removes ContentType
            // and ContentTypeId from the update inputs.
            if (List.ContentTypesEnabled && List.ContentTypes.Count > 0 && ContentType != null)
            {
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentType"));
                myQuery = myQuery.Where(field => !field.InternalName.Equals("ContentTypeId"));
            }

            return myQuery.ToArray();
        }
        #endregion
    }
}
