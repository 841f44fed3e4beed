using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// Provides a service for obtaining the Component, Name, or GUID associated with a given object
    /// </summary>
    internal class ReferenceService : System.ComponentModel.Design.IReferenceService, IDisposable
    {
        /// <summary>
        /// The wrapped service handles every reference that is not a PersistableObject.
        /// </summary>
        private IReferenceService _service;
        private IServiceProvider _provider;

        /// <summary>
        /// Creates an instance of a ReferenceService
        /// </summary>
        public ReferenceService(IServiceProvider provider, IReferenceService service)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            _service = service;
            _provider = provider;
        }

        /// <summary>
        /// Gets the IComponent associated with the specified reference object.
        /// </summary>
        /// <param name="reference"> a reference to the component you wish to retrieve. This may be an object that implements an IComponent, a name, or some other mechanism the IReferenceService understands as a reference to a component, or null to retrieve a reference to the base component.</param>
        /// <returns>The <c>IComponent</c> whose identifying reference object is reference, or null if reference could not be resolved.</returns>
        public IComponent GetComponent(object reference)
        {
            // PersistableObject instances resolve to themselves, without a lookup in the wrapped
            // service.
            if (reference is PersistableObject)
            {
                return reference as IComponent;
            }

            return this._service.GetComponent(reference);
        }

        /// <summary>
        /// Gets the name of the component associated with the specified reference object.
        /// </summary>
        /// <param name="reference">A reference to the component whose name you wish to retrieve.</param>
        /// <returns>The name assigned to reference, or null if reference does not have an associated name.</returns>
        public string GetName(object reference)
        {
            string name = string.Empty;

            if (reference is PersistableObject)
            {
                // The name of a PersistableObject is its Guid in the default "D" format.
                // SerializationStore stores this text and later passes it back to GetReference.
                name = ((PersistableObject)reference).Guid.ToString();
            }
            else if (reference == null)
            {
                // A null reference maps to the empty Guid text. SerializationStore treats that
                // text as "no object".
                Guid emptyGuid = Guid.Empty;
                return emptyGuid.ToString();
            }
            else
            {
                name = this._service.GetName(reference);
            }

            return name;
        }

        /// <summary>
        /// Gets the reference object for the given string, if the string is a reference, or otherwise returns null to indicate the string is not a reference.
        /// </summary>
        /// <param name="guid">A string containing an encoded reference to an object.</param>
        /// <returns> the object represented by guid, or null if no object is represented by guid.</returns>
        public object GetReference(string guid)
        {
            Guid _guid = Guid.Empty;

            if (string.IsNullOrEmpty(guid))
                return null;

            // Text that is not a valid Guid is resolved by the wrapped service.
            try
            {
                _guid = new Guid(guid);
            }
            catch { return this._service.GetReference(guid); }

            IDesignerHost host = _provider.GetService(typeof(IDesignerHost)) as IDesignerHost;

            // When the root is a persistable container, the search stays inside the design tree.
            // Null is returned when nothing matches, and the wrapped service is not consulted.
            if (host != null && host.RootComponent is PersistableContainerObject)
            {
                PersistableObject result = null;

                // The foreach visits every component in the host container, of any type.
                foreach (IComponent item in host.Container.Components)
                {
                    // Only persistable containers are searched; the deep search stops at the first
                    // match.
                    if (item is PersistableContainerObject)
                        result = ((PersistableContainerObject)item).FindChild(_guid, true);

                    if (result != null)
                        break;
                }

                return result;
            }

            // Calls the wrapped service when there is no designer host or the root is not a
            // persistable container.
            return this._service.GetReference(guid);
        }


        /// <summary>
        /// Gets all reference objects of the specified base type.
        /// </summary>
        /// <param name="baseType">The base type of the references you are looking for.</param>
        /// <returns>An array containing all the references of the specified type that currently exist.</returns>
        public object[] GetReferences(Type baseType)
        {
            return this._service.GetReferences(baseType);
        }

        /// <summary>
        /// Gets all reference objects in the system.
        /// </summary>
        /// <returns>An array containing all of the currently existing references.</returns>
        public object[] GetReferences()
        {
            return this._service.GetReferences();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting managed resources.
        /// </summary>
        public void Dispose()
        {
            _service = null;
            _provider = null;
            // Only the references are dropped; the wrapped service itself is not disposed here.
            GC.SuppressFinalize(this);
        }
    }
}
