/*
 * Turns a method name into an execution plan. One switch matches the name, creates a plan index
 * object, and calls the factory method on it that belongs to that name. Plan indexes come from
 * three groups: the unqualified document-level types, and the SPListItem and SPFolder types
 * reached through the Operations prefix, so document, list-item and folder plans are mixed here.
 * Every index is built from the same four inherited values. Some recognised names yield null
 * instead of a plan, and every other name throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders
{
    /// <summary>
    /// Builder class to create a execution plan for document properties based on the method name.
    /// </summary>
    internal class DocumentExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>, IFactory<IExecutionPlan>
    {
        /// <summary>
        /// The constructor keeps no state of its own. Every argument goes to
        /// ExecutionPlanBuilderBase, which supplies the MethodName, ClientExecutionPlanContext,
        /// ServiceProperties, InputProperties and Parameters members that Create reads.
        /// ServiceProperties is not among these arguments, so Create uses whatever value the base
        /// exposes for it.
        /// </summary>
        internal DocumentExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceAssemblyBase serviceAssemblyBase) : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
        }
        #region Create
        /// <summary>
        /// Create the specified execution plan decided on the specific method name.
        /// </summary>
        /// <exception cref="System.ArgumentException">No Execution Plan found! - Method</exception>
        /// <returns>An execution plan of type IExecutionPlan.</returns>
        public IExecutionPlan Create()
        {
            // C# string switches use exact, case-sensitive ordinal equality. So "getdocuments" or
            // "GetDocuments " misses every case and falls to default, where it throws unless one
            // of the two substring rules there returns null. A null MethodName also reaches
            // default, and the ToLowerInvariant call there throws NullReferenceException before
            // either rule is tested.
            switch (MethodName)
            {
                // Each case constructs a fresh plan index with the same four arguments in the same
                // order and returns at once. No index is cached or shared between calls, and no
                // case falls through to another. Supporting a new method name means adding a case
                // here that picks the index group and factory method building its plan.
                case "GetDocuments":
                    ReadPlanIndex getDocumentsExecutionPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsExecutionPlanIndex.GetDocumentsExecutionPlan();
                    
                // GetDocumentsMetadata, GetDocumentsMetadataWithOptions and
                // GetDocumentsMetaDataForLookup share the document ReadPlanIndex type and differ
                // only in the factory method called. The lookup case label is spelt with a capital
                // "D" in "MetaData", and callers must send exactly that casing.
                case "GetDocumentsMetadata":
                    ReadPlanIndex getDocumentsMetadataExecutionPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsMetadataExecutionPlanIndex.GetDocumentsMetadataExecutionPlan();
                    
                case "GetDocumentsMetadataWithOptions":
                    ReadPlanIndex getDocumentsMetadataWithOptionsExecutionPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsMetadataWithOptionsExecutionPlanIndex.GetDocumentsMetadataWithOptionsExecutionPlan();
                    
                case "GetDocumentsMetaDataForLookup":
                    ReadPlanIndex getDocumentsMetaDataForLookupPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsMetaDataForLookupPlanIndex.GetDocumentsMetadataForLookupsExecutionPlan();
                    
                // This case leaves the document group and uses the SPListItem read index and its
                // by-view plan. Any change to that list-item plan therefore also changes what this
                // document method does.
                case "GetDocumentsMetadataByView":
                    Operations.SPListItem.Plans.ReadPlanIndex getDocumentsMetadataByViewPlanIndex = new Operations.SPListItem.Plans.ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsMetadataByViewPlanIndex.GetListItemsByViewExecutionPlan();
                    
                // The folder names on this object (GetFolders, RecycleFolder, RestoreFolder,
                // CreateFolder, RenameFolder, DeleteFolder) all use SPFolder plan indexes, with a
                // read, update, create or delete index chosen per case. Their plans are built by
                // the folder code, not by the document indexes.
                case "GetFolders":
                    Operations.SPFolder.Plans.ReadPlanIndex getFoldersPlanIndex = new Operations.SPFolder.Plans.ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getFoldersPlanIndex.GetAllFoldersAllLevelsDeepExecutionPlan();
                    
                // The single-document read comes in two forms, this by-name case and
                // GetDocumentById further down. Both use the document ReadPlanIndex, each with its
                // own factory method.
                case "GetDocument":
                    ReadPlanIndex getDocumentPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentPlanIndex.GetDocumentExecutionPlan();
                    
                // Recycle, restore and rename of a folder all go through the SPFolder
                // UpdatePlanIndex type, but each case creates its own instance.
                case "RecycleFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex recycleFolderPlanIndex = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return recycleFolderPlanIndex.RecycleFolderExecutionPlan();
                    
                case "RestoreFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex restoreFolderPlanIndex = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return restoreFolderPlanIndex.RestoreFolderExecutionPlan();

                case "CreateFolder":
                    Operations.SPFolder.Plans.CreatePlanIndex createFolderPlanIndex = new Operations.SPFolder.Plans.CreatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return createFolderPlanIndex.CreateFolderExecutionPlan();
                    
                case "RenameFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex renameFolderPlanIndex = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return renameFolderPlanIndex.RenameFolderExecutionPlan();
                    
                case "DeleteFolder":
                    Operations.SPFolder.Plans.DeletePlanIndex deleteFolderPlanIndex = new Operations.SPFolder.Plans.DeletePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return deleteFolderPlanIndex.DeleteFolderExecutionPlan();
                    
                // Document recycle and delete each come as a by-name and a ById case. Each pair is
                // backed by one document index type, with a separate factory method for each form.
                case "RecycleDocument":
                    UpdatePlanIndex recycleDocumentPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return recycleDocumentPlanIndex.RecycleDocumentExecutionPlan();
                    
                case "RecycleDocumentById":
                    UpdatePlanIndex recycleDocumentByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
                    return recycleDocumentByIdPlanIndex.RecycleDocumentByIdExecutionPlan();

                case "DeleteDocument":
                    DeletePlanIndex deleteDocumentPlanIndex = new DeletePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
                    return deleteDocumentPlanIndex.DeleteDocumentExecutionPlan();
                    
                case "DeleteDocumentById":
                    DeletePlanIndex deleteDocumentByIdPlanIndex = new DeletePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
                    return deleteDocumentByIdPlanIndex.DeleteDocumentByIdExecutionPlan();

                // These names are recognised but produce no plan: Create returns null for them.
                // Unknown names throw instead, so any caller of Create receives a null
                // IExecutionPlan here rather than an exception. The same holds below for
                // UploadDocument, DeleteMinorVersions, DeleteAllVersions, UnpublishVersion, the
                // four Move names and GetSharePointTimeZone.
                case "CopyFolder":
                    return null;
                case "CopyDocument":
                    return null;
                    
                case "CopyDocumentById":
                    return null;
                    
                case "CopyDocumentFrom":
                    return null;
                   
                // RestoreDocument has only this by-name case in the switch, unlike recycle and
                // delete, which also have ById cases.
                case "RestoreDocument":
                    UpdatePlanIndex restoreDocumentPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
                    return restoreDocumentPlanIndex.RestoreDocumentExcecutionPlan();
                    
                // The four single-document metadata cases vary along two lines: by name or by Id,
                // and with or without lookup values. All four use the document ReadPlanIndex.
                case "GetDocumentMetadata":
                    ReadPlanIndex getDocumentMetadataPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentMetadataPlanIndex.GetDocumentMetadataExecutionPlan();
                   
                case "GetDocumentMetadataWithoutLookupValues":
                    ReadPlanIndex getDocumentMetadataWithoutLookupValuesPlan = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentMetadataWithoutLookupValuesPlan.GetDocumentMetdataWithoutLookupValuesPlan();
                    
                case "GetDocumentMetadataById":
                    ReadPlanIndex getDocumentMetadataByIdPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentMetadataByIdPlanIndex.GetDocumentMetadataByIdExecutionPlan();
                    
                case "GetDocumentMetadataByIdWithoutLookupValues":
                    ReadPlanIndex getDocumentMetadataByIdWithoutLookupValuesPlan = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentMetadataByIdWithoutLookupValuesPlan.GetDocumentMetadataByIdWithoutLookupValuesExecutionPlan();
                    
                // This multi-document variant stays in the document read index, like
                // GetDocumentsMetadata above.
                case "GetDocumentsMetadataWithoutLookupValues":
                    ReadPlanIndex getDocumentsMetadataWithoutLookupValues = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentsMetadataWithoutLookupValues.GetDocumentsMetadataWithoutLookupValuesExecutionPlan();
                    
                // The permission cases split by target. The "DocumentById" forms use SPListItem
                // indexes and the "Folder" forms use SPFolder indexes. No permission case in this
                // switch uses a document-level index.
                case "AddGroupOrUserPermissionToDocumentById":
                    Operations.SPListItem.Plans.UpdatePlanIndex addGroupOrUserPermissionToListItemByIdPlanIndex = new Operations.SPListItem.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return addGroupOrUserPermissionToListItemByIdPlanIndex.AddGroupOrUserPermissionToListItemById();
                    
                case "AddGroupOrUserPermissionToFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex addGroupOrUserPermissionToFolderPlan = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return addGroupOrUserPermissionToFolderPlan.AddGroupOrUserPermissionToFolder();
                    
                case "RemoveGroupOrUserPermissionFromDocumentById":
                    Operations.SPListItem.Plans.UpdatePlanIndex removeUserOrGroupPermissionFromListItemByIdPlanIndex = new Operations.SPListItem.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return removeUserOrGroupPermissionFromListItemByIdPlanIndex.RemoveUserOrGroupPermissionFromListItemByIdExecutionPlan();
                    
                case "RemoveGroupOrUserPermissionFromFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex removeGroupOrUserPermissionFromFolderPlan = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return removeGroupOrUserPermissionFromFolderPlan.RemoveGroupOrUserPermissionFromFolder();
                    
                // Check-in, check-out, publish and unpublish each come as a by-name and a ById
                // case. All of them are served by the document UpdatePlanIndex, with one factory
                // method per case.
                case "CheckinDocument":
                    UpdatePlanIndex checkinDocumentExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkinDocumentExcecutionPlanIndex.CheckInDocumentExcecutionPlan();
                    
                case "CheckinDocumentById":
                    UpdatePlanIndex checkinDocumentByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext, ServiceProperties, InputProperties, Parameters);
                    return checkinDocumentByIdExcecutionPlanIndex.CheckInDocumentByIdExcecutionPlan();
                    
                case "PublishDocumentById":
                    UpdatePlanIndex publishDocumentByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return publishDocumentByIdExcecutionPlanIndex.PublishDocumentByIdExcecutionPlan();
                    
                case "PublishDocument":
                    UpdatePlanIndex publishDocumentExcecutionPlan = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return publishDocumentExcecutionPlan.PublishDocumentExcecutionPlan();
                    
                case "CheckoutDocument":
                    UpdatePlanIndex checkOutDocumentExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkOutDocumentExcecutionPlanIndex.CheckOutDocumentExcecutionPlan();
                    
                case "CheckoutDocumentById":
                    UpdatePlanIndex checkOutDocumentByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkOutDocumentByIdExcecutionPlanIndex.CheckOutDocumentByIdExcecutionPlan();
                    
                case "UploadDocument":
                    return null;

                // Metadata update is split across groups. The by-name form uses the document
                // UpdatePlanIndex, while the ById form in the next case uses the SPListItem
                // UpdatePlanIndex.
                case "UpdateDocumentMetadata":
                    UpdatePlanIndex updateDocumentMetadataExecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return updateDocumentMetadataExecutionPlanIndex.UpdateDocumentMetadataExecutionPlan();
                    
                // Only the exact name "UpdateDocumentMetadataById" reaches this case. Longer names
                // that contain it fall to default, where the second substring rule returns null
                // for them.
                case "UpdateDocumentMetadataById":
                    Operations.SPListItem.Plans.UpdatePlanIndex updateDocumentMetadataByIdExcecutionPlanIndex = new Operations.SPListItem.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return updateDocumentMetadataByIdExcecutionPlanIndex.UpdateListItemByIdPlan(null);
                    
                case "UnPublishDocument":
                    UpdatePlanIndex unPublishDocumentExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return unPublishDocumentExcecutionPlanIndex.UnPublishDocumentExcecutionPlan();
                    
                // UnPublishDocumentById pairs with UnPublishDocument above, and both use the
                // document UpdatePlanIndex.
                case "UnPublishDocumentById":
                    UpdatePlanIndex unPublishDocumentExcecutionByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return unPublishDocumentExcecutionByIdPlanIndex.UnPublishDocumentExcecutionByIdPlan();
                    
                // ApproveContent and ApproveContentById follow the same by-name/ById pairing on
                // the document UpdatePlanIndex.
                case "ApproveContent":
                    UpdatePlanIndex aproveContentExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return aproveContentExcecutionPlanIndex.AproveContentExcecutionPlan();
                    
                case "ApproveContentById":
                    UpdatePlanIndex aproveContentByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return aproveContentByIdExcecutionPlanIndex.AproveContentByIdExcecutionPlan();
                    
                case "GetDocumentById":
                    ReadPlanIndex getDocumentByIdExcecutionPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getDocumentByIdExcecutionPlanIndex.GetDocumentByIdExecutionPlan();
                    
                // Rename follows the same pairing. The folder rename, by contrast, uses the
                // SPFolder index.
                case "RenameDocument":
                    UpdatePlanIndex renameDocumentExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return renameDocumentExcecutionPlanIndex.RenameDocumentExcecutionPlan();
                    
                case "RenameDocumentById":
                    UpdatePlanIndex renameDocumentByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return renameDocumentByIdExcecutionPlanIndex.RenameDocumentByIdExcecutionPlan();
                    
                // The stop-inheriting and delete-unique-permission cases follow the permission
                // split above: ById document forms go to SPListItem and folder forms go to
                // SPFolder.
                case "StopInheritingPermissionOnDocumentById":
                    Operations.SPListItem.Plans.UpdatePlanIndex stopInheritingListItemByIdPlanIndex = new Operations.SPListItem.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return stopInheritingListItemByIdPlanIndex.StopInheritingPermissionOnListItemByIdExecutionPlan();
                    
                case "StopInheritingPermissionOnFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex stopInheritingFolderPlan = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return stopInheritingFolderPlan.StopInheritingPermissionOnFolder();
                    
                case "DeleteUniquePermissionFromDocumentById":
                    Operations.SPListItem.Plans.UpdatePlanIndex deleteUniquePermissionFromListItemByIdPlanIndex = new Operations.SPListItem.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return deleteUniquePermissionFromListItemByIdPlanIndex.DeleteUniquePermissionsOnListItemByIdExecutionPlan();
                    
                case "DeleteUniquePermissionFromFolder":
                    Operations.SPFolder.Plans.UpdatePlanIndex deleteUniquePermissionFromFolderPlan = new Operations.SPFolder.Plans.UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return deleteUniquePermissionFromFolderPlan.DeleteUniquePermissionsFromFolder();
                    
                // Discarding a check-out comes as a by-name and a ById case on the document
                // UpdatePlanIndex.
                case "DiscardDocumentCheckOut":
                    UpdatePlanIndex discardDocumentCheckOutExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return discardDocumentCheckOutExcecutionPlanIndex.DiscardDocumentCheckOutExcecutionPlan();
                    
                case "DiscardDocumentCheckOutById":
                    UpdatePlanIndex discardDocumentCheckOutByIdExcecutionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return discardDocumentCheckOutByIdExcecutionPlanIndex.DiscardDocumentCheckOutByIdExcecutionPlan();
                    
                // Major and minor check-in each have a by-name and a ById case. The order of cases
                // has no effect, because every switch label is a distinct constant.
                case "CheckinMajorVersionById":
                    UpdatePlanIndex checkInMajorVersionByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkInMajorVersionByIdPlanIndex.CheckInMajorVersionByIdExecutionPlan();
                    
                case "CheckinMajorVersion":
                    UpdatePlanIndex checkInMajorVersionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkInMajorVersionPlanIndex.CheckInMajorVersionExecutionPlan();
                   
                case "CheckinMinorVersion":
                    UpdatePlanIndex checkInMinorVersionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkInMinorVersionPlanIndex.CheckInMinorVersionExecutionPlan();
                    
                case "CheckinMinorVersionById":
                    UpdatePlanIndex checkInMinorVersionByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return checkInMinorVersionByIdPlanIndex.CheckInMinorVersionByIdExecutionPlan();

                case "DeleteMinorVersions":
                    return null;
                    
                // Version changes are spread over two document index types: DeleteVersion uses
                // DeletePlanIndex, while RestoreVersion and RestoreVersionById use
                // UpdatePlanIndex.
                case "DeleteVersion":
                    DeletePlanIndex deleteVersionPlanIndex = new DeletePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return deleteVersionPlanIndex.DeleteVersionExecutionPlan();
                   
                case "RestoreVersion":
                    UpdatePlanIndex restoreVersionPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return restoreVersionPlanIndex.RestoreVersionExecutionPlan();
                    
                case "RestoreVersionById":
                    UpdatePlanIndex restoreVersionByIdPlanIndex = new UpdatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return restoreVersionByIdPlanIndex.RestoreVersionByIdExecutionPlan();
                    
                // GetVersion and GetVersions both pass true to their factory methods, but they
                // come from different groups. The single-version plan comes from the document
                // ReadPlanIndex, and the versions list comes from the SPListItem one.
                case "GetVersion":
                    ReadPlanIndex getVersionExecutionPlanIndex = new ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getVersionExecutionPlanIndex.GetVersionExecutionPlan(true);
                    
                case "GetVersions":
                    Operations.SPListItem.Plans.ReadPlanIndex getVersionsExecutionPlanIndex = new Operations.SPListItem.Plans.ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getVersionsExecutionPlanIndex.GetVersionsExecutionPlan(true);
                    
                case "DeleteAllVersions":
                    return null;
                    
                // SaveDocument is the only case that uses the document CreatePlanIndex.
                case "SaveDocument":
                    CreatePlanIndex saveDocumentPlanIndex = new CreatePlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return saveDocumentPlanIndex.SaveDocumentExcecutionPlan();
                    
                // Reading permissions follows the same split as changing them: folders go through
                // SPFolder and documents by Id go through SPListItem.
                case "GetPermissionsOnFolder":
                    Operations.SPFolder.Plans.ReadPlanIndex getPermissionsOnFolderPlan = new Operations.SPFolder.Plans.ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getPermissionsOnFolderPlan.GetPermissionsOnFolder();
                    
                case "GetPermissionsOnDocumentById":
                    Operations.SPListItem.Plans.ReadPlanIndex getPermissionsOnListItemByIdExecutionPlanIndex = new Operations.SPListItem.Plans.ReadPlanIndex(ClientExecutionPlanContext,ServiceProperties, InputProperties, Parameters);
                    return getPermissionsOnListItemByIdExecutionPlanIndex.GetPermissionsOnListItemByIdExecutionPlan();
                    
                case "UnpublishVersion":
                    return null;

                // Every Move name, like the Copy names, is recognised but returns null.
                case "MoveFolder":
                    return null;
                    
                case "MoveDocument":
                    return null;
                    
                case "MoveDocumentById":
                    return null;
                    
                case "MoveDocumentFrom":
                    return null;

                case "GetSharePointTimeZone":
                    return null;
                    
                // Only names that match no case reach here. The exact names "UploadDocument" and
                // "UpdateDocumentMetadataById" never get here; these checks cover longer names
                // that contain them.
                default:
                    // The test mixes two comparisons. Contains runs on the lower-cased name, so
                    // any casing matches, but Replace runs on the original name with
                    // case-sensitive ordinal matching. For "UploadDocumentToFolder", the lower
                    // form contains the text, Replace finds no lowercase match and leaves 22
                    // characters, so null is returned. For "uploaddocument", Replace leaves an
                    // empty string of length 0, the test fails, and the name goes on to throw.
                    if (MethodName.ToLowerInvariant().Contains("uploaddocument") && !MethodName.Replace("uploaddocument",string.Empty).Length.Equals(0))
                    {
                        return null;
                    }
                    // This is the same two-step test for "updatedocumentmetadatabyid".
                    // "UpdateDocumentMetadataByIdForFolder" returns null. The all-lowercase
                    // "updatedocumentmetadatabyid" becomes empty after Replace and falls through
                    // to the exception.
                    if (MethodName.ToLowerInvariant().Contains("updatedocumentmetadatabyid") && !MethodName.Replace("updatedocumentmetadatabyid",string.Empty).Length.Equals(0))
                    {
                        return null;
                    }
                    // Names that reach this line include wrong-case forms of listed names, such as
                    // "getdocuments". The message comes from the
                    // error_ExecutionPlanNotFoundForMethod resource with the method name inserted,
                    // so its wording follows the resource text and the current culture.
                    throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
        #endregion
    }
}
