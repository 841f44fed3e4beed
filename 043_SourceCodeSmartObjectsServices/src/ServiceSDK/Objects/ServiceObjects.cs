/*
 * Holds the service objects of a ServiceInstance and keeps each member's Parent pointing back at
 * this collection. Members can come from scanning an assembly, from Add, or from Create. Create
 * returns an existing equal object, merging the candidate into it when a factory supplied the
 * candidate, or otherwise adds the new one. Add and Insert reject an object that
 * ServiceObject.Equals finds already present, with ArgumentException. Add, Create and Merge share
 * one lock. When reading XML, a serializer is chosen per element from its Class attribute, so
 * elements can be read as derived ServiceObject types; writing uses the base serializer for each
 * member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
    [XmlRoot("objects")]
    public sealed class ServiceObjects : MarshalByRefObject, IEnumerable<ServiceObject>, IXmlSerializable
    {
        /// <summary>
        /// Owning instance; the cloning constructor sets it, while Add and the indexers do not.
        /// </summary>
        private ServiceInstance _parent;
        private List<ServiceObject> _objects;

        public ServiceObjects() : this(new List<ServiceObject>())
        {
        }

        public ServiceObjects(List<ServiceObject> objects)
        {
            // A null list becomes empty. A supplied list is kept by reference, and its items only
            // get their Parent set when they are read through the int indexer.
            _objects = objects ?? new List<ServiceObject>();
        }

        public ServiceObjects(Assembly assembly) : this(assembly, false)
        {            
        }

        public ServiceObjects(Assembly assembly, bool inhert) : this()
        {
            // Every type in the assembly is wrapped, but one is added only if the ServiceObject
            // constructor filled at least one of name, metadata, properties or methods. GetTypes
            // can throw ReflectionTypeLoadException, and Add throws on an object equal to one
            // already added.
            foreach (Type type in assembly.GetTypes())
            {
                var serviceObjectType = new ServiceObject(type, inhert);
                if (serviceObjectType.Name != null || serviceObjectType.MetaData != null || serviceObjectType.Properties != null || serviceObjectType.Methods != null)
                    Add(serviceObjectType);
            }
        }

        internal ServiceObjects(ServiceObjects progenitor, ServiceInstance parent)
        {
            if (progenitor == null)
                throw new System.ArgumentNullException("progenitor");

            this._parent = parent;

            if (progenitor._objects != null)
            {
                // Each member is deep-cloned with the new collection as its parent, so the copy
                // shares no ServiceObject with the source. A null source list leaves this one
                // null.
                _objects = new List<ServiceObject>(progenitor._objects.Count);
                foreach (ServiceObject obj in progenitor._objects)
                    _objects.Add(obj.DeepClone(this));
            }
        }

        public ServiceInstance Parent
        {
            get { return this._parent; }
            set { this._parent = value; }
        }

        public int Capacity
        {
            get { return this._objects.Capacity; }
        }

        public int Count
        {
            get { return this._objects.Count; }
        }

        public ServiceObject this[int index]
        {
            get
            {
                // Members that arrived without a parent, for example through the list constructor,
                // get this collection assigned lazily on first read.
                var value = this._objects[index];
                if (value != null && value.Parent == null)
                    value.Parent = this;
                return this._objects[index];
            }
            set
            {
                if (value != null)
                    value.Parent = this;
                this._objects[index] = value;
            }
        }

        public ServiceObject this[string name]
        {
            // A missing name makes IndexOf return -1, which makes the int indexer throw
            // ArgumentOutOfRangeException. The lookup probes with version string.Empty, so whether
            // an object with a version matches depends on ServiceObject.Equals.
            get { return this[IndexOf(name)]; }
            set { this[IndexOf(name)] = value; }
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(string name)
        {
            Add(new ServiceObject(name));
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(string name, string version)
        {
            Add(new ServiceObject(name, version));
        }

        [Obsolete("Add is obsolete, consider using the Create factory instead.")]
        public void Add(ServiceObject obj)
        {
            // Uses the same lock as Create. Create calls Add while already holding it, which works
            // because a lock can be re-entered on the same thread.
            lock (_createLock)
            {
                if (_objects == null)
                    _objects = new List<ServiceObject>();

                if (obj != null)
                {
                    if (!_objects.Contains(obj))
                    {
                        obj.Parent = this;
                        _objects.Add(obj);
                    }
                    else
                        throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ServiceObject, obj.Name));
                }
            }
        }

        public ServiceObject Create(ServiceObject template)
        {
            // The template itself, not a copy, becomes the member when no equal one exists;
            // otherwise it is merged into the existing one.
            return Create(template.Name, template.Version, () => template);
        }

        public ServiceObject Create(string name, Func<ServiceObject> factory = null)
        {
            return Create(name, string.Empty, factory);
        }

        public ServiceObject Create(string name, string version, Func<ServiceObject> factory = null)
        {
            // Only the name is checked here. With a factory, the returned object decides equality,
            // so the name passed in need not be that object's name.
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentNullException("name");

            lock (_createLock)
            {
                if (_objects == null)
                    _objects = new List<ServiceObject>();

                // The candidate is built before the search so that equality is decided by
                // ServiceObject.Equals on a whole object.
                var service = (factory == null) ? new ServiceObject(name, version) : factory();

                foreach (var test in _objects)
                    if (test.Equals(service))
                    {
                        // Without a factory the candidate holds only a name and version, so
                        // nothing is merged and the existing member is returned unchanged.
                        if (factory != null)
                            test.Merge(service);

                        return test;
                    }

                Add(service);
                return service;
            }
        }

        public void Merge(ServiceObjects source)
        {
            // A null source is ignored rather than rejected.
            if (source == null)
                return;

            lock (_createLock)
            {
                if (_objects == null)
                    _objects = new List<ServiceObject>();

                // The callback folds an object from source into its counterpart here through
                // ServiceObject.Merge; how pairs are formed is up to the Merge extension on List.
                _objects.Merge(source._objects, (x, y) => x.Merge(y));
            }
        }

        public bool Contains(string name)
        {
            // A throwaway ServiceObject serves as the probe for Equals; nothing is added.
            return this._objects.Contains(new ServiceObject(name));
        }

        public bool Contains(string name, string version)
        {
            return this._objects.Contains(new ServiceObject(name, version));
        }

        public void Clear()
        {
            this._objects.Clear();
        }

        public int IndexOf(string name)
        {
            return IndexOf(name, 0);
        }

        public int IndexOf(string name, int index)
        {
            // Searches from index to the end of the list: with 5 members and index 2, the count is
            // 3.
            return IndexOf(name, index, this.Count - index);
        }

        public int IndexOf(string name, int index, int count)
        {
            return IndexOf(name, string.Empty, index, count);
        }

        public int IndexOf(string name, string version)
        {
            return IndexOf(name, version, 0);
        }

        public int IndexOf(string name, string version, int index)
        {
            return IndexOf(name, version, index, this.Count - index);
        }

        public int IndexOf(string name, string version, int index, int count)
        {
            return IndexOf(new ServiceObject(name, version), index, count);
        }

        public int IndexOf(ServiceObject obj)
        {
            return this._objects.IndexOf(obj);
        }

        public int IndexOf(ServiceObject obj, int index)
        {
            return this._objects.IndexOf(obj, index);
        }

        public int IndexOf(ServiceObject obj, int index, int count)
        {
            return this._objects.IndexOf(obj, index, count);
        }

        public void Insert(int index, string name)
        {
            Insert(index, new ServiceObject(name));
        }

        public void Insert(int index, string name, string version)
        {
            Insert(index, new ServiceObject(name, version));
        }

        public void Insert(int index, ServiceObject obj)
        {
            obj.Parent = this;

            if (_objects == null)
                _objects = new List<ServiceObject>();

            // Rejects duplicates the same way Add does, but without taking the lock.
            if (!_objects.Contains(obj))
                this._objects.Insert(index, obj);
            else
                throw new ArgumentException(string.Format(ServiceResource.ErrorContainsKey, ServiceLookupResource.ServiceObject, obj.Name));
        }

        public void Remove(string name)
        {
            // Names are compared ordinally and ignoring case, independent of Equals, and every
            // match is removed. The i-- re-checks the slot the next item shifts into. With [A, a,
            // B] and name "A", both A and a are removed and B stays.
            for (int i = 0; i < _objects.Count; i++) if (string.Equals(_objects[i].Name, name, StringComparison.OrdinalIgnoreCase)) _objects.RemoveAt(i--);
        }

        public void Remove(ServiceObject obj)
        {
            this._objects.Remove(obj);
        }

        /// <summary>
        /// Produces an independent copy attached to the given instance, with every member cloned
        /// and parented to the new collection.
        /// </summary>
        internal ServiceObjects DeepClone(ServiceInstance parent)
        {
            return new ServiceObjects(this, parent);
        }

        public IEnumerator<ServiceObject> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates an array snapshot, so changes to the collection do not disturb this
            // iteration.
            return ((IEnumerable)_objects.ToArray()).GetEnumerator();
        }

        private readonly object _createLock = new object();

        public XmlSchema GetSchema()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public void ReadXml(XmlReader reader)
        {
            // If the reader is not at an objects element, nothing is consumed.
            if (reader.IsStartElement(ServiceLookupResource.Objects))
            {
                if (!reader.IsEmptyElement)
                {
                    // After the wrapper's start tag, object children are read until some other
                    // node appears; ReadEndElement then expects the closing objects tag.
                    reader.ReadStartElement(ServiceLookupResource.Objects);
                    var serializer = SerializerCache.Instance.GetSerializer<ServiceObject>();
                    var serializerType = typeof(ServiceObject);
                    while (reader.IsStartElement(ServiceLookupResource.Object))
                    {
                        // Only an object element that is empty and has no attributes is skipped.
                        if (!reader.IsEmptyElement || reader.AttributeCount != 0)
                        {
                            Type objectType = null;
                            var typeName = reader.GetAttribute(ServiceLookupResource.Class);
                            // A Class attribute naming another type switches to that type's
                            // serializer if the type loads and derives from ServiceObject. An
                            // unknown or unrelated type leaves the base serializer in use.
                            if (typeName != null && typeName != serializerType.AssemblyQualifiedName)
                            {
                                // Passing false makes an unresolvable name return null instead of
                                // throwing.
                                objectType = Type.GetType(typeName, false);
                                if (objectType != null && !typeof(ServiceObject).IsAssignableFrom(objectType))
                                    objectType = null;
                                if (serializerType != objectType)
                                {
                                    if (objectType != null)
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer(objectType.TypeHandle);
                                        serializerType = objectType;
                                    }
                                    else if (serializerType != typeof(ServiceObject))
                                    {
                                        serializer = SerializerCache.Instance.GetSerializer<ServiceObject>();
                                        serializerType = typeof(ServiceObject);
                                    }
                                }
                            }

                            // Deserialize consumes the whole element, so the loop continues at the
                            // next sibling. Add throws if an equal object was already read.
                            Add((ServiceObject)serializer.Deserialize(reader));
                            // Resetting to the base serializer ensures an element without a Class
                            // attribute is never read with the previous element's derived type.
                            if (serializerType != typeof(ServiceObject))
                            {
                                serializerType = typeof(ServiceObject);
                                serializer = SerializerCache.Instance.GetSerializer<ServiceObject>();
                            }
                        }
                        else
                            reader.Skip();                            
                    }
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Each non-null member is written through the base ServiceObject serializer; the
            // enclosing objects element is written by the caller.
            if (_objects != null)
            {
                var serializer = SerializerCache.Instance.GetSerializer<ServiceObject>();
                var serviceObjects = GetEnumerator();
                while (serviceObjects.MoveNext())
                    if (serviceObjects.Current != null)
                        serializer.Serialize(writer, serviceObjects.Current);
            }
        }
    }
}
