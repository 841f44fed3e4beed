/*
 * Acts as the design-time designer for a SmartObjectGridViewMethod component. Initialize stores
 * the component and raises change notifications, after which DisplayName and ServiceMethods read
 * through to it. It also trims what a property grid shows: all events are cleared, and unless the
 * FilterProperties app setting exists, every property except Name, Metadata and DisplayName is
 * removed. Initialize must run before either property is read, since both dereference the stored
 * method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Configuration;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.VisualDesigners
{
    [DesignTimeVisible(false)]
    public class MethodRowItemDesigner : IDesigner, IDisposable, IDesignerFilter, INotifyPropertyChanged
    {
        #region Private Fields

        private SmartObjectGridViewMethod _method;
        /// <summary>
        /// Lets Dispose return early on repeat calls, and is reported through IsDisposed.
        /// </summary>
        private bool _isDisposed;

        #endregion Private Fields

        #region Construction/ Disposal

        public MethodRowItemDesigner()
        {

        }

        ~MethodRowItemDesigner()
        {
            // The finalizer path passes false, but Dispose(bool) does the same thing either way:
            // it drops the stored method reference.
            Dispose(false);

            _isDisposed = true;
        }

        public void Dispose()
        {
            if (_isDisposed)
                return;

            Dispose(true);

            // After an explicit dispose, the finalizer is suppressed, so Dispose(bool) does not
            // run a second time.
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the reference is released; the component itself is not disposed here. After
            // this, DisplayName and ServiceMethods throw NullReferenceException.
            _method = null;
        }

        #endregion Construction/ Disposal

        #region Public properties

        [DisplayName("DisplayName"), Description("DisplayName")]
        public string DisplayName
        {
            // Reads through to the component's metadata, so this throws if Initialize was not
            // given a SmartObjectGridViewMethod.
            get { return _method.MetaData.DisplayName; }
            set { _method.MetaData.DisplayName = value; }
        }

        [Browsable(false)]
        public SmartObjectGridViewServiceMethodCollection ServiceMethods
        {
            get { return _method.ServiceMethods; }
        }

        #endregion Public properties

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyChange(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion INotifyPropertyChanged Members

        #region IDesigner Members

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public IComponent Component
        {
            get
            {
                return _method;
            }
        }

        public void DoDefaultAction()
        {
            // Nothing to do
        }

        public void Initialize(IComponent component)
        {
            // A component of any other type yields null here rather than an exception, and the
            // properties then fail when accessed.
            _method = component as SmartObjectGridViewMethod;

            // Tells listeners that both exposed properties now reflect the new component.
            NotifyChange("DisplayName");
            NotifyChange("ServiceMethods");
        }

        public DesignerVerbCollection Verbs
        {
            // A new empty collection is returned on each read, so this designer offers no verbs.
            get { return new DesignerVerbCollection(); }
        }

        #endregion IDesigner Members

        #region IDesignerFilter Members

        void IDesignerFilter.PostFilterAttributes(IDictionary attributes)
        {
            // Nothing to do
        }

        void IDesignerFilter.PostFilterEvents(IDictionary events)
        {
            // Removes every event, so none appear at design time.
            events.Clear();
        }

        void IDesignerFilter.PostFilterProperties(IDictionary properties)
        {
            // Any value for the FilterProperties setting, even an empty one, skips the filtering
            // and leaves all properties visible.
            if (ConfigurationManager.AppSettings["FilterProperties"] != null)
                return;

            // Keys are collected first because removing entries while enumerating the dictionary
            // would invalidate the enumerator.
            List<string> toBeRemove = new List<string>();

            foreach (DictionaryEntry dict in properties)
            {
                // The comparison ignores case, so for keys Name, Size and displayname, only Size
                // is removed. The casts assume every key is a string.
                if (String.Compare((string)dict.Key, "Name", StringComparison.CurrentCultureIgnoreCase) != 0 &&
                    String.Compare((string)dict.Key, "Metadata", StringComparison.CurrentCultureIgnoreCase) != 0 &&
                    String.Compare((string)dict.Key, "DisplayName", StringComparison.CurrentCultureIgnoreCase) != 0)
                {
                    toBeRemove.Add((string)dict.Key);
                }
            }

            foreach (string prop in toBeRemove)
                properties.Remove(prop);
        }

        void IDesignerFilter.PreFilterAttributes(IDictionary attributes)
        {
            // Nothing to do
        }

        void IDesignerFilter.PreFilterEvents(IDictionary events)
        {
            // Nothing to do
        }

        void IDesignerFilter.PreFilterProperties(IDictionary properties)
        {
            // Nothing to do
        }

        #endregion IDesignerFilter Members
    }
}
