using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;
using SourceCode.Forms.Authoring;
using SourceCode.Logging;
using SourceCode.Runtime.Services.Forms.Services;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// Turns a deployed form or view model item back into its authoring object: the item's
    /// definition XML is loaded into a Form or View and the model's changes are applied on it
    /// through the form or view factory. One provider is kept per session data; the loaded
    /// objects stay until their definition is released.
    /// </summary>
    public sealed class MergeProvider : IDisposable
    {
        private readonly IFormsSessionData _formsSessionData;
        private readonly ILogger _logger;
        private readonly IDefinitionProvider _definitionProvider;
        private readonly IFormFactory _formFactory;
        private readonly IViewFactory _viewFactory;
        private readonly Dictionary<string, IBaseNamedObject> _instances = new Dictionary<string, IBaseNamedObject>(StringComparer.OrdinalIgnoreCase);
        private bool _disposed;

        internal MergeProvider(BaseService service, IFormsSessionData formsSessionData, ILogger logger, IModel model, IDefinitionProvider definitionProvider, IFormFactory formFactory, IViewFactory viewFactory, bool isSystem)
        {
            _formsSessionData = formsSessionData;
            _logger = logger;
            _definitionProvider = definitionProvider ?? throw new ArgumentNullException(nameof(definitionProvider));
            _formFactory = formFactory;
            _viewFactory = viewFactory;
        }

        /// <summary>
        /// The base type of the item (Form or View) picks the authoring type; any other throws.
        /// </summary>
        public IBaseNamedObject Merge(ComplexType complexType)
        {
            if (_disposed) throw new ObjectDisposedException(GetType().FullName);
            if (complexType == null) throw new ArgumentNullException(nameof(complexType));

            IBaseNamedObject instance;
            if (_instances.TryGetValue(complexType.Name, out instance))
                return instance;

            var definition = _definitionProvider.GetDefinition(complexType);
            var baseTypeName = complexType.BaseType?.Name;

            if (baseTypeName == Constants.BaseTypes.FormBaseType.Name)
            {
                var form = new Form(definition);
                _formFactory.ApplyChanges(complexType, form);
                instance = form;
            }
            else if (baseTypeName == Constants.BaseTypes.ViewBaseType.Name)
            {
                var view = new View(definition);
                _viewFactory.ApplyChanges(complexType, view);
                instance = view;
            }
            else
            {
                throw new NotSupportedException(baseTypeName);
            }

            _instances[complexType.Name] = instance;
            _logger?.LogDebugInfo("MergeProvider", "Merge()", complexType.Name);

            return instance;
        }

        /// <summary>
        /// Drops the authoring object loaded for this item, if any, so the next merge reads the
        /// definition again.
        /// </summary>
        public bool TryDisposeDefinition(ComplexType complexType)
        {
            if (complexType == null || _disposed)
                return false;

            IBaseNamedObject instance;
            if (!_instances.TryGetValue(complexType.Name, out instance))
                return false;

            _instances.Remove(complexType.Name);
            (instance as IDisposable)?.Dispose();
            return true;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            foreach (var instance in _instances.Values)
                (instance as IDisposable)?.Dispose();

            _instances.Clear();
            _disposed = true;
        }
    }
}
