/*
 * Holds one runtime field definition as a persistable object: four K2Field values, two flags and a
 * RuntimeFieldType. Each K2Field is created on first read with this item as its parent. OnSave
 * leaves out empty K2Fields but always writes the flags and the type. OnLoad restores whatever is
 * present through the property setters, and Clone and Dispose act on the same four K2Fields.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    /// <summary>
    /// A field shown when a workflow integration process or task starts: a SharePoint field or a
    /// process data field, with its title, types and whether it is required or read only.
    /// </summary>
    public class RuntimeField : PersistableContainerObject
    {
        private K2Field _name;
        private K2Field _title;
        private K2Field _type;
        private K2Field _spType;
        private bool _required;
        private bool _readOnly;
        /// <summary>
        /// Holds the enum's zero value until it is set or loaded.
        /// </summary>
        private RuntimeFieldType _runtimeFieldType;

        public RuntimeField()
        {
        }

        public K2Field Name
        {
            // The ?? operator assigns a new K2Field only while the field is null, so the first
            // read creates it and later reads return the same instance.
            get { return _name ?? (_name = new K2Field(this)); }
            set { OnNotifyPropertyChanged("Name", ref _name, value); }
        }

        public K2Field Title
        {
            get { return _title ?? (_title = new K2Field(this)); }
            set { OnNotifyPropertyChanged("Title", ref _title, value); }
        }

        public K2Field Type
        {
            get { return _type ?? (_type = new K2Field(this)); }
            set { OnNotifyPropertyChanged("Type", ref _type, value); }
        }

        public K2Field SPType
        {
            get { return _spType ?? (_spType = new K2Field(this)); }
            set { OnNotifyPropertyChanged("SPType", ref _spType, value); }
        }

        public bool Required
        {
            get { return _required; }
            set { OnNotifyPropertyChanged("Required", ref _required, value); }
        }

        public bool ReadOnly
        {
            get { return _readOnly; }
            set { OnNotifyPropertyChanged("ReadOnly", ref _readOnly, value); }
        }

        public RuntimeFieldType RuntimeFieldType
        {
            get { return _runtimeFieldType; }
            set { OnNotifyPropertyChanged("RuntimeFieldType", ref _runtimeFieldType, value); }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // These direct casts throw InvalidCastException when a stored object is not a K2Field,
            // unlike an as cast. Every loaded value goes through its setter, and so through
            // OnNotifyPropertyChanged.
            if (content.HasProperty("Name")) Name = (K2Field)content.GetPropertyAsPersistableObject("Name");
            if (content.HasProperty("Title")) Title = (K2Field)content.GetPropertyAsPersistableObject("Title");
            if (content.HasProperty("Type")) Type = (K2Field)content.GetPropertyAsPersistableObject("Type");
            if (content.HasProperty("SPType")) SPType = (K2Field)content.GetPropertyAsPersistableObject("SPType");
            if (content.HasProperty("Required")) Required = content.GetPropertyAsBoolean("Required");
            if (content.HasProperty("ReadOnly")) ReadOnly = content.GetPropertyAsBoolean("ReadOnly");
            // The stored value is cast back to RuntimeFieldType. Without the entry, the current
            // value is kept.
            if (content.HasProperty("RuntimeFieldType")) RuntimeFieldType = (RuntimeFieldType)content.GetPropertyAsEnum("RuntimeFieldType", typeof(RuntimeFieldType));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Empty K2Fields are skipped, so a field with no value writes no entry and loads back
            // as a fresh, lazily created field.
            if (!K2Field.IsNullOrEmpty(_name)) content.SetProperty("Name", _name);
            if (!K2Field.IsNullOrEmpty(_title)) content.SetProperty("Title", _title);
            if (!K2Field.IsNullOrEmpty(_type)) content.SetProperty("Type", _type);
            if (!K2Field.IsNullOrEmpty(_spType)) content.SetProperty("SPType", _spType);
            content.SetProperty("Required", _required);
            content.SetProperty("ReadOnly", _readOnly);
            content.SetProperty("RuntimeFieldType", _runtimeFieldType);
        }

        /// <summary>
        /// K2Fields are deep-copied only when they hold a value. The flags and the type are always
        /// copied through the clone's setters.
        /// </summary>
        public override T Clone<T>()
        {
            RuntimeField item = base.Clone<RuntimeField>();
            if (!K2Field.IsNullOrEmpty(_name)) item.Name = _name.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_title)) item.Title = _title.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_type)) item.Type = _type.Clone<K2Field>();
            if (!K2Field.IsNullOrEmpty(_spType)) item.SPType = _spType.Clone<K2Field>();
            item.Required = _required;
            item.ReadOnly = _readOnly;
            item.RuntimeFieldType = _runtimeFieldType;
            return item as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only fields that were created are disposed. All four are then nulled even when
                // disposing is false, and base cleanup runs last.
                if (_name != null) _name.Dispose();
                if (_title != null) _title.Dispose();
                if (_type != null) _type.Dispose();
                if (_spType != null) _spType.Dispose();
            }
            _name = _title = _type = _spType = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList
        {
            // Lists the four fields as contained objects. An entry is null for a field that was
            // never read or set.
            get { return new object[] { _name, _title, _type, _spType }; }
        }
    }
}
