using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Configuration;
using SourceCode.SmartObjects.Authoring;
using System.Collections;

namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// Designer for one property row. Each bindable member reads and writes straight through to the
    /// wrapped SmartObjectGridViewProperty.
    /// </summary>
    public class PropertyRowItemDesigner : IDesigner, IDesignerFilter, INotifyPropertyChanged
    {
        private SmartObjectGridViewProperty _property;
        private bool _isDisposed;

        public event PropertyChangedEventHandler PropertyChanged;
        #region -[Properties]-
        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string Name
        {
            get { return _property.Name; }
            // The setters raise no PropertyChanged; only Initialize does.
            set
            {
                _property.Name = value;
            }
        }
        /// <summary>
        /// Gets or sets the display name of the property.
        /// </summary>
        /// <value>The display name of the property.</value>
        public string DisplayName
        {
            // DisplayName and Description go through MetaData, so MetaData must not be null.
            get { return _property.MetaData.DisplayName; }
            set
            {
                _property.MetaData.DisplayName = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the property.
        /// </summary>
        /// <value>The description of the property.</value>
        public string Description
        {
            get { return _property.MetaData.Description; }
            set
            {
                _property.MetaData.Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the property.
        /// </summary>
        /// <value>The type of the property.</value>
        public PropertyDefinitionType Type
        {
            get { return _property.Type; }
            set
            {
                _property.Type = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property is unique.
        /// </summary>
        /// <value><c>true</c> if this instance is unique; otherwise, <c>false</c>.</value>
        public bool IsUnique
        {
            get { return _property.IsUnique; }
            set
            {
                _property.IsUnique = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property is available to smartbox.
        /// </summary>
        /// <value><c>true</c> if this instance is smart box property; otherwise, <c>false</c>.</value>
        public bool IsSmartBoxProperty
        {
            get { return _property.IsSmartBoxProperty; }
            set
            {
                _property.IsSmartBoxProperty = value;
            }
        }
        #endregion

        /// <summary>
        /// Notify that the provider of this notification has changed the specified property
        /// </summary>
        /// <param name="property">The name of the property that has changed</param>
        private void NotifyChange(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #region IDesigner methods

        public IComponent Component
        {
            get { return _property; }
        }

        public void DoDefaultAction()
        {
            //there is no default action
        }

        public void Initialize(IComponent component)
        {
            // The component must be a SmartObjectGridViewProperty. Any other type leaves _property
            // null, and every member above then throws.
            _property = component as SmartObjectGridViewProperty;
            // All six bound names are raised after the swap so bindings re-read from the new
            // property. The strings must match the member names exactly.
            NotifyChange("Name");
            NotifyChange("DisplayName");
            NotifyChange("Description");
            NotifyChange("Type");
            NotifyChange("IsUnique");
            NotifyChange("IsSmartBoxProperty");
        }

        public DesignerVerbCollection Verbs
        {
            get
            {
                return new DesignerVerbCollection();
            }
        }

        #endregion

        #region IDesignerFilter Methods

        void IDesignerFilter.PostFilterAttributes(IDictionary attributes)
        {
        }

        void IDesignerFilter.PostFilterEvents(IDictionary events)
        {
            //do not allow any events to surface in the properties window.
            events.Clear();
        }

        /// <summary>
        /// Uses the same "FilterProperties" switch as the definition designer, but this row also
        /// keeps DisplayName. For example, Name, DisplayName and Type become Name and DisplayName.
        /// </summary>
        void IDesignerFilter.PostFilterProperties(IDictionary properties)
        {
            //this little bit is used to enable testcases to make sure that it is returning the correct 
            //properties. 
            if ((ConfigurationManager.AppSettings["FilterProperties"] != null))
                return;

            //filter all properties except for Name, Metadata and DisplayName
            var removeList = new List<string>();

            // Removal is deferred to a second loop because the dictionary cannot change during
            // enumeration. Keys must be strings.
            foreach (DictionaryEntry entry in properties)
            {
                if (string.Compare((string)entry.Key, "Name", StringComparison.CurrentCultureIgnoreCase) != 0 &&
                    string.Compare((string)entry.Key, "Metadata", StringComparison.CurrentCultureIgnoreCase) != 0 && string.Compare((string)entry.Key, "DisplayName", System.StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    removeList.Add((string)entry.Key);
                }
            }

            foreach (string entry in removeList)
            {
                properties.Remove(entry);
            }
        }

        void IDesignerFilter.PreFilterAttributes(IDictionary attributes)
        {
            //We are not using this one.
        }

        void IDesignerFilter.PreFilterEvents(IDictionary events)
        {
            //We are not using this one.
        }

        void IDesignerFilter.PreFilterProperties(IDictionary properties)
        {
            //We are not using this one.
        }

        #endregion

        #region IDisposable methods

        ~PropertyRowItemDesigner()
        {
            Dispose(false);
            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Only the reference is dropped. The wrapped property itself is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _property = null;
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        #endregion
    }
}
