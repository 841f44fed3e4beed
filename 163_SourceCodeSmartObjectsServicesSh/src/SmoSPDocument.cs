/*
 * Exposes a document library as a SmartObject service object, in two phases. DefineMethods builds
 * the method definitions from the library's field wrappers in SmoSPFields, and the library's
 * versioning and moderation flags decide which methods exist. At run time Execute picks a call*
 * router by the method's Type, and the router picks a handler by the method's Name. Each handler
 * reads its inputs by property name, calls DocumentFunctions or ListItemFunctions on the shared
 * Context and List, and converts the result into a DataTable. The property names written at
 * definition time must match the names read at run time, or the lookups fail.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using SourceCode.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Common;

    using Microsoft.SharePoint.Client;

    public class SmoSPDocument : SmoSPListItemBase
    {
        /// <summary>
        /// Builds the object from an existing service object definition; the overloads below build
        /// it from a library, or from a library plus a content type, and all three only forward to
        /// the base class.
        /// </summary>
        public SmoSPDocument(ContentService broker, Context context, ServiceObject svcObject)
            : base(broker, context, svcObject)
        {
        }

        public SmoSPDocument(ContentService broker, Context context, List sourceLibrary)
            : base(broker, context, sourceLibrary)
        {
        }

        public SmoSPDocument(ContentService broker, Context context, List sourceLibrary, ContentType contentType)
            : base(broker, context, sourceLibrary, contentType)
        {
        }

        /// <summary>
        /// Fills svcObj.Methods in a fixed order: eleven document methods that always exist, then
        /// those that depend on the library, then copy and move, then whatever the base class adds.
        /// Each define* call builds a new Method from the current SmoSPFields, so the fields must
        /// be loaded before this runs.
        /// </summary>
        public override void DefineMethods(ServiceObject svcObj)
        {
            svcObj.Methods.Add(this.defineGetDocumentsMethod());
            svcObj.Methods.Add(this.defineGetDocumentsMetadataMethod());
            svcObj.Methods.Add(this.defineGetDocumentMethod());
            svcObj.Methods.Add(this.defineSaveDocumentMethod());
            svcObj.Methods.Add(this.defineGetDocumentMetadataMethod());
            svcObj.Methods.Add(this.defineUploadDocumentMethod());
            svcObj.Methods.Add(this.defineUpdateDocumentMetadataMethod());
            svcObj.Methods.Add(this.defineDeleteDocumentMethod());
            svcObj.Methods.Add(this.defineRenameDocumentMethod());
            svcObj.Methods.Add(this.defineCheckOutDocumentMethod());
            svcObj.Methods.Add(this.defineUndoCheckOutDocumentMethod());

            // The minor-version check-ins and publish/unpublish are offered only when the library
            // keeps minor versions, so a service object built from a library without them never
            // lists these four names.
            if (this.List.EnableMinorVersions)
            {
                svcObj.Methods.Add(this.defineCheckInMinorVersionMethod());
                svcObj.Methods.Add(this.defineCheckInMajorVersionMethod());
                svcObj.Methods.Add(this.definePublishDocumentMethod());
                svcObj.Methods.Add(this.defineUnPublishDocumentMethod());
            }

            // Plain check-in is added on either branch, so it exists whether or not minor versions
            // are enabled.
            svcObj.Methods.Add(this.defineCheckInDocumentMethod());

            // ApproveContent needs the library to have content approval switched on; otherwise the
            // method is left out of the definition.
            if (this.List.EnableModeration)
            {
                svcObj.Methods.Add(this.defineApproveContentMethod());
            }

            svcObj.Methods.Add(this.defineCopyDocumentMethod());
            svcObj.Methods.Add(this.defineMoveDocumentMethod());

            // The base class adds its own methods last, after all the document methods.
            base.DefineMethods(svcObj);
        }

        /// <summary>
        /// Adds the pair of inputs that identifies one document: LinkFilename is both required and
        /// an input, and Folder is an optional input. Most read, delete, checkout, copy and move
        /// definitions share this pair, and their handlers read the same two names at run time.
        /// </summary>
        private void addNameAndFolderProperties(Method method)
        {
            // First throws InvalidOperationException when no field has the internal name
            // LinkFilename, so a field set without it cannot produce any method that uses this
            // helper.
            ISmoSPField fileNameField = this.SmoSPFields.First(field => field.InternalName.Equals("LinkFilename"));
            method.Validation.RequiredProperties.Add(fileNameField.GetProperty());

            // Unlike the file name, Folder is matched with a query, so a missing Folder field adds
            // nothing instead of throwing.
            var noKeyFields = from field in this.SmoSPFields
                              where field.InternalName.Equals("Folder")
                              select field;
            method.InputProperties.Add(fileNameField.GetProperty());
            foreach (SmoSPField field in noKeyFields)
            {
                method.InputProperties.Add(field.GetProperty());
            }
        }

        /// <summary>
        /// Adds the inputs for check-in and publish methods: LinkFilename (required), Folder and
        /// _CheckinComment. All three are looked up with First, so the field set must contain each
        /// of them or defining the method throws.
        /// </summary>
        private void addNameAndCommentsProperties(Method method)
        {
            Property fileNameField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename")).GetProperty();
            method.Validation.RequiredProperties.Add(fileNameField);

            Property folderField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("Folder")).GetProperty();
            Property checkinCommentField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("_CheckinComment")).GetProperty();
            method.InputProperties.Add(fileNameField);
            method.InputProperties.Add(folderField);
            method.InputProperties.Add(checkinCommentField);
        }

        /// <summary>
        /// Sets the two return properties the upload, save, copy and move handlers fill: the file
        /// name and the link to the item.
        /// </summary>
        private void addNameAndLinkReturnProperties(Method method)
        {
            Property fileNameField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename")).GetProperty();
            Property linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem")).GetProperty();
            method.ReturnProperties.Add(fileNameField);
            method.ReturnProperties.Add(linkToItemField);
        }


        /// <summary>
        /// Defines the list method that returns documents. Any non-file field can serve as a search
        /// input, and every field comes back, the file field included.
        /// </summary>
        private Method defineGetDocumentsMethod()
        {
            var method = new Method("GetDocuments");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.label_GetDocuments;
            // In dynamic mode every method takes the site URL as a method parameter, so one
            // service object can target different sites at call time; the same check repeats in
            // each define* method.
            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            // Row limit and recursion become inputs; callListMethod reads them as K2_Int_RowLimit
            // and K2_Int_Recursive, and when they are absent it falls back to the documents
            // throttle and false.
            method.InputProperties.Add(ServiceObjectHelper.RowLimitProp(Resources.label_RowLimit));
            method.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));

            // Don't get the actual file
            var noKeyFields = from field in base.SmoSPFields
                              where !field.TypeAsString.Equals("File")
                              where !field.InternalName.Equals("LinkToItem")
                              select field;
            foreach (var field in noKeyFields)
            {
                method.InputProperties.Add(field.GetProperty());
            }  

            // The return side takes every field with no filter, so the file field and LinkToItem
            // that were kept out of the inputs still come back in the results.
            foreach (var field in this.SmoSPFields)
            {
                method.ReturnProperties.Add(field.GetProperty());
            }
          
            return method;
        }

        /// <summary>
        /// Defines the metadata-only list method. File-typed fields are dropped from both inputs
        /// and returns, so no file content is fetched, and callListMethod serves this name through
        /// ListItemFunctions rather than DocumentFunctions.
        /// </summary>
        private Method defineGetDocumentsMetadataMethod()
        {
            var method = new Method("GetDocumentsMetadata");
            method.Type = MethodType.List;
            method.MetaData.DisplayName = Resources.label_GetDocumentsMetadata;
            if (ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(ServiceObjectHelper.RowLimitProp(Resources.label_RowLimit));
            method.InputProperties.Add(ServiceObjectHelper.RecursiveProp(Resources.label_Recursive));

            // Don't get the actual file
            var noKeyFields = from field in base.SmoSPFields
                              where !field.TypeAsString.Equals("File")
                              select field;
            foreach (var field in noKeyFields)
            {
                // LinkToItem is only returned, never offered as an input; every other non-file
                // field is both a search input and a result column.
                if (field.InternalName.Equals("LinkToItem"))
                {
                    method.ReturnProperties.Add(field.GetProperty());
                }
                else
                {
                    method.InputProperties.Add(field.GetProperty());
                    method.ReturnProperties.Add(field.GetProperty());
                }
            }  

            return method;
        }

        /// <summary>
        /// Defines the single-document read: the name and folder identify the document, and every
        /// field, the file one included, is returned.
        /// </summary>
        public Method defineGetDocumentMethod()
        {
            var method = new Method("GetDocument");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.label_GetDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            this.addNameAndFolderProperties(method);

            foreach (SmoSPField field in this.SmoSPFields)
            {
                method.ReturnProperties.Add(field.GetProperty());
            }

            return method;
        }

        /// <summary>
        /// Defines the method that copies a library document to a local file path. Inputs are the
        /// name, folder, target location and an optional check-out flag; the file name and the
        /// written path come back through the LinkFilename and LinkToItem return properties.
        /// </summary>
        public Method defineSaveDocumentMethod()
        {
            var method = new Method("SaveDocument");
            var fileLocationProp = ServiceObjectHelper.FileLocationProp(Resources.label_FileLocation);
            var checkOutDocumentProp = ServiceObjectHelper.CheckOutDocumentProp(Resources.label_CheckOutDocument);

            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_SaveDocumentToFileLocation;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            // The file location is made required before the helper adds LinkFilename, so both must
            // be supplied before executeSaveDocumentMethod runs.
            method.Validation.RequiredProperties.Add(fileLocationProp);
            this.addNameAndFolderProperties(method);
            method.InputProperties.Add(fileLocationProp);
            method.InputProperties.Add(checkOutDocumentProp);
            this.addNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the single-document metadata read: the same name/folder inputs as GetDocument,
        /// but the File-typed fields are left out of the returns.
        /// </summary>
        private Method defineGetDocumentMetadataMethod()
        {
            var method = new Method("GetDocumentMetadata");
            method.Type = MethodType.Read;
            method.MetaData.DisplayName = Resources.labe_GetDocumentMetadata;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            this.addNameAndFolderProperties(method);

            var noKeyFields = from smoField in base.SmoSPFields
                              where !smoField.TypeAsString.Equals("File")
                              select smoField;
            foreach (SmoSPField field in noKeyFields)
            {
                method.ReturnProperties.Add(field.GetProperty());
            }

            return method;
        }

        /// <summary>
        /// Defines the Create method that uploads a file. FileLeafRef carries the file itself and
        /// is required; the other create inputs come from getDocumentCreateMethodInputFields.
        /// </summary>
        private Method defineUploadDocumentMethod()
        {
            var method = new Method("UploadDocument");
            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Resources.label_UploadDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            var leafRefProperty = this.SmoSPFields.First(field => field.InternalName.Equals("FileLeafRef")).GetProperty();

            // Both branches add the same overwrite/new-version property and differ only in its
            // label; version comments exist only when the library keeps versions, and without them
            // executeUploadDocument reads no comment value.
            if (base.List.EnableVersioning)
            {
                method.InputProperties.Add(ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_CreateNewVersion));
                method.InputProperties.Add(ServiceObjectHelper.VersionCommentsProp(Resources.label_VersionComments));
            }
            else
            {
                method.InputProperties.Add(ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteExistingDocument));
            }

            method.Validation.RequiredProperties.Add(leafRefProperty);
            // LinkFilename is skipped with a case-insensitive compare, so the name comes only from
            // the uploaded FileLeafRef and not from a separate name input.
            foreach (SmoSPField field in this.getDocumentCreateMethodInputFields())
            {
                if (!field.InternalName.Equals("LinkFilename", StringComparison.OrdinalIgnoreCase))
                {
                    method.InputProperties.Add(field.GetProperty());
                }
            }
            this.addNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines a Create method that uploads into the Forms folder. Its overwrite property has
        /// an empty label, and only LinkToItem is listed as a return property.
        /// </summary>
        private Method defineUploadFormTemplate()
        {
            var method = new Method("UploadFormTemplate");
            var overWriteVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(string.Empty);

            method.Type = MethodType.Create;
            method.MetaData.DisplayName = Resources.label_UploadFormTemplate;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            method.InputProperties.Add(overWriteVersionProp);

            // Every field that is required and writable becomes a required property, so a caller
            // must supply all of the library's mandatory columns when calling this method.
            var requiredFields = from smoField in base.SmoSPFields
                                   where smoField.Required.Equals(true)
                                   where smoField.ReadOnly.Equals(false)
                                   select smoField;

            foreach (SmoSPField field in requiredFields)
            {
                method.Validation.RequiredProperties.Add(field.GetProperty());
            }

            foreach (SmoSPField field in this.getDocumentCreateMethodInputFields())
            {
                method.InputProperties.Add(field.GetProperty());
            }

            var linkToItemField = this.SmoSPFields.Where(smoField => smoField.InternalName.Equals("LinkToItem")).First();
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the rename method: the new name and the current LinkFilename are both required,
        /// Folder narrows the lookup, and the renamed item's link is returned.
        /// </summary>
        private Method defineRenameDocumentMethod()
        {
            var method = new Method("RenameDocument");
            var newNameProp = ServiceObjectHelper.NewNameProp(Resources.label_NewName);

            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_RenameDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(newNameProp);
            method.Validation.RequiredProperties.Add(newNameProp);

            this.addNameAndFolderProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Chooses the writable metadata columns for updates. It drops LinkToItem and ID, anything
        /// read-only or hidden, and File-typed fields, so an update can never replace the file
        /// content or the identity of the item.
        /// </summary>
        private ISmoSPField[] defineGetUpdateMetadataMethodInputFields()
        {
            return this.SmoSPFields.Where(field => field.InternalName != "LinkToItem")
                                   .Where(field => field.InternalName != "ID")
                                   .Where(field => field.ReadOnly.Equals(false))
                                   .Where(field => field.Hidden.Equals(false))
                                   .Where(field => !field.TypeAsString.Equals("File"))
                                   .ToArray();
        }

        /// <summary>
        /// Defines the metadata update. LinkFilename is required; the other inputs are the filtered
        /// writable fields, and callUpdateMethods passes every supplied value on as a search field.
        /// </summary>
        private Method defineUpdateDocumentMetadataMethod()
        {
            var method = new Method("UpdateDocumentMetadata");
            method.Type = MethodType.Update;
            method.MetaData.DisplayName = Resources.label_UpdateDocumentMetadata;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            var fileNameField = this.SmoSPFields.First(field => field.InternalName.Equals("LinkFilename"));

            method.Validation.RequiredProperties.Add(fileNameField.GetProperty());

            foreach (SmoSPField field in this.defineGetUpdateMetadataMethodInputFields())
            {
                method.InputProperties.Add(field.GetProperty());
            }

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the delete method, which only needs the name/folder pair and has no return
        /// properties; callDeleteMethods returns no table for it.
        /// </summary>
        private Method defineDeleteDocumentMethod()
        {
            Method method = new Method("DeleteDocument");
            method.Type = MethodType.Delete;
            method.MetaData.DisplayName = Resources.label_DeleteDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            this.addNameAndFolderProperties(method);

            return method;
        }

        /// <summary>
        /// Defines the minor-version check-in. Besides the name and comment it takes two flags, and
        /// executeCheckInOrPublish uses them to pick the check-in type and to decide whether the
        /// document stays checked out.
        /// </summary>
        public Method defineCheckInMinorVersionMethod()
        {
            var method = new Method("CheckinMinorVersion");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInMinorVersionDraft;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            var fileNameField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkFilename"));
            // The file name and the check-in comment are collected in one query, so the order of
            // these two inputs follows their order in SmoSPFields.
            var noKeyFields = from smoField in this.SmoSPFields
                              where smoField.InternalName.Equals("LinkFilename")
                              || smoField.InternalName.Equals("_CheckinComment")
                              select smoField;
            var overrideMinorVersionProp = ServiceObjectHelper.OverwriteMinorVersionProp(Resources.label_OverwriteCurrentMinorVersion);
            var retainCheckoutProp = ServiceObjectHelper.RetainCheckoutProp(Resources.label_RetainCheckOut);

            method.Validation.RequiredProperties.Add(fileNameField.GetProperty());
            method.InputProperties.Add(overrideMinorVersionProp);
            method.InputProperties.Add(retainCheckoutProp);
            foreach (SmoSPField field in noKeyFields)
            {
                method.InputProperties.Add(field.GetProperty());
            }

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the major-version check-in, which takes name, folder and comment but no retain
        /// flag, so executeCheckInOrPublish always passes false for retain here.
        /// </summary>
        public Method defineCheckInMajorVersionMethod()
        {
            var method = new Method("CheckinMajorVersion");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInMajorVersionPublish;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            this.addNameAndCommentsProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines the plain check-in, which takes a retain flag ahead of the name/folder/comment
        /// inputs; that flag also chooses between an overwrite and a major check-in at run time.
        /// </summary>
        public Method defineCheckInDocumentMethod()
        {
            var method = new Method("CheckinDocument");
            var retainCheckoutProp = ServiceObjectHelper.RetainCheckoutProp(Resources.label_RetainCheckOut);

            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckInDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }
            method.InputProperties.Add(retainCheckoutProp);

            this.addNameAndCommentsProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines check-out by name and folder, returning the item's link.
        /// </summary>
        public Method defineCheckOutDocumentMethod()
        {
            var method = new Method("CheckoutDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CheckOutDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            this.addNameAndFolderProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines undo check-out, which takes the same inputs and returns the same link as
        /// CheckoutDocument.
        /// </summary>
        public Method defineUndoCheckOutDocumentMethod()
        {
            var method = new Method("UndoCheckoutDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_UndoCheckOutDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            this.addNameAndFolderProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines publish, which takes a name, folder and comment; callExecuteMethod sends it to
        /// executeCheckInOrPublish along with the check-in methods.
        /// </summary>
        public Method definePublishDocumentMethod()
        {
            var method = new Method("PublishDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_PublishDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            this.addNameAndCommentsProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines unpublish with the same inputs as publish; the comment is passed on to
        /// UnPublishDocument.
        /// </summary>
        public Method defineUnPublishDocumentMethod()
        {
            var method = new Method("UnPublishDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_UnPublishDocument;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            this.addNameAndCommentsProperties(method);

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines content approval. The file name and the new moderation status are both required,
        /// and the moderation comment is optional.
        /// </summary>
        private Method defineApproveContentMethod()
        {
            var method = new Method("ApproveContent");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_ApproveContent;
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            // Each matched field is both required and an input, so the status text must be present
            // for the case-insensitive enum parse in callExecuteMethod.
            var noKeyFields = from smoField in this.SmoSPFields
                              where smoField.InternalName.Equals("LinkFilename")
                              || smoField.InternalName.Equals("_ModerationStatus")
                              select smoField;
            foreach (SmoSPField field in noKeyFields)
            {
                method.Validation.RequiredProperties.Add(field.GetProperty());
                method.InputProperties.Add(field.GetProperty());
            }

            // First throws if the library has no _ModerationComments field, so defining this
            // method depends on that field existing.
            var moderationCommentsField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("_ModerationComments"));
            method.InputProperties.Add(moderationCommentsField.GetProperty());

            var linkToItemField = this.SmoSPFields.First(smoField => smoField.InternalName.Equals("LinkToItem"));
            method.ReturnProperties.Add(linkToItemField.GetProperty());

            return method;
        }

        /// <summary>
        /// Defines copy to another site, list and folder. The site URL and list title are required,
        /// the folder and overwrite flag are optional, and the copy's name and link are returned.
        /// </summary>
        private Method defineCopyDocumentMethod()
        {
            var method = new Method("CopyDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_CopyDocument;
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationListTitleProp = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destinationFolderProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrNewVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationListTitleProp);
            method.Validation.RequiredProperties.Add(destinationListTitleProp);
            method.InputProperties.Add(destinationFolderProp);
            method.InputProperties.Add(overwriteOrNewVersionProp);
            this.addNameAndFolderProperties(method);
            this.addNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Defines move with exactly the same properties as copy; only the name and the handler it
        /// reaches differ.
        /// </summary>
        private Method defineMoveDocumentMethod()
        {
            var method = new Method("MoveDocument");
            method.Type = MethodType.Execute;
            method.MetaData.DisplayName = Resources.label_MoveDocument;
            var destinationSiteUrlProp = ServiceObjectHelper.DestinationSiteUrlProp(Resources.DestinationSiteUrl);
            var destinationListTitleProp = ServiceObjectHelper.DestinationListTitleProp(Resources.DestinationList);
            var destinationFolderProp = ServiceObjectHelper.DestinationFolderPathProp(Resources.DestinationFolder);
            var overwriteOrNewVersionProp = ServiceObjectHelper.OverwriteOrNewVersionProp(Resources.label_OverwriteOrNewVersion);
            if (this.ContentService.Settings.Dynamic)
            {
                method.MethodParameters.Add(ServiceObjectHelper.SiteUrlParameter());
            }

            method.InputProperties.Add(destinationSiteUrlProp);
            method.Validation.RequiredProperties.Add(destinationSiteUrlProp);
            method.InputProperties.Add(destinationListTitleProp);
            method.Validation.RequiredProperties.Add(destinationListTitleProp);
            method.InputProperties.Add(destinationFolderProp);
            method.InputProperties.Add(overwriteOrNewVersionProp);
            this.addNameAndFolderProperties(method);
            this.addNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// Entry point at run time. It routes on the method's Type to a call* router, and each
        /// router then routes on the Name. A Type with no case, or a Name the router does not know,
        /// ends with a null table.
        /// </summary>
        public DataTable Execute(Property[] inputs, RequiredProperties required, Property[] returns, Method method)
        {
            try
            {
                DataTable returnTable = null;
                switch (method.Type)
                {
                    case MethodType.Create:
                        returnTable = this.callCreateMethod(inputs, returns, method);
                        break;
                    case MethodType.Read:
                        returnTable = this.callReadMethod(inputs, returns, method);
                        break;
                    case MethodType.Update:
                        returnTable = this.callUpdateMethods(inputs, returns, method);
                        break;
                    case MethodType.Delete:
                        returnTable = this.callDeleteMethods(inputs, method);
                        break;
                    case MethodType.List:
                        returnTable = this.callListMethod(inputs, returns, method);
                        break;
                    case MethodType.Execute:
                        returnTable = this.callExecuteMethod(inputs, method);
                        break;
                } 

                return returnTable; 
            }
            catch (Exception ex)
            {
                // Every failure, including lookups of missing inputs and enum parse errors, is
                // rethrown as a plain Exception whose message is formatted from the resource
                // string, the class name and the caught exception; the caught exception is not
                // attached as InnerException.
                throw new Exception(string.Format(Resources.error_ExecuteFailed, "SmoSPDocument", ex));
            }
        }

        /// <summary>
        /// Routes the Create methods by name. Each upload handler reads the file from the
        /// FileLeafRef property, which holds a FileProperty.
        /// </summary>
        private DataTable callCreateMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable returnTable = null;
            switch (method.Name)
            {
                case "UploadDocument":
                    returnTable = this.executeUploadDocument(inputs, method.MethodParameters);
                    break;
                case "UploadFormTemplate":
                    // The form-template upload returns nothing, so returnTable stays null for this
                    // name.
                    this.executeUploadFormTemplate(inputs, method.MethodParameters);
                    break;
                case "CreateFolder":
                    returnTable = this.executeCreateFolder(inputs);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Routes the Read methods. The file name, folder and search fields are read before the
        /// switch, so every Read method must carry a LinkFilename input.
        /// </summary>
        private DataTable callReadMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable returnTable = null;
            DocumentFunctions documentFunctions = null;
            var searchFields = RuntimeHelper.GetSearchFields(inputs);
            // First throws when no input is named LinkFilename, and Value.ToString throws when the
            // value is null.
            var fileName = inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            var folder = this.GetFolderValue(inputs);

            switch (method.Name)
            {
                case "GetDocument":
                    documentFunctions = new DocumentFunctions(base.Context, base.List);
                    // The single result is wrapped in a one-element array so the same table
                    // builder that serves the list methods can build the one-row result.
                    returnTable = this.buildReturnResultTable(new FileInfoStruct[] { documentFunctions.GetDocument(fileName, folder) }, returns);
                    break;
                case "GetDocumentMetadata":
                    documentFunctions = new DocumentFunctions(base.Context, base.List);
                    returnTable = this.buildReturnResultTable(new ListItem[] { documentFunctions.GetDocumentMetadata(fileName, folder) }, returns);
                    break;
                case "GetVersion":
                    returnTable = this.executeGetVersionMethod(inputs, returns, method);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Routes the Update methods. The content type name or id comes from the class's
        /// ContentType and the inputs; UpdateDocumentMetadata passes it on, and RenameDocument does
        /// not use it.
        /// </summary>
        private DataTable callUpdateMethods(Property[] inputs, Property[] returns, Method method)
        {
            DataTable returnTable = null;
            DocumentFunctions documentFunctions = null;
            var searchFields = RuntimeHelper.GetSearchFields(inputs);
            // These first values are read for every update, but both document cases overwrite
            // fileLeafRef and folder with LinkFilename and the folder value before they use them.
            var fileLeafRef = ServiceObjectHelper.GetPropertyValue("FileLeafRef", inputs);
            var folder = ServiceObjectHelper.GetPropertyValue("Folder", inputs);
            var contentTypeNameOrId = ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs);
            string name = method.Name;
            switch (name)
            {
                case "UpdateDocumentMetadata":
                    documentFunctions = new DocumentFunctions(base.Context, base.List);
                    fileLeafRef = inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
                    folder = this.GetFolderValue(inputs);
                    // All supplied inputs go through as search fields, so each supplied property
                    // becomes a column value written to the item.
                    returnTable = this.buildLinkToItemTable(documentFunctions.UpdateDocumentMetadata(fileLeafRef, contentTypeNameOrId, folder, searchFields));
                    break;
                case "RenameDocument":
                    documentFunctions = new DocumentFunctions(base.Context, base.List);
                    fileLeafRef = inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
                    var newFileName = ServiceObjectHelper.GetPropertyValue("K2_Int_NewName", inputs);
                    folder = this.GetFolderValue(inputs);
                    // A new name equal to the literal scnull is rejected with
                    // ArgumentNullException before any rename is attempted.
                    if (newFileName.Equals("scnull"))
                    {
                        throw new ArgumentNullException(Resources.error_InvalidFimeName);
                    }
                    returnTable = this.buildLinkToItemTable(documentFunctions.RenameDocument(fileLeafRef, newFileName, folder));
                    break;
                case "RenameFolder":
                    returnTable = this.executeRenameFolder(inputs);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Routes the Delete methods. returnTable is never assigned, so every delete ends with a
        /// null table.
        /// </summary>
        private DataTable callDeleteMethods(Property[] inputs, Method method)
        {
            DataTable returnTable = null;
            var searchFields = RuntimeHelper.GetSearchFields(inputs);

            string name = method.Name;
            switch (name)
            {
                case "DeleteDocument":
                    var documentFunctions = new DocumentFunctions(base.Context, base.List);
                    var fileName = inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
                    var folder = this.GetFolderValue(inputs);
                    documentFunctions.DeleteDocument(fileName, folder);
                    break;
                case "DeleteFolder":
                    this.executeDeleteFolder(inputs);
                    break;
                case "DeleteVersion":
                    this.executeDeleteVersionMethod(inputs);
                    break;
                case "DeleteAllVersions":
                    this.executeDeleteAllVersionsMethod(inputs);
                    break;
                case "DeleteMinorVersions":
                    this.executeDeleteMinorVersionMethod(inputs);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Routes the List methods. The row limit falls back to the configured documents throttle,
        /// recursion falls back to false, and the folder narrows the query.
        /// </summary>
        private DataTable callListMethod(Property[] inputs, Property[] returns, Method method)
        {
            DataTable returnTable = null;
            var searchFields = RuntimeHelper.GetSearchFields(inputs);
            // GetPropertyValue returns the throttle setting when no row limit is supplied; the
            // result is cast to uint, the type the Get* list calls take.
            uint rowLimit = (uint)ServiceObjectHelper.GetPropertyValue("K2_Int_RowLimit", inputs, this.ContentService.Settings.DocumentsThrottle);
            var recursive = ServiceObjectHelper.GetPropertyValue("K2_Int_Recursive", inputs, false);
            var folder = this.GetFolderValue(inputs);

            string name = method.Name;
            switch (name)
            {
                case "GetDocuments":
                    var documentFunctions = new DocumentFunctions(base.Context, base.List);
                    // When the caller supplied a filter expression, it is turned into a CAML
                    // logical filter over runtime fields built from the inputs and attached before
                    // the query runs, so it narrows the same call as the search fields.
                    if (!string.IsNullOrEmpty(method.Filter))
                    {
                        List<RuntimeField> runtimeFields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputs);
                        var caml = new CAMLLogicalFilter(FilterObjects.GetLogicalFilter(method.Filter), runtimeFields);
                        documentFunctions.Filter = caml;
                    }
                    returnTable = this.buildReturnResultTable(documentFunctions.GetDocuments(searchFields, folder, rowLimit, recursive), returns);
                    break;
                // This case uses ListItemFunctions and the ListItem[] overload of
                // buildReturnResultTable, so only item metadata is returned.
                case "GetDocumentsMetadata":
                    var listItemFunctions = new ListItemFunctions(base.Context, base.List);
                    if (!string.IsNullOrEmpty(method.Filter))
                    {
                        List<RuntimeField> runtimeFields = RuntimeHelper.BuildBasicRuntimeFieldListFromProperties(inputs);
                        var caml = new CAMLLogicalFilter(FilterObjects.GetLogicalFilter(method.Filter), runtimeFields);
                        listItemFunctions.Filter = caml;
                    }
                    returnTable = this.buildReturnResultTable(listItemFunctions.GetListItems(searchFields, folder, rowLimit, recursive), returns);
                    break;
                case "GetVersions":
                    returnTable = this.executeGetVersionsMethod(inputs, returns, method);
                    break;
                case "GetFolders":
                    returnTable = this.executeGetFolders(inputs);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Routes the Execute methods. A DocumentFunctions instance, the file name and the folder
        /// are prepared before the switch and shared by most cases, so every Execute method,
        /// SaveDocument included, must carry LinkFilename.
        /// </summary>
        private DataTable callExecuteMethod(Property[] inputs, Method method)
        {
            DataTable returnTable = null;
            var documentFunctions = new DocumentFunctions(base.Context, base.List);
            RuntimeField[] searchFields = RuntimeHelper.GetSearchFields(inputs);
            var fileName = inputs.First(input => input.Name.Equals("LinkFilename")).Value.ToString();
            var folder = this.GetFolderValue(inputs);
            string name = method.Name;

            switch (name)
            {
                case "CheckinMinorVersion":
                case "CheckinMajorVersion":
                case "PublishDocument":
                case "UnPublishDocument":
                case "CheckinDocument":
                    // The five check-in and publish names share one handler, which reads the
                    // comment and flags and makes the call.
                    returnTable = this.executeCheckInOrPublish(method, fileName, folder, inputs, documentFunctions);
                    break;
                case "CheckoutDocument":
                    returnTable = this.buildLinkToItemTable(documentFunctions.CheckOutDocument(fileName, folder));
                    break;
                case "UndoCheckoutDocument":
                    returnTable = this.buildLinkToItemTable(documentFunctions.UndoCheckOutDocument(fileName, folder));
                    break;
                case "CopyDocument":
                    returnTable = this.executeCopyDocument(inputs, fileName, folder, documentFunctions);
                    break;
                case "MoveDocument":
                    returnTable = this.executeMoveDocument(inputs, fileName, folder, documentFunctions);
                    break;
                case "ApproveContent":
                    // Enum.Parse with ignoreCase set accepts the status text in any letter case;
                    // text that names no ContentApprovalTypes member throws ArgumentException,
                    // which Execute wraps.
                    string comments = ServiceObjectHelper.GetPropertyValue("_ModerationComments", inputs);
                    string status = ServiceObjectHelper.GetPropertyValue("_ModerationStatus", inputs);
                    ContentApprovalTypes approvalStatus = (ContentApprovalTypes)Enum.Parse(typeof(ContentApprovalTypes), status, true);
                    returnTable = this.buildLinkToItemTable(documentFunctions.ApproveContent(fileName, folder, comments, approvalStatus));
                    break;
                case "RestoreVersion":
                    this.executeRestoreVersionMethod(inputs);
                    break;
                case "SaveDocument":
                    returnTable = this.executeSaveDocumentMethod(inputs);
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Returns the first property whose name matches exactly; First throws when none matches.
        /// </summary>
        private Property getProperty(string fieldName, Property[] properties)
        {
            return properties.Where(prop => prop.Name == fieldName).First();
        }

        /// <summary>
        /// Uploads the FileLeafRef content with its file name into the given folder, passing the
        /// overwrite flag, the version comment and all inputs as search fields. It returns the file
        /// name and link.
        /// </summary>
        private DataTable executeUploadDocument(Property[] inputs, MethodParameters methodParams)
        {
            var searchFields = RuntimeHelper.GetSearchFields(inputs);
            string contentTypeIdOrName = ServiceObjectHelper.GetContentTypeNameOrId(ContentType, inputs);
            string folder = ServiceObjectHelper.GetPropertyValue("Folder", inputs);
            bool overwrite = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            var documentFunctions = new DocumentFunctions(Context, List);
            // The as cast yields null if the property is not a FileProperty, and the FileName and
            // Content reads below then throw.
            var fileLeafRefProp = ServiceObjectHelper.GetProperty("FileLeafRef", inputs) as FileProperty;
            var comments = ServiceObjectHelper.GetPropertyValue("K2_Int_VersionComments", inputs);

            // An empty content type name or id picks the overload without a content type, so the
            // upload does not pass one; otherwise the named content type goes to the upload.
            if (string.IsNullOrEmpty(contentTypeIdOrName))
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.UploadDocument(fileLeafRefProp.FileName, fileLeafRefProp.Content, folder, overwrite, comments, searchFields));
            }
            else
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.UploadDocument(fileLeafRefProp.FileName, contentTypeIdOrName, fileLeafRefProp.Content, folder, overwrite, comments, searchFields));
            }
        }

        /// <summary>
        /// Uploads the FileLeafRef content into the Forms folder with a null content type, an empty
        /// comment and no search fields; the overwrite flag is the only input it reads.
        /// </summary>
        private void executeUploadFormTemplate(Property[] inputs, MethodParameters methodParams)
        {
            var documentFunctions = new DocumentFunctions(Context, List);

            var overwrite = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);
            var fileLeafRefProp = ServiceObjectHelper.GetProperty("FileLeafRef", inputs) as FileProperty;
            ContentType contentType = null;

            documentFunctions.UploadDocument(fileLeafRefProp.FileName, contentType, fileLeafRefProp.Content, "Forms", overwrite, string.Empty, null);
        }

        /// <summary>
        /// Copies the document named by fileName and folder to the destination list and folder,
        /// then returns the new name and link.
        /// </summary>
        private DataTable executeCopyDocument(Property[] inputs, string fileName, string folder, DocumentFunctions documentFunctions)
        {
            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationList = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs);
            var destinationFolder = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwrite = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            // With no destination site URL the overload without a site URL is called; otherwise
            // the site URL is passed as well.
            if (string.IsNullOrEmpty(destinationSiteUrl))
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.CopyDocument(fileName, folder, destinationList, destinationFolder, overwrite));
            }
            else
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.CopyDocument(fileName, folder, destinationSiteUrl, destinationList, destinationFolder, overwrite));
            }
        }

        /// <summary>
        /// Moves the document the same way copy does, with the same choice between overloads driven
        /// by whether a destination site URL was supplied.
        /// </summary>
        private DataTable executeMoveDocument(Property[] inputs, string fileName, string folder, DocumentFunctions documentFunctions)
        {
            var destinationSiteUrl = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationSiteUrl", inputs);
            var destinationList = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationListTitle", inputs);
            var destinationFolder = ServiceObjectHelper.GetPropertyValue("K2_Int_DestinationFolderPath", inputs);
            var overwrite = ServiceObjectHelper.GetPropertyValue("K2_Int_OverwriteOrUpdateVersion", inputs, false);

            if (string.IsNullOrEmpty(destinationSiteUrl))
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.MoveDocument(fileName, folder, destinationList, destinationFolder, overwrite));
            }
            else
            {
                return this.buildFilenameAndLinkResultTable(documentFunctions.MoveDocument(fileName, folder, destinationSiteUrl, destinationList, destinationFolder, overwrite));
            }
        }

        /// <summary>
        /// Maps each check-in or publish method name to one DocumentFunctions call. The comment and
        /// the two flags are read once, and each flag defaults to false when it is absent.
        /// </summary>
        private DataTable executeCheckInOrPublish(Method method, string fileName, string folder, Property[] inputs, DocumentFunctions documentFunctions)
        {
            // Starts as an empty ResultSet table, so a name without a case returns an empty table
            // rather than null.
            var returnTable = new DataTable("ResultSet");
            var comment = ServiceObjectHelper.GetPropertyValue("_CheckinComment", inputs);
            var overwrite = ServiceObjectHelper.GetPropertyValue("OverwriteMinorVersion", inputs, false);
            var retain = ServiceObjectHelper.GetPropertyValue("RetainCheckout", inputs, false);

            switch (method.Name)
            {
                case "CheckinMinorVersion":
                    // The overwrite flag turns a minor check-in into an overwrite check-in, which
                    // replaces the current minor version; without it a new minor version is made.
                    if (overwrite)
                    {
                        returnTable = this.buildLinkToItemTable(documentFunctions.CheckInDocument(fileName, folder, comment, Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn, retain));
                    }
                    else
                    {
                        returnTable = this.buildLinkToItemTable(documentFunctions.CheckInDocument(fileName, folder, comment, Microsoft.SharePoint.Client.CheckinType.MinorCheckIn, retain));
                    }
                    break;
                case "CheckinMajorVersion":
                    returnTable = this.buildLinkToItemTable(documentFunctions.CheckInDocument(fileName, folder, comment, Microsoft.SharePoint.Client.CheckinType.MajorCheckIn, retain));
                    break;
                case "PublishDocument":
                    returnTable = this.buildLinkToItemTable(documentFunctions.PublishDocument(fileName, folder, comment));
                    break;
                case "UnPublishDocument":
                    returnTable = this.buildLinkToItemTable(documentFunctions.UnPublishDocument(fileName, folder, comment));
                    break;
                case "CheckinDocument":
                    // When retain is true the plain check-in uses OverwriteCheckIn, and otherwise
                    // MajorCheckIn; for example retain=false with comment "done" gives a major
                    // check-in with that comment.
                    if (retain)
                    {
                        returnTable = this.buildLinkToItemTable(documentFunctions.CheckInDocument(fileName, folder, comment, Microsoft.SharePoint.Client.CheckinType.OverwriteCheckIn, retain));
                    }
                    else
                    {
                        returnTable = this.buildLinkToItemTable(documentFunctions.CheckInDocument(fileName, folder, comment, Microsoft.SharePoint.Client.CheckinType.MajorCheckIn, retain));
                    }
                    break;
            }

            return returnTable;
        }

        /// <summary>
        /// Downloads a library document and writes its bytes to a local path, optionally checking
        /// it out first. It returns the file name and the full path written.
        /// </summary>
        private DataTable executeSaveDocumentMethod(Property[] inputs)
        {
            var documentFunctions = new DocumentFunctions(Context, List);
            var fileName = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
            var folder = this.GetFolderValue(inputs);
            var fileLocation = ServiceObjectHelper.GetPropertyValue("K2_Int_FileLocation", inputs);
            var checkOut = ServiceObjectHelper.GetPropertyValue("K2_Int_CheckOutDocument", inputs, false);

            // The name must be non-empty and a bare file name: for "report.pdf", Path.GetFileName
            // returns the same text and the check passes, but for "sub\report.pdf" it returns
            // "report.pdf", the compare fails and ArgumentException is thrown.
            if (string.IsNullOrEmpty(fileName) || !string.Equals(System.IO.Path.GetFileName(fileName), fileName, StringComparison.Ordinal))
            {
                throw new ArgumentException(Resources.error_InvalidFimeName);
            }

            // The contents are fetched before the optional check-out, so the bytes written are
            // those read before the check-out call.
            var file = documentFunctions.GetDocument(fileName, folder);
            if (checkOut)
            {
                documentFunctions.CheckOutDocument(fileName, folder);
            }
            // Joins the location and the name with exactly one backslash: "C:\out" gives
            // "C:\out\report.pdf", and "C:\out\" gives the same path.
            fileLocation += fileLocation.EndsWith("\\") ? fileName : ("\\" + fileName);
            // WriteAllBytes creates the file or replaces an existing one at that path, and
            // fileLocation, now holding the full path, is what the result table reports.
            System.IO.File.WriteAllBytes(fileLocation, file.FileContents);

            return this.buildFilenameAndLinkResultTable(fileName, fileLocation);
        }        
    }
}
