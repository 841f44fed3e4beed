using System.ComponentModel.Design.Serialization;
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel.Design;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.Framework.Design
{
    /// <summary>
    /// Implements a custom ComponentSerializationService that uses a custom serialization store
    /// </summary>
    internal class ComponentSerializationService : System.ComponentModel.Design.Serialization.ComponentSerializationService, IDisposable
    {
        private IServiceProvider _serviceProvider;
        private bool _isDisposed;
        
        /// <summary>
        /// Creates an instance of a ComponentSerializationService
        /// </summary>
        /// <param name="serviceProvider">IServiceProvider</param>
        public ComponentSerializationService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Creates an instance of a custom serialization store to which the caller can then serialize components. 
        /// </summary>
        /// <returns>a new instance of <c>SerializationStore</c></returns>
        public override System.ComponentModel.Design.Serialization.SerializationStore CreateStore()
        {
            // The store keeps this provider and asks it for the IReferenceService when serializing
            // and deserializing, so a disposed service hands out stores that cannot resolve names.
            return new SerializationStore(_serviceProvider);
        }

        /// <summary>
        /// Instantiates the objects contained in the given serialization store.
        /// </summary>
        public override ICollection Deserialize(System.ComponentModel.Design.Serialization.SerializationStore store, IContainer container)
        {
            // Only the container-less overload and DeserializeTo are supported; callers that pass
            // a container here always get NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Instantiates the objects contained in the given serialization store. 
        /// </summary>
        public override ICollection Deserialize(System.ComponentModel.Design.Serialization.SerializationStore store)
        {
            if (store == null)
                throw new ArgumentNullException("store");
            
            // A store created by another serialization service cannot be read here, because the
            // captured items live only in this store type.
            SerializationStore customStore = store as SerializationStore;
            if (!(store is SerializationStore))
                throw new InvalidOperationException(Resources.ErrorInvalidStoreSerializationStoreExpected);
            
            // Objects come back as new instances; members recorded with SerializeMember are
            // applied to existing objects found by their identifier and are not part of the
            // returned collection.
            return customStore.Deserialize();

        }
        
        /// <summary>
        /// Instantiates all the objects in a serialization store and places them in the given container.
        /// </summary>
        public override void DeserializeTo(System.ComponentModel.Design.Serialization.SerializationStore store, IContainer container, bool validateRecycledTypes, bool applyDefaults)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            if (container == null)
                throw new ArgumentNullException("container");
            
            SerializationStore customStore = store as SerializationStore;
            if (!(store is SerializationStore))
                throw new InvalidOperationException(Resources.ErrorInvalidStoreSerializationStoreExpected);
            
            // A container that is not a PersistableContainerObject arrives as null, and the store
            // records the resulting failure in its Errors collection instead of throwing.
            customStore.DeserializeTo(container as PersistableContainerObject);
        }

        /// <summary>
        /// Creates a new serialization store and populates it from the given stream. 
        /// </summary>
        /// <returns>a new serialization store</returns>
        public override System.ComponentModel.Design.Serialization.SerializationStore LoadStore(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            // The cast holds because CreateStore always returns this store type.
            SerializationStore store = (SerializationStore)this.CreateStore();
            // Load reads from the start of the stream, so the stream must be seekable; a load
            // failure is recorded in the store's Errors, not thrown.
            store.Load(stream);

            return store;
        }

        /// <summary>
        /// Serializes the given object and stores it in the specified serialization store. The serialized object will be serialized as relative to its default context. 
        /// </summary>
        public override void Serialize(System.ComponentModel.Design.Serialization.SerializationStore store, object value)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            if (value == null)
                throw new ArgumentNullException("value");

            SerializationStore customStore = store as SerializationStore;

            if (!(store is SerializationStore))
                throw new InvalidOperationException(Resources.ErrorInvalidStoreSerializationStoreExpected);

            // Values that are not PersistableObject instances are not stored; the failure lands in
            // the store's Errors collection.
            customStore.Serialize(value);
        }

        /// <summary>
        /// Serializes the given object and stores it in the specified serialization store. The serialized object will be serialized as absolute to its default context.
        /// </summary>
        public override void SerializeAbsolute(System.ComponentModel.Design.Serialization.SerializationStore store, object value)
        {
            // Relative and absolute serialization are handled the same way, because items are
            // always identified by their unique identifier.
            this.Serialize(store, value);
        }

        /// <summary>
        /// Serializes the given object's members and stores them in the specified serialization store. The serialized members will be serialized as relative to their default context.
        /// </summary>
        public override void SerializeMember(System.ComponentModel.Design.Serialization.SerializationStore store, object owningObject, MemberDescriptor member)
        {
           // Relative and absolute member serialization share one path for the same reason.
           this.SerializeMemberAbsolute(store, owningObject, member);
        }

        /// <summary>
        /// Serializes the given object's members and stores them in the specified serialization store. The serialized members will be serialized as absolute to their default context.
        /// </summary>
        public override void SerializeMemberAbsolute(System.ComponentModel.Design.Serialization.SerializationStore store, object owningObject, MemberDescriptor member)
        {
            if (store == null)
                throw new ArgumentNullException("store");

            if (owningObject == null)
                throw new ArgumentNullException("owningObject");

            SerializationStore customStore = store as SerializationStore;

            if (!(store is SerializationStore))
                throw new InvalidOperationException(Resources.ErrorInvalidStoreSerializationStoreExpected);

            // A null member, or one that is not a PropertyDescriptor, fails inside the store with
            // a NullReferenceException.
            customStore.SerializeMember(owningObject, member);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Repeated calls do nothing, so Dispose can be called more than once.
            if (_isDisposed)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // After this the service cannot create working stores, because new stores receive a
            // null provider.
            _serviceProvider = null;
        }

        /// <summary>
        /// Gets whether a given instance has been disposed of, or not.
        /// </summary>
        public bool IsDisposed { get { return _isDisposed; } }
    }
}
