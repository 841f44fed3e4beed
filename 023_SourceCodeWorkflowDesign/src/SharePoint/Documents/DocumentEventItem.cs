/*
 * Holds the design-time settings of a SharePoint document event step and turns them into build
 * configuration. Each action has one or more item collections. CreateSaveData reads SelectedAction
 * and rebuilds the matching K2Field values as XML from those items. OnSave and OnLoad persist both
 * the K2Field values and the collections through ISerializationInfo, and OnLoad also accepts a
 * second key name for most document fields. PrepareConfigurationForBuild first regenerates the
 * XML, then copies each field into Extender.Configuration, writing a placeholder where a field is
 * unset; PrepareCodeFiles loads code files from disk the first time and moves the item to version
 * 2.0. Clone, Dispose, RemoveAllNonActiveActionDocs and IsSimpleModeAvaliable walk these fields
 * and collections in turn.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using System.IO;
using System.Linq;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// State is kept in two parallel forms: sixteen item collections holding what was configured
    /// for each action, and K2Field values holding XML generated from those items. The collections
    /// are the source and the XML fields are derived from them, so an edit to a collection reaches
    /// a build only after CreateSaveData runs again. PrepareConfigurationForBuild makes that call
    /// before it copies anything into the extender's configuration.
    /// </summary>
    public class DocumentEventItem : EventItem
    {
        /// <summary>
        /// Version assigned by PrepareCodeFiles when it loads code files for an item that has none
        /// yet. Because OnSave writes any version other than OriginalVersion, an item that went
        /// through that path is persisted with the text "2.0".
        /// </summary>
        const string LatestVerion = "2.0";
        /// <summary>
        /// Default version. The CurrentVersion getter returns it when nothing has been set, OnSave
        /// leaves it out of the saved content, and OnLoad assigns it when the content has no
        /// "CurrentVersion" property. A missing entry and "1.0" therefore load the same way.
        /// </summary>
        const string OriginalVersion = "1.0";

        /// <summary>
        /// Stays null until CurrentVersion is read or assigned. OnSave and Clone test this field
        /// rather than the property, so inspecting the version there does not create a default
        /// instance.
        /// </summary>
        private System.Version _currentVersion;

        /// <summary>
        /// Its DesignTimeValue picks the branch in CreateSaveData and RemoveAllNonActiveActionDocs.
        /// The values those switches recognise are Upload, Download, CreateFolder, CreateDocSet,
        /// Copy, Move, UpdateMetaData, LoadMetaData, CheckIn, CheckOut, UndoCheckOut and Delete.
        /// Any other value falls through to an empty default branch in both methods.
        /// </summary>
        K2Field _selectedAction;

        /// <summary>
        /// Upload keeps three item collections, one per item type, and each is serialized into its
        /// own K2Field (the _upload...Documents fields below). When Upload is selected,
        /// RemoveAllNonActiveActionDocs keeps all three. Like every collection field here, each
        /// stays null until its property getter is first read.
        /// </summary>
        UploadFileSystemCollection _uploadFileSystemColl;
        UploadK2FieldCollection _uploadK2FieldColl;
        UploadXmlAttCollection _uploadXmlAttColl;

        /// <summary>
        /// Download mirrors Upload with three collections and three XML fields. The K2 field and
        /// XML attachment variants read Parts[0] of DownloadField or DownloadAttachmentField in
        /// CreateSaveData, so each of their items needs at least one part in that field by the time
        /// the XML is generated.
        /// </summary>
        DownloadFileSystemCollection _downloadFileSystemColl;
        DownloadK2FieldCollection _downloadK2FieldColl;
        DownloadXmlAttCollection _downloadXmlAttColl;

        /// <summary>
        /// Copy and Move items produce almost the same XML. Only the Copy shape adds the
        /// TargetPartOfProcess and TargetProcessFieldName elements.
        /// </summary>
        CopyCollection _copyColl;
        MoveCollection _moveColl;

        /// <summary>
        /// Metadata update and load items. Both pass their metadata entries through
        /// Shared.GetDecoratedMetaDataParts when the XML is built, and both record UseMDXmlField
        /// and MDXMLFieldName.
        /// </summary>
        UpdateMetaDataCollection _updateMetaDataColl;
        LoadMetaDataCollection _loadMetaDataColl;

        /// <summary>
        /// Check-in, check-out and undo-check-out items. Check-in leaves the source location
        /// elements empty when UsePartOfProcessItems is set. Check-out and undo write the location
        /// whatever that flag holds.
        /// </summary>
        CheckInCollection _checkInColl;
        CheckOutCollection _checkOutColl;
        UndoCheckOutCollection _undoCheckOutColl;

        /// <summary>
        /// Deletion items use the same XML shape as check-out: the location is written in every
        /// case, and ProcessFieldName is filled only when UsePartOfProcessItems is true.
        /// </summary>
        DeletionCollection _deletionColl;

        /// <summary>
        /// Document set and folder creation items. Their XML uses its own roots, DocSets/DocSet and
        /// Folders/Folder, in place of the Documents/Document pair written for the other actions.
        /// </summary>
        CreateDocSetCollection _createDocSetColl;
        CreateFolderCollection _createFolderColl;

        /// <summary>
        /// K2Field holders for generated upload XML, one per upload collection. CreateSaveData
        /// replaces a field only when its collection exists and has items. Otherwise the field
        /// keeps whatever was last loaded, cloned or generated.
        /// </summary>
        K2Field _uploadFileSystemDocuments;
        K2Field _uploadK2FieldDocuments;
        K2Field _uploadXmlAttDocuments;

        /// <summary>
        /// Generated download XML, one field per download collection, replaced under the same rule
        /// as the upload fields.
        /// </summary>
        K2Field _downloadFileSystemDocuments;
        K2Field _downloadK2FieldDocuments;
        K2Field _downloadXmlAttDocuments;

        /// <summary>
        /// Generated XML for Copy and Move, each written from its own collection by its own branch
        /// of CreateSaveData.
        /// </summary>
        K2Field _copyDocuments;
        K2Field _moveDocuments;

        /// <summary>
        /// Generated XML for metadata update and metadata load.
        /// </summary>
        K2Field _updateMetaDataDocuments;
        K2Field _loadMetaDataDocuments;

        /// <summary>
        /// Generated XML for check-in, check-out and undo-check-out.
        /// </summary>
        K2Field _checkInDocuments;
        K2Field _checkOutDocuments;
        K2Field _undoCheckOutDocuments;

        /// <summary>
        /// Generated XML for the Delete action.
        /// </summary>
        K2Field _deletionDocuments;

        /// <summary>
        /// Generated XML for folder and document set creation. Their roots are Folders and DocSets
        /// respectively.
        /// </summary>
        K2Field _createFolders;
        K2Field _createDocSets;
        /// <summary>
        /// Unlike the fields above, no method in this class computes this value. It is only stored,
        /// saved, loaded, cloned, disposed and passed to Extender.Configuration.
        /// </summary>
        K2Field _wWDFName;

        /// <summary>
        /// Get the document version
        /// </summary>
        public Version CurrentVersion
        {
            // Lazily stores a 1.0 Version on first read, so this getter never returns null. That
            // first read assigns the field directly instead of going through
            // OnNotifyPropertyChanged the way the setter does.
            get
            {
                if (_currentVersion == null)
                    _currentVersion = new Version(OriginalVersion);

                return _currentVersion;
            }
            // The change helper receives a string local by reference together with the new
            // version's text. The stored Version is then rebuilt from whatever text the local
            // holds after the call. Example: assigning new Version(2, 0) passes "2.0", and the
            // field becomes a fresh Version parsed from that string, not the caller's instance. A
            // null value throws at value.ToString() before anything is stored.
            set
            {
                string _value = string.Empty;
                OnNotifyPropertyChanged("CurrentVersion", ref _value, value.ToString());
                // Parsing with the Version(string) constructor means text that is not a valid
                // version makes this line throw. OnLoad relies on the same constructor for the
                // saved text.
                _currentVersion = new Version(_value);
            }
        }

        /// <summary>
        /// Holds the chosen action name in its DesignTimeValue, which CreateSaveData and
        /// RemoveAllNonActiveActionDocs switch on. OnSave writes it only when K2Field.IsNullOrEmpty
        /// reports it as neither null nor empty.
        /// </summary>
        public K2Field SelectedAction
        {
            get
            {
                if (_selectedAction == null)
                {
                    // A read while unset creates an empty K2Field owned by this item and stores it
                    // through the setter. Even a plain read therefore calls
                    // OnNotifyPropertyChanged and leaves a non-null field behind.
                    SelectedAction = new K2Field(this);
                }
                // Returns the backing field rather than the instance made above, so this relies on
                // OnNotifyPropertyChanged writing the value into its ref argument.
                return _selectedAction;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("SelectedAction", ref _selectedAction, value);
            }
        }

        /// <summary>
        /// Created on first read, with this item passed to the collection's constructor; Dispose
        /// later disposes it. Unlike the K2Field properties, the collection properties have no
        /// setter, so the instance stays the same until Dispose clears the field.
        /// </summary>
        public UploadFileSystemCollection UploadFileSystemColl
        {
            get
            {
                if (_uploadFileSystemColl == null)
                    _uploadFileSystemColl = new UploadFileSystemCollection(this);

                return _uploadFileSystemColl;
            }
        }

        /// <summary>
        /// OnLoad and Clone reach each collection through its getter, so it is created on demand by
        /// whichever comes first. OnSave, CreateSaveData, Dispose, RemoveAllNonActiveActionDocs and
        /// IsSimpleModeAvaliable read the field instead and skip it while it is null.
        /// </summary>
        public UploadK2FieldCollection UploadK2FieldColl
        {
            get
            {
                if (_uploadK2FieldColl == null)
                    _uploadK2FieldColl = new UploadK2FieldCollection(this);

                return _uploadK2FieldColl;
            }
        }

        public UploadXmlAttCollection UploadXmlAttColl
        {
            get
            {
                if (_uploadXmlAttColl == null)
                    _uploadXmlAttColl = new UploadXmlAttCollection(this);

                return _uploadXmlAttColl;
            }
        }

        public DownloadFileSystemCollection DownloadFileSystemColl
        {
            get
            {
                if (_downloadFileSystemColl == null)
                    _downloadFileSystemColl = new DownloadFileSystemCollection(this);

                return _downloadFileSystemColl;
            }
        }

        public DownloadK2FieldCollection DownloadK2FieldColl
        {
            get
            {
                if (_downloadK2FieldColl == null)
                    _downloadK2FieldColl = new DownloadK2FieldCollection(this);

                return _downloadK2FieldColl;
            }
        }

        public DownloadXmlAttCollection DownloadXmlAttColl
        {
            get
            {
                if (_downloadXmlAttColl == null)
                    _downloadXmlAttColl = new DownloadXmlAttCollection(this);

                return _downloadXmlAttColl;
            }
        }

        public CopyCollection CopyColl
        {
            get
            {
                if (_copyColl == null)
                    _copyColl = new CopyCollection(this);

                return _copyColl;
            }
        }

        public MoveCollection MoveColl
        {
            get
            {
                if (_moveColl == null)
                    _moveColl = new MoveCollection(this);

                return _moveColl;
            }
        }

        public UpdateMetaDataCollection UpdateMetaDataColl
        {
            get
            {
                if (_updateMetaDataColl == null)
                    _updateMetaDataColl = new UpdateMetaDataCollection(this);

                return _updateMetaDataColl;
            }
        }

        public LoadMetaDataCollection LoadMetaDataColl
        {
            get
            {
                if (_loadMetaDataColl == null)
                    _loadMetaDataColl = new LoadMetaDataCollection(this);

                return _loadMetaDataColl;
            }
        }

        public CheckInCollection CheckInColl
        {
            get
            {
                if (_checkInColl == null)
                    _checkInColl = new CheckInCollection(this);

                return _checkInColl;
            }
        }

        public CheckOutCollection CheckOutColl
        {
            get
            {
                if (_checkOutColl == null)
                    _checkOutColl = new CheckOutCollection(this);

                return _checkOutColl;
            }
        }

        public UndoCheckOutCollection UndoCheckOutColl
        {
            get
            {
                if (_undoCheckOutColl == null)
                    _undoCheckOutColl = new UndoCheckOutCollection(this);

                return _undoCheckOutColl;
            }
        }

        public DeletionCollection DeletionColl
        {
            get
            {
                if (_deletionColl == null)
                    _deletionColl = new DeletionCollection(this);

                return _deletionColl;
            }
        }

        /// <summary>
        /// Serialized under the key "CreateDocumentSetCollection", which matches neither the
        /// property name nor the type name. OnSave and OnLoad both use that exact key, so a change
        /// to one must be made in the other.
        /// </summary>
        public CreateDocSetCollection CreateDocSetColl
        {
            get
            {
                if (_createDocSetColl == null)
                    _createDocSetColl = new CreateDocSetCollection(this);

                return _createDocSetColl;
            }
        }

        /// <summary>
        /// Kept by RemoveAllNonActiveActionDocs only when the action is CreateFolder.
        /// CreateSaveData turns it into the Folders XML stored in _createFolders.
        /// </summary>
        public CreateFolderCollection CreateFolderColl
        {
            get
            {
                if (_createFolderColl == null)
                    _createFolderColl = new CreateFolderCollection(this);

                return _createFolderColl;
            }
        }

        /// <summary>
        /// Every document K2Field property follows this pattern. A read of an unset field creates
        /// an empty K2Field through the setter, and every assignment goes through
        /// OnNotifyPropertyChanged. CreateSaveData writes the backing fields directly, so
        /// regenerating the XML bypasses these setters.
        /// </summary>
        public K2Field UploadFileSystemDocuments
        {
            get
            {
                if (_uploadFileSystemDocuments == null)
                {
                    UploadFileSystemDocuments = new K2Field(this);
                }
                return _uploadFileSystemDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("UploadFileSystemDocuments", ref _uploadFileSystemDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the Upload branch from UploadK2FieldColl. OnLoad reads it only from the
        /// "UploadK2FieldDocuments" key.
        /// </summary>
        public K2Field UploadK2FieldDocuments
        {
            get
            {
                if (_uploadK2FieldDocuments == null)
                {
                    UploadK2FieldDocuments = new K2Field(this);
                }
                return _uploadK2FieldDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("UploadK2FieldDocuments", ref _uploadK2FieldDocuments, value);
            }
        }

        /// <summary>
        /// OnLoad fills this from "UploadXmlDocuments" when that key is present, and otherwise from
        /// "UploadXmlAttDocuments". OnSave writes only the second key.
        /// </summary>
        public K2Field UploadXmlAttDocuments
        {
            get
            {
                if (_uploadXmlAttDocuments == null)
                {
                    UploadXmlAttDocuments = new K2Field(this);
                }
                return _uploadXmlAttDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("UploadXmlAttDocuments", ref _uploadXmlAttDocuments, value);
            }
        }

        /// <summary>
        /// OnLoad prefers the key "DownloadFileSystem" and falls back to
        /// "DownloadFileSystemDocuments", the key OnSave writes.
        /// </summary>
        public K2Field DownloadFileSystemDocuments
        {
            get
            {
                if (_downloadFileSystemDocuments == null)
                {
                    DownloadFileSystemDocuments = new K2Field(this);
                }
                return _downloadFileSystemDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("DownloadFileSystemDocuments", ref _downloadFileSystemDocuments, value);
            }
        }

        /// <summary>
        /// OnLoad prefers the key "DownloadDataField" and falls back to "DownloadK2FieldDocuments".
        /// The Download branch of CreateSaveData fills it from DownloadK2FieldColl.
        /// </summary>
        public K2Field DownloadK2FieldDocuments
        {
            get
            {
                if (_downloadK2FieldDocuments == null)
                {
                    DownloadK2FieldDocuments = new K2Field(this);
                }
                return _downloadK2FieldDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("DownloadK2FieldDocuments", ref _downloadK2FieldDocuments, value);
            }
        }

        /// <summary>
        /// OnLoad prefers the key "DownloadXmlField" and falls back to "DownloadXmlAttDocuments".
        /// The last Download block of CreateSaveData fills it.
        /// </summary>
        public K2Field DownloadXmlAttDocuments
        {
            get
            {
                if (_downloadXmlAttDocuments == null)
                {
                    DownloadXmlAttDocuments = new K2Field(this);
                }
                return _downloadXmlAttDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("DownloadXmlAttDocuments", ref _downloadXmlAttDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the Copy branch of CreateSaveData. OnLoad checks "DocCopy" before
        /// "CopyDocuments".
        /// </summary>
        public K2Field CopyDocuments
        {
            get
            {
                if (_copyDocuments == null)
                {
                    CopyDocuments = new K2Field(this);
                }
                return _copyDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("CopyDocuments", ref _copyDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the Move branch. OnLoad checks "DocMove" before "MoveDocuments".
        /// </summary>
        public K2Field MoveDocuments
        {
            get
            {
                if (_moveDocuments == null)
                {
                    MoveDocuments = new K2Field(this);
                }
                return _moveDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("MoveDocuments", ref _moveDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the UpdateMetaData branch. OnLoad checks "UpdateDocMetaData" before
        /// "UpdateMetaDataDocuments".
        /// </summary>
        public K2Field UpdateMetaDataDocuments
        {
            get
            {
                if (_updateMetaDataDocuments == null)
                {
                    UpdateMetaDataDocuments = new K2Field(this);
                }
                return _updateMetaDataDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("UpdateMetaDataDocuments", ref _updateMetaDataDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the LoadMetaData branch. OnLoad checks "LoadDocMetaData" before
        /// "LoadMetaDataDocuments".
        /// </summary>
        public K2Field LoadMetaDataDocuments
        {
            get
            {
                if (_loadMetaDataDocuments == null)
                {
                    LoadMetaDataDocuments = new K2Field(this);
                }
                return _loadMetaDataDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("LoadMetaDataDocuments", ref _loadMetaDataDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the CheckIn branch. OnLoad checks "DocCheckIn" before "CheckInDocuments".
        /// </summary>
        public K2Field CheckInDocuments
        {
            get
            {
                if (_checkInDocuments == null)
                {
                    CheckInDocuments = new K2Field(this);
                }
                return _checkInDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("CheckInDocuments", ref _checkInDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the CheckOut branch. OnLoad checks "DocCheckOut" before "CheckOutDocuments".
        /// </summary>
        public K2Field CheckOutDocuments
        {
            get
            {
                if (_checkOutDocuments == null)
                {
                    CheckOutDocuments = new K2Field(this);
                }
                return _checkOutDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("CheckOutDocuments", ref _checkOutDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the UndoCheckOut branch. OnLoad checks "DocUndoCheckOut" before
        /// "UndoCheckOutDocuments".
        /// </summary>
        public K2Field UndoCheckOutDocuments
        {
            get
            {
                if (_undoCheckOutDocuments == null)
                {
                    UndoCheckOutDocuments = new K2Field(this);
                }
                return _undoCheckOutDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("UndoCheckOutDocuments", ref _undoCheckOutDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the Delete branch. OnLoad checks "DocDelete" before "DeletionDocuments".
        /// </summary>
        public K2Field DeletionDocuments
        {
            get
            {
                if (_deletionDocuments == null)
                {
                    DeletionDocuments = new K2Field(this);
                }
                return _deletionDocuments;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("DeletionDocuments", ref _deletionDocuments, value);
            }
        }

        /// <summary>
        /// Filled by the CreateFolder branch of CreateSaveData with a Folders root. OnSave writes
        /// it under "CreateFolders".
        /// </summary>
        public K2Field CreateFolders
        {
            get
            {
                if (_createFolders == null)
                {
                    CreateFolders = new K2Field(this);
                }
                return _createFolders;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("CreateFolders", ref _createFolders, value);
            }
        }

        /// <summary>
        /// Filled by the CreateDocSet branch with a DocSets root. OnSave writes it under
        /// "CreateDocSets".
        /// </summary>
        public K2Field CreateDocSets
        {
            get
            {
                if (_createDocSets == null)
                {
                    CreateDocSets = new K2Field(this);
                }
                return _createDocSets;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("CreateDocSets", ref _createDocSets, value);
            }
        }

        /// <summary>
        /// Holds whatever a caller, OnLoad or Clone assigns; nothing in this class derives it from
        /// the item collections. PrepareConfigurationForBuild passes it to the extender under the
        /// same name.
        /// </summary>
        public K2Field WWDFName
        {
            get
            {
                if (_wWDFName == null)
                {
                    WWDFName = new K2Field(this);
                }
                return _wWDFName;
            }
            set
            {
                OnNotifyPropertyChanged<K2Field>("WWDFName", ref _wWDFName, value);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DocumentEventItem()
        {
            // This constructor gives each instance a WindowsWorkflowExtender.
            // PrepareConfigurationForBuild writes into that extender's Configuration and
            // PrepareCodeFiles into its CodeFiles, so replacing Extender later changes where build
            // data goes.
            this.Extender = new WindowsWorkflowExtender();
        }
        /// <summary>
        /// Saves the content into file
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            // The base class saves its own state first. Everything below adds properties to the
            // same content object.
            base.OnSave(content);
            // Only a version other than 1.0 is written. System.Version equality compares all four
            // components, so 1.0 (with no build number) is omitted while 1.0.0 would be written.
            // On load, a missing entry is read back as 1.0.
            if (_currentVersion != null && _currentVersion != new Version(OriginalVersion))
                content.SetProperty("CurrentVersion", _currentVersion.ToString());

            // Fields are read directly rather than through their properties, so saving never
            // creates empty K2Field instances. A field that K2Field.IsNullOrEmpty reports as null
            // or empty is left out of the content entirely, and OnLoad then leaves the matching
            // property unassigned.
            if (!K2Field.IsNullOrEmpty(_selectedAction))
                content.SetProperty("SelectedAction", _selectedAction);

            // Each document XML field is saved under its property name. OnLoad reads these same
            // names, and for most of them it checks a second key name first.
            if (!K2Field.IsNullOrEmpty(_uploadFileSystemDocuments))
                content.SetProperty("UploadFileSystemDocuments", _uploadFileSystemDocuments);

            if (!K2Field.IsNullOrEmpty(_uploadK2FieldDocuments))
                content.SetProperty("UploadK2FieldDocuments", _uploadK2FieldDocuments);

            if (!K2Field.IsNullOrEmpty(_uploadXmlAttDocuments))
                content.SetProperty("UploadXmlAttDocuments", _uploadXmlAttDocuments);

            if (!K2Field.IsNullOrEmpty(_downloadFileSystemDocuments))
                content.SetProperty("DownloadFileSystemDocuments", _downloadFileSystemDocuments);

            if (!K2Field.IsNullOrEmpty(_downloadK2FieldDocuments))
                content.SetProperty("DownloadK2FieldDocuments", _downloadK2FieldDocuments);

            if (!K2Field.IsNullOrEmpty(_downloadXmlAttDocuments))
                content.SetProperty("DownloadXmlAttDocuments", _downloadXmlAttDocuments);

            if (!K2Field.IsNullOrEmpty(_copyDocuments))
                content.SetProperty("CopyDocuments", _copyDocuments);

            if (!K2Field.IsNullOrEmpty(_moveDocuments))
                content.SetProperty("MoveDocuments", _moveDocuments);

            if (!K2Field.IsNullOrEmpty(_updateMetaDataDocuments))
                content.SetProperty("UpdateMetaDataDocuments", _updateMetaDataDocuments);

            if (!K2Field.IsNullOrEmpty(_loadMetaDataDocuments))
                content.SetProperty("LoadMetaDataDocuments", _loadMetaDataDocuments);

            if (!K2Field.IsNullOrEmpty(_checkInDocuments))
                content.SetProperty("CheckInDocuments", _checkInDocuments);

            if (!K2Field.IsNullOrEmpty(_checkOutDocuments))
                content.SetProperty("CheckOutDocuments", _checkOutDocuments);

            if (!K2Field.IsNullOrEmpty(_undoCheckOutDocuments))
                content.SetProperty("UndoCheckOutDocuments", _undoCheckOutDocuments);

            if (!K2Field.IsNullOrEmpty(_deletionDocuments))
                content.SetProperty("DeletionDocuments", _deletionDocuments);

            if (!K2Field.IsNullOrEmpty(_createFolders))
                content.SetProperty("CreateFolders", _createFolders);

            if (!K2Field.IsNullOrEmpty(_createDocSets))
                content.SetProperty("CreateDocSets", _createDocSets);

            if (!K2Field.IsNullOrEmpty(_wWDFName))
                content.SetProperty("WWDFName", _wWDFName);

            // Collections are written with SetListProperty only when they exist and hold at least
            // one item. An empty collection and one that was never created therefore produce
            // identical saved content, and both load back as an absent collection.
            if (_uploadFileSystemColl != null)
            {
                if (_uploadFileSystemColl.Count > 0)
                    content.SetListProperty("UploadFileSystemCollection", _uploadFileSystemColl);
            }
            if (_uploadK2FieldColl != null)
            {
                if (_uploadK2FieldColl.Count > 0)
                    content.SetListProperty("UploadK2FieldCollection", _uploadK2FieldColl);
            }
            if (_uploadXmlAttColl != null)
            {
                if (_uploadXmlAttColl.Count > 0)
                    content.SetListProperty("UploadXmlAttCollection", _uploadXmlAttColl);
            }
            if (_downloadFileSystemColl != null)
            {
                if (_downloadFileSystemColl.Count > 0)
                    content.SetListProperty("DownloadFileSystemCollection", _downloadFileSystemColl);
            }
            if (_downloadK2FieldColl != null)
            {
                if (_downloadK2FieldColl.Count > 0)
                    content.SetListProperty("DownloadK2FieldCollection", _downloadK2FieldColl);
            }
            if (_downloadXmlAttColl != null)
            {
                if (_downloadXmlAttColl.Count > 0)
                    content.SetListProperty("DownloadXmlAttCollection", _downloadXmlAttColl);
            }
            if (_copyColl != null)
            {
                if (_copyColl.Count > 0)
                    content.SetListProperty("CopyCollection", _copyColl);
            }
            if (_moveColl != null)
            {
                if (_moveColl.Count > 0)
                    content.SetListProperty("MoveCollection", _moveColl);
            }
            if (_updateMetaDataColl != null)
            {
                if (_updateMetaDataColl.Count > 0)
                    content.SetListProperty("UpdateMetaDataCollection", _updateMetaDataColl);
            }
            if (_loadMetaDataColl != null)
            {
                if (_loadMetaDataColl.Count > 0)
                    content.SetListProperty("LoadMetaDataCollection", _loadMetaDataColl);
            }
            if (_checkInColl != null)
            {
                if (_checkInColl.Count > 0)
                    content.SetListProperty("CheckInCollection", _checkInColl);
            }
            if (_checkOutColl != null)
            {
                if (_checkOutColl.Count > 0)
                    content.SetListProperty("CheckOutCollection", _checkOutColl);
            }
            if (_undoCheckOutColl != null)
            {
                if (_undoCheckOutColl.Count > 0)
                    content.SetListProperty("UndoCheckOutCollection", _undoCheckOutColl);
            }
            if (_deletionColl != null)
            {
                if (_deletionColl.Count > 0)
                    content.SetListProperty("DeletionCollection", _deletionColl);
            }
            if (_createFolderColl != null)
            {
                if (_createFolderColl.Count > 0)
                    content.SetListProperty("CreateFolderCollection", _createFolderColl);
            }
            // Saved under "CreateDocumentSetCollection"; OnLoad reads the same key into
            // CreateDocSetColl.
            if (_createDocSetColl != null)
            {
                if (_createDocSetColl.Count > 0)
                    content.SetListProperty("CreateDocumentSetCollection", _createDocSetColl);
            }
        }
        /// <summary>
        /// Loads the content from file
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Restores what OnSave wrote, starting with the base class state. The version is
            // always assigned through its setter, with 1.0 used when no version was stored.
            base.OnLoad(content);

            // Set document current version
            if (content.HasProperty("CurrentVersion"))
                CurrentVersion = new Version(content.GetPropertyAsString("CurrentVersion"));
            else
                CurrentVersion = new Version(OriginalVersion); // Assign the original version

            // Each present property is assigned through its setter and therefore through
            // OnNotifyPropertyChanged. An absent property leaves its field as it was, which on a
            // freshly constructed item is null.
            if (content.HasProperty("SelectedAction"))
                SelectedAction = (K2Field)content.GetPropertyAsPersistableObject("SelectedAction");

            // Handle upload documents
            if (content.HasProperty("UploadFileSystemDocuments"))
                UploadFileSystemDocuments = (K2Field)content.GetPropertyAsPersistableObject("UploadFileSystemDocuments");

            // The upload file-system and upload K2 field documents are read from a single key
            // each. The document fields after them also accept a second key name.
            if (content.HasProperty("UploadK2FieldDocuments"))
                UploadK2FieldDocuments = (K2Field)content.GetPropertyAsPersistableObject("UploadK2FieldDocuments");

            // When both keys exist, the one checked first wins and the other is ignored. Example:
            // content holding both "UploadXmlDocuments" and "UploadXmlAttDocuments" loads only the
            // first. OnSave writes only the second form, so loading and then saving such content
            // renames the key.
            if (content.HasProperty("UploadXmlDocuments"))
                UploadXmlAttDocuments = (K2Field)content.GetPropertyAsPersistableObject("UploadXmlDocuments");
            else if (content.HasProperty("UploadXmlAttDocuments"))
                UploadXmlAttDocuments = (K2Field)content.GetPropertyAsPersistableObject("UploadXmlAttDocuments");

            // Handle downlaod documents
            if (content.HasProperty("DownloadFileSystem"))
                DownloadFileSystemDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadFileSystem");
            else if (content.HasProperty("DownloadFileSystemDocuments"))
                DownloadFileSystemDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadFileSystemDocuments");

            if (content.HasProperty("DownloadDataField"))
                DownloadK2FieldDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadDataField");
            else if (content.HasProperty("DownloadK2FieldDocuments"))
                DownloadK2FieldDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadK2FieldDocuments");

            if (content.HasProperty("DownloadXmlField"))
                DownloadXmlAttDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadXmlField");
            else if (content.HasProperty("DownloadXmlAttDocuments"))
                DownloadXmlAttDocuments = (K2Field)content.GetPropertyAsPersistableObject("DownloadXmlAttDocuments");

            if (content.HasProperty("DocCopy"))
                CopyDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocCopy");
            else if (content.HasProperty("CopyDocuments"))
                CopyDocuments = (K2Field)content.GetPropertyAsPersistableObject("CopyDocuments");

            if (content.HasProperty("DocMove"))
                MoveDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocMove");
            else if (content.HasProperty("MoveDocuments"))
                MoveDocuments = (K2Field)content.GetPropertyAsPersistableObject("MoveDocuments");

            if (content.HasProperty("UpdateDocMetaData"))
                UpdateMetaDataDocuments = (K2Field)content.GetPropertyAsPersistableObject("UpdateDocMetaData");
            else if (content.HasProperty("UpdateMetaDataDocuments"))
                UpdateMetaDataDocuments = (K2Field)content.GetPropertyAsPersistableObject("UpdateMetaDataDocuments");

            if (content.HasProperty("LoadDocMetaData"))
                LoadMetaDataDocuments = (K2Field)content.GetPropertyAsPersistableObject("LoadDocMetaData");
            else if (content.HasProperty("LoadMetaDataDocuments"))
                LoadMetaDataDocuments = (K2Field)content.GetPropertyAsPersistableObject("LoadMetaDataDocuments");

            if (content.HasProperty("DocCheckIn"))
                CheckInDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocCheckIn");
            else if (content.HasProperty("CheckInDocuments"))
                CheckInDocuments = (K2Field)content.GetPropertyAsPersistableObject("CheckInDocuments");

            if (content.HasProperty("DocCheckOut"))
                CheckOutDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocCheckOut");
            else if (content.HasProperty("CheckOutDocuments"))
                CheckOutDocuments = (K2Field)content.GetPropertyAsPersistableObject("CheckOutDocuments");

            if (content.HasProperty("DocUndoCheckOut"))
                UndoCheckOutDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocUndoCheckOut");
            else if (content.HasProperty("UndoCheckOutDocuments"))
                UndoCheckOutDocuments = (K2Field)content.GetPropertyAsPersistableObject("UndoCheckOutDocuments");

            if (content.HasProperty("DocDelete"))
                DeletionDocuments = (K2Field)content.GetPropertyAsPersistableObject("DocDelete");
            else if (content.HasProperty("DeletionDocuments"))
                DeletionDocuments = (K2Field)content.GetPropertyAsPersistableObject("DeletionDocuments");

            // WWDFName is read from one key only, matching what OnSave writes.
            if (content.HasProperty("WWDFName"))
                WWDFName = (K2Field)content.GetPropertyAsPersistableObject("WWDFName");

            // Reading the collection property creates the collection when needed, and
            // GetListProperty then fills that instance. A collection is created only when its key
            // is present, so an absent key leaves the field null. OnSave, Clone and
            // IsSimpleModeAvaliable treat a null field as having no items.
            if (content.HasProperty("UploadFileSystemCollection"))
                content.GetListProperty("UploadFileSystemCollection", UploadFileSystemColl);
            if (content.HasProperty("UploadK2FieldCollection"))
                content.GetListProperty("UploadK2FieldCollection", UploadK2FieldColl);
            if (content.HasProperty("UploadXmlAttCollection"))
                content.GetListProperty("UploadXmlAttCollection", UploadXmlAttColl);
            if (content.HasProperty("DownloadFileSystemCollection"))
                content.GetListProperty("DownloadFileSystemCollection", DownloadFileSystemColl);
            if (content.HasProperty("DownloadK2FieldCollection"))
                content.GetListProperty("DownloadK2FieldCollection", DownloadK2FieldColl);
            if (content.HasProperty("DownloadXmlAttCollection"))
                content.GetListProperty("DownloadXmlAttCollection", DownloadXmlAttColl);
            if (content.HasProperty("CopyCollection"))
                content.GetListProperty("CopyCollection", CopyColl);
            if (content.HasProperty("MoveCollection"))
                content.GetListProperty("MoveCollection", MoveColl);
            if (content.HasProperty("UpdateMetaDataCollection"))
                content.GetListProperty("UpdateMetaDataCollection", UpdateMetaDataColl);
            if (content.HasProperty("LoadMetaDataCollection"))
                content.GetListProperty("LoadMetaDataCollection", LoadMetaDataColl);
            if (content.HasProperty("CheckInCollection"))
                content.GetListProperty("CheckInCollection", CheckInColl);
            if (content.HasProperty("CheckOutCollection"))
                content.GetListProperty("CheckOutCollection", CheckOutColl);
            if (content.HasProperty("UndoCheckOutCollection"))
                content.GetListProperty("UndoCheckOutCollection", UndoCheckOutColl);
            if (content.HasProperty("DeletionCollection"))
                content.GetListProperty("DeletionCollection", DeletionColl);
            if (content.HasProperty("CreateFolderCollection"))
                content.GetListProperty("CreateFolderCollection", CreateFolderColl);
            if (content.HasProperty("CreateDocumentSetCollection"))
                content.GetListProperty("CreateDocumentSetCollection", CreateDocSetColl);
        }
        /// <summary>
        /// Prepares the TEMPLATE configuration for BUILD
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            // Base preparation runs first. CreateSaveData then refreshes the XML fields from the
            // collections, and the copies below must follow that call, or the configuration would
            // receive XML that does not reflect the current items.
            base.PrepareConfigurationForBuild();

            CreateSaveData();

            // Each field is handled the same way. A set field overwrites the configuration entry.
            // An unset field only gets an empty K2Field placeholder when the entry reads as null,
            // so an entry already in Configuration survives when this item has nothing for it.
            // Example: with _copyDocuments null and Configuration["CopyDocuments"] already holding
            // XML, that XML is kept.
            if (_selectedAction == null)
            {
                if (Extender.Configuration["SelectedAction"] == null)
                    Extender.Configuration["SelectedAction"] = new K2Field();
            }
            else
                Extender.Configuration["SelectedAction"] = _selectedAction;

            // Backing fields are tested instead of the properties, so preparing a build never
            // creates the lazy K2Field(this) instances the getters would.
            if (_uploadFileSystemDocuments == null)
            {
                if (Extender.Configuration["UploadFileSystemDocuments"] == null)
                    Extender.Configuration["UploadFileSystemDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["UploadFileSystemDocuments"] = _uploadFileSystemDocuments;

            if (_uploadK2FieldDocuments == null)
            {
                if (Extender.Configuration["UploadK2FieldDocuments"] == null)
                    Extender.Configuration["UploadK2FieldDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["UploadK2FieldDocuments"] = _uploadK2FieldDocuments;

            if (_uploadXmlAttDocuments == null)
            {
                if (Extender.Configuration["UploadXmlAttDocuments"] == null)
                    Extender.Configuration["UploadXmlAttDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["UploadXmlAttDocuments"] = _uploadXmlAttDocuments;

            if (_downloadFileSystemDocuments == null)
            {
                if (Extender.Configuration["DownloadFileSystemDocuments"] == null)
                    Extender.Configuration["DownloadFileSystemDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["DownloadFileSystemDocuments"] = _downloadFileSystemDocuments;

            if (_downloadK2FieldDocuments == null)
            {
                if (Extender.Configuration["DownloadK2FieldDocuments"] == null)
                    Extender.Configuration["DownloadK2FieldDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["DownloadK2FieldDocuments"] = _downloadK2FieldDocuments;

            if (_downloadXmlAttDocuments == null)
            {
                if (Extender.Configuration["DownloadXmlAttDocuments"] == null)
                    Extender.Configuration["DownloadXmlAttDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["DownloadXmlAttDocuments"] = _downloadXmlAttDocuments;

            if (_copyDocuments == null)
            {
                if (Extender.Configuration["CopyDocuments"] == null)
                    Extender.Configuration["CopyDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["CopyDocuments"] = _copyDocuments;

            if (_moveDocuments == null)
            {
                if (Extender.Configuration["MoveDocuments"] == null)
                    Extender.Configuration["MoveDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["MoveDocuments"] = _moveDocuments;

            if (_updateMetaDataDocuments == null)
            {
                if (Extender.Configuration["UpdateMetaDataDocuments"] == null)
                    Extender.Configuration["UpdateMetaDataDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["UpdateMetaDataDocuments"] = _updateMetaDataDocuments;

            if (_loadMetaDataDocuments == null)
            {
                if (Extender.Configuration["LoadMetaDataDocuments"] == null)
                    Extender.Configuration["LoadMetaDataDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["LoadMetaDataDocuments"] = _loadMetaDataDocuments;

            if (_checkInDocuments == null)
            {
                if (Extender.Configuration["CheckInDocuments"] == null)
                    Extender.Configuration["CheckInDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["CheckInDocuments"] = _checkInDocuments;

            if (_checkOutDocuments == null)
            {
                if (Extender.Configuration["CheckOutDocuments"] == null)
                    Extender.Configuration["CheckOutDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["CheckOutDocuments"] = _checkOutDocuments;

            if (_undoCheckOutDocuments == null)
            {
                if (Extender.Configuration["UndoCheckOutDocuments"] == null)
                    Extender.Configuration["UndoCheckOutDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["UndoCheckOutDocuments"] = _undoCheckOutDocuments;

            if (_deletionDocuments == null)
            {
                if (Extender.Configuration["DeletionDocuments"] == null)
                    Extender.Configuration["DeletionDocuments"] = new K2Field();
            }
            else
                Extender.Configuration["DeletionDocuments"] = _deletionDocuments;

            if (_createFolders == null)
            {
                if (Extender.Configuration["CreateFolders"] == null)
                    Extender.Configuration["CreateFolders"] = new K2Field();
            }
            else
                Extender.Configuration["CreateFolders"] = _createFolders;

            if (_createDocSets == null)
            {
                if (Extender.Configuration["CreateDocSets"] == null)
                    Extender.Configuration["CreateDocSets"] = new K2Field();
            }
            else
                Extender.Configuration["CreateDocSets"] = _createDocSets;

            // WWDFName is passed through unchanged, since CreateSaveData never generates it.
            if (_wWDFName == null)
            {
                if (Extender.Configuration["WWDFName"] == null)
                    Extender.Configuration["WWDFName"] = new K2Field();
            }
            else
                Extender.Configuration["WWDFName"] = _wWDFName;

            // Unlike the fields above, this entry is recomputed and overwritten on every call. The
            // connection string from DesignHelper is wrapped in an ArtifactLibraryFieldPart and a
            // K2Field, then converted by ConfigSettingFactory into a string setting.
            Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())));
        }
        protected override void PrepareCodeFiles()
        {
            // Base preparation runs first. Code files are then loaded only when the extender does
            // not yet have any.
            base.PrepareCodeFiles();
            // An empty CodeFiles list marks the first preparation. Once files exist, later calls
            // leave both the files and CurrentVersion unchanged.
            if (Extender.CodeFiles.Count == 0)
            {
                // This is the one place the version moves to 2.0. OnSave then writes that version
                // because it differs from 1.0.
                CurrentVersion = new Version(LatestVerion);
                // The resolver works on the same extender with a fixed relative path. Each file it
                // reads from disk is added in the order GetCodeFilesFromDisk returns them.
                CodeFileResolver resolver = new CodeFileResolver(Extender, "SharePoint.DocumentEventItem\\EventItem");
                foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(file);
                }
            }
        }
        protected override string[] References
        {
            get
            {
                // Returns two assembly references: the SharePoint web services client, located in
                // the configuration folder through Path.Combine, and System.Web.Services.dll by
                // bare name. A new array is built on each read, so changing one result does not
                // affect the next.
                return new List<string>(new string[] { System.IO.Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"), "System.Web.Services.dll" }).ToArray();
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Child objects are disposed only when disposing is true. The nulling after this block
            // runs in both cases, so none of the listed fields keeps its reference after the call.
            if (disposing)
            {
                // Each K2Field and collection is disposed only when its field is non-null. Dispose
                // reads the fields, not the lazy properties, so a collection that was never read
                // is not created just to be disposed.
                if (_selectedAction != null) { _selectedAction.Dispose(); }
                if (_uploadFileSystemDocuments != null) { _uploadFileSystemDocuments.Dispose(); }
                if (_uploadK2FieldDocuments != null) { _uploadK2FieldDocuments.Dispose(); }
                if (_uploadXmlAttDocuments != null) { _uploadXmlAttDocuments.Dispose(); }
                if (_downloadFileSystemDocuments != null) { _downloadFileSystemDocuments.Dispose(); }
                if (_downloadK2FieldDocuments != null) { _downloadK2FieldDocuments.Dispose(); }
                if (_downloadXmlAttDocuments != null) { _downloadXmlAttDocuments.Dispose(); }
                if (_copyDocuments != null) { _copyDocuments.Dispose(); }
                if (_moveDocuments != null) { _moveDocuments.Dispose(); }
                if (_updateMetaDataDocuments != null) { _updateMetaDataDocuments.Dispose(); }
                if (_loadMetaDataDocuments != null) { _loadMetaDataDocuments.Dispose(); }
                if (_checkInDocuments != null) { _checkInDocuments.Dispose(); }
                if (_checkOutDocuments != null) { _checkOutDocuments.Dispose(); }
                if (_undoCheckOutDocuments != null) { _undoCheckOutDocuments.Dispose(); }
                if (_deletionDocuments != null) { _deletionDocuments.Dispose(); }
                if (_wWDFName != null) { _wWDFName.Dispose(); }
                if (_uploadFileSystemColl != null) { _uploadFileSystemColl.Dispose(); }
                if (_uploadK2FieldColl != null) { _uploadK2FieldColl.Dispose(); }
                if (_uploadXmlAttColl != null) { _uploadXmlAttColl.Dispose(); }
                if (_downloadFileSystemColl != null) { _downloadFileSystemColl.Dispose(); }
                if (_downloadK2FieldColl != null) { _downloadK2FieldColl.Dispose(); }
                if (_downloadXmlAttColl != null) { _downloadXmlAttColl.Dispose(); }
                if (_copyColl != null) { _copyColl.Dispose(); }
                if (_moveColl != null) { _moveColl.Dispose(); }
                if (_updateMetaDataColl != null) { _updateMetaDataColl.Dispose(); }
                if (_loadMetaDataColl != null) { _loadMetaDataColl.Dispose(); }
                if (_checkInColl != null) { _checkInColl.Dispose(); }
                if (_checkOutColl != null) { _checkOutColl.Dispose(); }
                if (_undoCheckOutColl != null) { _undoCheckOutColl.Dispose(); }
                if (_deletionColl != null) { _deletionColl.Dispose(); }
                if (_createFolderColl != null) { _createFolderColl.Dispose(); }
                if (_createDocSetColl != null) { _createDocSetColl.Dispose(); }
            }
            // Clearing the fields means any later read through the lazy getters builds a new empty
            // instance instead of returning a disposed one.
            _selectedAction = null;
            _uploadFileSystemDocuments = null;
            _uploadK2FieldDocuments = null;
            _uploadXmlAttDocuments = null;
            _downloadFileSystemDocuments = null;
            _downloadK2FieldDocuments = null;
            _downloadXmlAttDocuments = null;
            _copyDocuments = null;
            _moveDocuments = null;
            _updateMetaDataDocuments = null;
            _loadMetaDataDocuments = null;
            _checkInDocuments = null;
            _checkOutDocuments = null;
            _undoCheckOutDocuments = null;
            _deletionDocuments = null;
            _wWDFName = null;
            // The version is cleared as well, so CurrentVersion would report 1.0 again if read
            // afterwards.
            _currentVersion = null;
            _uploadFileSystemColl = null;
            _uploadK2FieldColl = null;
            _uploadXmlAttColl = null;
            _downloadFileSystemColl = null;
            _downloadK2FieldColl = null;
            _downloadXmlAttColl = null;
            _copyColl = null;
            _moveColl = null;
            _updateMetaDataColl = null;
            _loadMetaDataColl = null;
            _checkInColl = null;
            _checkOutColl = null;
            _undoCheckOutColl = null;
            _deletionColl = null;
            _createFolderColl = null;
            _createDocSetColl = null;

            // The base class is disposed last, after this class has released and cleared its own
            // fields.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a copy with base.Clone, then gives the copy its own version, action, collection
        /// items and document fields. The result is returned with as, so a T that DocumentEventItem
        /// cannot be converted to yields null.
        /// </summary>
        public override T Clone<T>()
        {
            // The base copy is requested as DocumentEventItem so the properties below can be set
            // on it.
            DocumentEventItem _clone = base.Clone<DocumentEventItem>();

            // Values are copied only from non-null fields. A null field leaves the clone's
            // counterpart as base.Clone produced it.
            if (_currentVersion != null)
                _clone.CurrentVersion = (Version)_currentVersion.Clone();

            if (_selectedAction != null)
                _clone.SelectedAction = _selectedAction.Clone<K2Field>();

            // Each item is cloned on its own and added through the clone's lazy collection getter,
            // which creates that collection at the first Add. Example: a source with two copy
            // items and a null move collection yields a clone whose CopyColl has two cloned items,
            // with the move collection left as base.Clone produced it.
            if (_uploadFileSystemColl != null)
                foreach (UploadFileSystemItem _item in _uploadFileSystemColl)
                    _clone.UploadFileSystemColl.Add(_item.Clone<UploadFileSystemItem>());

            if (_uploadK2FieldColl != null)
                foreach (UploadK2FieldItem _item in _uploadK2FieldColl)
                    _clone.UploadK2FieldColl.Add(_item.Clone<UploadK2FieldItem>());

            if (_uploadXmlAttColl != null)
                foreach (UploadXmlAttItem _item in _uploadXmlAttColl)
                    _clone.UploadXmlAttColl.Add(_item.Clone<UploadXmlAttItem>());

            if (_downloadFileSystemColl != null)
                foreach (DownloadFileSystemItem _item in _downloadFileSystemColl)
                    _clone.DownloadFileSystemColl.Add(_item.Clone<DownloadFileSystemItem>());

            if (_downloadK2FieldColl != null)
                foreach (DownloadK2FieldItem _item in _downloadK2FieldColl)
                    _clone.DownloadK2FieldColl.Add(_item.Clone<DownloadK2FieldItem>());

            if (_downloadXmlAttColl != null)
                foreach (DownloadXmlAttItem _item in _downloadXmlAttColl)
                    _clone.DownloadXmlAttColl.Add(_item.Clone<DownloadXmlAttItem>());

            if (_copyColl != null)
                foreach (CopyItem _item in _copyColl)
                    _clone.CopyColl.Add(_item.Clone<CopyItem>());

            if (_moveColl != null)
                foreach (MoveItem _item in _moveColl)
                    _clone.MoveColl.Add(_item.Clone<MoveItem>());

            if (_updateMetaDataColl != null)
                foreach (UpdateMetaDataItem _item in _updateMetaDataColl)
                    _clone.UpdateMetaDataColl.Add(_item.Clone<UpdateMetaDataItem>());

            if (_loadMetaDataColl != null)
                foreach (LoadMetaDataItem _item in _loadMetaDataColl)
                    _clone.LoadMetaDataColl.Add(_item.Clone<LoadMetaDataItem>());

            if (_checkInColl != null)
                foreach (CheckInItem _item in _checkInColl)
                    _clone.CheckInColl.Add(_item.Clone<CheckInItem>());

            if (_checkOutColl != null)
                foreach (CheckOutItem _item in _checkOutColl)
                    _clone.CheckOutColl.Add(_item.Clone<CheckOutItem>());

            if (_undoCheckOutColl != null)
                foreach (UndoCheckOutItem _item in _undoCheckOutColl)
                    _clone.UndoCheckOutColl.Add(_item.Clone<UndoCheckOutItem>());

            if (_deletionColl != null)
                foreach (DeletionItem _item in _deletionColl)
                    _clone.DeletionColl.Add(_item.Clone<DeletionItem>());

            if (_createFolderColl != null)
                foreach (CreateFolderItem _item in _createFolderColl)
                    _clone.CreateFolderColl.Add(_item.Clone<CreateFolderItem>());

            if (_createDocSetColl != null)
                foreach (CreateDocSetItem _item in _createDocSetColl)
                    _clone.CreateDocSetColl.Add(_item.Clone<CreateDocSetItem>());

            // The document XML fields are copied too. A clone whose action has an empty collection
            // therefore still carries the XML the source last generated or loaded.
            if (_uploadFileSystemDocuments != null)
                _clone.UploadFileSystemDocuments = _uploadFileSystemDocuments.Clone<K2Field>();

            if (_uploadK2FieldDocuments != null)
                _clone.UploadK2FieldDocuments = _uploadK2FieldDocuments.Clone<K2Field>();

            if (_uploadXmlAttDocuments != null)
                _clone.UploadXmlAttDocuments = _uploadXmlAttDocuments.Clone<K2Field>();

            if (_downloadFileSystemDocuments != null)
                _clone.DownloadFileSystemDocuments = _downloadFileSystemDocuments.Clone<K2Field>();

            if (_downloadK2FieldDocuments != null)
                _clone.DownloadK2FieldDocuments = _downloadK2FieldDocuments.Clone<K2Field>();

            if (_downloadXmlAttDocuments != null)
                _clone.DownloadXmlAttDocuments = _downloadXmlAttDocuments.Clone<K2Field>();

            if (_copyDocuments != null)
                _clone.CopyDocuments = _copyDocuments.Clone<K2Field>();

            if (_moveDocuments != null)
                _clone.MoveDocuments = _moveDocuments.Clone<K2Field>();

            if (_updateMetaDataDocuments != null)
                _clone.UpdateMetaDataDocuments = _updateMetaDataDocuments.Clone<K2Field>();

            if (_loadMetaDataDocuments != null)
                _clone.LoadMetaDataDocuments = _loadMetaDataDocuments.Clone<K2Field>();

            if (_checkInDocuments != null)
                _clone.CheckInDocuments = _checkInDocuments.Clone<K2Field>();

            if (_checkOutDocuments != null)
                _clone.CheckOutDocuments = _checkOutDocuments.Clone<K2Field>();

            if (_undoCheckOutDocuments != null)
                _clone.UndoCheckOutDocuments = _undoCheckOutDocuments.Clone<K2Field>();

            if (_deletionDocuments != null)
                _clone.DeletionDocuments = _deletionDocuments.Clone<K2Field>();

            if (_createFolders != null)
                _clone.CreateFolders = _createFolders.Clone<K2Field>();

            if (_createDocSets != null)
                _clone.CreateDocSets = _createDocSets.Clone<K2Field>();

            if (_wWDFName != null)
                _clone.WWDFName = _wWDFName.Clone<K2Field>();

            return _clone as T;
        }

        /// <summary>
        /// Regenerates the XML document fields from the item collections of the selected action.
        /// Each non-empty collection becomes one root element with one child per item, in
        /// collection order. The writer's parts become a new K2Field assigned straight to the
        /// backing field, so OnNotifyPropertyChanged is not called. Fields belonging to other
        /// actions keep their previous values, as do those whose collection is empty or null.
        /// </summary>
        public void CreateSaveData()
        {
            // One writer gathers every start, value and end call, and its Parts list is what
            // becomes the K2Field. A writer has to be replaced before it is used for a second
            // field, or that field would also contain the earlier XML.
            XmlPartWriter _xmlPartWriter = new XmlPartWriter();
            // Only the collection that matches the selected action is turned into XML. An action
            // name not listed here writes nothing and leaves every document field as it was. A
            // null _selectedAction does the same.
            if (_selectedAction == null)
                return;
            // The match is on the exact string, case included, because C# string switches compare
            // ordinally.
            switch (_selectedAction.DesignTimeValue)
            {
                case "Upload":
                    // In the Upload case the three upload collections are written one after
                    // another, each with a fresh writer. Each result is taken from _xmlPartWriter.Parts
                    // at the moment that block ends.
                    if (_uploadFileSystemColl != null)
                    {
                        // An empty collection writes nothing, so the field keeps its old XML
                        // rather than being cleared to an empty Documents element.
                        if (_uploadFileSystemColl.Count > 0)
                        {
                            // Output shape: a Documents root holding one Document per item, with
                            // the child elements in the fixed order written below.
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (UploadFileSystemItem _item in _uploadFileSystemColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("FolderPath");
                                // FolderPath and Filename come from UploadPath and UploadFileName
                                // and are written as they are, without a DecoratorPart.
                                _xmlPartWriter.WriteValue(_item.UploadPath);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("Filename");
                                _xmlPartWriter.WriteValue(_item.UploadFileName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                // The document library is wrapped in a DecoratorPart with
                                // AppendValue, as are ContentType and DocumentName below. SiteUrl
                                // and DocLibFolder are written unwrapped.
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ContentType");
                                // ContentType is optional. With no parts, the element is still
                                // opened and closed, so it is present but empty.
                                if (_item.ContentType.Parts.Count > 0)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.ContentType, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("Overwrite");
                                // Boolean flags are written with bool.ToString, which gives "True"
                                // or "False".
                                _xmlPartWriter.WriteValue(_item.OverwriteDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("PartOfProcess");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                // ProcessFieldName is written only when PartOfProcess is true;
                                // otherwise the element is present but empty. Example:
                                // PartOfProcess false produces PartOfProcess "False" followed by
                                // an empty ProcessFieldName element.
                                if (_item.PartOfProcess)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UseXmlField");
                                _xmlPartWriter.WriteValue(_item.UseMDXmlField.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                // The item's metadata entries pass through
                                // Shared.GetDecoratedMetaDataParts and are written as one array of
                                // parts inside FileMetaData.
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                                // MetaDataXmlFieldName follows the same rule as ProcessFieldName,
                                // keyed on UseMDXmlField. UseXmlField above records that flag as
                                // text.
                                if (_item.UseMDXmlField)
                                    _xmlPartWriter.WriteValue(_item.MDXMLFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            // The root element is closed before Parts is read, so the stored field
                            // holds the complete Documents element.
                            _xmlPartWriter.WriteEndElement();
                            _uploadFileSystemDocuments = new K2Field(_xmlPartWriter.Parts);
                            _xmlPartWriter = new XmlPartWriter();
                        }
                    }
                    if (_uploadK2FieldColl != null)
                    {
                        if (_uploadK2FieldColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (UploadK2FieldItem _item in _uploadK2FieldColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                // IsSmartObjectFieldPart is written for every item. The detail
                                // elements that follow depend on the type of the first part of
                                // UploadField.
                                _xmlPartWriter.WriteStartElement("IsSmartObjectFieldPart");
                                _xmlPartWriter.WriteValue(_item.IsSmartObjectFieldPart.ToString());
                                _xmlPartWriter.WriteEndElement();
                                // The first branch takes a first part whose exact type is
                                // DataFieldPart, or any SmartObjectFieldPart including derived
                                // types; the second takes exactly XmlFieldPart. An empty
                                // UploadField, or a first part of any other type, writes no field
                                // detail elements, and the item continues with SiteUrl.
                                if (!_item.UploadField.Parts.Count.Equals(0) && (_item.UploadField.Parts[0].GetType().Equals(typeof(DataFieldPart)) || _item.UploadField.Parts[0] is SmartObjectFieldPart))
                                {
                                    // Within the first branch, the item's IsSmartObjectFieldPart
                                    // flag, not the part's runtime type, chooses between the
                                    // SmartObject shape and the data field shape.
                                    if (_item.IsSmartObjectFieldPart)
                                    {
                                        // IsList on the SmartObject part decides whether
                                        // UploadFieldDetail holds a Files list or the single part
                                        // itself. The flag is also written out as IsSOGetList.
                                        bool _value = (_item.UploadField.Parts[0] as SmartObjectFieldPart).IsList;

                                        _xmlPartWriter.WriteStartElement("IsSOGetList");
                                        _xmlPartWriter.WriteValue(_value.ToString());
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("UploadFieldDetail");
                                        if (_value)
                                        {
                                            _xmlPartWriter.WriteStartElement("Files");

                                            // The list settings name each row element File with
                                            // the values Content and Name. The part's ListType is
                                            // set to List on the item itself before writing, so
                                            // generating the XML also changes the stored
                                            // design-time part.
                                            XmlListSettings _settings = new XmlListSettings("File", "Content", "Name");
                                            (_item.UploadField.Parts[0] as SmartObjectFieldPart).ListType = SourceCode.Framework.Data.ListType.List;

                                            // For a list, UploadFieldDetail contains a Files
                                            // element whose content is the SmartObject part
                                            // wrapped in a DecoratorPart with AppendListValue and
                                            // the settings text.
                                            _xmlPartWriter.WriteValue(new DecoratorPart(
                                                _item.UploadField.Parts[0],
                                                DecoratorPartOptions.AppendListValue,
                                                _settings.ToString()));

                                            _xmlPartWriter.WriteEndElement();
                                        }
                                        else
                                            _xmlPartWriter.WriteValue(_item.UploadField.Parts[0]);
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                    else
                                    {
                                        // The data field shape records the field name, its scope,
                                        // the fixed type Field and the field's data type as text.
                                        DataFieldPart _dataFieldPart = _item.UploadField.Parts[0] as DataFieldPart;

                                        _xmlPartWriter.WriteStartElement("FieldName");
                                        _xmlPartWriter.WriteValue(_dataFieldPart.DataFieldName);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("FieldScope");
                                        _xmlPartWriter.WriteValue(_dataFieldPart.Scope);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("FieldType");
                                        // FieldType is K2FieldTypes.Field here and
                                        // K2FieldTypes.Attribute in the XmlFieldPart branch. That
                                        // element is what separates the two kinds of source in the
                                        // output.
                                        _xmlPartWriter.WriteValue(K2FieldTypes.Field.ToString());
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("FieldDataType");
                                        _xmlPartWriter.WriteValue(_dataFieldPart.Type.ToString());
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                }
                                else if (!_item.UploadField.Parts.Count.Equals(0) && _item.UploadField.Parts[0].GetType().Equals(typeof(XmlFieldPart)))
                                {
                                    // For an XML field, FieldDataType carries the part's Text
                                    // instead of a data type.
                                    XmlFieldPart _xmlFieldPart = _item.UploadField.Parts[0] as XmlFieldPart;

                                    _xmlPartWriter.WriteStartElement("FieldName");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.XmlFieldName);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldScope");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.Scope);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldType");
                                    _xmlPartWriter.WriteValue(K2FieldTypes.Attribute.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldDataType");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.Text);
                                    _xmlPartWriter.WriteEndElement();
                                }

                                // From here on the Document children are the same as in the
                                // file-system upload shape, minus FolderPath and Filename.
                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ContentType");
                                if (_item.ContentType.Parts.Count > 0)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.ContentType, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("Overwrite");
                                _xmlPartWriter.WriteValue(_item.OverwriteDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("PartOfProcess");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.PartOfProcess)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UseXmlField");
                                _xmlPartWriter.WriteValue(_item.UseMDXmlField.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                                if (_item.UseMDXmlField)
                                    _xmlPartWriter.WriteValue(_item.MDXMLFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _uploadK2FieldDocuments = new K2Field(_xmlPartWriter.Parts);
                            _xmlPartWriter = new XmlPartWriter();
                        }
                    }
                    if (_uploadXmlAttColl != null)
                    {
                        if (_uploadXmlAttColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (UploadXmlAttItem _item in _uploadXmlAttColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                // An inline-function attachment writes only the flag and the whole
                                // UploadAttachmentField. Otherwise the attachment's name, scope,
                                // XPath and extended XPath are taken from its first part as an
                                // XmlFieldPart.
                                if (_item.IsIPSetAttInlineFuncFieldPart)
                                {
                                    _xmlPartWriter.WriteStartElement("IsIPSetAttInlineFuncFieldPart");
                                    _xmlPartWriter.WriteValue(true.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("IPSetAttInlineFuncFieldValue");
                                    _xmlPartWriter.WriteValue(_item.UploadAttachmentField);
                                    _xmlPartWriter.WriteEndElement();
                                }
                                else
                                {
                                    // This path reads UploadAttachmentField.Parts[0] four times,
                                    // so the field needs at least one part whenever the inline
                                    // flag is false.
                                    _xmlPartWriter.WriteStartElement("AttachmentField");
                                    _xmlPartWriter.WriteValue((_item.UploadAttachmentField.Parts[0] as XmlFieldPart).XmlFieldName);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("AttachmentFieldScope");
                                    _xmlPartWriter.WriteValue((_item.UploadAttachmentField.Parts[0] as XmlFieldPart).Scope.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("AttachmentFieldXPath");
                                    _xmlPartWriter.WriteValue((_item.UploadAttachmentField.Parts[0] as XmlFieldPart).XPath);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("AttachmentFieldEXPath");
                                    _xmlPartWriter.WriteValue((_item.UploadAttachmentField.Parts[0] as XmlFieldPart).ExtendedXPath);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("IsIPSetAttInlineFuncFieldPart");
                                    _xmlPartWriter.WriteValue(false.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    // The name list field is optional. With no parts, the four
                                    // NameList elements are still written, empty, so the
                                    // non-inline shape has the same elements either way.
                                    if (!_item.NameListField.Parts.Count.Equals(0))
                                    {
                                        _xmlPartWriter.WriteStartElement("NameListFieldName");
                                        _xmlPartWriter.WriteValue((_item.NameListField.Parts[0] as XmlFieldPart).XmlFieldName);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldScope");
                                        _xmlPartWriter.WriteValue((_item.NameListField.Parts[0] as XmlFieldPart).Scope.ToString());
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldXPath");
                                        _xmlPartWriter.WriteValue((_item.NameListField.Parts[0] as XmlFieldPart).XPath);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldEXPath");
                                        _xmlPartWriter.WriteValue((_item.NameListField.Parts[0] as XmlFieldPart).ExtendedXPath);
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                    else
                                    {
                                        _xmlPartWriter.WriteStartElement("NameListFieldName");
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldScope");
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldXPath");
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("NameListFieldEXPath");
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                }

                                // IsXmlNodeIPAttachment is written after both branches above, so
                                // it is present for every item.
                                _xmlPartWriter.WriteStartElement("IsXmlNodeIPAttachment");
                                _xmlPartWriter.WriteValue(_item.IsXmlNodeIPAttachment.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ontentType");
                                if (_item.ContentType.Parts.Count > 0)
                                    _xmlPartWriter.WriteValue(_item.ContentType);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("Overwrite");
                                _xmlPartWriter.WriteValue(_item.OverwriteDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("PartOfProcess");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.PartOfProcess)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UseXmlField");
                                _xmlPartWriter.WriteValue(_item.UseMDXmlField.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                                if (_item.UseMDXmlField)
                                    _xmlPartWriter.WriteValue(_item.MDXMLFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            // This is the last upload block, so the writer is not replaced here;
                            // nothing else is written after it in this case.
                            _uploadXmlAttDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "Download":
                    // Download works like Upload. Each non-empty download collection becomes its
                    // own Documents XML, and the writer is replaced after the first two blocks.
                    if (_downloadFileSystemColl != null)
                    {
                        if (_downloadFileSystemColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (DownloadFileSystemItem _item in _downloadFileSystemColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("CheckOutDoc");
                                _xmlPartWriter.WriteValue(_item.CheckOutDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // The item's PartOfProcess flag is written under the element name
                                // StoreDetail. The K2 field and XML attachment download shapes do
                                // the same.
                                _xmlPartWriter.WriteStartElement("StoreDetail");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // Unlike the other two download shapes, the file-system one ends
                                // with the local FolderPath, Filename and OverwriteLocal.
                                _xmlPartWriter.WriteStartElement("FolderPath");
                                _xmlPartWriter.WriteValue(_item.DownloadPath);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("Filename");
                                _xmlPartWriter.WriteValue(_item.DownloadFileName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("OverwriteLocal");
                                _xmlPartWriter.WriteValue(_item.OverwriteLocal.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _downloadFileSystemDocuments = new K2Field(_xmlPartWriter.Parts);
                            _xmlPartWriter = new XmlPartWriter();
                        }
                    }
                    if (_downloadK2FieldColl != null)
                    {
                        if (_downloadK2FieldColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (DownloadK2FieldItem _item in _downloadK2FieldColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("CheckOutDoc");
                                _xmlPartWriter.WriteValue(_item.CheckOutDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("StoreDetail");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // Write out the k2 field details
                                if (_item.DownloadField.Parts[0].GetType().Equals(typeof(DataFieldPart)))
                                {
                                    // A first part of exact type DataFieldPart gives the Field
                                    // shape. Any other first part goes to the else branch, which
                                    // casts it to XmlFieldPart for the Attribute shape.
                                    DataFieldPart _dataFieldPart = _item.DownloadField.Parts[0] as DataFieldPart;

                                    _xmlPartWriter.WriteStartElement("FieldName");
                                    _xmlPartWriter.WriteValue(_dataFieldPart.DataFieldName);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldScope");
                                    _xmlPartWriter.WriteValue(_dataFieldPart.Scope);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldType");
                                    _xmlPartWriter.WriteValue(K2FieldTypes.Field.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldDataType");
                                    _xmlPartWriter.WriteValue(_dataFieldPart.Type.ToString());
                                    _xmlPartWriter.WriteEndElement();
                                }
                                else
                                {
                                    XmlFieldPart _xmlFieldPart = _item.DownloadField.Parts[0] as XmlFieldPart;

                                    _xmlPartWriter.WriteStartElement("FieldName");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.XmlFieldName);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldScope");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.Scope);
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldType");
                                    _xmlPartWriter.WriteValue(K2FieldTypes.Attribute.ToString());
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("FieldDataType");
                                    _xmlPartWriter.WriteValue(_xmlFieldPart.Text);
                                    _xmlPartWriter.WriteEndElement();
                                }
                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _downloadK2FieldDocuments = new K2Field(_xmlPartWriter.Parts);
                            _xmlPartWriter = new XmlPartWriter();
                        }
                    }
                    if (_downloadXmlAttColl != null)
                    {
                        if (_downloadXmlAttColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (DownloadXmlAttItem _item in _downloadXmlAttColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("CheckOutDoc");
                                _xmlPartWriter.WriteValue(_item.CheckOutDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("StoreDetail");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // The attachment field's name, scope, XPath and extended XPath all
                                // come from DownloadAttachmentField.Parts[0] read as an
                                // XmlFieldPart.
                                _xmlPartWriter.WriteStartElement("AttachmentFieldName");
                                _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).XmlFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("AttachmentFieldScope");
                                _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).Scope.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("AttachmentFieldXPath");
                                _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).XPath);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("AttachmentFieldEXPath");
                                _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).ExtendedXPath);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("IsIPAttachment");
                                _xmlPartWriter.WriteValue(_item.IsIPAttachment.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("IsPicAttachment");
                                _xmlPartWriter.WriteValue(_item.IsPictureAttachment.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // The four RepeatingNodeField elements are written for every item.
                                // Their content depends on IsRepeatingNode and on whether
                                // RepeatingNodeField has any parts.
                                if (_item.IsRepeatingNode)
                                {
                                    // A repeating node with its own field writes that field's
                                    // name, scope, XPath and extended XPath.
                                    if (_item.RepeatingNodeField.Parts.Count > 0)
                                    {
                                        _xmlPartWriter.WriteStartElement("RepeatingNodeField");
                                        _xmlPartWriter.WriteValue((_item.RepeatingNodeField.Parts[0] as XmlFieldPart).XmlFieldName);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldScope");
                                        _xmlPartWriter.WriteValue((_item.RepeatingNodeField.Parts[0] as XmlFieldPart).Scope.ToString());
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldXPath");
                                        _xmlPartWriter.WriteValue((_item.RepeatingNodeField.Parts[0] as XmlFieldPart).XPath);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldEXPath");
                                        _xmlPartWriter.WriteValue((_item.RepeatingNodeField.Parts[0] as XmlFieldPart).ExtendedXPath);
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                    else
                                    {
                                        // With no repeating node field set, the attachment field's
                                        // own values are reused. Example: IsRepeatingNode true
                                        // with an empty RepeatingNodeField gives a
                                        // RepeatingNodeField element equal to the attachment's
                                        // XmlFieldName.
                                        _xmlPartWriter.WriteStartElement("RepeatingNodeField");
                                        _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).XmlFieldName);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldScope");
                                        _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).Scope.ToString());
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldXPath");
                                        _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).XPath);
                                        _xmlPartWriter.WriteEndElement();

                                        _xmlPartWriter.WriteStartElement("RepeatingNodeFieldEXPath");
                                        _xmlPartWriter.WriteValue((_item.DownloadAttachmentField.Parts[0] as XmlFieldPart).ExtendedXPath);
                                        _xmlPartWriter.WriteEndElement();
                                    }
                                }
                                else
                                {
                                    // When the item is not a repeating node, the four elements are
                                    // written empty.
                                    _xmlPartWriter.WriteStartElement("RepeatingNodeField");
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("RepeatingNodeFieldScope");
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("RepeatingNodeFieldXPath");
                                    _xmlPartWriter.WriteEndElement();

                                    _xmlPartWriter.WriteStartElement("RepeatingNodeFieldEXPath");
                                    _xmlPartWriter.WriteEndElement();
                                }

                                // The IsRepeatingNode flag is written after the node details, as
                                // the last child of each Document.
                                _xmlPartWriter.WriteStartElement("IsRepeatingNode");
                                _xmlPartWriter.WriteValue(_item.IsRepeatingNode.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            // This is the last download block, so the writer is not replaced.
                            _downloadXmlAttDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "CreateFolder":
                    if (_createFolderColl != null)
                    {
                        if (_createFolderColl.Count > 0)
                        {
                            // Folder creation uses a Folders root with one Folder per item,
                            // holding the site, library, library folder and folder name.
                            _xmlPartWriter.WriteStartElement("Folders");
                            foreach (CreateFolderItem _item in _createFolderColl)
                            {
                                _xmlPartWriter.WriteStartElement("Folder");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FolderName");
                                _xmlPartWriter.WriteValue(_item.FolderName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            // Actions with a single collection use the first writer and never
                            // replace it, since they produce only one field.
                            _createFolders = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "CreateDocSet":
                    if (_createDocSetColl != null)
                    {
                        if (_createDocSetColl.Count > 0)
                        {
                            // Document sets use a DocSets root. Each DocSet carries the content
                            // type name and id, the set's name and description, and its metadata.
                            _xmlPartWriter.WriteStartElement("DocSets");
                            foreach (CreateDocSetItem _item in _createDocSetColl)
                            {
                                _xmlPartWriter.WriteStartElement("DocSet");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocSetContentType");
                                _xmlPartWriter.WriteValue(_item.DocSetContentType);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocSetContentTypeId");
                                _xmlPartWriter.WriteValue(_item.DocSetContentTypeId);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocSetName");
                                _xmlPartWriter.WriteValue(_item.DocSetName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocSetDescription");
                                _xmlPartWriter.WriteValue(_item.DocSetDescription);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _createDocSets = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "Copy":
                    if (_copyColl != null)
                    {
                        if (_copyColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (CopyItem _item in _copyColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                // When UsePartOfProcessItems is true, the four source location
                                // elements are written empty and ProcessFieldName is filled
                                // instead; when it is false, the reverse holds. Example: flag true
                                // gives empty SiteUrl, DocLib, DocLibFolder and DocumentName,
                                // UsePartOfProcessItems "True" and a filled ProcessFieldName.
                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                // Target location values are written whatever the source flag
                                // holds.
                                _xmlPartWriter.WriteStartElement("TargetSiteUrl");
                                _xmlPartWriter.WriteValue(_item.TargetSiteUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetDocLibName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.TargetDocLibName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetDocLibFolder");
                                _xmlPartWriter.WriteValue(_item.TargetDocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("OverwriteDoc");
                                _xmlPartWriter.WriteValue(_item.OverwriteDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("PreserveMetadata");
                                _xmlPartWriter.WriteValue(_item.PreserveMetadata.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("IncludeVersionHistory");
                                _xmlPartWriter.WriteValue(_item.IncludeVersionHistory.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // TargetPartOfProcess and TargetProcessFieldName appear only in
                                // the Copy shape. The name is filled only when that flag is true.
                                _xmlPartWriter.WriteStartElement("TargetPartOfProcess");
                                _xmlPartWriter.WriteValue(_item.TargetPartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetProcessFieldName");
                                if (_item.TargetPartOfProcess)
                                    _xmlPartWriter.WriteValue(_item.TargetProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _copyDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "Move":
                    if (_moveColl != null)
                    {
                        if (_moveColl.Count > 0)
                        {
                            // Move writes the Copy shape without the two TargetPartOfProcess
                            // elements.
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (MoveItem _item in _moveColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetSiteUrl");
                                _xmlPartWriter.WriteValue(_item.TargetSiteUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetDocLibName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.TargetDocLibName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("TargetDocLibFolder");
                                _xmlPartWriter.WriteValue(_item.TargetDocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("OverwriteDoc");
                                _xmlPartWriter.WriteValue(_item.OverwriteDoc.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("PreserveMetadata");
                                _xmlPartWriter.WriteValue(_item.PreserveMetadata.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("IncludeVersionHistory");
                                _xmlPartWriter.WriteValue(_item.IncludeVersionHistory.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _moveDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "UpdateMetaData":
                    if (_updateMetaDataColl != null)
                    {
                        if (_updateMetaDataColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (UpdateMetaDataItem _item in _updateMetaDataColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                // In metadata updates, ContentType depends only on whether it has
                                // parts, not on UsePartOfProcessItems. It can therefore be filled
                                // while the other location elements are empty.
                                _xmlPartWriter.WriteStartElement("ContentType");
                                if (_item.ContentType.Parts.Count > 0)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.ContentType, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UseXmlField");
                                _xmlPartWriter.WriteValue(_item.UseMDXmlField.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // PreserveMetadata sits between UseXmlField and FileMetaData in
                                // this shape.
                                _xmlPartWriter.WriteStartElement("PreserveMetadata");
                                _xmlPartWriter.WriteValue(_item.PreserveMetadata.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                                if (_item.UseMDXmlField)
                                    _xmlPartWriter.WriteValue(_item.MDXMLFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _updateMetaDataDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "LoadMetaData":
                    if (_loadMetaDataColl != null)
                    {
                        if (_loadMetaDataColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (LoadMetaDataItem _item in _loadMetaDataColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ContentType");
                                if (_item.ContentType.Parts.Count > 0)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.ContentType, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                // Metadata loading always writes the full location and records
                                // PartOfProcess as StoreDetail. It has no UsePartOfProcessItems
                                // element.
                                _xmlPartWriter.WriteStartElement("StoreDetail");
                                _xmlPartWriter.WriteValue(_item.PartOfProcess.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UseXmlField");
                                _xmlPartWriter.WriteValue(_item.UseMDXmlField.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("FileMetaData");
                                _xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(_item.MetaDataDetail).ToArray());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                                if (_item.UseMDXmlField)
                                    _xmlPartWriter.WriteValue(_item.MDXMLFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _loadMetaDataDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "CheckIn":
                    if (_checkInColl != null)
                    {
                        if (_checkInColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (CheckInItem _item in _checkInColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                if (!_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                // After the location block come the check-in options: minor
                                // check-in, overwrite of the minor version, major check-in,
                                // keeping the document checked out, and the comment.
                                _xmlPartWriter.WriteStartElement("CheckInMinor");
                                _xmlPartWriter.WriteValue(_item.CheckInMinor.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("OverwriteMinor");
                                _xmlPartWriter.WriteValue(_item.OverwriteMinor.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("CheckInMajor");
                                _xmlPartWriter.WriteValue(_item.CheckInMajor.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("KeepCheckedOut");
                                _xmlPartWriter.WriteValue(_item.KeepCheckedOut.ToString());
                                _xmlPartWriter.WriteEndElement();

                                // The comment is wrapped in a DecoratorPart with AppendValue, like
                                // DocumentName.
                                _xmlPartWriter.WriteStartElement("CheckInComment");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.Comment, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _checkInDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "CheckOut":
                    if (_checkOutColl != null)
                    {
                        if (_checkOutColl.Count > 0)
                        {
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (CheckOutItem _item in _checkOutColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                // Check-out, undo and delete write the location even when
                                // UsePartOfProcessItems is true; only ProcessFieldName depends on
                                // that flag.
                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _checkOutDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "UndoCheckOut":
                    if (_undoCheckOutColl != null)
                    {
                        if (_undoCheckOutColl.Count > 0)
                        {
                            // Same element set and order as check-out.
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (UndoCheckOutItem _item in _undoCheckOutColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _undoCheckOutDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                case "Delete":
                    if (_deletionColl != null)
                    {
                        if (_deletionColl.Count > 0)
                        {
                            // Same element set and order as check-out and undo.
                            _xmlPartWriter.WriteStartElement("Documents");
                            foreach (DeletionItem _item in _deletionColl)
                            {
                                _xmlPartWriter.WriteStartElement("Document");

                                _xmlPartWriter.WriteStartElement("SiteUrl");
                                _xmlPartWriter.WriteValue(_item.SPSUrl);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLib");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentLibrary, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocLibFolder");
                                _xmlPartWriter.WriteValue(_item.DocLibFolder);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("DocumentName");
                                _xmlPartWriter.WriteValue(new DecoratorPart(_item.DocumentName, DecoratorPartOptions.AppendValue));
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                _xmlPartWriter.WriteValue(_item.UsePartOfProcessItems.ToString());
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (_item.UsePartOfProcessItems)
                                    _xmlPartWriter.WriteValue(_item.ProcessFieldName);
                                _xmlPartWriter.WriteEndElement();

                                _xmlPartWriter.WriteEndElement();
                            }
                            _xmlPartWriter.WriteEndElement();
                            _deletionDocuments = new K2Field(_xmlPartWriter.Parts);
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Empties every item collection that does not belong to the selected action, leaving that
        /// action's items in place. Upload keeps its three collections, Download keeps its three,
        /// and each other recognised action keeps its single matching collection. Collections never
        /// created stay null. It reads _selectedAction.DesignTimeValue directly, so SelectedAction
        /// must be set before the call. The K2Field XML fields are left as they are.
        /// </summary>
        public void RemoveAllNonActiveActionDocs()
        {
            // Uses the same case-sensitive string match as CreateSaveData. An unrecognised name
            // reaches the empty default branch and no collection is emptied.
            switch (_selectedAction.DesignTimeValue)
            {
                case "Upload":
                    // Items are removed one at a time from index 0 through the collection's Remove
                    // until Count is zero. Example: three items take three Remove calls, each on
                    // whichever item is then at the front.
                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);

                    break;
                // Download keeps its three collections and empties the three upload collections
                // along with the rest.
                case "Download":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                // From here on, each case keeps exactly the collection named by the case and
                // empties the other fifteen.
                case "CreateFolder":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "CreateDocSet":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "Move":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "Copy":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "UpdateMetaData":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "LoadMetaData":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "CheckIn":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "CheckOut":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "UndoCheckOut":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_deletionColl != null)
                        while (!_deletionColl.Count.Equals(0))
                            _deletionColl.Remove(_deletionColl[0]);
                    break;
                case "Delete":
                    if (_uploadFileSystemColl != null)
                        while (!_uploadFileSystemColl.Count.Equals(0))
                            _uploadFileSystemColl.Remove(_uploadFileSystemColl[0]);

                    if (_uploadK2FieldColl != null)
                        while (!_uploadK2FieldColl.Count.Equals(0))
                            _uploadK2FieldColl.Remove(_uploadK2FieldColl[0]);

                    if (_uploadXmlAttColl != null)
                        while (!_uploadXmlAttColl.Count.Equals(0))
                            _uploadXmlAttColl.Remove(_uploadXmlAttColl[0]);

                    if (_downloadFileSystemColl != null)
                        while (!_downloadFileSystemColl.Count.Equals(0))
                            _downloadFileSystemColl.Remove(_downloadFileSystemColl[0]);

                    if (_downloadK2FieldColl != null)
                        while (!_downloadK2FieldColl.Count.Equals(0))
                            _downloadK2FieldColl.Remove(_downloadK2FieldColl[0]);

                    if (_downloadXmlAttColl != null)
                        while (!_downloadXmlAttColl.Count.Equals(0))
                            _downloadXmlAttColl.Remove(_downloadXmlAttColl[0]);

                    if (_createFolderColl != null)
                        while (!_createFolderColl.Count.Equals(0))
                            _createFolderColl.Remove(_createFolderColl[0]);

                    if (_createDocSetColl != null)
                        while (!_createDocSetColl.Count.Equals(0))
                            _createDocSetColl.Remove(_createDocSetColl[0]);

                    if (_moveColl != null)
                        while (!_moveColl.Count.Equals(0))
                            _moveColl.Remove(_moveColl[0]);

                    if (_copyColl != null)
                        while (!_copyColl.Count.Equals(0))
                            _copyColl.Remove(_copyColl[0]);

                    if (_updateMetaDataColl != null)
                        while (!_updateMetaDataColl.Count.Equals(0))
                            _updateMetaDataColl.Remove(_updateMetaDataColl[0]);

                    if (_loadMetaDataColl != null)
                        while (!_loadMetaDataColl.Count.Equals(0))
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);

                    if (_checkInColl != null)
                        while (!_checkInColl.Count.Equals(0))
                            _checkInColl.Remove(_checkInColl[0]);

                    if (_checkOutColl != null)
                        while (!_checkOutColl.Count.Equals(0))
                            _checkOutColl.Remove(_checkOutColl[0]);

                    if (_undoCheckOutColl != null)
                        while (!_undoCheckOutColl.Count.Equals(0))
                            _undoCheckOutColl.Remove(_undoCheckOutColl[0]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns false as soon as any single collection holds more than one item, and true
        /// otherwise. Each collection is checked on its own; counts are not summed. Example: one
        /// upload item plus one copy item gives true, while two copy items give false. Null and
        /// empty collections pass.
        /// </summary>
        public bool IsSimpleModeAvaliable()
        {
            if (_uploadFileSystemColl != null)
                if (_uploadFileSystemColl.Count > 1)
                    return false;
            if (_uploadK2FieldColl != null)
                if (_uploadK2FieldColl.Count > 1)
                    return false;
            if (_uploadXmlAttColl != null)
                if (_uploadXmlAttColl.Count > 1)
                    return false;
            if (_downloadFileSystemColl != null)
                if (_downloadFileSystemColl.Count > 1)
                    return false;
            if (_downloadK2FieldColl != null)
                if (_downloadK2FieldColl.Count > 1)
                    return false;
            if (_downloadXmlAttColl != null)
                if (_downloadXmlAttColl.Count > 1)
                    return false;
            if (_copyColl != null)
                if (_copyColl.Count > 1)
                    return false;
            if (_moveColl != null)
                if (_moveColl.Count > 1)
                    return false;
            if (_updateMetaDataColl != null)
                if (_updateMetaDataColl.Count > 1)
                    return false;
            if (_loadMetaDataColl != null)
                if (_loadMetaDataColl.Count > 1)
                    return false;
            if (_checkInColl != null)
                if (_checkInColl.Count > 1)
                    return false;
            if (_checkOutColl != null)
                if (_checkOutColl.Count > 1)
                    return false;
            if (_undoCheckOutColl != null)
                if (_undoCheckOutColl.Count > 1)
                    return false;
            if (_deletionColl != null)
                if (_deletionColl.Count > 1)
                    return false;
            if (_createFolderColl != null)
                if (_createFolderColl.Count > 1)
                    return false;
            if (_createDocSetColl != null)
                if (_createDocSetColl.Count > 1)
                    return false;
            // Reached only when no collection has more than one item.
            return true;
        }
    }
}
