/*
 * Holds the design-time settings for a workflow event that runs one of six list-item actions:
 * create, create folder, update, copy, load metadata or delete. For each action there is a lazily
 * created collection of per-item settings and a K2Field that receives generated XML. OnSave and
 * OnLoad persist only the state that has content, and Clone deep-copies it into a new item. At
 * build time PrepareConfigurationForBuild first calls CreateSaveData, which turns only the
 * collection matching SelectedAction's design-time value into XML parts. It then copies every
 * K2Field, plus a SmartObject server connection string, into Extender.Configuration.
 * PrepareCodeFiles loads code files from disk the first time the extender has a process and no
 * code files, and marks the item with the newer version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Common;
using System.IO;
using Microsoft.Win32;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
    /// <summary>
    /// An EventItem that overrides the save, load, clone, dispose and build hooks, so every piece
    /// of state added here has to be handled in each of those overrides to survive a round trip.
    /// </summary>
    public class ListItemEventItem : EventItem
    {
        /// <summary>
        /// PrepareCodeFiles assigns LatestVerion when it first fills the code files.
        /// OriginalVersion is the default when nothing was stored, and OnSave leaves the property
        /// out when the version equals it, so a saved 1.0 item and an item saved before versioning
        /// load the same way.
        /// </summary>
        private const string LatestVerion = "2.0";
        private const string OriginalVersion = "1.0";

        /// <summary>
        /// The action selector. Its DesignTimeValue is compared against "Create", "CreateFolder",
        /// "Update", "Copy", "LoadMetaData" and "Delete"; any other value makes CreateSaveData and
        /// RemoveAllNonActiveActionItems do nothing.
        /// </summary>
        private K2Field _selectedAction;

        /// <summary>
        /// Stays null until the CurrentVersion getter or setter runs. Clone and OnSave test the
        /// field itself, so an item whose version was never touched is saved without the property.
        /// </summary>
        private System.Version _currentVersion;

        /// <summary>
        /// The getter never returns null. It creates an empty K2Field owned by this item through
        /// the setter, so a change notification fires on first read. Internal code reads
        /// _selectedAction directly when it must tell "never set" apart from "empty".
        /// </summary>
        public K2Field SelectedAction
        {
            get
            {
                if (_selectedAction == null)
                {
                    SelectedAction = new K2Field(this);
                }
                return _selectedAction;
            }
            // OnLoad and Clone use this setter as well, so replacing the field always goes through
            // the notification path.
            set { OnNotifyPropertyChanged("SelectedAction", ref _selectedAction, value); }
        }

        #region Singleton Lists

        /// <summary>
        /// Each collection is created on first access through its getter and is bound to this item.
        /// Code that must not allocate (OnSave, Clone, Dispose, CreateSaveData,
        /// IsSimpleModeAvaliable, RemoveAllNonActiveActionItems) reads the backing fields, while
        /// OnLoad uses the getters. Action values map to CreateColl, CreateFolderColl, UpdateColl,
        /// CopyColl, LoadMetaDataColl and DeletionColl in that order, with "Delete" going to
        /// DeletionColl.
        /// </summary>
        private CreateCollection _createColl;
        public CreateCollection CreateColl
        {
            get
            {
                if (_createColl == null)
                    _createColl = new CreateCollection(this);

                return _createColl;
            }
        }

        private CreateFolderCollection _createFolderColl;
        public CreateFolderCollection CreateFolderColl
        {
            get
            {
                if (_createFolderColl == null)
                    _createFolderColl = new CreateFolderCollection(this);

                return _createFolderColl;
            }
        }

        private UpdateCollection _updateColl;
        public UpdateCollection UpdateColl
        {
            get
            {
                if (_updateColl == null)
                    _updateColl = new UpdateCollection(this);

                return _updateColl;
            }
        }

        private CopyCollection _copyColl;
        public CopyCollection CopyColl
        {
            get
            {
                if (_copyColl == null)
                    _copyColl = new CopyCollection(this);

                return _copyColl;
            }
        }

        private LoadMetaDataCollection _loadMetaDataColl;
        public LoadMetaDataCollection LoadMetaDataColl
        {
            get
            {
                if (_loadMetaDataColl == null)
                    _loadMetaDataColl = new LoadMetaDataCollection(this);

                return _loadMetaDataColl;
            }
        }

        /// <summary>
        /// Paired with the "Delete" action value in both switch statements, and with DeletionItems
        /// as its XML output field.
        /// </summary>
        private DeletionCollection _deletionColl;
        public DeletionCollection DeletionColl
        {
            get
            {
                if (_deletionColl == null)
                    _deletionColl = new DeletionCollection(this);

                return _deletionColl;
            }
        }

        #endregion

        #region Data Objects
        /// <summary>
        /// These K2Fields are the outputs of CreateSaveData. Each action clears and refills only
        /// its own field, so the fields of other actions keep whatever parts they last held. All of
        /// them are also persisted, cloned and pushed into Extender.Configuration.
        /// </summary>
        private K2Field _createItems;
        public K2Field CreateItems
        {
            get
            {
                if (_createItems == null)
                {
                    // Going through the setter means the first read of an unset field raises a
                    // change notification and leaves a non-null field behind. CreateSaveData
                    // depends on that when it writes into this property.
                    CreateItems = new K2Field(this);
                }
                return _createItems;
            }
            set { OnNotifyPropertyChanged("CreateItems", ref _createItems, value); }
        }

        private K2Field _createFolders;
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
            set { OnNotifyPropertyChanged("CreateFolders", ref _createFolders, value); }
        }

        private K2Field _updateItems;
        public K2Field UpdateItems
        {
            get
            {
                if (_updateItems == null)
                {
                    UpdateItems = new K2Field(this);
                }
                return _updateItems;
            }
            set { OnNotifyPropertyChanged("UpdateItems", ref _updateItems, value); }
        }

        private K2Field _copyItems;
        public K2Field CopyItems
        {
            get
            {
                if (_copyItems == null)
                {
                    CopyItems = new K2Field(this);
                }
                return _copyItems;
            }
            set { OnNotifyPropertyChanged("CopyItems", ref _copyItems, value); }
        }

        private K2Field _loadMetaDataItems;
        public K2Field LoadMetaDataItems
        {
            get
            {
                if (_loadMetaDataItems == null)
                {
                    LoadMetaDataItems = new K2Field(this);
                }
                return _loadMetaDataItems;
            }
            set { OnNotifyPropertyChanged("LoadMetaDataItems", ref _loadMetaDataItems, value); }
        }

        private K2Field _deletionItems;
        public K2Field DeletionItems
        {
            get
            {
                if (_deletionItems == null)
                {
                    DeletionItems = new K2Field(this);
                }
                return _deletionItems;
            }
            set { OnNotifyPropertyChanged("DeletionItems", ref _deletionItems, value); }
        }

        /// <summary>
        /// Saved, loaded, cloned, disposed and copied into the build configuration the same way as
        /// the other fields, but CreateSaveData never writes parts into it.
        /// </summary>
        private K2Field _wWDFName;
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
            set { OnNotifyPropertyChanged("WWDFName", ref _wWDFName, value); }
        }

        #endregion

        /// <summary>
        /// Reading this never yields null: an unset version becomes 1.0 and stays cached in
        /// _currentVersion.
        /// </summary>
        public System.Version CurrentVersion
        {
            get
            {
                if (_currentVersion == null)
                {
                    _currentVersion = new System.Version(OriginalVersion);
                }
                return _currentVersion;
            }
            // The value's string form is passed through OnNotifyPropertyChanged using a local
            // string, and the stored Version is parsed from whatever string that call leaves in
            // the local. For example, a value of 2.0 becomes "2.0" and is stored as a new Version
            // 2.0, so the stored object is never the caller's instance. A null value throws at
            // ToString.
            set
            {
                string currentVersion = string.Empty;
                OnNotifyPropertyChanged("CurrentVersion", ref currentVersion, value.ToString());
                _currentVersion = new System.Version(currentVersion);
            }
        }

        /// <summary>
        /// Every later step depends on this extender: its Configuration dictionary, Process and
        /// CodeFiles are used by the build overrides.
        /// </summary>
        public ListItemEventItem()
        {
            Extender = new WindowsWorkflowExtender();
        }

        /// <summary>
        /// Base state is written first. After that each piece is written only when it carries
        /// content: the version only when it is not 1.0, each K2Field only when
        /// K2Field.IsNullOrEmpty is false, and each collection only when it exists and has at least
        /// one entry. A new, untouched item therefore adds nothing beyond the base data.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Any failure is rethrown as a plain Exception that carries only the original message,
            // so callers see neither the original exception type nor its stack.
            try
            {
                // Worked case: a version of 2.0 is stored as "2.0". A version of 1.0 is skipped,
                // and OnLoad's else branch restores it from the missing key.
                if ((_currentVersion != null) && (_currentVersion != new System.Version(OriginalVersion)))
                {
                    content.SetProperty("CurrentVersion", _currentVersion.ToString());
                }
                if (K2Field.IsNullOrEmpty(_selectedAction) == false)
                {
                    content.SetProperty("SelectedAction", _selectedAction);
                }
                #region Singleton Lists
                // The backing field is used so that saving never creates an empty collection. A
                // collection that was created but later emptied is skipped as well, and OnLoad
                // then leaves it untouched.
                if (_createColl != null && _createColl.Count > 0)
                {
                    content.SetListProperty("CreateColl", _createColl);
                }
                if (_createFolderColl != null && _createFolderColl.Count > 0)
                {
                    content.SetListProperty("CreateFolderColl", _createFolderColl);
                }
                if (_updateColl != null && _updateColl.Count > 0)
                {
                    content.SetListProperty("UpdateColl", _updateColl);
                }
                if (_copyColl != null && _copyColl.Count > 0)
                {
                    content.SetListProperty("CopyColl", _copyColl);
                }
                if (_loadMetaDataColl != null && _loadMetaDataColl.Count > 0)
                {
                    content.SetListProperty("LoadMetaDataColl", _loadMetaDataColl);
                }
                if (_deletionColl != null && _deletionColl.Count > 0)
                {
                    content.SetListProperty("DeletionColl", _deletionColl);
                }
                #endregion
                #region Data Objects
                // A field that exists but has no parts is skipped, so it comes back as null after
                // a reload and is recreated empty on its next read.
                if (K2Field.IsNullOrEmpty(_createItems) == false)
                {
                    content.SetProperty("CreateItems", _createItems);
                }
                if (K2Field.IsNullOrEmpty(_createFolders) == false)
                {
                    content.SetProperty("CreateFolders", _createFolders);
                }
                if (K2Field.IsNullOrEmpty(_updateItems) == false)
                {
                    content.SetProperty("UpdateItems", _updateItems);
                }
                if (K2Field.IsNullOrEmpty(_copyItems) == false)
                {
                    content.SetProperty("CopyItems", _copyItems);
                }
                if (K2Field.IsNullOrEmpty(_loadMetaDataItems) == false)
                {
                    content.SetProperty("LoadMetaDataItems", _loadMetaDataItems);
                }
                if (K2Field.IsNullOrEmpty(_deletionItems) == false)
                {
                    content.SetProperty("DeletionItems", _deletionItems);
                }
                if (K2Field.IsNullOrEmpty(_wWDFName) == false)
                {
                    content.SetProperty("WWDFName", _wWDFName);
                }
                #endregion
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reads the same key names that OnSave writes. For every key other than the version, a
        /// missing key leaves the current value as it is, so loading into an item that already has
        /// data only replaces the parts that were stored.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // When the key is present it is parsed with System.Version, so a malformed string
            // throws here. When it is absent the version is reset to 1.0 rather than kept.
            if (content.HasProperty("CurrentVersion"))
            {
                CurrentVersion = new System.Version(content.GetPropertyAsString("CurrentVersion"));
            }
            else
            {
                CurrentVersion = new System.Version(OriginalVersion);
            }

            // Stored K2Field values are cast directly, so any other stored object type fails the
            // cast. Assigning through the setter raises the change notification.
            if (content.HasProperty("SelectedAction"))
            {
                SelectedAction = (K2Field)content.GetPropertyAsPersistableObject("SelectedAction");
            }
            #region Singleton Lists
            // The public getter is used, so the collection is created, bound to this item and
            // handed to GetListProperty to fill.
            if (content.HasProperty("CreateColl"))
            {
                content.GetListProperty("CreateColl", CreateColl);
            }
            if (content.HasProperty("CreateFolderColl"))
            {
                content.GetListProperty("CreateFolderColl", CreateFolderColl);
            }
            if (content.HasProperty("UpdateColl"))
            {
                content.GetListProperty("UpdateColl", UpdateColl);
            }
            if (content.HasProperty("CopyColl"))
            {
                content.GetListProperty("CopyColl", CopyColl);
            }
            if (content.HasProperty("LoadMetaDataColl"))
            {
                content.GetListProperty("LoadMetaDataColl", LoadMetaDataColl);
            }
            if (content.HasProperty("DeletionColl"))
            {
                content.GetListProperty("DeletionColl", DeletionColl);
            }
            #endregion
            #region Data Objects
            // The XML parts produced by the last CreateSaveData before saving come back here as
            // ready-made K2Fields. The collections above and these fields are restored
            // independently.
            if (content.HasProperty("CreateItems"))
            {
                CreateItems = (K2Field)content.GetPropertyAsPersistableObject("CreateItems");
            }
            if (content.HasProperty("CreateFolders"))
            {
                CreateFolders = (K2Field)content.GetPropertyAsPersistableObject("CreateFolders");
            }
            if (content.HasProperty("UpdateItems"))
            {
                UpdateItems = (K2Field)content.GetPropertyAsPersistableObject("UpdateItems");
            }
            if (content.HasProperty("CopyItems"))
            {
                CopyItems = (K2Field)content.GetPropertyAsPersistableObject("CopyItems");
            }
            if (content.HasProperty("LoadMetaDataItems"))
            {
                LoadMetaDataItems = (K2Field)content.GetPropertyAsPersistableObject("LoadMetaDataItems");
            }
            if (content.HasProperty("DeletionItems"))
            {
                DeletionItems = (K2Field)content.GetPropertyAsPersistableObject("DeletionItems");
            }
            if (content.HasProperty("WWDFName"))
            {
                WWDFName = (K2Field)content.GetPropertyAsPersistableObject("WWDFName");
            }
            #endregion
        }

        /// <summary>
        /// The order matters. CreateSaveData runs before the fields are copied, and it writes
        /// through the public property of the active action, which creates that backing field when
        /// it was null. The configuration therefore receives the freshly generated XML field and
        /// not an empty placeholder. Any failure is rethrown as a plain Exception carrying only the
        /// message.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            //Create XMLStrings

            CreateSaveData();

            try
            {
                // The same pattern repeats for each field. An item field that was never created
                // seeds an empty K2Field only when the configuration has no entry under that key,
                // so an existing entry is kept. An item field that exists always replaces the
                // entry.
                if (_selectedAction == null)
                {
                    if (Extender.Configuration["SelectedAction"] == null)
                        Extender.Configuration["SelectedAction"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["SelectedAction"] = _selectedAction;
                }
                if (_createItems == null)
                {
                    if (Extender.Configuration["CreateItems"] == null)
                        Extender.Configuration["CreateItems"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["CreateItems"] = _createItems;
                }
                if (_createFolders == null)
                {
                    if (Extender.Configuration["CreateFolders"] == null)
                        Extender.Configuration["CreateFolders"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["CreateFolders"] = _createFolders;
                }
                if (_updateItems == null)
                {
                    if (Extender.Configuration["UpdateItems"] == null)
                        Extender.Configuration["UpdateItems"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["UpdateItems"] = _updateItems;
                }
                if (_copyItems == null)
                {
                    if (Extender.Configuration["CopyItems"] == null)
                        Extender.Configuration["CopyItems"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["CopyItems"] = _copyItems;
                }
                if (_loadMetaDataItems == null)
                {
                    if (Extender.Configuration["LoadMetaDataItems"] == null)
                        Extender.Configuration["LoadMetaDataItems"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["LoadMetaDataItems"] = _loadMetaDataItems;
                }
                if (_deletionItems == null)
                {
                    if (Extender.Configuration["DeletionItems"] == null)
                        Extender.Configuration["DeletionItems"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["DeletionItems"] = _deletionItems;
                }
                if (_wWDFName == null)
                {
                    if (Extender.Configuration["WWDFName"] == null)
                        Extender.Configuration["WWDFName"] = new K2Field();
                }
                else
                {
                    Extender.Configuration["WWDFName"] = _wWDFName;
                }
                // This is written on every build regardless of the selected action. It wraps the
                // SmartObject environment connection-string field from DesignHelper in an
                // ArtifactLibraryFieldPart inside a K2Field, and converts that to a string setting
                // through ConfigSettingFactory.
                Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<String>(new K2Field(new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString())));
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Code files are loaded from disk only when the extender has a process and no code files
        /// yet. Later calls with files already present change neither the files nor the version, so
        /// the version bump to 2.0 happens only on the first load.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                // The version is raised before the files are added. Because OnSave writes any
                // version other than 1.0, an item saved after this point keeps "2.0" across
                // reloads.
                CurrentVersion = new System.Version(LatestVerion);
                // The resolver is given the extender and the relative path
                // "SharePoint.ListItemEventItem\EventItem", and every CodeFile it returns from
                // disk is appended in the order it yields them.
                CodeFileResolver codeFileResolver = new CodeFileResolver(Extender, "SharePoint.ListItemEventItem\\EventItem");
                foreach (CodeFile codeFile in codeFileResolver.GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        /// <summary>
        /// A new array is built on every read. It holds two assembly references: the web services
        /// client DLL by its full path inside the configuration folder, and System.Web.Services.dll
        /// by name only.
        /// </summary>
        protected override string[] References
        {
            get
            {
                string fileLocation = Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll");
                List<string> list = new List<string>();
                list.Add(fileLocation);
                list.Add("System.Web.Services.dll");
                return list.ToArray();
            }
        }

        /// <summary>
        /// When disposing is true, every K2Field and collection that was created is disposed, and
        /// fields never created are skipped. On either path all references, including the version,
        /// are then cleared, so a getter called afterward would create fresh empty objects. Base
        /// disposal comes last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_selectedAction != null)
                {
                    _selectedAction.Dispose();
                }

                #region Data Objects


                if (_createItems != null)
                {
                    _createItems.Dispose();
                }
                if (_createFolders != null)
                {
                    _createFolders.Dispose();
                }
                if (_updateItems != null)
                {
                    _updateItems.Dispose();
                }
                if (_copyItems != null)
                {
                    _copyItems.Dispose();
                }
                if (_loadMetaDataItems != null)
                {
                    _loadMetaDataItems.Dispose();
                }
                if (_deletionItems != null)
                {
                    _deletionItems.Dispose();
                }
                if (_wWDFName != null)
                {
                    _wWDFName.Dispose();
                }

                #endregion

                #region Singleton Lists


                if (_createColl != null)
                {
                    _createColl.Dispose();
                }
                if (_createFolderColl != null)
                {
                    _createFolderColl.Dispose();
                }
                if (_updateColl != null)
                {
                    _updateColl.Dispose();
                }
                if (_copyColl != null)
                {
                    _copyColl.Dispose();
                }
                if (_loadMetaDataColl != null)
                {
                    _loadMetaDataColl.Dispose();
                }
                if (_deletionColl != null)
                {
                    _deletionColl.Dispose();
                }
                #endregion
            }
            // This runs even when disposing is false, where it only drops references and disposes
            // nothing.
            _selectedAction = null;

            #region Data Objects

            _createItems = null;
            _createFolders = null;
            _updateItems = null;
            _copyItems = null;
            _loadMetaDataItems = null;
            _deletionItems = null;
            _wWDFName = null;

            #endregion
            _currentVersion = null;

            #region Singleton Lists
            _createColl = null;
            _createFolderColl = null;
            _updateColl = null;
            _copyColl = null;
            _loadMetaDataColl = null;
            _deletionColl = null;
            #endregion

            // Base disposal runs after this item's own fields are released, so the base class is
            // still intact while they are disposed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts from a base clone, then deep-copies each piece that exists in this item. Pieces
        /// that are null here are not touched on the result, so the result's lazy getters create
        /// them empty on demand. The version is copied with Version.Clone and each K2Field with
        /// Clone&lt;K2Field&gt;.
        /// </summary>
        public override T Clone<T>()
        {
            ListItemEventItem result = base.Clone<ListItemEventItem>();
            if (_currentVersion != null)
            {
                result.CurrentVersion = (System.Version)_currentVersion.Clone();
            }
            if (_selectedAction != null)
            {
                result.SelectedAction = _selectedAction.Clone<K2Field>();
            }
            #region Singleton Lists
            // Each entry is cloned on its own and added through the result's getter, which creates
            // a collection bound to the result. The clone therefore never shares collections or
            // entries with this item.
            if (_createColl != null)
            {
                foreach (CreateItem createItem in _createColl)
                {
                    result.CreateColl.Add(createItem.Clone<CreateItem>());
                }
            }
            if (_createFolderColl != null)
            {
                foreach (CreateFolderItem createFolderItem in _createFolderColl)
                {
                    result.CreateFolderColl.Add(createFolderItem.Clone<CreateFolderItem>());
                }
            }
            if (_updateColl != null)
            {
                foreach (UpdateItem updateItem in _updateColl)
                {
                    result.UpdateColl.Add(updateItem.Clone<UpdateItem>());
                }
            }
            if (_copyColl != null)
            {
                foreach (CopyItem copyItem in _copyColl)
                {
                    result.CopyColl.Add(copyItem.Clone<CopyItem>());
                }
            }
            if (_loadMetaDataColl != null)
            {
                foreach (LoadMetaDataItem loadMetaDataItem in _loadMetaDataColl)
                {
                    result.LoadMetaDataColl.Add(loadMetaDataItem.Clone<LoadMetaDataItem>());
                }
            }
            if (_deletionColl != null)
            {
                foreach (DeletionItem deletionItem in _deletionColl)
                {
                    result.DeletionColl.Add(deletionItem.Clone<DeletionItem>());
                }
            }
            #endregion
            #region Data Objects
            // The generated XML fields are copied as well, so a clone can be saved or built
            // without first running CreateSaveData again.
            if (_createItems != null)
            {
                result.CreateItems = _createItems.Clone<K2Field>();
            }
            if (_createFolders != null)
            {
                result.CreateFolders = _createFolders.Clone<K2Field>();
            }
            if (_updateItems != null)
            {
                result.UpdateItems = _updateItems.Clone<K2Field>();
            }
            if (_copyItems != null)
            {
                result.CopyItems = _copyItems.Clone<K2Field>();
            }
            if (_loadMetaDataItems != null)
            {
                result.LoadMetaDataItems = _loadMetaDataItems.Clone<K2Field>();
            }
            if (_deletionItems != null)
            {
                result.DeletionItems = _deletionItems.Clone<K2Field>();
            }
            if (_wWDFName != null)
            {
                result.WWDFName = _wWDFName.Clone<K2Field>();
            }
            #endregion

            // When T cannot be assigned from ListItemEventItem, the as cast returns null instead
            // of throwing.
            return result as T;
        }

        /// <summary>
        /// Serializes only the collection that belongs to the selected action, and only when that
        /// collection exists and is non-empty, into the shape Items, then one Item per entry
        /// holding child elements. The action's K2Field parts are then replaced wholesale. A null
        /// selector, an unknown action or an empty collection leaves every output field as it was.
        /// </summary>
        public void CreateSaveData()
        {
            // The writer builds a sequence of parts. Each WriteStartElement must be matched by a
            // WriteEndElement so the nesting of Items and Item stays balanced.
            XmlPartWriter xmlPartWriter = new XmlPartWriter();
            // Testing the field directly avoids creating a selector through the getter; an item
            // with no action generates nothing.
            if (_selectedAction == null)
                return;
            // The match is exact and case-sensitive on the design-time string. For example,
            // "create" or "Deletion" hits no case.
            switch (_selectedAction.DesignTimeValue)
            {
                case "Create":
                    // An empty or never-created collection skips the whole branch, so CreateItems
                    // keeps the parts from the previous run instead of being cleared.
                    if (_createColl != null && _createColl.Count > 0)
                    {
                        xmlPartWriter.WriteStartElement("Items");
                        foreach (CreateItem createItem in _createColl)
                        {
                            xmlPartWriter.WriteStartElement("Item");
                            
                            xmlPartWriter.WriteStartElement("UniqueID");
                            // A new GUID is written for every entry on every call, so two builds
                            // of unchanged data produce different XML. Only the Create and Copy
                            // branches write this element.
                            xmlPartWriter.WriteValue(Guid.NewGuid().ToString());
                            xmlPartWriter.WriteEndElement();
                            
                            xmlPartWriter.WriteStartElement("SiteUrl");
                            xmlPartWriter.WriteValue(createItem.SPSUrl);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListName");
                            // List names, content types and target list names are always wrapped
                            // in a DecoratorPart with ShowRoot and AutoRemoveInvalidParts; the
                            // other values are written as they are.
                            xmlPartWriter.WriteValue(new DecoratorPart(createItem.ListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListFolder");
                            xmlPartWriter.WriteValue(createItem.ListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ContentType");
                            // The ContentType element is always present, but it holds a value only
                            // when the field has parts, so an unset content type produces an empty
                            // element.
                            if (((SourceCode.Workflow.Authoring.K2Field)createItem.ContentType).Parts.Count > 0)
                                xmlPartWriter.WriteValue(new DecoratorPart(createItem.ContentType, DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            // Unlike the other values, when ItemID has no parts the ItemIDField
                            // elements are left out entirely rather than written empty. Only the
                            // first part is examined.
                            if (((SourceCode.Workflow.Authoring.K2Field)createItem.ItemID).Parts.Count > 0)
                            {
                                // The check is an exact type match, so only a part whose runtime
                                // type is DataFieldPart takes this branch, which emits name, scope
                                // and the DataItem type name.
                                if (((SourceCode.Workflow.Authoring.K2Field)createItem.ItemID).Parts[0].GetType().Equals(typeof(DataFieldPart)))
                                {
                                    DataFieldPart partVal = ((SourceCode.Workflow.Authoring.K2Field)createItem.ItemID).Parts[0] as DataFieldPart;

                                    xmlPartWriter.WriteStartElement("ItemIDFieldName");
                                    xmlPartWriter.WriteValue(partVal.DataFieldName);
                                    xmlPartWriter.WriteEndElement();

                                    xmlPartWriter.WriteStartElement("ItemIDFieldScope");
                                    xmlPartWriter.WriteValue(partVal.Scope);
                                    xmlPartWriter.WriteEndElement();

                                    xmlPartWriter.WriteStartElement("ItemIDFieldType");
                                    xmlPartWriter.WriteValue(K2FieldTypes.DataItem.ToString());
                                    xmlPartWriter.WriteEndElement();
                                }
                                else
                                {
                                    // Every other first part is treated as an XmlFieldPart, so the
                                    // first part must be one of these two types. The XPath element
                                    // is written only for XML fields.
                                    XmlFieldPart partVal = ((SourceCode.Workflow.Authoring.K2Field)createItem.ItemID).Parts[0] as XmlFieldPart;

                                    xmlPartWriter.WriteStartElement("ItemIDFieldName");
                                    xmlPartWriter.WriteValue(partVal.XmlFieldName);
                                    xmlPartWriter.WriteEndElement();

                                    xmlPartWriter.WriteStartElement("ItemIDFieldScope");
                                    xmlPartWriter.WriteValue(partVal.Scope);
                                    xmlPartWriter.WriteEndElement();

                                    xmlPartWriter.WriteStartElement("ItemIDFieldType");
                                    xmlPartWriter.WriteValue(K2FieldTypes.XmlField.ToString());
                                    xmlPartWriter.WriteEndElement();

                                    xmlPartWriter.WriteStartElement("ItemIDFieldXPath");
                                    xmlPartWriter.WriteValue(partVal.XPath);
                                    xmlPartWriter.WriteEndElement();
                                }

                            }

                            // Flags are written as Boolean.ToString, giving "True" or "False". The
                            // ProcessFieldName element that follows is always present, but it is
                            // filled only when the flag is true.
                            xmlPartWriter.WriteStartElement("IsPartOfProcess");
                            xmlPartWriter.WriteValue(createItem.IsPartOfProcess.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ProcessFieldName");
                            if (createItem.IsPartOfProcess)
                                xmlPartWriter.WriteValue(createItem.ProcessFieldName);
                            xmlPartWriter.WriteEndElement();


                            xmlPartWriter.WriteStartElement("UseXmlField");
                            xmlPartWriter.WriteValue(createItem.UseMDXmlField.ToString());
                            xmlPartWriter.WriteEndElement();

                            // Metadata parts decorated by Shared.GetDecoratedMetaDataParts are
                            // written as a single array value. The following MetaDataXmlFieldName
                            // element is filled only when UseMDXmlField is true.
                            xmlPartWriter.WriteStartElement("FileMetaData");
                            xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(createItem.MetaDataDetail).ToArray());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                            if (createItem.UseMDXmlField)
                                xmlPartWriter.WriteValue(createItem.MDXMLFieldName);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteEndElement();
                        }
                        xmlPartWriter.WriteEndElement();
                        // Clearing before AddRange makes the field hold only this run's XML, and
                        // going through the CreateItems property creates the field if it was null.
                        CreateItems.Parts.Clear();
                        CreateItems.Parts.AddRange(xmlPartWriter.Parts);
                    }
                    break;

                // Folder creation writes only four values per entry, with no UniqueID, content
                // type or metadata, and fills CreateFolders.
                case "CreateFolder":
                    if (_createFolderColl != null && _createFolderColl.Count > 0)
                    {
                        xmlPartWriter.WriteStartElement("Items");
                        foreach (CreateFolderItem createItem in _createFolderColl)
                        {
                            xmlPartWriter.WriteStartElement("Item");
                            
                            xmlPartWriter.WriteStartElement("SiteUrl");
                            xmlPartWriter.WriteValue(createItem.SPSUrl);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListName");
                            xmlPartWriter.WriteValue(new DecoratorPart(createItem.ListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListFolder");
                            xmlPartWriter.WriteValue(createItem.ListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("FolderName");
                            xmlPartWriter.WriteValue(createItem.FolderName);
                            xmlPartWriter.WriteEndElement();
                            // This call closes the Item element; the call before it closes
                            // FolderName.
                            xmlPartWriter.WriteEndElement();
                        }
                        xmlPartWriter.WriteEndElement();
                        CreateFolders.Parts.Clear();
                        CreateFolders.Parts.AddRange(xmlPartWriter.Parts);

                    }
                    break;
                // When UsePartOfProcessItems is true, the site, list, folder and item ID elements
                // are written empty and ProcessFieldName is filled. ContentType and the metadata
                // elements are written in both cases.
                case "Update":
                    if (_updateColl != null && _updateColl.Count > 0)
                    {
                        xmlPartWriter.WriteStartElement("Items");
                        foreach (UpdateItem updateItem in _updateColl)
                        {
                            xmlPartWriter.WriteStartElement("Item");

                            xmlPartWriter.WriteStartElement("SiteUrl");
                            if (!updateItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(updateItem.SPSUrl);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListName");
                            if (!updateItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(new DecoratorPart(updateItem.ListName, DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListFolder");
                            if (!updateItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(updateItem.ListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ContentType");
                            if (((SourceCode.Workflow.Authoring.K2Field)updateItem.ContentType).Parts.Count > 0)
                                xmlPartWriter.WriteValue(new DecoratorPart(updateItem.ContentType, DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ItemID");
                            if (!updateItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(updateItem.ItemID);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                            xmlPartWriter.WriteValue(updateItem.UsePartOfProcessItems.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ProcessFieldName");
                            if (updateItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(updateItem.ProcessFieldName);
                            xmlPartWriter.WriteEndElement();

                            // PreserveMetadata appears in the Update and Copy entries only, as
                            // "True" or "False".
                            xmlPartWriter.WriteStartElement("PreserveMetadata");
                            xmlPartWriter.WriteValue(updateItem.PreserveMetadata.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("UseXmlField");
                            xmlPartWriter.WriteValue(updateItem.UseMDXmlField.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("FileMetaData");
                            xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(updateItem.MetaDataDetail).ToArray());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                            if (updateItem.UseMDXmlField)
                                xmlPartWriter.WriteValue(updateItem.MDXMLFieldName);
                            xmlPartWriter.WriteEndElement();
                            
                            xmlPartWriter.WriteEndElement();
                        }
                        xmlPartWriter.WriteEndElement();
                        UpdateItems.Parts.Clear();
                        UpdateItems.Parts.AddRange(xmlPartWriter.Parts);

                    }
                    break;
                // Copy writes an optional source and an always-present target per entry. Source
                // values whose K2Field has no parts produce empty elements, and so do process
                // field names when their flags are false.
                case "Copy":
                    if (_copyColl != null && _copyColl.Count > 0)
                    {

                        xmlPartWriter.WriteStartElement("Items");
                        foreach (CopyItem copyItem in _copyColl)
                        {
                            xmlPartWriter.WriteStartElement("Item");

                            xmlPartWriter.WriteStartElement("UniqueID");
                            xmlPartWriter.WriteValue(Guid.NewGuid().ToString());
                            xmlPartWriter.WriteEndElement();
                            
                            xmlPartWriter.WriteStartElement("SiteUrl");
                            // Reading Parts.Count here means SPSUrl, ListName and ItemID must be
                            // non-null on every CopyItem.
                            if (!copyItem.SPSUrl.Parts.Count.Equals(0))
                                xmlPartWriter.WriteValue(copyItem.SPSUrl);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListName");
                            if (!copyItem.ListName.Parts.Count.Equals(0))
                                xmlPartWriter.WriteValue(new DecoratorPart(copyItem.ListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListFolder");
                            if (!copyItem.ListName.Parts.Count.Equals(0))
                                xmlPartWriter.WriteValue(copyItem.ListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ItemID");
                            if(!copyItem.ItemID.Parts.Count.Equals(0))
                                xmlPartWriter.WriteValue(copyItem.ItemID);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                            xmlPartWriter.WriteValue(copyItem.UsePartOfProcessItems.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ProcessFieldName");
                            // The process field name is written in its ToString form, unlike
                            // Create and Update, which pass the value itself.
                            if (copyItem.UsePartOfProcessItems)
                                xmlPartWriter.WriteValue(copyItem.ProcessFieldName.ToString());
                            xmlPartWriter.WriteEndElement();

                            // Target site, list and folder are always written, whether or not the
                            // entry uses a process field for the target.
                            xmlPartWriter.WriteStartElement("TargetSiteUrl");
                            xmlPartWriter.WriteValue(copyItem.TargetSiteURL);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("TargetListName");
                            xmlPartWriter.WriteValue(new DecoratorPart(copyItem.TargetListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("TargetListFolder");
                            xmlPartWriter.WriteValue(copyItem.TargetListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("TargetIsPartOfProcess");
                            xmlPartWriter.WriteValue(copyItem.TargetIsPartOfProcess.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("TargetProcessFieldName");
                            if (copyItem.TargetIsPartOfProcess)
                                xmlPartWriter.WriteValue(copyItem.TargetProcessFieldName);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("PreserveMetadata");
                            xmlPartWriter.WriteValue(copyItem.PreserveMetadata.ToString());
                            xmlPartWriter.WriteEndElement();

                            // Written as "True" or "False"; only the Copy entries carry this
                            // element.
                            xmlPartWriter.WriteStartElement("IncludeVersionHistory");
                            xmlPartWriter.WriteValue(copyItem.IncludeVersionHistory.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteEndElement();
                        }
                        xmlPartWriter.WriteEndElement();
                        CopyItems.Parts.Clear();
                        CopyItems.Parts.AddRange(xmlPartWriter.Parts);

                    }
                    break;
                // Load-metadata entries have no process-field option. ItemID is always written,
                // and the content type and metadata elements follow the same rules as Create.
                case"LoadMetaData":
                    if (_loadMetaDataColl != null && _loadMetaDataColl.Count > 0)
                    {
                        xmlPartWriter.WriteStartElement("Items");
                        foreach (LoadMetaDataItem loadMetaDataItem in _loadMetaDataColl)
                        {
                            xmlPartWriter.WriteStartElement("Item");

                            xmlPartWriter.WriteStartElement("SiteUrl");
                            xmlPartWriter.WriteValue(loadMetaDataItem.SPSUrl);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListName");
                            xmlPartWriter.WriteValue(new DecoratorPart(loadMetaDataItem.ListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ListFolder");
                            xmlPartWriter.WriteValue(loadMetaDataItem.ListFolder);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ContentType");
                            if (((SourceCode.Workflow.Authoring.K2Field)loadMetaDataItem.ContentType).Parts.Count > 0)
                                xmlPartWriter.WriteValue(new DecoratorPart(loadMetaDataItem.ContentType, DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("ItemID");
                            xmlPartWriter.WriteValue(loadMetaDataItem.ItemID);
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("UseXmlField");
                            xmlPartWriter.WriteValue(loadMetaDataItem.UseMDXmlField.ToString());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("FileMetaData");
                            xmlPartWriter.WriteValue(Shared.GetDecoratedMetaDataParts(loadMetaDataItem.MetaDataDetail).ToArray());
                            xmlPartWriter.WriteEndElement();

                            xmlPartWriter.WriteStartElement("MetaDataXmlFieldName");
                            if (loadMetaDataItem.UseMDXmlField)
                                xmlPartWriter.WriteValue(loadMetaDataItem.MDXMLFieldName);
                            xmlPartWriter.WriteEndElement();
                            xmlPartWriter.WriteEndElement();
                        }
                        xmlPartWriter.WriteEndElement();
                        LoadMetaDataItems.Parts.Clear();
                        LoadMetaDataItems.Parts.AddRange(xmlPartWriter.Parts);
                    }
                    break;
                // Delete entries carry location, item ID and the process-field choice, with no
                // content type or metadata. Unlike Update, the item ID is written even when
                // UsePartOfProcessItems is true.
                case "Delete":
                        if (_deletionColl != null && _deletionColl.Count > 0)
                        {
                            xmlPartWriter.WriteStartElement("Items");
                            foreach (DeletionItem deletionItem in _deletionColl)
                            {
                                xmlPartWriter.WriteStartElement("Item");

                                xmlPartWriter.WriteStartElement("SiteUrl");
                                xmlPartWriter.WriteValue(deletionItem.SPSUrl);
                                xmlPartWriter.WriteEndElement();

                                xmlPartWriter.WriteStartElement("ListName");
                                xmlPartWriter.WriteValue(new DecoratorPart(deletionItem.ListName,DecoratorPartOptions.ShowRoot | DecoratorPartOptions.AutoRemoveInvalidParts));
                                xmlPartWriter.WriteEndElement();

                                xmlPartWriter.WriteStartElement("ListFolder");
                                xmlPartWriter.WriteValue(deletionItem.ListFolder);
                                xmlPartWriter.WriteEndElement();

                                xmlPartWriter.WriteStartElement("ItemID");
                                xmlPartWriter.WriteValue(deletionItem.ItemID);
                                xmlPartWriter.WriteEndElement();

                                xmlPartWriter.WriteStartElement("UsePartOfProcessItems");
                                xmlPartWriter.WriteValue(deletionItem.UsePartOfProcessItems.ToString());
                                xmlPartWriter.WriteEndElement();

                                xmlPartWriter.WriteStartElement("ProcessFieldName");
                                if (deletionItem.UsePartOfProcessItems)
                                    xmlPartWriter.WriteValue(deletionItem.ProcessFieldName.ToString());
                                xmlPartWriter.WriteEndElement();
                                xmlPartWriter.WriteEndElement();
                            }
                            xmlPartWriter.WriteEndElement();
                            // As in the other branches, the parts of DeletionItems are replaced
                            // only when there was at least one entry to write.
                            DeletionItems.Parts.Clear();
                            DeletionItems.Parts.AddRange(xmlPartWriter.Parts);

                        }
                    break;
            }           
        }

        /// <summary>
        /// Empties every collection except the one that belongs to the selected action, so only the
        /// active action's entries are kept. Collections never created are skipped and none is
        /// created. The selector field is read directly, so SelectedAction must already be set. No
        /// case touches the create-folder collection, and a value with no case, such as
        /// CreateFolder, changes nothing.
        /// </summary>
        public void RemoveAllNonActiveActionItems()
        {
            // The same exact, case-sensitive strings as in CreateSaveData decide which collection
            // is kept.
            switch (_selectedAction.DesignTimeValue)
            {
                case "Create":
                    if (_updateColl != null)
                    {
                        // Removing the entry at index 0 until Count reaches 0 sends every entry
                        // through the collection's Remove, one at a time, and makes no pass over
                        // an empty collection. For example, three entries take three passes.
                        while (!_updateColl.Count.Equals(0))
                        {
                            _updateColl.Remove(_updateColl[0]);
                        }
                    }
                    if (_copyColl != null)
                    {
                        while (!_copyColl.Count.Equals(0))
                        {
                            _copyColl.Remove(_copyColl[0]);
                        }
                    }
                    if (_loadMetaDataColl != null)
                    {
                        while (!_loadMetaDataColl.Count.Equals(0))
                        {
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);
                        }
                    }
                    if (_deletionColl != null)
                    {
                        while (!_deletionColl.Count.Equals(0))
                        {
                            _deletionColl.Remove(_deletionColl[0]);
                        }
                    }
                    break;
                case "Update":
                    if (_createColl != null)
                    {
                        while (!_createColl.Count.Equals(0))
                        {
                            _createColl.Remove(_createColl[0]);
                        }
                    }
                    if (_copyColl != null)
                    {
                        while (!_copyColl.Count.Equals(0))
                        {
                            _copyColl.Remove(_copyColl[0]);
                        }
                    }
                    if (_loadMetaDataColl != null)
                    {
                        while (!_loadMetaDataColl.Count.Equals(0))
                        {
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);
                        }
                    }
                    if (_deletionColl != null)
                    {
                        while (!_deletionColl.Count.Equals(0))
                        {
                            _deletionColl.Remove(_deletionColl[0]);
                        }
                    }
                    break;
                case "Copy":
                    if (_createColl != null)
                    {
                        while (!_createColl.Count.Equals(0))
                        {
                            _createColl.Remove(_createColl[0]);
                        }
                    }
                    if (_updateColl != null)
                    {
                        while (!_updateColl.Count.Equals(0))
                        {
                            _updateColl.Remove(_updateColl[0]);
                        }
                    }
                    if (_loadMetaDataColl != null)
                    {
                        while (!_loadMetaDataColl.Count.Equals(0))
                        {
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);
                        }
                    }
                    if (_deletionColl != null)
                    {
                        while (!_deletionColl.Count.Equals(0))
                        {
                            _deletionColl.Remove(_deletionColl[0]);
                        }
                    }
                    break;
                case "LoadMetaData":
                    if (_createColl != null)
                    {
                        while (!_createColl.Count.Equals(0))
                        {
                            _createColl.Remove(_createColl[0]);
                        }
                    }
                    if (_updateColl != null)
                    {
                        while (!_updateColl.Count.Equals(0))
                        {
                            _updateColl.Remove(_updateColl[0]);
                        }
                    }
                    if (_copyColl != null)
                    {
                        while (!_copyColl.Count.Equals(0))
                        {
                            _copyColl.Remove(_copyColl[0]);
                        }
                    }
                    if (_deletionColl != null)
                    {
                        while (!_deletionColl.Count.Equals(0))
                        {
                            _deletionColl.Remove(_deletionColl[0]);
                        }
                    }
                    break;
                // For Delete, the create, update, copy and load-metadata collections are emptied
                // and DeletionColl is kept.
                case "Delete":
                    if (_createColl != null)
                    {
                        while (!_createColl.Count.Equals(0))
                        {
                            _createColl.Remove(_createColl[0]);
                        }
                    }
                    if (_updateColl != null)
                    {
                        while (!_updateColl.Count.Equals(0))
                        {
                            _updateColl.Remove(_updateColl[0]);
                        }
                    }
                    if (_copyColl != null)
                    {
                        while (!_copyColl.Count.Equals(0))
                        {
                            _copyColl.Remove(_copyColl[0]);
                        }
                    }
                    if (_loadMetaDataColl != null)
                    {
                        while (!_loadMetaDataColl.Count.Equals(0))
                        {
                            _loadMetaDataColl.Remove(_loadMetaDataColl[0]);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns false as soon as any single collection holds two or more entries. Collections
        /// are judged one at a time, not summed, and a missing collection counts as zero. For
        /// example, one Create entry plus one Update entry gives true, while two Copy entries give
        /// false.
        /// </summary>
        public bool IsSimpleModeAvaliable()
        {
            // The backing fields are used so the check never creates empty collections as a side
            // effect.
            if (_createColl != null && _createColl.Count > 1)
                return false;

            if (_createFolderColl != null && _createFolderColl.Count > 1)
                return false;

            if (_updateColl != null && _updateColl.Count > 1)
                return false;

            if (_copyColl != null && _copyColl.Count > 1)
                return false;

            if (_loadMetaDataColl != null && _loadMetaDataColl.Count > 1)
                return false;

            if (_deletionColl != null && _deletionColl.Count > 1)
                return false;

            // This point is reached only when every collection is null or holds at most one entry,
            // including the case where all are empty.
            return true;
        }
    }
}
