/*
 * Builds and runs the pages of a property wizard that configures document actions on a workflow
 * event. It creates every page, registers them with the PropertyWizard in a fixed order, and then
 * enables and shows only the pages that fit the action and sub-action chosen in the
 * DocumentWizardDefinition. For that action it also seeds the definition's CurrentItem and
 * SelectedItemID: a new item with ID -1 when the matching event-item collection is empty,
 * otherwise the first stored entry with ID 0. The static StoreItem later writes CurrentItem back,
 * adding an entry for ID -1 or replacing the element at SelectedItemID otherwise, and NavPages
 * turns Forward and Back requests into the next enabled page by registration order. Page fields
 * are null until InstantiatePages runs, so the display methods depend on it, and
 * InitPagesForDisplay acts on the Enabled flags that InitializePagesForDisplay sets.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    using Common = global::SourceCode.Workflow.Common;

    /// <summary>
    /// Holds one set of wizard pages for a single DocumentEvent and the wizard that shows them; the
    /// pages created here are released by Dispose.
    /// </summary>
    public class DocumentsCommon : IDisposable
    {
        #region Private Member Vars

        /// <summary>
        /// The event being configured; its WizardDefinition is cast to DocumentWizardDefinition
        /// wherever the selected action, sub-action and current item are read or written.
        /// </summary>
        private DocumentEvent _event;
        private DocumentEventItem _eventItem;
        private DocumentPropertyWizardDefinition _propertyWizardDefintion;
        /// <summary>
        /// The wizard whose Pages list receives every page, whose CurrentPageIndex and CurrentPage
        /// drive NavPages, and whose WizardMode picks the startup page.
        /// </summary>
        private PropertyWizard _propertyWizard;
        /// <summary>
        /// Handed unchanged to every page constructor except FinishedPage's.
        /// </summary>
        private WizardData _wizardData;

        /// <summary>
        /// Page fields stay null until InstantiatePages; Dispose checks each for null before
        /// disposing it and then sets it back to null.
        /// </summary>
        private WelcomePage _welcomePage;
        private ActionSelectionPage _actionSelectionPage;
        private UploadFileSystemPage _uploadFileSystemPage;
        private CreateFolderPage _createFolderPage;
        private UploadK2FieldPage _uploadK2FieldPage;
        private DownloadFileSystemPage _downloadFileSystemPage;
        private DownloadK2FieldPage _downloadK2FieldPage;
        private ManagePage _managePage;
        /// <summary>
        /// Four SettingsPage instances that differ only in the two boolean constructor arguments:
        /// (true, false) here, (false, false) for _nonCTSettingsPage and _sourceSettingsPage, and
        /// (false, true) for _destSettingsPage. Being separate objects, each can be enabled on its
        /// own for a given action.
        /// </summary>
        private SettingsPage _useCTSettingsPage;
        private SettingsPage _nonCTSettingsPage;
        private SettingsPage _sourceSettingsPage;
        private SettingsPage _destSettingsPage;
        private ProcessFieldPage _processFieldPage;
        private MetaDataPage _metaDataPage;
        private CheckInDetailPage _checkInDetailPage; 
        private FinishedPage _finishedPage;

        /// <summary>
        /// Set after the first Dispose call or by the finalizer; a second Dispose call then returns
        /// at once.
        /// </summary>
        private bool _isDisposed;

        #endregion

        /// <summary>
        /// Only stores references; no pages exist yet. evnt must not be null, because its EventItem
        /// is read immediately.
        /// </summary>
        public DocumentsCommon(DocumentEvent evnt, DocumentPropertyWizardDefinition propertyWizardDefinition, PropertyWizard wizard, WizardData wizardData)
        {
            _event = evnt;
            _eventItem = _event.EventItem;
            _propertyWizardDefintion = propertyWizardDefinition;
            _propertyWizard = wizard;
            _wizardData = wizardData;
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips all page disposal, so only the flag changes here.
        /// </summary>
        ~DocumentsCommon()
        {
            Dispose(false);
            _isDisposed = true;
        }

        #region Public Methods

        /// <summary>
        /// Writes the item edited in the wizard back into the event's collection for the selected
        /// action. SelectedItemID -1 marks a new item, which is added as a new entry built from its
        /// values; any other ID is used as an index whose element is replaced by CurrentItem.
        /// CurrentItem must be of the item type matching the action and sub-action, since the
        /// as-casts yield null otherwise and the property reads on the add path then throw. An
        /// action with no branch below leaves the event untouched.
        /// </summary>
        public static void StoreItem(DocumentEvent docEvent, bool modalCanceled)
        {
            // If WizardDefinition is not a DocumentWizardDefinition, def is null and the first
            // property read throws NullReferenceException.
            DocumentWizardDefinition def = docEvent.WizardDefinition as DocumentWizardDefinition;
            // Every action branch below has the same shape: an add path for ID -1, then a replace
            // path that returns early when the modal was cancelled.
            if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.Upload)
            {
                // InitializePagesForDisplay sets -1 when the collection was empty, so the item has
                // no slot yet.
                if (def.SelectedItemID.Equals(-1))
                {
                    // Upload has three sub-actions, each with its own collection; a SubActionType
                    // other than these three stores nothing.
                    switch (def.SubActionType)
                    {
                        case Common.SubActionTypes.KFV:
                            UploadFileSystemItem tmpUFSItem = def.CurrentItem as UploadFileSystemItem;
                            // Each K2Field argument is passed through Clone<K2Field>, while
                            // DocLibFolder, the booleans and the process-field values go in
                            // unchanged.
                            docEvent.EventItem.UploadFileSystemColl.Add(tmpUFSItem.SPSUrl.Clone<K2Field>(), tmpUFSItem.DocumentLibrary.Clone<K2Field>(), tmpUFSItem.DocLibFolder, tmpUFSItem.ContentType.Clone<K2Field>(), tmpUFSItem.DocumentName.Clone<K2Field>(), tmpUFSItem.UploadPath.Clone<K2Field>(), tmpUFSItem.UploadFileName.Clone<K2Field>(), tmpUFSItem.OverwriteDoc, tmpUFSItem.PartOfProcess, tmpUFSItem.ProcessField, tmpUFSItem.ProcessFieldName, tmpUFSItem.UseMDXmlField, tmpUFSItem.MetaDataDetail.Clone<K2Field>(), tmpUFSItem.MetaDataXmlField.Clone<K2Field>(), tmpUFSItem.MDXMLFieldName);
                            break;
                        case Common.SubActionTypes.FormField:
                            UploadK2FieldItem tmpUKFItem = def.CurrentItem as UploadK2FieldItem;
                            docEvent.EventItem.UploadK2FieldColl.Add(tmpUKFItem.SPSUrl.Clone<K2Field>(), tmpUKFItem.DocumentLibrary.Clone<K2Field>(), tmpUKFItem.DocLibFolder, tmpUKFItem.ContentType.Clone<K2Field>(), tmpUKFItem.IsSmartObjectFieldPart, tmpUKFItem.UploadField.Clone<K2Field>(), tmpUKFItem.DocumentName.Clone<K2Field>(), tmpUKFItem.OverwriteDoc, tmpUKFItem.PartOfProcess, tmpUKFItem.ProcessField, tmpUKFItem.ProcessFieldName, tmpUKFItem.UseMDXmlField, tmpUKFItem.MetaDataDetail.Clone<K2Field>(), tmpUKFItem.MetaDataXmlField.Clone<K2Field>(), tmpUKFItem.MDXMLFieldName);
                            break;
                        case Common.SubActionTypes.XMLAttachment:
                            UploadXmlAttItem tmpXAItem = def.CurrentItem as UploadXmlAttItem;
                            docEvent.EventItem.UploadXmlAttColl.Add(tmpXAItem.SPSUrl.Clone<K2Field>(), tmpXAItem.DocumentLibrary.Clone<K2Field>(), tmpXAItem.DocLibFolder, tmpXAItem.ContentType.Clone<K2Field>(), tmpXAItem.DocumentName.Clone<K2Field>(), tmpXAItem.OverwriteDoc, tmpXAItem.PartOfProcess, tmpXAItem.ProcessField, tmpXAItem.ProcessFieldName, tmpXAItem.UploadAttachmentField.Clone<K2Field>(), tmpXAItem.IsXmlNodeIPAttachment, tmpXAItem.IsPictureAttachment, tmpXAItem.IsIPSetAttInlineFuncFieldPart, tmpXAItem.NameListField.Clone<K2Field>(), tmpXAItem.UseMDXmlField, tmpXAItem.MetaDataDetail.Clone<K2Field>(), tmpXAItem.MetaDataXmlField.Clone<K2Field>(), tmpXAItem.MDXMLFieldName);
                            break;
                    }
                }
                else
                {
                    // The cancel flag is checked only on this replace path; when it is set, the
                    // stored element stays as it was. The add path above does not read
                    // modalCanceled.
                    if (modalCanceled) { return; }
                    switch (def.SubActionType)
                    {
                        case Common.SubActionTypes.KFV:
                            // SelectedItemID is used directly as the collection index, and the
                            // CurrentItem object itself is stored, without cloning.
                            docEvent.EventItem.UploadFileSystemColl[def.SelectedItemID] = def.CurrentItem as UploadFileSystemItem;
                            break;
                        case Common.SubActionTypes.FormField:
                            docEvent.EventItem.UploadK2FieldColl[def.SelectedItemID] = def.CurrentItem as UploadK2FieldItem;
                            break;
                        case Common.SubActionTypes.XMLAttachment:
                            docEvent.EventItem.UploadXmlAttColl[def.SelectedItemID] = def.CurrentItem as UploadXmlAttItem;
                            break;
                    }
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.Download)
            {
                // Download mirrors Upload: three sub-actions, each with its own collection and
                // item type.
                if (def.SelectedItemID.Equals(-1))
                {
                    switch (def.SubActionType)
                    {
                        case Common.SubActionTypes.KFV:
                            DownloadFileSystemItem tmpDFSItem = def.CurrentItem as DownloadFileSystemItem;
                            // The file-system download entry takes a download path, file name and
                            // local overwrite flag in place of metadata settings.
                            docEvent.EventItem.DownloadFileSystemColl.Add(tmpDFSItem.SPSUrl.Clone<K2Field>(), tmpDFSItem.DocumentLibrary.Clone<K2Field>(), tmpDFSItem.DocLibFolder, tmpDFSItem.DocumentName.Clone<K2Field>(), tmpDFSItem.CheckOutDoc, tmpDFSItem.DownloadPath.Clone<K2Field>(), tmpDFSItem.DownloadFileName.Clone<K2Field>(), tmpDFSItem.OverwriteLocal);
                            break;
                        case Common.SubActionTypes.FormField:
                            DownloadK2FieldItem tmpDKFItem = def.CurrentItem as DownloadK2FieldItem;
                            docEvent.EventItem.DownloadK2FieldColl.Add(tmpDKFItem.SPSUrl.Clone<K2Field>(), tmpDKFItem.DocumentLibrary.Clone<K2Field>(), tmpDKFItem.DocLibFolder, tmpDKFItem.DocumentName.Clone<K2Field>(), tmpDKFItem.CheckOutDoc, tmpDKFItem.DownloadField.Clone<K2Field>());
                            break;
                        case Common.SubActionTypes.XMLAttachment:
                            DownloadXmlAttItem tmpDXAItem = def.CurrentItem as DownloadXmlAttItem;
                            // Attachment downloads also carry the attachment kind flags and an
                            // optional cloned repeating-node field.
                            docEvent.EventItem.DownloadXmlAttColl.Add(tmpDXAItem.SPSUrl.Clone<K2Field>(), tmpDXAItem.DocumentLibrary.Clone<K2Field>(), tmpDXAItem.DocLibFolder, tmpDXAItem.DocumentName.Clone<K2Field>(), tmpDXAItem.CheckOutDoc, tmpDXAItem.DownloadAttachmentField.Clone<K2Field>(), tmpDXAItem.IsIPAttachment, tmpDXAItem.IsPictureAttachment, tmpDXAItem.IsRepeatingNode, tmpDXAItem.RepeatingNodeField.Clone<K2Field>());
                            break;
                    }
                }
                else
                {
                    if (modalCanceled) { return; }
                    switch (def.SubActionType)
                    {
                        case Common.SubActionTypes.KFV:
                            docEvent.EventItem.DownloadFileSystemColl[def.SelectedItemID] = def.CurrentItem as DownloadFileSystemItem;
                            break;
                        case Common.SubActionTypes.FormField:
                            docEvent.EventItem.DownloadK2FieldColl[def.SelectedItemID] = def.CurrentItem as DownloadK2FieldItem;
                            break;
                        case Common.SubActionTypes.XMLAttachment:
                            docEvent.EventItem.DownloadXmlAttColl[def.SelectedItemID] = def.CurrentItem as DownloadXmlAttItem;
                            break;
                    }
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.CreateSubfolder)
            {
                // CreateSubfolder has no sub-action switch; one CreateFolderItem collection holds
                // every entry.
                if (def.SelectedItemID.Equals(-1))
                    {
                        CreateFolderItem tmpCFItem = def.CurrentItem as CreateFolderItem;
                        // Unlike most actions, these four values are passed as they are, without
                        // Clone<K2Field>.
                        docEvent.EventItem.CreateFolderColl.Add(tmpCFItem.SPSUrl, tmpCFItem.DocumentLibrary, tmpCFItem.DocLibFolder, tmpCFItem.FolderName);
                    }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.CreateFolderColl[def.SelectedItemID] = def.CurrentItem as CreateFolderItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.CreateDocSet)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    CreateDocSetItem tmpCDSItem = def.CurrentItem as CreateDocSetItem;
                    // CreateDocSet also passes its values without cloning, including
                    // MetaDataDetail and MetaDataXmlField.
                    docEvent.EventItem.CreateDocSetColl.Add(tmpCDSItem.SPSUrl, tmpCDSItem.DocumentLibrary, tmpCDSItem.DocLibFolder, tmpCDSItem.DocSetContentType,
                        tmpCDSItem.DocSetContentTypeId, tmpCDSItem.DocSetName, tmpCDSItem.DocSetDescription, tmpCDSItem.MetaDataDetail, tmpCDSItem.MetaDataXmlField);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.CreateDocSetColl[def.SelectedItemID] = def.CurrentItem as CreateDocSetItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.Copy)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    CopyItem tmpCopyItem = def.CurrentItem as CopyItem;
                    // Copy entries carry both source and target settings; the target K2Field
                    // values are cloned like the source ones.
                    docEvent.EventItem.CopyColl.Add(tmpCopyItem.SPSUrl.Clone<K2Field>(), tmpCopyItem.DocumentLibrary.Clone<K2Field>(), tmpCopyItem.DocLibFolder, tmpCopyItem.DocumentName.Clone<K2Field>(), tmpCopyItem.UsePartOfProcessItems, tmpCopyItem.ProcessField, tmpCopyItem.ProcessFieldName, tmpCopyItem.TargetSiteUrl.Clone<K2Field>(), tmpCopyItem.TargetDocLibName.Clone<K2Field>(), tmpCopyItem.TargetDocLibFolder, tmpCopyItem.OverwriteDoc, tmpCopyItem.PreserveMetadata, tmpCopyItem.IncludeVersionHistory, tmpCopyItem.TargetPartOfProcess, tmpCopyItem.TargetProcessField, tmpCopyItem.TargetProcessFieldName);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.CopyColl[def.SelectedItemID] = def.CurrentItem as CopyItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.Move)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    MoveItem tmpMoveItem = def.CurrentItem as MoveItem;
                    // Move takes the same source and target values as Copy, minus the three
                    // trailing target process-field arguments.
                    docEvent.EventItem.MoveColl.Add(tmpMoveItem.SPSUrl.Clone<K2Field>(), tmpMoveItem.DocumentLibrary.Clone<K2Field>(), tmpMoveItem.DocLibFolder,
                        tmpMoveItem.DocumentName.Clone<K2Field>(), tmpMoveItem.UsePartOfProcessItems, tmpMoveItem.ProcessField, tmpMoveItem.ProcessFieldName,
                        tmpMoveItem.TargetSiteUrl.Clone<K2Field>(), tmpMoveItem.TargetDocLibName.Clone<K2Field>(), tmpMoveItem.TargetDocLibFolder,
                        tmpMoveItem.OverwriteDoc, tmpMoveItem.PreserveMetadata, tmpMoveItem.IncludeVersionHistory);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.MoveColl[def.SelectedItemID] = def.CurrentItem as MoveItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.UpdateMetaData)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    UpdateMetaDataItem tmpUUMDItem = def.CurrentItem as UpdateMetaDataItem;
                    // UpdateMetaData adds PreserveMetadata after the usual location, content type,
                    // process-field and metadata arguments.
                    docEvent.EventItem.UpdateMetaDataColl.Add(tmpUUMDItem.SPSUrl.Clone<K2Field>(), tmpUUMDItem.DocumentLibrary.Clone<K2Field>(), tmpUUMDItem.DocLibFolder, tmpUUMDItem.ContentType.Clone<K2Field>(), tmpUUMDItem.DocumentName.Clone<K2Field>(), tmpUUMDItem.UsePartOfProcessItems, tmpUUMDItem.ProcessField, tmpUUMDItem.ProcessFieldName, tmpUUMDItem.UseMDXmlField, tmpUUMDItem.MetaDataDetail.Clone<K2Field>(), tmpUUMDItem.MetaDataXmlField.Clone<K2Field>(), tmpUUMDItem.MDXMLFieldName, tmpUUMDItem.PreserveMetadata);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.UpdateMetaDataColl[def.SelectedItemID] = def.CurrentItem as UpdateMetaDataItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.LoadMetaData)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    LoadMetaDataItem tmpLMDItem = def.CurrentItem as LoadMetaDataItem;
                    docEvent.EventItem.LoadMetaDataColl.Add(tmpLMDItem.SPSUrl.Clone<K2Field>(), tmpLMDItem.DocumentLibrary.Clone<K2Field>(), tmpLMDItem.DocLibFolder, tmpLMDItem.ContentType.Clone<K2Field>(), tmpLMDItem.DocumentName.Clone<K2Field>(), tmpLMDItem.UseMDXmlField, tmpLMDItem.MetaDataDetail.Clone<K2Field>(), tmpLMDItem.MetaDataXmlField.Clone<K2Field>(), tmpLMDItem.MDXMLFieldName);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.LoadMetaDataColl[def.SelectedItemID] = def.CurrentItem as LoadMetaDataItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.CheckIn)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    CheckInItem tmpCheckInItem = def.CurrentItem as CheckInItem;
                    // Check-in entries add the minor and major check-in choices, OverwriteMinor,
                    // KeepCheckedOut and a cloned Comment.
                    docEvent.EventItem.CheckInColl.Add(tmpCheckInItem.SPSUrl.Clone<K2Field>(), tmpCheckInItem.DocumentLibrary.Clone<K2Field>(), tmpCheckInItem.DocLibFolder, tmpCheckInItem.DocumentName.Clone<K2Field>(),
                                                       tmpCheckInItem.UsePartOfProcessItems, tmpCheckInItem.ProcessField, tmpCheckInItem.ProcessFieldName, tmpCheckInItem.CheckInMinor, tmpCheckInItem.OverwriteMinor,
                                                       tmpCheckInItem.CheckInMajor, tmpCheckInItem.KeepCheckedOut, tmpCheckInItem.Comment.Clone<K2Field>());
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.CheckInColl[def.SelectedItemID] = def.CurrentItem as CheckInItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.CheckOut)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    CheckOutItem tmpCheckOutItem = def.CurrentItem as CheckOutItem;
                    // CheckOut, UndoCheckOut and Delete each store the same seven values:
                    // location, document name and the process-field selection.
                    docEvent.EventItem.CheckOutColl.Add(tmpCheckOutItem.SPSUrl.Clone<K2Field>(), tmpCheckOutItem.DocumentLibrary.Clone<K2Field>(), tmpCheckOutItem.DocLibFolder, tmpCheckOutItem.DocumentName.Clone<K2Field>(),
                                                       tmpCheckOutItem.UsePartOfProcessItems, tmpCheckOutItem.ProcessField, tmpCheckOutItem.ProcessFieldName);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.CheckOutColl[def.SelectedItemID] = def.CurrentItem as CheckOutItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.UndoCheckOut)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    UndoCheckOutItem tmpUndoCheckOutItem = def.CurrentItem as UndoCheckOutItem;
                    docEvent.EventItem.UndoCheckOutColl.Add(tmpUndoCheckOutItem.SPSUrl.Clone<K2Field>(), tmpUndoCheckOutItem.DocumentLibrary.Clone<K2Field>(), tmpUndoCheckOutItem.DocLibFolder, tmpUndoCheckOutItem.DocumentName.Clone<K2Field>(),
                                                       tmpUndoCheckOutItem.UsePartOfProcessItems, tmpUndoCheckOutItem.ProcessField, tmpUndoCheckOutItem.ProcessFieldName);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.UndoCheckOutColl[def.SelectedItemID] = def.CurrentItem as UndoCheckOutItem;
                }
            }
            else if (def.SelectedAction == Common.SharePoint.Document.ActionTypes.Delete)
            {
                if (def.SelectedItemID.Equals(-1))
                {
                    DeletionItem tmpDeletionItem = def.CurrentItem as DeletionItem;
                    docEvent.EventItem.DeletionColl.Add(tmpDeletionItem.SPSUrl.Clone<K2Field>(), tmpDeletionItem.DocumentLibrary.Clone<K2Field>(), tmpDeletionItem.DocLibFolder, tmpDeletionItem.DocumentName.Clone<K2Field>(),
                                                       tmpDeletionItem.UsePartOfProcessItems, tmpDeletionItem.ProcessField, tmpDeletionItem.ProcessFieldName);
                }
                else
                {
                    if (modalCanceled) { return; }
                    docEvent.EventItem.DeletionColl[def.SelectedItemID] = def.CurrentItem as DeletionItem;
                }
            }
        }

        /// <summary>
        /// Classifies an item by its exact runtime type: only UploadXmlAttItem and
        /// DownloadXmlAttItem map to XMLAttachment, and every other type, file-system items
        /// included, maps to FormField, so KFV is never returned. Subclasses of the two attachment
        /// types also fall to FormField because the Type objects are compared for equality. A null
        /// currentItem throws at GetType.
        /// </summary>
        public static Common.SubActionTypes GetCurrentItemSubType(Object currentItem)
        {
            if (currentItem.GetType().Equals(typeof(UploadXmlAttItem)) ||
                currentItem.GetType().Equals(typeof(DownloadXmlAttItem)))
            {
                return Common.SubActionTypes.XMLAttachment;
            }
            else
            {
                return Common.SubActionTypes.FormField;
            }

        }

        /// <summary>
        /// Builds and registers all pages in one step; with setStartupPage false the wizard's
        /// StartupPage is left as it was.
        /// </summary>
        public void InitializePages(bool setStartupPage)
        {
            InstantiatePages();
            AddPagesToWizard();
            if (setStartupPage == true)
            {
                // ADVANCED mode opens on the manage page, registered at index 2; any other mode
                // opens on the action selection page.
                if (_propertyWizard.WizardMode == WizardModes.ADVANCED)
                {
                    _propertyWizard.StartupPage = _managePage;
                }
                else
                {
                    _propertyWizard.StartupPage = _actionSelectionPage;
                }
            }
        }

        /// <summary>
        /// Creates a fresh instance for every page field, replacing any held before. It does not
        /// add them to the wizard, so AddPagesToWizard has to follow before they can be shown.
        /// </summary>
        public void InstantiatePages()
        {
            // Only the action selection and welcome pages receive a back-reference to this object;
            // the others get just the event and wizard data.
            _actionSelectionPage = new ActionSelectionPage(_event,_wizardData);
            _actionSelectionPage.DocumentsCommon = this;

            _welcomePage = new WelcomePage(_event, _wizardData);
            _welcomePage.DocumentsCommon = this;

            _managePage = new ManagePage(_event, _wizardData);
            _uploadFileSystemPage = new UploadFileSystemPage(_event, _wizardData);
            _uploadK2FieldPage = new UploadK2FieldPage(_event, _wizardData);
            _downloadFileSystemPage = new DownloadFileSystemPage(_event, _wizardData);
            _downloadK2FieldPage = new DownloadK2FieldPage(_event , _wizardData);
            _createFolderPage = new CreateFolderPage(_event, _wizardData);
            _useCTSettingsPage = new SettingsPage(_event, _wizardData, true, false);
            _nonCTSettingsPage = new SettingsPage(_event, _wizardData, false, false);
            // Built with the same arguments as _nonCTSettingsPage; as its own instance it can be
            // enabled for Move independently.
            _sourceSettingsPage = new SettingsPage(_event, _wizardData, false, false);
            _processFieldPage = new ProcessFieldPage(_event, _wizardData);
            _destSettingsPage = new SettingsPage(_event, _wizardData, false, true);
            // MetaDataPage takes a third argument, passed as null here.
            _metaDataPage = new MetaDataPage(_event, _wizardData, null);
            _checkInDetailPage = new CheckInDetailPage(_event, _wizardData);
            // FinishedPage is built without the event or the wizard data.
            _finishedPage = new FinishedPage();
        }

        /// <summary>
        /// Registration order fixes the page indices that NavPages scans and DisableAndHideAllPages
        /// relies on. With an empty list beforehand, welcome is 0, action selection 1, manage 2,
        /// upload file-system 3, and so on through finished at 15.
        /// </summary>
        private void AddPagesToWizard()
        {
            _propertyWizard.Pages.Add(_welcomePage);
            _propertyWizard.Pages.Add(_actionSelectionPage);
            _propertyWizard.Pages.Add(_managePage);
            _propertyWizard.Pages.Add(_uploadFileSystemPage);
            _propertyWizard.Pages.Add(_uploadK2FieldPage);
            _propertyWizard.Pages.Add(_createFolderPage);
            _propertyWizard.Pages.Add(_useCTSettingsPage);
            _propertyWizard.Pages.Add(_nonCTSettingsPage);
            _propertyWizard.Pages.Add(_downloadFileSystemPage);
            _propertyWizard.Pages.Add(_downloadK2FieldPage);
            _propertyWizard.Pages.Add(_sourceSettingsPage);
            _propertyWizard.Pages.Add(_processFieldPage);
            _propertyWizard.Pages.Add(_destSettingsPage);
            _propertyWizard.Pages.Add(_metaDataPage);
            _propertyWizard.Pages.Add(_checkInDetailPage);
            // Added last; it is the one page InitializePagesForDisplay enables in every case.
            _propertyWizard.Pages.Add(_finishedPage);
        }

        /// <summary>
        /// Chooses the page actually shown when the wizard moves from its current page toward
        /// destinationPage. A step to the adjacent page skips disabled pages; a jump to any other
        /// page lands there if it is enabled and otherwise stays on the current page. A direction
        /// other than Forward or Back returns destinationPage unchanged.
        /// </summary>
        public WizardPage NavPages(WizardPage destinationPage, Direction direction)
        {
            try
            {
                // Defaults to the requested page; each branch below only overrides it.
                WizardPage newPage = destinationPage;
                if (direction == Direction.Forward)
                {
                    // Adjacent forward step: the destination sits right after the current page in
                    // Pages.
                    if (_propertyWizard.CurrentPageIndex + 1 == GetPageIndex(destinationPage))
                    {
                        if (!destinationPage.IsEnabled)
                        {
                            // Scans forward for the first page whose IsEnabled is true. For
                            // example, from index 3 with pages 4 and 5 disabled and page 6
                            // enabled, the result is page 6. If no later page is enabled, newPage
                            // stays as the disabled destination.
                            for (int i = _propertyWizard.CurrentPageIndex + 1; i < _propertyWizard.Pages.Count; i++)
                            {
                                if (_propertyWizard.Pages[i].IsEnabled)
                                {
                                    newPage = _propertyWizard.Pages[i];
                                    break;
                                }
                            }
                        }
                        else
                        {
                            newPage = destinationPage;
                        }
                    }
                    else
                    {
                        // Non-adjacent forward request, including a destination missing from Pages
                        // (index -1): go there only if it is enabled, otherwise keep the current
                        // page.
                        if (destinationPage.IsEnabled)
                        {
                            newPage = destinationPage;
                        }
                        else
                        {
                            newPage = _propertyWizard.CurrentPage;
                        }
                    }
                }
                else if (direction == Direction.Back)
                {
                    // Adjacent back step; an enabled destination needs no change, as newPage
                    // already holds it. On page 0, CurrentPageIndex - 1 is -1, which a destination
                    // missing from Pages also yields.
                    if (_propertyWizard.CurrentPageIndex - 1 == GetPageIndex(destinationPage))
                    {
                        if (!destinationPage.IsEnabled)
                        {
                            // Scans backward to the nearest enabled page, down to index 0; with
                            // none enabled, the disabled destination is returned.
                            for (int i = _propertyWizard.CurrentPageIndex - 1; i >= 0; i--)
                            {
                                if (_propertyWizard.Pages[i].IsEnabled)
                                {
                                    newPage = _propertyWizard.Pages[i];
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-adjacent back request: the same rule as forward, staying put when
                        // the destination is disabled.
                        if (destinationPage.IsEnabled)
                        {
                            newPage = destinationPage;
                        }
                        else
                        {
                            newPage = _propertyWizard.CurrentPage;
                        }
                    }
                }
                return newPage;
            }
            catch
            {
                // Any exception during navigation falls back to the first registered page, which
                // is the welcome page when AddPagesToWizard filled an empty list.
                return _propertyWizard.Pages[0];          
            }
        }

        /// <summary>
        /// Linear search by == over Pages, returning the first matching index.
        /// </summary>
        private int GetPageIndex(WizardPage page)
        {
            for (int i = 0; i < _propertyWizard.Pages.Count; i++)
            {
                if (page == _propertyWizard.Pages[i])
                {
                    return i;
                }
            }
            // -1 for a page that is not registered; NavPages then treats the request as a
            // non-adjacent jump, except from page 0 going back.
            return -1;
        }

        /// <summary>
        /// Starts at index 2 so the first two registered pages, welcome and action selection, keep
        /// their Enabled and Visible state; every later page, finished included, is switched off.
        /// </summary>
        private void DisableAndHideAllPages()
        {
            for (int i = 2; i < _propertyWizard.Pages.Count; i++)
            {
                _propertyWizard.Pages[i].Enabled = false;
                _propertyWizard.Pages[i].Visible = false;
            }
        }

        /// <summary>
        /// Resets the page set, then enables only the pages needed for the selected action and
        /// sub-action, always including the finished page. For each handled action it also points
        /// def.CurrentItem at the item to edit and sets the SelectedItemID that StoreItem later
        /// uses to add or replace. For example, Upload with KFV and no stored entries enables the
        /// upload file-system, content-type settings, metadata and finished pages and sets a new
        /// UploadFileSystemItem with ID -1.
        /// </summary>
        public void InitializePagesForDisplay()
        {
            DocumentWizardDefinition def = _event.WizardDefinition as DocumentWizardDefinition;
            DisableAndHideAllPages();
            // Advanced mode shows only the manage page, besides the finished page and the two
            // untouched first pages, and leaves CurrentItem and SelectedItemID as they were.
            if (def.RunAdvancedMode)
            {
                _managePage.Enabled = true;
                _managePage.Visible = true;
            }
            else
            {
                // An action with no case here leaves CurrentItem and SelectedItemID unchanged and
                // ends with only the finished page enabled.
                switch (def.SelectedAction)
                {
                    case Common.SharePoint.Document.ActionTypes.Upload:
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.KFV:
                                _uploadFileSystemPage.Enabled = true;
                                _uploadFileSystemPage.Visible = true;
                                // An empty collection means there is nothing to edit, so a new
                                // item bound to the event item is prepared with ID -1.
                                if (_event.EventItem.UploadFileSystemColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new UploadFileSystemItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    // Non-advanced display always edits the first stored entry, at
                                    // index 0.
                                    def.CurrentItem = (object)_event.EventItem.UploadFileSystemColl[0];
                                }
                                break;
                            case Common.SubActionTypes.FormField:
                                _uploadK2FieldPage.Enabled = true;
                                _uploadK2FieldPage.Visible = true;
                                if (_event.EventItem.UploadK2FieldColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new UploadK2FieldItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    def.CurrentItem = (object)_event.EventItem.UploadK2FieldColl[0];
                                }
                                break;
                            // XML attachment uploads reuse _uploadK2FieldPage rather than a page
                            // of their own.
                            case Common.SubActionTypes.XMLAttachment:
                                _uploadK2FieldPage.Enabled = true;
                                _uploadK2FieldPage.Visible = true;
                                if (_event.EventItem.UploadXmlAttColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new UploadXmlAttItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    def.CurrentItem = (object)_event.EventItem.UploadXmlAttColl[0];
                                }
                                break;
                        }
                        // These two pages are enabled for every Upload sub-action, including one
                        // that matched no case above.
                        _useCTSettingsPage.Enabled = true;
                        _useCTSettingsPage.Visible = true;
                        _metaDataPage.Enabled = true;
                        _metaDataPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.Download:
                        // Downloads show the non-content-type settings page plus a download page;
                        // no metadata page is enabled for them.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.KFV:
                                if (_event.EventItem.DownloadFileSystemColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new DownloadFileSystemItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    def.CurrentItem = (object)_event.EventItem.DownloadFileSystemColl[0];
                                }
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                _downloadFileSystemPage.Enabled = true;
                                _downloadFileSystemPage.Visible = true;
                                break;
                            case Common.SubActionTypes.FormField:
                                if (_event.EventItem.DownloadK2FieldColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new DownloadK2FieldItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    def.CurrentItem = (object)_event.EventItem.DownloadK2FieldColl[0];
                                }
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                _downloadK2FieldPage.Enabled = true;
                                _downloadK2FieldPage.Visible = true;
                                break;
                            // XML attachment downloads reuse _downloadK2FieldPage.
                            case Common.SubActionTypes.XMLAttachment:
                                if (_event.EventItem.DownloadXmlAttColl.Count.Equals(0))
                                {
                                    def.SelectedItemID = -1;
                                    def.CurrentItem = new DownloadXmlAttItem(_event.EventItem);
                                }
                                else
                                {
                                    def.SelectedItemID = 0;
                                    def.CurrentItem = (object)_event.EventItem.DownloadXmlAttColl[0];
                                }
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                _downloadK2FieldPage.Enabled = true;
                                _downloadK2FieldPage.Visible = true;
                                break;
                        }
                        break;
                    case Common.SharePoint.Document.ActionTypes.CreateSubfolder:
                        _createFolderPage.Enabled = true;
                        _createFolderPage.Visible = true;
                        if (_event.EventItem.CreateFolderColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new CreateFolderItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.CreateFolderColl[0];
                        }
                        break;
                    // Document sets reuse _createFolderPage and add the metadata page.
                    case Common.SharePoint.Document.ActionTypes.CreateDocSet:
                        _createFolderPage.Enabled = true;
                        _createFolderPage.Visible = true;
                        if (_event.EventItem.CreateDocSetColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new CreateDocSetItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.CreateDocSetColl[0];
                        }
                        _metaDataPage.Enabled = true;
                        _metaDataPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.Copy:
                        if (_event.EventItem.CopyColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new CopyItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.CopyColl[0];
                        }
                        // The Advanced sub-action swaps the settings page for the process-field
                        // page; any other sub-action uses _nonCTSettingsPage. The destination
                        // settings page is shown either way.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                break;
                        }
                        _destSettingsPage.Enabled = true;
                        _destSettingsPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.Move:
                        if (_event.EventItem.MoveColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new MoveItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.MoveColl[0];
                        }
                        // Move differs from Copy only in using _sourceSettingsPage when the
                        // sub-action is not Advanced.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _sourceSettingsPage.Enabled = true;
                                _sourceSettingsPage.Visible = true;
                                break;
                        }
                        _destSettingsPage.Enabled = true;
                        _destSettingsPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.UpdateMetaData:
                        if (_event.EventItem.UpdateMetaDataColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new UpdateMetaDataItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.UpdateMetaDataColl[0];
                        }
                        // UpdateMetaData picks the process-field page for Advanced and the
                        // content-type settings page otherwise; the metadata page is shown either
                        // way.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _useCTSettingsPage.Enabled = true;
                                _useCTSettingsPage.Visible = true;
                                break;
                        }
                        _metaDataPage.Enabled = true;
                        _metaDataPage.Visible = true;
                        break;
                    // LoadMetaData ignores SubActionType when choosing pages.
                    case Common.SharePoint.Document.ActionTypes.LoadMetaData:
                        if (_event.EventItem.LoadMetaDataColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new LoadMetaDataItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.LoadMetaDataColl[0];
                        }
                        _useCTSettingsPage.Enabled = true;
                        _useCTSettingsPage.Visible = true;
                        _metaDataPage.Enabled = true;
                        _metaDataPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.CheckIn:
                        if (_event.EventItem.CheckInColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new CheckInItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.CheckInColl[0];
                        }
                        // Check-in adds the check-in detail page after the same
                        // Advanced-or-settings choice.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                break;
                        }
                        _checkInDetailPage.Enabled = true;
                        _checkInDetailPage.Visible = true;
                        break;
                    case Common.SharePoint.Document.ActionTypes.CheckOut:
                        if (_event.EventItem.CheckOutColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new CheckOutItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.CheckOutColl[0];
                        }
                        // CheckOut, UndoCheckOut and Delete show only the Advanced-or-settings
                        // choice, plus the finished page.
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                break;
                        }
                        break; 
                    case Common.SharePoint.Document.ActionTypes.UndoCheckOut:
                        if (_event.EventItem.UndoCheckOutColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new UndoCheckOutItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.UndoCheckOutColl[0];
                        }
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                break;
                        }
                        break;
                    case Common.SharePoint.Document.ActionTypes.Delete:
                        if (_event.EventItem.DeletionColl.Count.Equals(0))
                        {
                            def.SelectedItemID = -1;
                            def.CurrentItem = new DeletionItem(_event.EventItem);
                        }
                        else
                        {
                            def.SelectedItemID = 0;
                            def.CurrentItem = (object)_event.EventItem.DeletionColl[0]; 
                        }
                        switch (def.SubActionType)
                        {
                            case Common.SubActionTypes.Advanced:
                                _processFieldPage.Enabled = true;
                                _processFieldPage.Visible = true;
                                break;
                            default:
                                _nonCTSettingsPage.Enabled = true;
                                _nonCTSettingsPage.Visible = true;
                                break;
                        }
                        break;
                }
            }
            // Reached on every path, including advanced mode and unmatched actions.
            _finishedPage.Enabled = true;
            _finishedPage.Visible = true;
        }

        /// <summary>
        /// Delegates to the action selection page, so InstantiatePages must have set
        /// _actionSelectionPage first.
        /// </summary>
        public void ToggleActionSelectionPageItems()
        {
            _actionSelectionPage.ToggleActionSelectorItems();
        }

        /// <summary>
        /// Lets each enabled page load its content, going by the Enabled flags
        /// InitializePagesForDisplay has set; disabled pages are skipped. The welcome, action
        /// selection and finished pages are not initialised here. InstantiatePages must have run
        /// first, since reading Enabled on a null field throws.
        /// </summary>
        public void InitPagesForDisplay()
        {
            if (_uploadFileSystemPage.Enabled == true)
            {
                _uploadFileSystemPage.InitScreen();
            }
            if (_uploadK2FieldPage.Enabled == true)
            {
                _uploadK2FieldPage.InitScreen();
            }
            if (_downloadFileSystemPage.Enabled == true)
            {
                _downloadFileSystemPage.InitScreen();
            }
            if (_downloadK2FieldPage.Enabled == true)
            {
                _downloadK2FieldPage.InitScreen();
            }
            if (_createFolderPage.Enabled == true)
            {
                _createFolderPage.InitScreen();
            }
            if (_managePage.Enabled == true)
            {
                // The manage page uses InitializePageContent in place of InitScreen.
                _managePage.InitializePageContent();
            }
            if (_useCTSettingsPage.Enabled == true)
            {
                _useCTSettingsPage.InitScreen();
            }
            if (_nonCTSettingsPage.Enabled == true)
            {
                _nonCTSettingsPage.InitScreen();
            }
            if (_sourceSettingsPage.Enabled == true)
            {
                _sourceSettingsPage.InitScreen();
            }
            if (_destSettingsPage.Enabled == true)
            {
                _destSettingsPage.InitScreen();
            }
            if (_processFieldPage.Enabled == true)
            {
                _processFieldPage.InitScreen();
            }
            if (_metaDataPage.Enabled == true)
            {
                _metaDataPage.InitScreen();
            }
            if (_checkInDetailPage.Enabled == true)
            {
                _checkInDetailPage.InitScreen();
            }
        }

        #region Dispose / Destructor
        /// <summary>
        /// Runs the managed clean-up at most once, then tells the garbage collector the finalizer
        /// need not run.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) { return; }
            Dispose(disposing: true);
            // Suppressing finalization here keeps the finalizer's Dispose(false) from following a
            // completed Dispose().
            System.GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        //Method actually does the real work.
        protected virtual void Dispose(bool disposing)
        {
            // Pages are released only on the explicit Dispose path; from the finalizer other
            // managed objects may already have been finalized, so nothing is touched. The event,
            // definitions, wizard and wizard data are left alone in both cases.
            if (disposing)
            {
                if (_actionSelectionPage != null) { _actionSelectionPage.Dispose(); }
                if (_checkInDetailPage != null) { _checkInDetailPage.Dispose(); }
                if (_destSettingsPage != null) { _destSettingsPage.Dispose(); }
                if (_downloadFileSystemPage != null) { _downloadFileSystemPage.Dispose(); }
                if (_downloadK2FieldPage != null) { _downloadK2FieldPage.Dispose(); }
                if (_createFolderPage != null) { _createFolderPage.Dispose(); }
                if (_finishedPage != null) { _finishedPage.Dispose(); }
                if (_managePage != null) { _managePage.Dispose(); }
                if (_metaDataPage != null) { _metaDataPage.Dispose(); }
                if (_nonCTSettingsPage != null) { _nonCTSettingsPage.Dispose(); }
                if (_processFieldPage != null) { _processFieldPage.Dispose(); }
                if (_sourceSettingsPage != null) { _sourceSettingsPage.Dispose(); }
                if (_uploadFileSystemPage != null) { _uploadFileSystemPage.Dispose(); }
                if (_uploadK2FieldPage != null) { _uploadK2FieldPage.Dispose(); }
                if (_useCTSettingsPage != null) { _useCTSettingsPage.Dispose(); }
                if (_welcomePage != null) { _welcomePage.Dispose(); }

                // Clearing the fields after disposal makes any later null check skip them and
                // drops the references to the pages.
                _actionSelectionPage = null;
                _checkInDetailPage = null;
                _destSettingsPage = null;
                _downloadFileSystemPage = null;
                _downloadK2FieldPage = null;
                _createFolderPage = null;
                _finishedPage = null;
                _managePage = null;
                _metaDataPage = null;
                _nonCTSettingsPage = null;
                _processFieldPage = null;
                _sourceSettingsPage = null;
                _uploadFileSystemPage = null;
                _uploadK2FieldPage = null;
                _useCTSettingsPage = null;
                _welcomePage = null;
            }
        }

        /// <summary>
        /// True once Dispose or the finalizer has run.
        /// </summary>
        public bool IsDisposed { get { return _isDisposed; } }
        #endregion

        #endregion
    }
}
