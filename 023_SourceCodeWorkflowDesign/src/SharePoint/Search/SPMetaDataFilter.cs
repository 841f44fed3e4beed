using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Search
{
    /// <summary>
    /// class for meta data filter
    /// </summary>
    public class SPMetaDataFilter : PersistableContainerObject
    {
        /// <summary>
        /// the value for the filter
        /// </summary>
        private K2Field _value;

        /// <summary>
        /// the operator
        /// </summary>
        private Operators _operator;

        /// <summary>
        /// the field
        /// </summary>
        private K2Field _field;

        /// <summary>
        /// The internalName of the field.
        /// </summary>
        private K2Field _internalName;

        /// <summary>
        /// The type of the field.
        /// </summary>
        private string _fieldType;

        /// <summary>
        /// The contentType which the field belongs to
        /// </summary>
        private K2Field _contentType;

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        /// <value>
        /// the _value
        /// </value>
        public K2Field Value
        {
            get
            {
                // Reading never returns null: an unset value is replaced with a new empty field,
                // assigned through the setter so a change notification is raised.
                if (_value == null)
                {
                    this.Value = new K2Field();
                }
                return _value;
            }
            // OnNotifyPropertyChanged assigns the backing field by reference and raises the
            // notification for "Value".
            set { base.OnNotifyPropertyChanged("Value", ref _value, value); }
        }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>The operator.</value>
        public Operators Operator
        {
            get { return _operator; }
            set { base.OnNotifyPropertyChanged("Operator", ref _operator, value); }
        }

        /// <summary>
        /// Gets or sets the field
        /// </summary>
        /// <value>
        /// the _field
        /// </value>
        public K2Field Field
        {
            get
            {
                if (_field == null)
                {
                    // As with Value, reading Field on a fresh filter creates and stores an empty
                    // field, so the getter has a side effect.
                    Field = new K2Field();
                }
                return _field;
            }
            set { base.OnNotifyPropertyChanged("Field", ref _field, value); }
        }

        /// <summary>
        /// Gets the internalName of the field.
        /// </summary>
        /// <value>The internalName of the field.</value>
        public K2Field InternalName
        {
            get
            {
                if (_internalName == null)
                {
                    InternalName = new K2Field();
                }
                return _internalName;
            }
            set { base.OnNotifyPropertyChanged("InternalName", ref _internalName, value); }
        }

        /// <summary>
        /// Gets or sets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        public string FieldType
        {
            get { return _fieldType; }
            set { base.OnNotifyPropertyChanged("FieldType", ref _fieldType, value); }
        }

        /// <summary>
        /// Gets or sets the contentType.
        /// </summary>
        /// <value>The contentType.</value>
        public K2Field ContentType
        {
            get
            {
                if (_contentType == null)
                {
                    ContentType = new K2Field();
                }
                return _contentType;
            }
            set { base.OnNotifyPropertyChanged("ContentType", ref _contentType, value); }
        }

        /// <summary>
        /// Gets or sets the parent SearchEventItem
        /// </summary>
        /// <value></value>
        public SearchEventItem SearchEventItem
        {
            // The parent is the Container; this is null when the container is not a
            // SearchEventItem.
            get { return Container as SearchEventItem; }
            set { Container = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPMetaDataFilter"/> class.
        /// </summary>
        public SPMetaDataFilter()
        {
            InitializeProperties();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPMetaDataFilter"/> class.
        /// </summary>
        public SPMetaDataFilter(SearchEventItem parent)
        {
            // This overload requires a parent; use the parameterless constructor for a filter with
            // no container.
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            Container = parent;
            InitializeProperties();
        }

        /// <summary>
        /// Loads the filter from the serialized content.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Each property is read only when present, so content saved without it keeps the
            // current value, and lazy getters still supply an empty field later.
            if (content.HasProperty("Field"))
            {
                this.Field = content.GetPropertyAsPersistableObject("Field") as K2Field;
            }

            if (content.HasProperty("Value"))
            {
                this.Value = content.GetPropertyAsPersistableObject("Value") as K2Field;
            }

            if (content.HasProperty("Operator"))
            {
                // Operator is always written on save, so it is normally present on load.
                this.Operator = (Operators)content.GetPropertyAsEnum("Operator", typeof(Operators));
            }

            if (content.HasProperty("FieldType"))
            {
                this.FieldType = content.GetPropertyAsString("FieldType");
            }

            if (content.HasProperty("ContentType"))
            {
                this.ContentType = content.GetPropertyAsPersistableObject("ContentType") as K2Field;
            }

            if (content.HasProperty("InternalName"))
            {
                this.InternalName = content.GetPropertyAsPersistableObject("InternalName") as K2Field;
            }
        }

        /// <summary>
        /// Saves the filter to the serialized content.
        /// </summary>
        /// <param name="content"></param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty fields are left out of the saved content; on load they come back as new empty
            // fields through the getters.
            if (!K2Field.IsNullOrEmpty(_field))
            {
                content.SetProperty("Field", this._field);
            }

            if (!K2Field.IsNullOrEmpty(_value))
            {
                content.SetProperty("Value", this._value);
            }

            // Operator is written unconditionally because an enum has no empty state to skip.
            content.SetProperty("Operator", this._operator);

            if (!String.IsNullOrEmpty(_fieldType))
            {
                content.SetProperty("FieldType", this._fieldType);
            }

            if (!K2Field.IsNullOrEmpty(_contentType))
            {
                content.SetProperty("ContentType", this._contentType);
            }

            if (!K2Field.IsNullOrEmpty(_internalName))
            {
                content.SetProperty("InternalName", this._internalName);
            }
        }

        /// <summary>
        /// Clones an object and returns the clone.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>Cloned object as type 'T'</returns>
        public override T Clone<T>()
        {
            SPMetaDataFilter clone = base.Clone<SPMetaDataFilter>();

            // Reading clone.Field through the getter creates a field if none exists, so this check
            // is always true and the branch always runs.
            if (clone.Field != null)
            {
                // Reading this.Field also creates an empty field on the source when it had none,
                // so cloning can change the original.
                clone.Field = this.Field.Clone<K2Field>();
            }

            if (clone.Value != null)
            {
                clone.Value = this.Value.Clone<K2Field>();
            }

            clone.Operator = this.Operator;

            clone.FieldType = this.FieldType;

            // The ContentType and InternalName getters also never return null, so these branches
            // always copy a cloned field.
            if (this.ContentType != null)
            {
                clone.ContentType = this.ContentType.Clone<K2Field>();
            }

            if (this.InternalName != null)
            {
                clone.InternalName = this.InternalName.Clone<K2Field>();
            }

            return clone as T;
        }

        /// <summary>
        /// Releases the fields held by the filter.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Owned fields are disposed only when called from Dispose; in every case the
            // references are then cleared.
            if (disposing)
            {

                if (_value != null)
                {
                    _value.Dispose();
                }

                if (_field != null)
                {
                    _field.Dispose();
                }

                if (_internalName != null)
                {
                    _internalName.Dispose();
                }

                if (_contentType != null)
                {
                    _contentType.Dispose();
                }
            }

            _value = null;
            _field = null;
            _internalName = null;
            _contentType = null;
            _fieldType = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the parent contained list for the object, or NULL if no list available.
        /// </summary>
        /// <value></value>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Without a SearchEventItem parent there is no list to report.
                if (SearchEventItem == null)
                {
                    return null;
                }

                return this.SearchEventItem.SPMetadataFilters;
            }
        }

        /// <summary>
        /// Initializes the properties.
        /// </summary>
        private void InitializeProperties()
        {
        }
    }
}
