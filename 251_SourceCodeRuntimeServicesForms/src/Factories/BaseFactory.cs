using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Forms.Factories
{
    /// <summary>
    /// Base for every factory: Generate turns an object into model items and ApplyChanges writes
    /// model items back. It also holds friendly error messages per item until Dispose.
    /// </summary>
    public abstract class BaseFactory<T> : IBaseFactory<T>
    {
        #region Imports

        /// <summary>
        /// These parts are imported by MEF. The view and form factories are used to route error
        /// messages to the factory that owns the failing item.
        /// </summary>
        [Import(typeof(SourceCode.Logging.ILogger))]
        internal ILogger Logger;

        [Import(typeof(SourceCode.Runtime.Services.Forms.IViewFactory))]
        internal IViewFactory ViewFactory;

        [Import(typeof(SourceCode.Runtime.Services.Forms.IFormFactory))]
        internal IFormFactory FormFactory;

        [Import(typeof(SourceCode.Runtime.Services.Forms.IFormsSessionCache))]
        internal IFormsSessionCache FormsSessionCache;

        #endregion Imports

        /// <summary>
        /// Messages are keyed by the item's namespace and name, so two items with the same name in
        /// different namespaces keep separate lists.
        /// </summary>
        private Dictionary<Tuple<string, string>, List<string>> _errorMessages;

        private IDictionary<Tuple<string, string>, List<string>> ErrorMessages
        {
            get
            {
                if (_errorMessages == null)
                {
                    _errorMessages = new Dictionary<Tuple<string, string>, List<string>>();
                }
                return _errorMessages;
            }
        }

        private bool _disposed;

        protected BaseFactory()
        {
        }

        public abstract void Generate(T instance, GetItemOptions options, ref GetItemResult itemResult);

        public abstract void ApplyChanges(ComplexType rootComplexType, T instance);

        #region Convenience methods

        /// <summary>
        /// An empty, null or unparsable value returns Guid.Empty. Unless handleParseFailure is
        /// false, the failure is also logged and a friendly message is stored.
        /// </summary>
        internal Guid TryParseGuid(ComplexType rootComplexType, BaseObject instance, string method, string propertyName, string value, bool handleParseFailure = true)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Guid result;
                if (Guid.TryParse(value, out result))
                {
                    return result;
                }
            }
            if (handleParseFailure)
            {
                HandleObjectPropertyInvalidError(rootComplexType, method, instance, propertyName, typeof(Guid).FullName, value);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Adds an error message to the error list specific to the current rootComplexType, namespace, and name.
        /// The error messages will remain available until Dispose is called.
        /// </summary>
        /// <param name="complexType">The rootComplexType being operated on.</param>
        /// <param name="message">The message to be stored.</param>
        public void AddErrorMessage(ComplexType complexType, string message)
        {
            var key = GetErrorMessageKey(complexType);

            if (!ErrorMessages.ContainsKey(key))
            {
                ErrorMessages[key] = new List<string>();
            }
            ErrorMessages[key].Add(message);

        }

        /// <summary>
        /// Retrieves all error messages for the specified rootComplexType, namespace, and name.
        /// The error messages will remain available until Dispose is called.
        /// </summary>
        /// <param name="complexType">The current rootComplexType being operated on</param>
        /// <returns>The list of strings with the saved error messages or an empty non-null List object.</returns>
        public List<string> GetErrorMessages(ComplexType complexType)
        {
            List<string> messages = null;
            if (_errorMessages != null)
            {
                var key = GetErrorMessageKey(complexType);
                _errorMessages.TryGetValue(key, out messages);
            }
            return messages ?? new List<string>();
        }

        /// <summary>
        /// Removes any error messages stored for the specified rootComplexType, namespace, and name.
        /// </summary>
        /// <param name="complexType">The current complexType being operated on</param>
        public void RemoveErrorMessages(ComplexType complexType)
        {
            // When the last key is removed the dictionary is set back to null, and the
            // ErrorMessages getter recreates it on the next add.
            if (_errorMessages != null && _errorMessages.Count > 0)
            {
                var key = GetErrorMessageKey(complexType);
                _errorMessages.Remove(key);
                if (_errorMessages.Count == 0)
                {
                    _errorMessages = null;
                }
            }
        }

        /// <summary>
        /// Returns a tuple containing the rootComplexType's namespace and name.
        /// </summary>
        /// <param name="complexType">The complexType to extract namespace and name from</param>
        /// <returns>A tuple containing the rootComplexType's namespace and name</returns>
        private Tuple<string, string> GetErrorMessageKey(ComplexType complexType)
        {
            return Tuple.Create(complexType.Namespace, complexType.Name);
        }

        #endregion

        #region Throw exceptions

        private void HandleObjectPropertyInvalidError(ComplexType rootComplexType, string methodName, BaseObject instance, string propertyName, string expectedType, string value)
        {
            // A null value is shown as "NULL" in the logged message.
            var propertyValue = value ?? "NULL";
            var typeName = instance.GetType().Name;
            // Items without a base type are named "item" in the message.
            var typeNameNoNamespace = rootComplexType.BaseType == null ? "item" : rootComplexType.BaseType.Name;
            var exceptionMessage = String.Format(Properties.Resources.LoggingExceptionPropertyNotOfType, typeName, propertyName, expectedType, typeNameNoNamespace, rootComplexType.Name, propertyValue);
            Logger.LogErrorInfo("EventingMappingFactory", methodName, exceptionMessage);
            var friendlyMessage = String.Format(Properties.Resources.FriendlyExceptionPropertyNotOfType, propertyName, rootComplexType.DisplayName);
            // A friendly message is stored only for view and form items; for items in any other
            // namespace it is logged and then dropped.
            if (rootComplexType.Namespace == "urn:SourceCode/SmartForms/View") ViewFactory.AddErrorMessage(rootComplexType, friendlyMessage);
            if (rootComplexType.Namespace == "urn:SourceCode/SmartForms/Form") FormFactory.AddErrorMessage(rootComplexType, friendlyMessage);
        }

        #endregion

        #region IDisposable Implemenation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            // Stored messages are dropped after the virtual Dispose has run, so anything left is
            // gone once the factory is disposed.
            _errorMessages = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
