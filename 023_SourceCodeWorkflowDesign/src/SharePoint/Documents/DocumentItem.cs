/*
 * Holds the design-time settings for three SharePoint document operations: check-in, check-out and
 * undo check-out. Each item is an ItemBase owned by a DocumentEventItem. The full constructors
 * fill the shared site, library, folder, file name and process-field settings with clones of the
 * caller's K2Field values, so the item never shares them with the caller. Each item names the
 * collection of its DocumentEventItem that holds it through ContainedList. CheckInItem adds four
 * check-in flags and a comment, and extends load, save, dispose and clone so those extra values
 * travel with the item.
 */
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Common.SharePoint.Document;
using System.Collections;

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Check-in step whose flags and comment are persisted under keys equal to the property names,
    /// so OnLoad and OnSave must use the same strings.
    /// </summary>
    public class CheckInItem : ItemBase
    {
        bool _checkInMinor;
        public bool CheckInMinor
        {
            get { return _checkInMinor; }
            set { OnNotifyPropertyChanged("CheckInMinor", ref _checkInMinor, value); }
        }

        bool _overwriteMinor;
        public bool OverwriteMinor
        {
            get { return _overwriteMinor; }
            set { OnNotifyPropertyChanged("OverwriteMinor", ref _overwriteMinor, value); }
        }

        bool _checkInMajor;
        public bool CheckInMajor
        {
            get { return _checkInMajor; }
            set { OnNotifyPropertyChanged("CheckInMajor", ref _checkInMajor, value); }
        }

        bool _keepCheckedOut;
        public bool KeepCheckedOut
        {
            get { return _keepCheckedOut; }
            set { OnNotifyPropertyChanged("KeepCheckedOut", ref _keepCheckedOut, value); }
        }
        
        /// <summary>
        /// Created on first read through the setter, so the new empty field has this item as owner
        /// and a change notification is raised; readers never see null.
        /// </summary>
        K2Field _comment;
        public K2Field Comment
        {
            get
            {
                if (_comment == null)
                {
                    Comment = new K2Field(this);
                }
                return _comment;
            }
            set
            {
                OnNotifyPropertyChanged("Comment", ref _comment, value);
            }
        }

        public CheckInItem()
            : base()
        {
        }

        /// <summary>
        /// Container is assigned again after the base constructor so ContainedList can cast it back
        /// to DocumentEventItem.
        /// </summary>
        public CheckInItem(DocumentEventItem docEventItem)
            :
            base(docEventItem)
        {
            this.Container = docEventItem;
        }

        /// <summary>
        /// The parameter order here is docLibFolder then docLibName, the reverse of the
        /// CheckOutItem and UndoCheckOutItem constructors; swapping the arguments silently swaps
        /// library and folder. The four flags are written to their fields directly, so no change
        /// notifications fire during construction.
        /// </summary>
        public CheckInItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibFolder, K2Field docLibName, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName,
            bool checkInMinor, bool overwriteMinor, bool checkInMajor, bool keepCheckOut, K2Field comment)
            : base(docEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
            _checkInMinor = checkInMinor;
            _overwriteMinor = overwriteMinor;
            _checkInMajor = checkInMajor;
            _keepCheckedOut = keepCheckOut;
            _comment = comment.Clone<K2Field>();
        }

        /// <summary>
        /// Each key is read only if present, and a missing key leaves the field as it is, which for
        /// a new item is false or null. This matches OnSave, which omits false flags and an empty
        /// comment. The flags bypass their setters, while Comment goes through its setter and
        /// raises a notification.
        /// </summary>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("CheckInMinor"))
            {
                _checkInMinor = content.GetPropertyAsBoolean("CheckInMinor");
            }
            if (content.HasProperty("OverwriteMinor"))
            {
                _overwriteMinor = content.GetPropertyAsBoolean("OverwriteMinor");
            }
            if (content.HasProperty("CheckInMajor"))
            {
                _checkInMajor = content.GetPropertyAsBoolean("CheckInMajor");
            }
            if (content.HasProperty("KeepCheckedOut"))
            {
                _keepCheckedOut = content.GetPropertyAsBoolean("KeepCheckedOut");
            }

            if (content.HasProperty("Comment"))
            {
                Comment = (K2Field)content.GetPropertyAsPersistableObject("Comment");
            }
        }

        /// <summary>
        /// Writes a flag only when it is true and the comment only when it is neither null nor
        /// empty, so saved content holds only values that differ from the defaults OnLoad assumes.
        /// </summary>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            if (_checkInMinor)
            {
                content.SetProperty("CheckInMinor", _checkInMinor);
            }
            if (_overwriteMinor)
            {
                content.SetProperty("OverwriteMinor", _overwriteMinor);
            }
            if (_checkInMajor)
            {
                content.SetProperty("CheckInMajor", _checkInMajor);
            }
            if (_keepCheckedOut)
            {
                content.SetProperty("KeepCheckedOut", _keepCheckedOut);
            }
            if (!K2Field.IsNullOrEmpty(_comment))
            {
                content.SetProperty("Comment", _comment);
            }
        }

        /// <summary>
        /// Requires Container to be a DocumentEventItem: with any other container the as-cast
        /// yields null, and reading CheckInColl then throws a NullReferenceException.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                return (Container as DocumentEventItem).CheckInColl;
            }
        }

        /// <summary>
        /// The comment is disposed only on an explicit dispose, but the reference is dropped in
        /// both cases before the base class releases its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _comment != null)
            {
                _comment.Dispose();
            }

            _comment = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// A flag is copied only when it is true, so a false flag keeps whatever value the base
        /// clone produced. The comment is cloned rather than shared, so editing the clone's comment
        /// leaves this item unchanged.
        /// </summary>
        public override T Clone<T>()
        {
            CheckInItem cloned = base.Clone<CheckInItem>(); 
            if(_checkInMinor)
            {
                cloned._checkInMinor = _checkInMinor;
            }
            if(_overwriteMinor)
            {
                cloned._overwriteMinor = _overwriteMinor;
            }
            if(_checkInMajor)
            {
                cloned._checkInMajor = _checkInMajor;
            }
            if(_keepCheckedOut)
            {
                cloned._keepCheckedOut = _keepCheckedOut;
            }
            if(_comment != null)
            {
                cloned.Comment = _comment.Clone<K2Field>();
            }
            return cloned as T;
        }
    }

    /// <summary>
    /// Check-out step that carries only the shared base settings, so its persistence comes from
    /// ItemBase.
    /// </summary>
    public class CheckOutItem : ItemBase
    {
        public CheckOutItem()
            : base()
        {
        }

        public CheckOutItem(DocumentEventItem docEventItem)
            :
            base(docEventItem)
        {
            this.Container = docEventItem;
        }

        /// <summary>
        /// Each K2Field argument is cloned before assignment, so later edits to the caller's fields
        /// do not reach this item.
        /// </summary>
        public CheckOutItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName)
            : base(docEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
        }

        /// <summary>
        /// The same cast rule as CheckInItem applies: Container must be a DocumentEventItem, and
        /// the item belongs to its CheckOutColl.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                return (Container as DocumentEventItem).CheckOutColl;
            }
        }

        public override T Clone<T>()
        {
            return base.Clone<CheckOutItem>() as T;
        }
    }

    /// <summary>
    /// Undo-check-out step, built like CheckOutItem but listed in the UndoCheckOutColl of its
    /// DocumentEventItem.
    /// </summary>
    public class UndoCheckOutItem : ItemBase
    {
        public UndoCheckOutItem()
            : base()
        {
        }

        public UndoCheckOutItem(DocumentEventItem docEventItem)
            :
            base(docEventItem)
        {
            this.Container = docEventItem;
        }

        public UndoCheckOutItem(DocumentEventItem docEventItem, K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename, bool usePartOfProcessItems, K2Field processField, string processFieldName)
            : base(docEventItem)
        {
            SPSUrl = siteUrl.Clone<K2Field>();
            DocumentLibrary = docLibName.Clone<K2Field>();
            DocLibFolder = docLibFolder.Clone<K2Field>();
            DocumentName = filename.Clone<K2Field>();
            UsePartOfProcessItems = usePartOfProcessItems;
            ProcessField = processField.Clone<K2Field>();
            ProcessFieldName = processFieldName;
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                return (Container as DocumentEventItem).UndoCheckOutColl;
            }
        }

        /// <summary>
        /// Clones as UndoCheckOutItem and converts with as, so a T that the clone is not assignable
        /// to yields null.
        /// </summary>
        public override T Clone<T>()
        {
            return base.Clone<UndoCheckOutItem>() as T;
        }
    }
}
