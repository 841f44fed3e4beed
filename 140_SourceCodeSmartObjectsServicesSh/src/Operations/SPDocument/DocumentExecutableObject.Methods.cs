/*
 * Builds the document service object's method definitions from the library's fields. Each builder
 * starts from NewDocumentMethod, adds the key inputs (LinkFilename and Folder, or ID), and then
 * adds further inputs and return properties. All of these are taken from SmoSPFields by internal
 * name, through FieldProperty or GetProperty. SmoSPFields must hold the library's fields before
 * any builder runs, because FieldProperty fails when a named field is absent. The order of
 * additions matters: AddWritableInputProperties skips fields already among the inputs, so key
 * properties added first are not added twice.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument
{
    using MethodType = SourceCode.SmartObjects.Services.ServiceSDK.Types.MethodType;

    /// <summary>
    /// The document methods that DefineMethods publishes, written like the others of the class:
    /// a document is named by its file name and folder, or by its ID.
    /// </summary>
    public partial class DocumentExecutableObject
    {
        private Method DefineGetDocumentsMethod()
        {
            // Lists documents, taking Folder as its only input.
            var method = NewDocumentMethod("GetDocuments", MethodType.List, Resources.label_GetDocuments);

            method.InputProperties.Add(FieldProperty("Folder"));
            AddIdAndNameAndLinkReturnProperties(method);

            return method;
        }

        private Method DefineGetDocumentsMetadataMethod()
        {
            var method = NewDocumentMethod("GetDocumentsMetadata", MethodType.List, Resources.label_GetDocumentsMetadata);

            // Every field becomes both an input and a return property; GetProperty returns a new
            // object each time, so the two collections hold separate instances.
            foreach (var smoField in SmoSPFields)
            {
                method.InputProperties.Add(smoField.GetProperty());
                method.ReturnProperties.Add(smoField.GetProperty());
            }

            return method;
        }

        private Method DefineGetDocumentMetadataMethod()
        {
            var method = NewDocumentMethod("GetDocumentMetadata", MethodType.Read, Resources.labe_GetDocumentMetadata);

            AddNameAndFolderProperties(method);
            AddAllReturnProperties(method);

            return method;
        }

        /// <summary>
        /// This builder, like the other builders with a displayName parameter, takes its label from
        /// the caller rather than from Resources.
        /// </summary>
        private Method DefineGetDocumentMetadataByIdMethod(string displayName)
        {
            var method = NewDocumentMethod("GetDocumentMetadataById", MethodType.Read, displayName);

            AddIdProperty(method);
            AddAllReturnProperties(method);

            return method;
        }

        private Method DefineGetDocumentMethod()
        {
            var method = NewDocumentMethod("GetDocument", MethodType.Read, Resources.label_GetDocument);

            AddNameAndFolderProperties(method);
            method.ReturnProperties.Add(FieldProperty("File"));
            AddNameAndLinkReturnProperties(method);

            return method;
        }

        private Method DefineGetDocumentByIdMethod(string displayName)
        {
            var method = NewDocumentMethod("GetDocumentById", MethodType.Read, displayName);

            AddIdProperty(method);
            method.ReturnProperties.Add(FieldProperty("File"));
            AddNameAndLinkReturnProperties(method);

            return method;
        }

        /// <summary>
        /// The upload takes the file, its folder and every writable field of the library.
        /// </summary>
        private Method DefineUploadDocumentMethod(string displayName)
        {
            var method = NewDocumentMethod("UploadDocument", MethodType.Create, displayName);

            // The same File property object goes into both the required list and the inputs.
            var file = FieldProperty("File");
            method.Validation.RequiredProperties.Add(file);
            method.InputProperties.Add(file);
            // File is already an input, so the writable-field loop leaves it out even when the
            // File field is writable. For example, if a library's writable fields are File and
            // Title, only Title is added here.
            AddWritableInputProperties(method);
            AddIdAndNameAndLinkReturnProperties(method);

            return method;
        }

        private Method DefineUpdateDocumentMetadataMethod()
        {
            var method = NewDocumentMethod("UpdateDocumentMetadata", MethodType.Update, Resources.label_UpdateDocumentMetadata);

            // Name and Folder are added first, so AddWritableInputProperties does not add
            // LinkFilename or Folder a second time when they are writable.
            AddNameAndFolderProperties(method);
            AddWritableInputProperties(method);
            AddNameAndLinkReturnProperties(method);

            return method;
        }

        private Method DefineUpdateDocumentMetadataByIdMethod(string displayName)
        {
            var method = NewDocumentMethod("UpdateDocumentMetadataById", MethodType.Update, displayName);

            AddIdProperty(method);
            AddWritableInputProperties(method);
            AddNameAndLinkReturnProperties(method);

            return method;
        }

        private Method DefineDeleteDocumentMethod()
        {
            var method = NewDocumentMethod("DeleteDocument", MethodType.Delete, Resources.label_DeleteDocument);

            AddNameAndFolderProperties(method);
            // Delete returns nothing; its two flag properties come from ServiceObjectHelper rather
            // than from the library's fields.
            method.InputProperties.Add(ServiceObjectHelper.IgnoreMissingDocumentProp(Resources.label_IgnoreMissingDocument));
            method.InputProperties.Add(ServiceObjectHelper.DeleteCheckedOutDocumentProp(Resources.label_DeleteCheckedOutDocument));

            return method;
        }

        private Method DefineRecycleDocumentMethod()
        {
            var method = NewDocumentMethod("RecycleDocument", MethodType.Execute, Resources.label_RecycleDocument);

            AddNameAndFolderProperties(method);
            method.InputProperties.Add(ServiceObjectHelper.IgnoreMissingDocumentProp(Resources.label_IgnoreMissingDocument));
            method.InputProperties.Add(ServiceObjectHelper.DeleteCheckedOutDocumentProp(Resources.label_DeleteCheckedOutDocument));
            // Recycling is an Execute method and, unlike Delete, returns the recycle bin GUID.
            method.ReturnProperties.Add(ServiceObjectHelper.RecycleBinGuidProp(Resources.label_RecycleBinGuid));

            return method;
        }

        private Method DefineCheckInMinorVersionMethod()
        {
            var method = NewDocumentMethod("CheckinMinorVersion", MethodType.Execute, Resources.label_CheckInMinorVersion);

            AddNameAndCommentsProperties(method);
            method.ReturnProperties.Add(FieldProperty("LinkToItem"));

            return method;
        }

        private Method DefineCheckInMinorVersionByIdMethod()
        {
            var method = NewDocumentMethod("CheckinMinorVersionById", MethodType.Execute, Resources.label_CheckInMinorVersionDraftById);

            AddIdProperty(method);
            // Unlike CheckinMinorVersion, the ID form adds only the _CheckinComment field as its
            // extra input.
            method.InputProperties.Add(FieldProperty("_CheckinComment"));
            method.ReturnProperties.Add(FieldProperty("LinkToItem"));

            return method;
        }

        /// <summary>
        /// Approval takes the moderation status (a ContentApprovalTypes name) and a comment.
        /// </summary>
        private Method DefineApproveContentMethod()
        {
            var method = NewDocumentMethod("ApproveContent", MethodType.Execute, Resources.label_ApproveContent);

            AddNameAndFolderProperties(method);
            AddModerationProperties(method);

            return method;
        }

        private Method DefineApproveContentByIdMethod()
        {
            var method = NewDocumentMethod("ApproveContentById", MethodType.Execute, Resources.label_ApproveContentById);

            AddIdProperty(method);
            AddModerationProperties(method);

            return method;
        }

        /// <summary>
        /// Method which adds the shared Name and Folder Properties; the name is required, and a
        /// document is found in the root folder when no folder is given.
        /// </summary>
        private void AddNameAndFolderProperties(Method method)
        {
            var name = FieldProperty("LinkFilename");
            method.Validation.RequiredProperties.Add(name);
            method.InputProperties.Add(name);
            method.InputProperties.Add(FieldProperty("Folder"));
        }

        private Method NewDocumentMethod(string name, MethodType type, string displayName)
        {
            var method = new Method(name) { Type = type };
            method.MetaData.DisplayName = displayName;

            // Configuration.Dynamic is read from the static SharePointService each time a method
            // is built; when it is true, every document method gets a site URL parameter.
            if (SharePointService.Configuration.Dynamic)
            {
                method.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());
            }

            return method;
        }

        private void AddIdProperty(Method method)
        {
            var id = FieldProperty("ID");
            method.Validation.RequiredProperties.Add(id);
            method.InputProperties.Add(id);
        }

        private void AddAllReturnProperties(Method method)
        {
            foreach (var smoField in SmoSPFields)
            {
                method.ReturnProperties.Add(smoField.GetProperty());
            }
        }

        private void AddWritableInputProperties(Method method)
        {
            // A field is added when it is not read-only and no input already has its internal
            // name. Contains matches on the property name, which GetProperty sets to the internal
            // name.
            foreach (var smoField in SmoSPFields.Where(field => !field.ReadOnly && !method.InputProperties.Contains(field.InternalName)))
            {
                method.InputProperties.Add(smoField.GetProperty());
            }
        }

        private void AddModerationProperties(Method method)
        {
            // The moderation status is required; the moderation comment is optional.
            var status = FieldProperty("_ModerationStatus");
            method.Validation.RequiredProperties.Add(status);
            method.InputProperties.Add(status);
            method.InputProperties.Add(FieldProperty("_ModerationComments"));
        }

        private Property FieldProperty(string internalName)
        {
            // First throws InvalidOperationException when no field has this internal name. The
            // match is exact and case-sensitive, so "id" would not find "ID".
            return SmoSPFields.First(smoField => smoField.InternalName.Equals(internalName)).GetProperty();
        }
    }
}
