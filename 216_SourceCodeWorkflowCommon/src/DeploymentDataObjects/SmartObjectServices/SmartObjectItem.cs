/*
 * Describes one smart object through identity and naming strings, a service instance extension
 * name and extender type, and six child parts: category path, default methods, methods,
 * properties, associations and a service element. Each child is created empty the first time its
 * property is read, so reads never return null. Assigning null only makes the next read build a
 * fresh child. Explicit Dispose disposes or clears each child that exists and then drops all
 * references, while the finalizer path drops only the references and strings. ServiceItem disposes
 * every SmartObjectItem it holds.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class SmartObjectItem : IDisposable 
    {
        #region Private Field Members
        private Guid _guid;
        private string _name;
        private string _displayname;
        private string _description;
        private string _serviceinstanceextendname;
        private string _serviceinstanceextendertype;

        private CategoryCollection _categorypathfromroot;
        private DefaultMethodItem _defaultmethods;
        private MethodCollection _methods;
        private PropertyCollection _properties;
        private AssociationCollection _associations;
        private ServiceElementItem _serviceelement;

        private bool _isDisposed;
        #endregion

        #region Construction
        /// <summary>
        /// Strings start as String.Empty; Guid keeps its default value and the six children stay
        /// null until first read.
        /// </summary>
        public SmartObjectItem()
        {
            Name = String.Empty;
            Displayname = String.Empty;
            Description = String.Empty;
            ServiceInstanceExtendName = string.Empty;
            ServiceInstanceExtenderType = string.Empty;
        }
        #endregion

        #region Properties
        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Displayname
        {
            get { return _displayname; }
            set { _displayname = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string ServiceInstanceExtendName
        {
            get { return _serviceinstanceextendname; }
            set { _serviceinstanceextendname = value; }
        }

        public string ServiceInstanceExtenderType
        {
            get { return _serviceinstanceextendertype; }
            set { _serviceinstanceextendertype = value; }
        }

        /// <summary>
        /// Like the five child properties below, a value assigned through the setter is stored as
        /// given; if it is shared with another holder, this object's Dispose still clears it.
        /// </summary>
        public CategoryCollection CategoryPathFromRoot
        {
            get
            {
                if (_categorypathfromroot == null) { CategoryPathFromRoot = new CategoryCollection(); }
                return _categorypathfromroot;
            }
            set { _categorypathfromroot = value; }
        }

        public DefaultMethodItem DefaultMethods
        {
            get
            {
                if (_defaultmethods == null) { DefaultMethods = new DefaultMethodItem(); }
                return _defaultmethods;
            }
            set { _defaultmethods = value; }
        }

        public MethodCollection Methods
        {
            get
            {
                if (_methods == null) { Methods = new MethodCollection(); }
                return _methods;
            }
            set { _methods = value; }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null) { Properties = new PropertyCollection(); }
                return _properties;
            }
            set { _properties = value; }
        }

        public AssociationCollection Associations
        {
            get
            {
                if (_associations == null) { Associations = new AssociationCollection(); }
                return _associations;
            }
            set { _associations = value; }
        }

        public ServiceElementItem ServiceElement
        {
            get
            {
                if (_serviceelement == null) { ServiceElement = new ServiceElementItem(); }
                return _serviceelement;
            }
            set { _serviceelement = value; }
        }
        #endregion

        #region Desctructor & Dispose
        /// <summary>
        /// Runs only when Dispose was skipped, and passes false so the child objects are left to
        /// their own finalizers.
        /// </summary>
        ~SmartObjectItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        /// <summary>
        /// Calls after the first one return at once because of _isDisposed.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Reads the backing fields rather than the properties, so children that were never read
        /// are not created during disposal. Item collections are disposed item by item and then
        /// cleared; the category list holds only strings, so it is just cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_categorypathfromroot != null) { _categorypathfromroot.Clear(); }
                if (_defaultmethods != null) { _defaultmethods.Dispose(); }
                // Each MethodItem is disposed in place, so an item still referenced by other code
                // is disposed for that code too.
                if (_methods != null)
                {
                    foreach (MethodItem item in _methods)
                    {
                        if (item != null) { item.Dispose(); }
                    }
                    _methods.Clear();
                }
                if (_properties != null)
                {
                    foreach (PropertyItem item in _properties)
                    {
                        if (item != null) { item.Dispose(); }
                    }
                    _properties.Clear();
                }
                if (_associations != null)
                {
                    foreach (AssociationItem item in _associations)
                    {
                        if (item != null) { item.Dispose(); }
                    }
                    _associations.Clear();
                }
                if (_serviceelement != null) { _serviceelement.Dispose(); }
            }
            // These assignments run on both paths. Because the getters test only for null and not
            // IsDisposed, reading a child property after Dispose builds a new empty child.
            _name = null;
            _displayname = null;
            _description = null;
            _serviceinstanceextendname = null;
            _serviceinstanceextendertype = null;
            _categorypathfromroot = null;
            _defaultmethods = null;
            _methods = null;
            _properties = null;
            _associations = null;
            _serviceelement = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
