/*
 * Holds the settings for one records-management action: the selected ActionTypes value and seven
 * lists of SPOfficialFiles items. Each list is an SPOfficialFilesCollection whose parent is this
 * bag. Getters create an empty list whenever the backing field is null. OnSave, Clone and Dispose
 * read the fields directly and skip lists that were never created. OnLoad maps the stored action
 * string through GetActionTypes and loads each present list into the collection its getter
 * returns. SPRecordHoldsCollection is a similar name-indexed list of SPRecordHold entries owned by
 * an SPOfficialFiles item.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using Vips = SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
    public class PropertyBag : PersistableContainerObject
    {
        /// <summary>
        /// Selected action; the constructor sets it to SendDocument, and it is persisted under the
        /// key "Action".
        /// </summary>
        ActionTypes _action;
        /// <summary>
        /// Backing fields for the seven lists; each stays null until a constructor, setter, getter
        /// or OnLoad assigns it.
        /// </summary>
        SPOfficialFilesCollection _documentsToSendFromSharePoint;
        SPOfficialFilesCollection _holdsToBeCreated;
        SPOfficialFilesCollection _holdsToBeReleased;
        SPOfficialFilesCollection _holdsToBeDeleted;
        SPOfficialFilesCollection _recordsToPlaceOnHold;
        SPOfficialFilesCollection _recordsToRemoveFromHold;
        SPOfficialFilesCollection _recordsToDelete;

        /// <summary>
        /// Sets SendDocument and creates six of the lists. HoldsToBeDeleted is not created here and
        /// stays null until its getter runs, so a bag saved before that getter is touched writes no
        /// HoldsToBeDeleted entry.
        /// </summary>
        public PropertyBag()
        {
            this.Action = ActionTypes.SendDocument;
            this.DocumentsToSendFromSharePoint = new SPOfficialFilesCollection(this);
            this.RecordsToPlaceOnHold = new SPOfficialFilesCollection(this);
            this.RecordsToRemoveFromHold = new SPOfficialFilesCollection(this);
            this.RecordsToDelete = new SPOfficialFilesCollection(this);
            this.HoldsToBeCreated = new SPOfficialFilesCollection(this);
            this.HoldsToBeReleased = new SPOfficialFilesCollection(this);
        }

        /// <summary>
        /// Constructs a new wrapper that will use an existing PersistableContainerObject as its parent.
        /// </summary>
        /// <param name="Parent">The owner that is using this instance of the wrapper.</param>
        public PropertyBag(PersistableContainerObject Parent)
            : this()
        {
            // Runs after the parameterless constructor, so the default action and lists already
            // exist when the container is assigned.
            this.Container = Parent;
        }

        public ActionTypes Action
        {
            get
            {
                return _action;
            }
            // Passes the property name and the backing field by ref to OnNotifyPropertyChanged;
            // every setter in this class follows the same pattern.
            set { OnNotifyPropertyChanged<ActionTypes>("Action", ref _action, value); }
        }

        public SPOfficialFilesCollection DocumentsToSendFromSharePoint
        {
            get
            {
                // The empty list is assigned through the setter, not the field, so even this
                // default goes through OnNotifyPropertyChanged. Every list getter below does the
                // same.
                if (_documentsToSendFromSharePoint == null)
                    this.DocumentsToSendFromSharePoint = new SPOfficialFilesCollection(this);
                return _documentsToSendFromSharePoint;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("DocumentsToSendFromSharePoint", ref _documentsToSendFromSharePoint, value); }
        }

        public SPOfficialFilesCollection HoldsToBeCreated
        {
            get
            {
                if (_holdsToBeCreated == null)
                    this.HoldsToBeCreated = new SPOfficialFilesCollection(this);
                return _holdsToBeCreated;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("HoldsToBeCreated", ref _holdsToBeCreated, value); }
        }

        public SPOfficialFilesCollection HoldsToBeReleased
        {
            get
            {
                if (_holdsToBeReleased == null)
                    this.HoldsToBeReleased = new SPOfficialFilesCollection(this);
                return _holdsToBeReleased;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("HoldsToBeReleased", ref _holdsToBeReleased, value); }
        }

        public SPOfficialFilesCollection HoldsToBeDeleted
        {
            get
            {
                // Because neither constructor creates HoldsToBeDeleted, this getter is where it is
                // usually first created.
                if (_holdsToBeDeleted == null)
                    this.HoldsToBeDeleted = new SPOfficialFilesCollection(this);
                return _holdsToBeDeleted;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("HoldsToBeDeleted", ref _holdsToBeDeleted, value); }
        }

        public SPOfficialFilesCollection RecordsToPlaceOnHold
        {
            get
            {
                if (_recordsToPlaceOnHold == null)
                    this.RecordsToPlaceOnHold = new SPOfficialFilesCollection(this);
                return _recordsToPlaceOnHold;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("RecordsToPlaceOnHold", ref _recordsToPlaceOnHold, value); }
        }

        public SPOfficialFilesCollection RecordsToRemoveFromHold
        {
            get
            {
                if (_recordsToRemoveFromHold == null)
                    this.RecordsToRemoveFromHold = new SPOfficialFilesCollection(this);
                return _recordsToRemoveFromHold;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("RecordsToRemoveFromHold", ref _recordsToRemoveFromHold, value); }
        }

        public SPOfficialFilesCollection RecordsToDelete
        {
            get
            {
                if (_recordsToDelete == null)
                    this.RecordsToDelete = new SPOfficialFilesCollection(this);
                return _recordsToDelete;
            }
            set { OnNotifyPropertyChanged<SPOfficialFilesCollection>("RecordsToDelete", ref _recordsToDelete, value); }
        }

        #region [ Persistence Methods ]

        /// <summary>
        /// Base state loads first. Each key is read only if present, so content that lacks a key
        /// keeps the constructor's default: SendDocument, or an empty list.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            try
            {
                base.OnLoad(content);

                if (content.HasProperty("Action"))
                {
                    // The stored text goes through GetActionTypes. An unrecognised string makes
                    // Enum.Parse throw, and the whole load fails.
                    this.Action = this.GetActionTypes(content.GetPropertyAsString("Action"));
                }

                // Passes the collection returned by the getter to GetListProperty instead of
                // assigning a new one. The target therefore keeps this bag as its parent, and
                // reading through the getter also creates HoldsToBeDeleted when needed.
                if (content.HasProperty("DocumentsToSendFromSharePoint"))
                    content.GetListProperty("DocumentsToSendFromSharePoint", this.DocumentsToSendFromSharePoint);

                if (content.HasProperty("HoldsToBeCreated"))
                    content.GetListProperty("HoldsToBeCreated", this.HoldsToBeCreated);

                if (content.HasProperty("HoldsToBeReleased"))
                    content.GetListProperty("HoldsToBeReleased", this.HoldsToBeReleased);

                if (content.HasProperty("HoldsToBeDeleted"))
                    content.GetListProperty("HoldsToBeDeleted", this.HoldsToBeDeleted);

                if (content.HasProperty("RecordsToPlaceOnHold"))
                    content.GetListProperty("RecordsToPlaceOnHold", this.RecordsToPlaceOnHold);

                if (content.HasProperty("RecordsToRemoveFromHold"))
                    content.GetListProperty("RecordsToRemoveFromHold", this.RecordsToRemoveFromHold);

                if (content.HasProperty("RecordsToDelete"))
                    content.GetListProperty("RecordsToDelete", this.RecordsToDelete);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Four fixed strings map to members with different names: for example, "RemoveHold" gives
        /// RemoveRecordHold and "SendFromSharePoint" gives SendDocument. Any other text goes to
        /// Enum.Parse, which is case-sensitive. It accepts a member name such as "DeleteRecord" or
        /// a numeric string, throws ArgumentException for other text, and throws
        /// ArgumentNullException for null.
        /// </summary>
        private ActionTypes GetActionTypes(string actionTypeString)
        {
            ActionTypes action = 0;
            switch (actionTypeString)
            {
                case "SendFromSharePoint":
                    action = ActionTypes.SendDocument;
                    break;
                case "PlaceOnHold":
                    action = ActionTypes.PlaceRecordOnHold;
                    break;
                case "RemoveHold":
                    action = ActionTypes.RemoveRecordHold;
                    break;
                case "Delete":
                    action = ActionTypes.DeleteRecord;
                    break;
                default:
                    action = (ActionTypes)Enum.Parse(typeof(ActionTypes), actionTypeString);
                    break;
            }

            return action;
        }

        /// <summary>
        /// Action is always written. A list is written only when its backing field is non-null, and
        /// an existing empty list is still written. Reading the fields directly means saving never
        /// creates a list, and the key strings must match those OnLoad checks.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            try
            {
                base.OnSave(content);

                content.SetProperty("Action", this._action);

                if (this._documentsToSendFromSharePoint != null)
                    content.SetListProperty("DocumentsToSendFromSharePoint", this._documentsToSendFromSharePoint);

                if (this._holdsToBeCreated != null)
                    content.SetListProperty("HoldsToBeCreated", this._holdsToBeCreated);

                if (this._holdsToBeReleased != null)
                    content.SetListProperty("HoldsToBeReleased", this._holdsToBeReleased);

                if (this._holdsToBeDeleted != null)
                    content.SetListProperty("HoldsToBeDeleted", this._holdsToBeDeleted);

                if (this._recordsToPlaceOnHold != null)
                    content.SetListProperty("RecordsToPlaceOnHold", this._recordsToPlaceOnHold);

                if (this._recordsToRemoveFromHold != null)
                    content.SetListProperty("RecordsToRemoveFromHold", this._recordsToRemoveFromHold);

                if (this._recordsToDelete != null)
                    content.SetListProperty("RecordsToDelete", this._recordsToDelete);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Starts from base.Clone&lt;PropertyBag&gt;() and copies Action. For each non-empty source
        /// list, it adds a Clone&lt;SPOfficialFiles&gt;() of every non-null item to the matching
        /// list of the clone, reached through its getter so a missing list is created. The clone
        /// therefore holds new item objects, not the source's. Because the result is returned with
        /// as, a T that PropertyBag cannot convert to yields null rather than an exception.
        /// </summary>
        public override T Clone<T>()
        {
            PropertyBag clone =
                base.Clone<PropertyBag>();

            clone.Action = this.Action;

            if (this._documentsToSendFromSharePoint != null && this._documentsToSendFromSharePoint.Count > 0)
                foreach (SPOfficialFiles sendDocumentItem in this._documentsToSendFromSharePoint)
                {
                    if (sendDocumentItem != null)
                        clone.DocumentsToSendFromSharePoint.Add(sendDocumentItem.Clone<SPOfficialFiles>());
                }

            if (this._holdsToBeCreated != null && this._holdsToBeCreated.Count > 0)
                foreach (SPOfficialFiles holdItem in this._holdsToBeCreated)
                {
                    if (holdItem != null)
                        clone.HoldsToBeCreated.Add(holdItem.Clone<SPOfficialFiles>());
                }

            if (this._holdsToBeReleased != null && this._holdsToBeReleased.Count > 0)
                foreach (SPOfficialFiles removeFromHoldItem in this._holdsToBeReleased)
                {
                    if (removeFromHoldItem != null)
                        clone.HoldsToBeReleased.Add(removeFromHoldItem.Clone<SPOfficialFiles>());
                }

            if (this._holdsToBeDeleted != null && this._holdsToBeDeleted.Count > 0)
                foreach (SPOfficialFiles removeFromHoldItem in this._holdsToBeDeleted)
                {
                    if (removeFromHoldItem != null)
                        clone.HoldsToBeDeleted.Add(removeFromHoldItem.Clone<SPOfficialFiles>());
                }

            if (this._recordsToPlaceOnHold != null && this._recordsToPlaceOnHold.Count > 0)
                foreach (SPOfficialFiles holdItem in this._recordsToPlaceOnHold)
                {
                    if (holdItem != null)
                        clone.RecordsToPlaceOnHold.Add(holdItem.Clone<SPOfficialFiles>());
                }

            if (this._recordsToRemoveFromHold != null && this._recordsToRemoveFromHold.Count > 0)
                foreach (SPOfficialFiles removeFromHoldItem in this._recordsToRemoveFromHold)
                {
                    if (removeFromHoldItem != null)
                        clone.RecordsToRemoveFromHold.Add(removeFromHoldItem.Clone<SPOfficialFiles>());
                }

            if (this._recordsToDelete != null && this._recordsToDelete.Count > 0)
                foreach (SPOfficialFiles recordItem in this._recordsToDelete)
                {
                    if (recordItem != null)
                        clone.RecordsToDelete.Add(recordItem.Clone<SPOfficialFiles>());
                }

            return clone as T;
        }

        /// <summary>
        /// When disposing, each item in every existing list is disposed and the list is cleared. In
        /// either case, all seven fields are then set to null before the base runs, so a getter
        /// called afterwards builds a fresh empty list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_documentsToSendFromSharePoint != null)
                {
                    foreach (SPOfficialFiles item in _documentsToSendFromSharePoint)
                    {
                        item.Dispose();
                    }
                    _documentsToSendFromSharePoint.Clear();
                }

                if (_holdsToBeCreated != null)
                {
                    foreach (SPOfficialFiles item in _holdsToBeCreated)
                    {
                        item.Dispose();
                    }
                    _holdsToBeCreated.Clear();
                }

                if (_holdsToBeReleased != null)
                {
                    foreach (SPOfficialFiles item in _holdsToBeReleased)
                    {
                        item.Dispose();
                    }
                    _holdsToBeReleased.Clear();
                }

                if (_recordsToPlaceOnHold != null)
                {
                    foreach (SPOfficialFiles item in _recordsToPlaceOnHold)
                    {
                        item.Dispose();
                    }
                    _recordsToPlaceOnHold.Clear();
                }

                if (_recordsToRemoveFromHold != null)
                {
                    foreach (SPOfficialFiles item in _recordsToRemoveFromHold)
                    {
                        item.Dispose();
                    }
                    _recordsToRemoveFromHold.Clear();
                }

                if (_recordsToDelete != null)
                {
                    foreach (SPOfficialFiles item in _recordsToDelete)
                    {
                        item.Dispose();
                    }
                    _recordsToDelete.Clear();
                }

                if (_holdsToBeDeleted != null)
                {
                    foreach (SPOfficialFiles item in _holdsToBeDeleted)
                    {
                        item.Dispose();
                    }
                    _holdsToBeDeleted.Clear();
                }
            }

            this._documentsToSendFromSharePoint = null;
            this._holdsToBeCreated = null;
            this._holdsToBeReleased = null;
            this._recordsToPlaceOnHold = null;
            this._recordsToRemoveFromHold = null;
            this._recordsToDelete = null;
            this._holdsToBeDeleted = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns null. The seven lists are not exposed through this member; OnLoad, OnSave, Clone
        /// and Dispose above handle them by name.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }
    }

    /// <summary>
    /// List of SPOfficialFiles items whose parent is a PropertyBag; PropertyBag's constructors and
    /// getters pass themselves in.
    /// </summary>
    public class SPOfficialFilesCollection : PersistableObjectCollectionBase<PropertyBag, SPOfficialFiles>
    {
        public SPOfficialFilesCollection(PropertyBag Parent)
            : base(Parent)
        {
        }

        /// <summary>
        /// Linear, case-insensitive search on each item's Document.Name.DesignTimeValue that
        /// returns the first match's index, or -1 if none matches. For example, "Contract.docx"
        /// matches an item named "CONTRACT.DOCX". Add makes no check, so duplicate names can exist
        /// and only the first is found.
        /// </summary>
        protected override int GetItemIndexByName(string DocumentName)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (string.Compare(((SPOfficialFiles)this.InnerList[i]).Document.Name.DesignTimeValue, DocumentName, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Builds a document-side and a record-side SPOfficialFile and pairs them in one
        /// SPOfficialFiles item appended to InnerList. The record side takes RecordsCenterURL as
        /// its SiteURL and gets no Path. RecordReturnResult, UseDefaultRecordsCenter and
        /// ProcessField go to the SPOfficialFiles constructor. No name check is made, so adding the
        /// same document twice gives two entries.
        /// </summary>
        public void Add(K2Field DocumentSiteURL, K2Field DocumentLibrary, K2Field DocumentName, K2Field DocumentURL,
            K2Field DocumentPartOfProcessField, K2Field DocumentPath, K2Field RecordReturnResult,
            bool UseDefaultRecordsCenter, K2Field RecordsCenterURL, K2Field RecordLibrary, K2Field RecordName,
            K2Field RecordURL, K2Field RecordPartOfProcessField, K2Field ProcessField)
        {
            SPOfficialFile documentFile = new SPOfficialFile();
            documentFile.SiteURL = DocumentSiteURL;
            documentFile.Library = DocumentLibrary;
            documentFile.Name = DocumentName;
            documentFile.URL = DocumentURL;
            documentFile.Path = DocumentPath;
            documentFile.PartOfProcessField = DocumentPartOfProcessField;

            SPOfficialFile recordFile = new SPOfficialFile();
            recordFile.SiteURL = RecordsCenterURL;
            recordFile.Library = RecordLibrary;
            recordFile.Name = RecordName;
            recordFile.URL = RecordURL;
            recordFile.PartOfProcessField = RecordPartOfProcessField;

            SPOfficialFiles fileItem = new SPOfficialFiles(documentFile, recordFile, RecordReturnResult, 
                UseDefaultRecordsCenter, ProcessField);
            this.InnerList.Add(fileItem);
        }
    }

    /// <summary>
    /// Uses the same lookup-and-append pattern as SPOfficialFilesCollection, but holds SPRecordHold
    /// entries owned by an SPOfficialFiles item.
    /// </summary>
    public class SPRecordHoldsCollection : PersistableObjectCollectionBase<SPOfficialFiles, SPRecordHold>
    {
        public SPRecordHoldsCollection(SPOfficialFiles Parent)
            : base(Parent)
        {
        }

        /// <summary>
        /// Matches on each hold's Name.DesignTimeValue, ignoring case, and returns -1 when no hold
        /// has that name.
        /// </summary>
        protected override int GetItemIndexByName(string DocumentName)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (string.Compare(((SPRecordHold)this.InnerList[i]).Name.DesignTimeValue, DocumentName, true) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Wraps the six fields in a new SPRecordHold and appends it without checking for an
        /// existing hold of the same name.
        /// </summary>
        public void Add(K2Field Name, K2Field Comment, K2Field ManageBy, K2Field Metadata, K2Field SiteURL, K2Field Result)
        {
            SPRecordHold hold = new SPRecordHold(Name, Comment, ManageBy, Metadata, SiteURL, Result);
            this.InnerList.Add(hold);
        }
    }
}
