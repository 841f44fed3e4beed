/*
 * An exception type for failures while loading persistable objects. It carries the container being
 * loaded and, when known, the item, method name and requested property. It is also disposable:
 * Dispose drops every held reference once, and IsDisposed reports whether that has happened.
 */
namespace SourceCode.Framework
{
    using System;

    public class ObjectLoadException : TypeLoadException, IDisposable
    {
        private PersistableContainerObject _container;
        private PersistableObject _item;
        private bool _warning;
        private string _methodName;
        private string _fileName;
        private string _requestedProperty;

        private bool _isDisposed;

        /// <summary>
        /// Only this constructor sets FileName to an empty string; the other three leave it null,
        /// so readers of FileName must allow for both.
        /// </summary>
        public ObjectLoadException(PersistableContainerObject container, string message) : base(message)
        {
            _container = container;
            _warning = false;
            _fileName = string.Empty;
        }

        public ObjectLoadException(PersistableContainerObject container, string message, Exception innerException) : base(message, innerException)
        {
            _container = container;
        }

        public ObjectLoadException(PersistableContainerObject container, string message, string methodName, string requestedProperty) : base(message)
        {
            _container = container;
            _methodName = methodName;
            _requestedProperty = requestedProperty;
        }

        public ObjectLoadException(PersistableContainerObject container, string message, string methodName, string requestedProperty, Exception innerException) : base(message, innerException)
        {
            _container = container;
            _methodName = methodName;
            _requestedProperty = requestedProperty;
        }

        public bool Warning => _warning;

        public string FileName => _fileName;

        public PersistableObject Item
        {
            get { return _item; }
            // No constructor sets Item; it is assigned after construction by code in this assembly
            // or a subclass.
            protected internal set { _item = value; }
        }

        public PersistableContainerObject Container
        {
            get { return _container; }
            protected internal set { _container = value; }
        }

        /// <summary>
        /// Repeated calls return at once. Dispose(true) runs the virtual cleanup, finalization is
        /// suppressed, and the flag is set last.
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
        /// Clears the references whatever the disposing argument is; overrides need to call this to
        /// keep that cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _container = null;
            _item = null;
            _methodName = null;
            _fileName = null;
            _requestedProperty = null;
        }

        public bool IsDisposed => _isDisposed;
    }
}
