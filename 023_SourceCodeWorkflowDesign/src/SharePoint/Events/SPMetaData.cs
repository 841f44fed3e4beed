/*
 * Stores the metadata fields of a SharePoint event as a persistable list of SPMetaDataField
 * objects. Each field pairs a title with a K2Field value and an update flag. Items are found by
 * title, matching either the title as given or its XML-escaped form, not by a unique name.
 * SPMetaDataField saves, loads, clones and disposes its three values, leaving empty ones out when
 * saving or cloning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using System.Security;

namespace SourceCode.Workflow.Design.SharePoint.Events {
    public class SPMetaData : PersistableObjectCollectionBase<PersistableContainerObject, SPMetaDataField> {

        /// <summary>
        /// Returns -1 for every name, whatever is stored.
        /// </summary>
        protected override int GetItemIndexByName(string name) {
            ///We don't have uniquenames on SharePoint Metadata
            return -1;
        }

        public override SPMetaDataField this[int index] {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Returns the first field whose FieldTitle equals the title as given or as escaped by
        /// SecurityElement.Escape, so a stored title "R&amp;amp;D" is found by "R&amp;D". The
        /// comparison is ordinal and case-sensitive, and null is returned when nothing matches.
        /// </summary>
        public override SPMetaDataField this[string itemTitle] {
            get {
                foreach (SPMetaDataField metaField in InnerList) {
                    if (metaField.FieldTitle.Equals(itemTitle))
                        return metaField;
                    else {
                        if (metaField.FieldTitle.Equals(SecurityElement.Escape(itemTitle)))
                            return metaField;
                    }


                }
                return null;
            }
            // Unlike the getter, the setter replaces every matching entry, not just the first.
            // When nothing matches, the list is left unchanged; no new entry is added.
            set {
                for (int intMetadata = 0; intMetadata < InnerList.Count; intMetadata++) {
                    if ((InnerList[intMetadata] as SPMetaDataField).FieldTitle.Equals(itemTitle)) {
                        InnerList[intMetadata] = value;
                    } else if ((InnerList[intMetadata] as SPMetaDataField).FieldTitle.Equals(SecurityElement.Escape(itemTitle)))
                    {
                        InnerList[intMetadata] = value;
                    }
                }
            }
        }

        public SPMetaData(PersistableContainerObject obj)
            : base(obj) { }
    }

    /// <summary>
    /// One metadata mapping. FieldTitle and FieldK2Field are created lazily through their setters,
    /// and UpdateField starts as false.
    /// </summary>
    public class SPMetaDataField : PersistableContainerObject {
        public SPMetaDataField() {; }
        public SPMetaDataField(PersistableContainerObject Parent)
            : this() {
            this.Container = Parent;
            InitializeFields();
        }

        #region Fields
        private string _fieldTitle;
        public string FieldTitle {
            get {
                if (_fieldTitle == null) {
                    FieldTitle = "";
                }
                return _fieldTitle;
            }
            set { base.OnNotifyPropertyChanged("FieldTitle", ref this._fieldTitle, value); }
        }

        private K2Field _fieldK2Field;
        public K2Field FieldK2Field {
            get {
                if (_fieldK2Field == null) {
                    FieldK2Field = new K2Field(this);
                }
                return _fieldK2Field;
            }
            set { base.OnNotifyPropertyChanged("FieldK2Field", ref this._fieldK2Field, value); }
        }

        private bool _updateField;
        public bool UpdateField {
            get { return _updateField; }
            set { base.OnNotifyPropertyChanged("UpdateField", ref this._updateField, value); }
        }
        #endregion

        #region Base class Overrides
        private void InitializeFields() {
            _updateField = false;
        }

        protected override IEnumerable ContainedList {
            get {
                // Both branches return null, so the field reports no contained children whether or
                // not it has a container.
                if (Container == null)
                    return null;

                return null;
            }
        }

        /// <summary>
        /// Properties missing from the content leave the lazy defaults in place.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content) {
            base.OnLoad(content);

            if (content.HasProperty("FieldTitle"))
                this.FieldTitle = content.GetPropertyAsString("FieldTitle");

            if (content.HasProperty("FieldK2Field"))
                this.FieldK2Field = (K2Field)content.GetPropertyAsPersistableObject("FieldK2Field");
            if (content.HasProperty("UpdateField"))
                this.UpdateField = content.GetPropertyAsBoolean("UpdateField");
        }

        /// <summary>
        /// UpdateField is always written. Title and value are written only when they are not empty,
        /// matching the HasProperty checks in OnLoad.
        /// </summary>
        protected override void OnSave(ISerializationInfo content) {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(_fieldTitle))
                content.SetProperty("FieldTitle", _fieldTitle);
            if (!K2Field.IsNullOrEmpty(_fieldK2Field))
                content.SetProperty("FieldK2Field", _fieldK2Field);
            content.SetProperty("UpdateField", _updateField);
        }

        /// <summary>
        /// The K2Field is cloned so the copy owns its own instance. An empty title or value is left
        /// for the copy's lazy getters.
        /// </summary>
        public override T Clone<T>() {
            SPMetaDataField newItem = base.Clone<SPMetaDataField>();

            if (!string.IsNullOrEmpty(_fieldTitle))
                newItem.FieldTitle = _fieldTitle;
            if (!K2Field.IsNullOrEmpty(_fieldK2Field))
                newItem.FieldK2Field = _fieldK2Field.Clone<K2Field>();
            newItem.UpdateField = _updateField;

            return newItem as T;
        }

        /// <summary>
        /// Here the references are cleared only on the disposing path, whereas SPEventItem clears
        /// them in both cases.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this._fieldK2Field != null)
                    this._fieldK2Field.Dispose();
                _fieldK2Field = null;
                _fieldTitle = null;
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
