/*
 * Holds one named, typed property with a K2Field default value and a uniqueness flag, and plugs it
 * into the persistable object model so it can be saved, loaded, cloned and disposed. Each
 * reference-typed getter replaces a null backing field with an empty default before returning it.
 * Because of that, an instance built through the parent constructor fills its members on first
 * read. OnSave writes only values that are non-empty or true, and OnLoad assigns only keys that
 * are present. Anything left out on save therefore comes back on load as the constructor or getter
 * default.
 */
using System.Collections;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Shared
{
    public class ASPNETProperty : PersistableContainerObject
    {
        private string _propertyName;
        private string _propertyType;
        private string _smartObjType;
        private K2Field _defaultValue;
        private bool _isUnique; 

        /// <summary>
        /// Sets only the owning container. The other members stay null until their getters first
        /// read them and fill them with empty defaults.
        /// </summary>
        public ASPNETProperty(PersistableContainerObject parent) 
        { 
            Container = parent;
        }
        public ASPNETProperty()
        {
            DefaultValue = new K2Field();
            PropertyName = string.Empty;
            PropertyType = string.Empty;
            SmartObjType = string.Empty;
        }

        /// <summary>
        /// Property Name
        /// </summary>
        public string PropertyName
        {
            get
            {
                // The default is assigned through the setter rather than directly, so it passes
                // through OnNotifyPropertyChanged like any other assignment. The other string and
                // K2Field getters here follow the same pattern.
                if (_propertyName == null)
                {
                    PropertyName = string.Empty;
                }
                return _propertyName;
            }
            set
            {
                OnNotifyPropertyChanged("PropertyName", ref _propertyName, value);
            }
        }
        public string PropertyType
        {
            get
            {
                if (_propertyType == null)
                {
                    PropertyType = string.Empty;
                }
                return _propertyType;
            }
            set
            {
                OnNotifyPropertyChanged("PropertyType", ref _propertyType, value);
            }
        }
        public string SmartObjType
        {
            get
            {
                if (_smartObjType == null)
                {
                    SmartObjType = string.Empty;
                }
                return _smartObjType;
            }
            set
            {
                OnNotifyPropertyChanged("SmartObjType", ref _smartObjType, value);
            }
        }
        public K2Field DefaultValue
        {
            get
            {
                // After Dispose has set the field to null, a later read lands here and creates a
                // fresh empty K2Field.
                if (_defaultValue == null)
                {
                    DefaultValue = new K2Field();
                }
                return _defaultValue;
            }
            set
            {
                OnNotifyPropertyChanged("DefaultValue", ref _defaultValue, value);
            }
        }
        public bool IsUnique
        {
            get
            {
                return _isUnique;
            }
            set
            {
                OnNotifyPropertyChanged("IsUnique", ref _isUnique, value);
            }
        }
        
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // A missing key leaves the current value in place, for example the empty string from
            // the constructor or a lazily created K2Field.
            if (content.HasProperty("DefaultValue")) DefaultValue = (K2Field)content.GetPropertyAsPersistableObject("DefaultValue");
            if (content.HasProperty("PropertyName")) PropertyName = content.GetPropertyAsString("PropertyName");
            if (content.HasProperty("PropertyType")) PropertyType = content.GetPropertyAsString("PropertyType");
            if (content.HasProperty("SmartObjType")) SmartObjType = content.GetPropertyAsString("SmartObjType");
            if (content.HasProperty("IsUnique")) IsUnique = content.GetPropertyAsBoolean("IsUnique");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Reads the backing fields, not the getters, so saving causes no lazy creation.
            // Example: PropertyName "Title" with an empty PropertyType writes only PropertyName,
            // and after a reload PropertyType is again empty through the constructor or getter
            // default.
            if (!K2Field.IsNullOrEmpty(_defaultValue)) content.SetProperty("DefaultValue", _defaultValue);
            if (!string.IsNullOrEmpty(_propertyName)) content.SetProperty("PropertyName", _propertyName);
            if (!string.IsNullOrEmpty(_propertyType)) content.SetProperty("PropertyType", _propertyType);
            if (!string.IsNullOrEmpty(_smartObjType)) content.SetProperty("SmartObjType", _smartObjType);
            // Written only when true; when the key is absent, OnLoad leaves IsUnique at its false
            // default.
            if (_isUnique) content.SetProperty("IsUnique", _isUnique);
        }

        public override T Clone<T>()
        {
            var item = base.Clone<ASPNETProperty>();
            // DefaultValue is cloned so the copy and the source do not share one K2Field. Strings
            // are immutable, so they are assigned directly.
            if (!K2Field.IsNullOrEmpty(_defaultValue)) item.DefaultValue = _defaultValue.Clone<K2Field>();
            if (!string.IsNullOrEmpty(_propertyName)) item.PropertyName = _propertyName;
            if (!string.IsNullOrEmpty(_propertyType)) item.PropertyType = _propertyType;
            if (!string.IsNullOrEmpty(_smartObjType)) item.SmartObjType = _smartObjType;
            item.IsUnique = _isUnique;
            return item as T;
        }

        protected override void Dispose(bool disposing)
        {
            // The K2Field is disposed only on an explicit dispose, but the fields are set to null
            // on both paths before the base class runs.
            if (disposing && _defaultValue != null)
                _defaultValue.Dispose();
            _defaultValue = null;
            _propertyType = null;
            _smartObjType = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList
        {
            get 
            {
                return null;
            }
        }
    }
}
