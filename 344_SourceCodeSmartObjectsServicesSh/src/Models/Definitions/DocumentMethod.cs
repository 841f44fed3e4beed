/*
 * Lists the method names of the document service object as string constants. Most operations come
 * in pairs: a plain form and a ById form, which are separate keys. Values are matched exactly.
 * Several of them also appear in ListItemMethod, so one string can name the same operation on both
 * service objects.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class DocumentMethod
    {
        // Public methods
        // GetDocument
        public const string GetDocument = "GetDocument";

        public const string GetDocumentById = "GetDocumentById";

        // GetDocumentsMetadata
        public const string GetDocuments = "GetDocuments";

        public const string GetDocumentsMetadata = "GetDocumentsMetadata";

        /// <summary>
        /// The value spells MetaData with a capital D, unlike the constant name.
        /// </summary>
        public const string GetDocumentsMetadataForLookup = "GetDocumentsMetaDataForLookup";

        public const string GetDocumentsMetadataWithOptions = "GetDocumentsMetadataWithOptions";

        // GetDocumentMetadata
        public const string SaveDocument = "SaveDocument";

        public const string GetDocumentMetadata = "GetDocumentMetadata";

        public const string GetDocumentMetadataById = "GetDocumentMetadataById";

        // UpdateDocumentMetadata

        public const string UploadDocument = "UploadDocument";

        public const string RenameDocument = "RenameDocument";

        public const string RenameDocumentById = "RenameDocumentById";

        public const string UpdateDocumentMetadata = "UpdateDocumentMetadata";

        public const string UpdateDocumentMetadataById = "UpdateDocumentMetadataById";

        // DeleteDocument
        public const string DeleteDocument = "DeleteDocument";

        public const string DeleteDocumentById = "DeleteDocumentById";

        // RecycleDocument
        public const string RecycleDocument = "RecycleDocument";

        public const string RecycleDocumentById = "RecycleDocumentById";

        // RestoreDocument
        public const string RestoreDocument = "RestoreDocument";

        // CheckInDocument
        public const string CheckInMinorVersion = "CheckinMinorVersion";

        public const string CheckInMinorVersionById = "CheckinMinorVersionById";

        public const string CheckInMajorVersion = "CheckinMajorVersion";

        public const string CheckInMajorVersionById = "CheckinMajorVersionById";

        public const string CheckInDocument = "CheckinDocument";

        public const string CheckInDocumentById = "CheckinDocumentById";

        // CheckoutDocument
        public const string CheckoutDocument = "CheckoutDocument";

        public const string CheckoutDocumentById = "CheckoutDocumentById";

        // DiscardDocumentCheckOut
        public const string DiscardDocumentCheckOut = "DiscardDocumentCheckOut";

        public const string DiscardDocumentCheckOutById = "DiscardDocumentCheckOutById";

        // PublishDcoument
        public const string PublishDocument = "PublishDocument";

        public const string PublishDocumentById = "PublishDocumentById";

        // UnpublishDcoument
        public const string UnPublishDocument = "UnPublishDocument";

        public const string UnPublishDocumentById = "UnPublishDocumentById";

        // ApproveDcoument
        public const string ApproveContent = "ApproveContent";
        public const string ApproveContentById = "ApproveContentById";

        // CopyDocument
        public const string CopyDocument = "CopyDocument";

        public const string CopyDocumentById = "CopyDocumentById";

        /// <summary>
        /// Copy, CopyById and CopyFrom are three distinct values. The Move values below follow the
        /// same pattern.
        /// </summary>
        public const string CopyDocumentFrom = "CopyDocumentFrom";

        // MoveDocument
        public const string MoveDocumentById = "MoveDocumentById";
        public const string MoveDocument = "MoveDocument";
        public const string MoveDocumentFrom = "MoveDocumentFrom";

        /// <summary>
        /// Same value as ListItemMethod.GetSharePointTimeZone.
        /// </summary>
        public const string GetSharePointTimeZone = "GetSharePointTimeZone";

        // AddGroupOrUserPermissionToDocument
        public const string AddGroupOrUserPermissionToDocumentById = "AddGroupOrUserPermissionToDocumentById";

        public const string RemoveGroupOrUserPermissionFromDocumentById = "RemoveGroupOrUserPermissionFromDocumentById";

        public const string DeleteUniquePermissionFromDocumentById = "DeleteUniquePermissionFromDocumentById";

        public const string StopInheritingPermissionOnDocumentById = "StopInheritingPermissionOnDocumentById";

        /// <summary>
        /// GetVersion, GetVersions, RestoreVersion, DeleteAllVersions and DeleteMinorVersions have
        /// the same values as ListItemMethod. RestoreVersionById, DeleteVersion and
        /// UnpublishVersion appear only here.
        /// </summary>
        public const string GetVersions = "GetVersions";

        public const string GetVersion = "GetVersion";

        public const string RestoreVersion = "RestoreVersion";

        public const string RestoreVersionById = "RestoreVersionById";

        public const string DeleteVersion = "DeleteVersion";

        public const string DeleteAllVersions = "DeleteAllVersions";

        public const string DeleteMinorVersions = "DeleteMinorVersions";

        public const string UnpublishVersion = "UnpublishVersion";

        /// <summary>
        /// The WithoutLookupValues names are keys separate from their counterparts that return
        /// lookup values.
        /// </summary>
        public const string GetDocumentMetadataByIdWithoutLookupValues = "GetDocumentMetadataByIdWithoutLookupValues";
        public const string GetDocumentMetadataWithoutLookupValues = "GetDocumentMetadataWithoutLookupValues";
        public const string GetDocumentsMetadataWithoutLookupValues = "GetDocumentsMetadataWithoutLookupValues";
        public const string GetDocumentsMetadataByView = "GetDocumentsMetadataByView";
        public const string GetPermissionsOnDocumentById = "GetPermissionsOnDocumentById";
    }
}
