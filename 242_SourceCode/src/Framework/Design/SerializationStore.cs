/*
 * Records design-time objects and single property values as serializable entries, writes them to
 * streams and reads them back with BinaryFormatter, and rebuilds live objects from them. Serialize
 * and SerializeMember append entries: SaveItemData holds a whole PersistableObject as bytes with
 * its container name and list index, while MemberData holds one property value inline, as saved
 * bytes, or as a Guid reference. Save persists only the item list, and Load copies a read store's
 * items into this instance. Deserialize and DeserializeTo walk the entries in order and resolve
 * names through the IReferenceService from the service provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Runtime.Serialization;
using System.IO;
using System.ComponentModel.Design;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.Framework.Design
{
    using SerializationInfo = System.Runtime.Serialization.SerializationInfo;

    /// <summary>
    /// A Data structure that encapsulates a processes serialized state. 
    /// </summary>
    [Serializable]
    public sealed class SerializationStore : System.ComponentModel.Design.Serialization.SerializationStore, ISerializable
    {
        /// <summary>
        /// Supplies the IReferenceService used to name objects when adding and to resolve names
        /// when deserializing; only the IServiceProvider constructor sets it, so after the
        /// parameterless or deserialization constructor it is null.
        /// </summary>
        private IServiceProvider _serviceProvider;
        /// <summary>
        /// Exceptions caught while adding, saving, loading and in DeserializeTo are collected here
        /// and exposed through Errors; GetObjectData does not write it, so a store read back from a
        /// stream starts with an empty list.
        /// </summary>
        private List<Exception> _errors;

        /// <summary>
        /// Indicates if the current serialization store has been closed.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// Contains individual items to be serialized
        /// </summary>
        private List<StoreData> _items;

        /// <summary>
        /// Constant string representing an empty value
        /// </summary>
        private readonly string EmptyGuid;

        /// <summary>
        /// Creates an instance of a SerializationStore class.
        /// </summary>
        public SerializationStore()
        {
            // Text form of Guid.Empty, used by DeserializeTo to recognise a reference entry
            // holding the empty Guid; that comparison ignores case.
            Guid empty = Guid.Empty;
            EmptyGuid = empty.ToString();

            // Both lists start empty, so a new store reports IsEmpty and has no Errors.
            _errors = new List<Exception>();
            _items = new List<StoreData>();
            _isClosed = false;
        }

        /// <summary>
        /// Contains items serialized by a SerializationStore
        /// </summary>
        internal ISerializable[] Items 
        {
            // Returns a new array copy of the entries, so callers cannot change the list through
            // it; after Save or DisposeItems the list is null and so is the result.
            get 
            { 
                if (_items != null)
                    return _items.ToArray();

                return null;
            }
        }

        /// <summary>
        /// Creates an instance of a SerializationStore class.
        /// </summary>
        private SerializationStore(SerializationInfo info, StreamingContext context)
        {
            // Run by BinaryFormatter when a saved store is read back; only the Items entry written
            // by GetObjectData is restored, while the error list starts fresh and the service
            // provider stays null.
            Guid empty = Guid.Empty;
            EmptyGuid = empty.ToString();

            _errors = new List<Exception>();
            _items = (List<StoreData>)info.GetValue("Items", typeof(List<ISerializable>));
        }

        /// <summary>
        /// Gets whether the current serialization store is empty, or not.
        /// </summary>
        public bool IsEmpty
        {
            // True when there is no list, as after Save or DisposeItems, or when nothing has been
            // added.
            get { return _items == null || _items.Count == 0; }
        }

        /// <summary>
        /// Creates an instance of a SerializationStore class.
        /// </summary>
        /// <param name="serviceProvider">IServiceProvider</param>
        public SerializationStore(IServiceProvider serviceProvider): this()
        {
            // This constructor makes the store usable for adding and deserializing, because those
            // paths query this provider for IReferenceService.
            this._serviceProvider = serviceProvider;
        }

        /// <summary>
        /// Closes the store.
        /// </summary>
        public override void Close()
        {
            // A second Close throws; once closed, Serialize refuses new objects, though
            // SerializeMember, Save and the deserialize methods do not check the flag.
            if (this._isClosed)
                throw new InvalidOperationException(Resources.ErrorSerializationStoreAlreadyClosed);

            this._isClosed = true;
        }

        /// <summary>
        /// Serializes a value to the store.
        /// </summary>
        /// <param name="value">value to serialize.</param>
        internal void Serialize(object value)
        {
            if (this._isClosed)
                throw new InvalidOperationException(Resources.ErrorSerializationStoreAlreadyClosed);

            // A value that is not a PersistableObject reaches AddObject as null and ends up as an
            // error in Errors rather than an exception to the caller.
            AddObject(value as PersistableObject);
        }

        /// <summary>
        /// Adds an object to the serialization store, adding associated information.
        /// </summary>
        private void AddObject(PersistableObject persistableObject)
        {
            // Failures here, including a null value, are recorded in Errors and no entry is added;
            // nothing is thrown to the caller.
            try
            {
                if (persistableObject == null)
                    throw new ArgumentNullException("persistableObject");
                    
                // A null service provider throws here and the exception is recorded; a provider
                // without IReferenceService makes the object be skipped with no entry and no
                // error.
                var referenceService = this._serviceProvider.GetService(typeof (IReferenceService)) as IReferenceService;

                if (referenceService != null)
                {
                    // An object with no Container keeps this empty container name in its entry.
                    string container = string.Empty;

                    string referenceName = referenceService.GetName(persistableObject);

                    // The container name is what Deserialize later passes to GetReference to find
                    // the owner of the rebuilt object.
                    if (persistableObject.Container != null)
                        container = referenceService.GetName(persistableObject.Container);

                    using (var provider = new SerializationInfoProvider())
                    {
                        using (var stream = new MemoryStream())
                        {
                            // Stays -1 when the object is not held in an IPersistableList;
                            // DeserializeTo then appends it rather than inserting at a position.
                            int index = -1;

                            // The object's full state is saved into the memory stream, and the
                            // stream's bytes become the entry's Data.
                            provider.Save(persistableObject, stream);

                            if (persistableObject.ContainedList is IPersistableList)
                            {
                                index = ((IPersistableList) persistableObject.ContainedList).IndexOf(persistableObject);
                            }

                            // After Save or DisposeItems the list is null, so it is recreated
                            // before the entry is added.
                            if (this._items == null)
                            {
                                _items = new List<StoreData>();
                            }

                            // For an object at position 2 of its list, the entry holds the
                            // container name, the object's name, 2 and the saved bytes.
                            this._items.Add(new SaveItemData(container, referenceName, index, stream.ToArray()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._errors.Add(ex);
            }
        }

        /// <summary>
        /// Gets a collection of error objects containing information about errors that occurred during serialization.
        /// </summary>
        public override ICollection Errors
        {
            get { return this._errors; }
        }

        /// <summary>
        /// Saves the store to a stream.
        /// </summary>
        public override void Save(Stream stream)
        {
            // BinaryFormatter calls GetObjectData, which writes only the item list; afterwards the
            // list is dropped, so a saved store is empty. A failure is recorded in Errors and
            // leaves the items in place.
            try
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                
                binaryFormatter.Serialize(stream, this);

                this._items = null;
            }
            catch (Exception ex)
            {
                this._errors.Add(ex);
            }
        }

        /// <summary>
        /// Loads a stream into the current serialization store.
        /// </summary>
        internal void Load(Stream stream)
        {
            try
            {
                // The stream is always read from its start whatever its current position; a stream
                // that cannot seek fails here and the failure goes to Errors.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                SerializationStore store = (SerializationStore)binaryFormatter.Deserialize(stream);

                // Only the items and errors of the read store are taken, so this instance keeps
                // its own service provider, which the deserialize methods need. Because the read
                // store's error list is newly created, earlier errors here are replaced by an
                // empty list.
                this._items = store._items;
                this._errors = store._errors;
            }
            catch (Exception ex)
            {
                this._errors.Add(ex);
            }
        }

        /// <summary>
        /// Two stores match when they hold the same number of entries and each pair at the same
        /// position matches by its own CompareTo; order counts, so equal entries in another order
        /// do not match. A null argument gives false.
        /// </summary>
        public bool CompareTo(SerializationStore store)
        {
            if (store == null)
                return false;

            if (store.Items.Length == this.Items.Length)
            {
                for (int counter = 0; counter < this.Items.Length; counter++)
                {
                    if (!this._items[counter].CompareTo(store._items[counter]))
                        return false;
                }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Rebuilds the entries against the given target container instead of the container
        /// recorded in each entry. Entries are processed in order, and the first exception ends the
        /// loop and is recorded in Errors, so later entries are not applied.
        /// </summary>
        internal void DeserializeTo(PersistableContainerObject container)
        {
            try
            {
                var referenceService = this._serviceProvider.GetService(typeof(IReferenceService)) as IReferenceService;

                if (referenceService != null)
                {
                    foreach (ISerializable item in _items)
                    {
                        if (item is SaveItemData)
                        {
                            SaveItemData saveItem = item as SaveItemData;
                            PersistableObject persistableObject = null;

                            // CreateInstance builds the instance from the saved bytes, then Load
                            // fills it from the same stream.
                            using (var infoProvider = new SerializationInfoProvider(container))
                            {
                                using (var stream = new MemoryStream(saveItem.Data))
                                {
                                    persistableObject = infoProvider.CreateInstance(container, stream);
                                    infoProvider.Load(persistableObject, stream);
                                }
                            }

                            if (persistableObject != null)
                            {
                                // The object is attached to the target container before
                                // ContainedList is read; when that yields a persistable list,
                                // Container is cleared again and the object is placed through the
                                // list instead.
                                persistableObject.Container = container;
                                if (persistableObject.ContainedList is IPersistableList)
                                {
                                    IPersistableList list = persistableObject.ContainedList as IPersistableList;
                                    persistableObject.Container = null;
                                    try
                                    {
                                        // An object already in the list is not added a second
                                        // time.
                                        if (list.IndexOf(persistableObject) == -1)
                                        {
                                            try
                                            {
                                                // A recorded index of -1 or past the list's end
                                                // appends; otherwise the object goes back to its old
                                                // position. With 3 items in the list, index 5
                                                // appends and index 2 inserts before the current
                                                // third item. Insertion failures are ignored.
                                                if (saveItem.ItemIndex == -1 || saveItem.ItemIndex > list.Count)
                                                    list.Add(persistableObject);
                                                else
                                                    list.Insert(saveItem.ItemIndex, persistableObject);

                                            }
                                            catch { }
                                        }
                                    }
                                    catch
                                    {
                                        // A failure of IndexOf is passed on to the method's
                                        // handler and recorded in Errors.
                                        throw;
                                    }
                                }
                            }
                        }
                        else if (item is MemberData)
                        {
                            MemberData memberData1 = item as MemberData;
                            // Member entries change a live object found by the Guid text stored as
                            // ItemName; when it cannot be found the entry is skipped.
                            PersistableObject persistableObject = (PersistableObject)referenceService.GetReference(memberData1.ItemName);

                            if (persistableObject != null)
                            {
                                // DeclaredOnly first finds a property declared on the object's own
                                // type, which avoids the ambiguity GetProperty reports when a
                                // derived type hides an inherited property of the same name;
                                // inherited properties are found by the second lookup.
                                PropertyInfo info = persistableObject.GetType().GetProperty(memberData1.Member, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);

                                if (info == null)
                                {
                                    info = persistableObject.GetType().GetProperty(memberData1.Member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.SetProperty);
                                }

                                if (info != null)
                                {
                                    // Reference entries hold a Guid whose text is resolved to the
                                    // target object. The property is set when that text is the
                                    // empty Guid, passing whatever GetReference returned, or when
                                    // the reference resolves; an unresolved non-empty reference
                                    // leaves the property unchanged.
                                    if (memberData1.IsReferencedObject)
                                    {
                                        bool isEmpty = string.Compare(memberData1.Value.ToString(), EmptyGuid, StringComparison.OrdinalIgnoreCase) == 0;
                                        PersistableObject value = (PersistableObject)referenceService.GetReference(memberData1.Value.ToString());

                                        if (isEmpty || (!isEmpty && value != null))
                                            info.SetValue(persistableObject, value, null);
                                    }
                                    else
                                    {
                                        if (memberData1.IsPersistableObj)
                                        {
                                            // Values stored as bytes are rebuilt into a new
                                            // persistable object owned by the object being
                                            // changed.
                                            using (var memstream = new MemoryStream((byte[])memberData1.Value))
                                            {
                                                using (var infoProvider = new SerializationInfoProvider(persistableObject as PersistableContainerObject))
                                                {
                                                    // When FindContainerOfType locates an
                                                    // IProjectFoldersContainer from the target
                                                    // container, its FolderPath becomes the provider's
                                                    // current directory before the value is rebuilt.
                                                    var relativeMapFolder = container.FindContainerOfType<IProjectFoldersContainer>();
                                                    if (relativeMapFolder != null)
                                                        infoProvider.CurrentDirectory = relativeMapFolder.FolderPath;

                                                    PersistableObject persistableObj = infoProvider.CreateInstance(container, memstream);
                                                    // Rewound after CreateInstance so Load reads the
                                                    // saved data from its start.
                                                    memstream.Seek(0, SeekOrigin.Begin);
                                                    infoProvider.Load(persistableObj, memstream);

                                                    info.SetValue(persistableObject, persistableObj, null);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Plain values are assigned as stored, including null.
                                            info.SetValue(persistableObject, memberData1.Value, null);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this._errors.Add(ex);
            }

        }

        /// <summary>
        /// Rebuilds whole objects under the container named in each entry and returns them without
        /// adding them to any list; member entries change live objects directly and are not
        /// included in the result. There is no overall handler, so exceptions reach the caller, and
        /// without IReferenceService the result is empty.
        /// </summary>
        internal ICollection Deserialize()
        {
            var referenceService = this._serviceProvider.GetService(typeof(IReferenceService)) as IReferenceService;
            ArrayList returnValue = new ArrayList();

            if (referenceService != null)
            {
                foreach (ISerializable item in _items)
                {
                    if (item is SaveItemData)
                    {
                        SaveItemData saveItem = item as SaveItemData;
                        // The container name recorded by AddObject is resolved back to a live
                        // container, which becomes the owner for the info provider and
                        // CreateInstance.
                        PersistableContainerObject persistableContainer = (PersistableContainerObject)referenceService.GetReference(saveItem.ContainerName);

                        using (var infoProvider = new SerializationInfoProvider(persistableContainer))
                        {
                            using (var stream = new MemoryStream(saveItem.Data))
                            {
                                var serializableObject = infoProvider.CreateInstance(persistableContainer, stream);
                                infoProvider.Load(serializableObject, stream);

                                if (serializableObject != null)
                                {
                                    returnValue.Add(serializableObject);
                                }
                            }
                        }
                    }
                    else if (item is MemberData)
                    {
                        MemberData memberData1 = item as MemberData;

                        PersistableObject persistableObject = (PersistableObject)referenceService.GetReference(memberData1.ItemName);

                        if (persistableObject != null)
                        {
                            // The property is found by name through TypeDescriptor, so an unknown
                            // name gives null and the entry is skipped.
                            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(persistableObject.GetType())[memberData1.Member];

                            if (descriptor != null)
                            {
                                if (memberData1.IsReferencedObject)
                                {
                                    // Unlike DeserializeTo, the resolved value is assigned even
                                    // when the reference does not resolve and is null.
                                    PersistableObject value = (PersistableObject)referenceService.GetReference(memberData1.Value.ToString());

                                    descriptor.SetValue(persistableObject, value);
                                }
                                else
                                {
                                    if (memberData1.IsPersistableObj)
                                    {
                                        using (var memstream = new MemoryStream((byte[])memberData1.Value))
                                        {
                                            using (var infoProvider = new SerializationInfoProvider(persistableObject as PersistableContainerObject))
                                            {

                                                // The owning object is passed as the owner
                                                // container; when it is not a
                                                // PersistableContainerObject the cast gives null.
                                                PersistableObject persistableObj = infoProvider.CreateInstance(persistableObject as PersistableContainerObject, memstream);
                                                memstream.Seek(0, SeekOrigin.Begin);
                                                infoProvider.Load(persistableObj, memstream);

                                                descriptor.SetValue(persistableObject, persistableObj);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Failures in setting plain values are ignored, so the
                                        // remaining entries are still applied.
                                        try
                                        {
                                            descriptor.SetValue(persistableObject, memberData1.Value);
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Records one property of owningObject only when its descriptor reports the value should
        /// be serialized and the owner is a PersistableObject with a Container; otherwise nothing
        /// is added. Entries are keyed by the owner's Guid text, which the deserialize methods
        /// resolve through GetReference.
        /// </summary>
        internal void SerializeMember(object owningObject, MemberDescriptor member)
        {
            PropertyDescriptor descriptor = member as PropertyDescriptor;
            object value = null;

            if (descriptor.ShouldSerializeValue(owningObject))
            {
                value = descriptor.GetValue(owningObject);
                
                PersistableObject parent = owningObject as PersistableObject;
                
                if (parent != null && parent.Container != null)
                {
                    PersistableObject child = value as PersistableObject;
                
                    if (child != null)
                    {
                        // A PersistableObject value is stored as a Guid reference when it belongs
                        // to another container, or when it belongs to the owner but sits in a
                        // contained list; only a child held directly by the owner outside any list
                        // is stored by value.
                        if (!(child.Container == owningObject) || (child.Container == owningObject && child.ContainedList != null))
                        {
                            this._items.Add(new MemberData(parent.Guid.ToString(), member.Name, true, ((PersistableObject)value).Guid));
                            return;
                        }
                    }

                    // Non-persistable values, nulls and directly held children use the plain
                    // constructor, which saves directly held children as bytes.
                    this._items.Add(new MemberData(parent.Guid.ToString(), member.Name, value));
                }
            }
        }

        #region ISerializable Members

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the item list is written, under the key Items that the private constructor
            // reads back; errors and the service provider are not persisted.
            info.AddValue("Items", this._items, typeof(List<ISerializable>));
        }

        #endregion

        /// <summary>
        /// Releases the stored items and errors, and then releases the reference to the service provider
        /// </summary>
        public void DisposeItems()
        {
            // Each entry is disposed before the list is cleared; afterwards Items and Errors
            // return null, IsEmpty is true, and the store has no service provider for adding or
            // deserializing.
            if (_errors != null)
                _errors.Clear();

            if (_items != null)
            {
                foreach (StoreData item in _items)
                {
                    item.Dispose();
                }

                _items.Clear();
            }

            _errors = null;
            _items = null;
            _serviceProvider = null;

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Base of the two entry kinds. Subclasses write their fields in OnGetObjectData and read
        /// the same keys in a constructor taking SerializationInfo, which BinaryFormatter calls
        /// when a store is read back.
        /// </summary>
        [Serializable]
        internal abstract class StoreData : ISerializable, IDisposable
        {
            private bool _isDisposed;
            #region ISerializable Members

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                OnGetObjectData(info, context);
            }

            protected abstract void OnGetObjectData(SerializationInfo info, StreamingContext context);

            #endregion

            #region IDisposable Members

            protected abstract void Dispose(bool disposing);

            #endregion

            //Serializable class constraint
            public StoreData() { }

            /// <summary>
            /// Subclasses chain to this from their deserialization constructors; the base has no
            /// fields to restore.
            /// </summary>
            protected internal StoreData(SerializationInfo info, StreamingContext context) { }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                // Calls after the first return at once, so Dispose(bool) runs once per entry.
                if (_isDisposed)
                    return;

                Dispose(true);
                GC.SuppressFinalize(this);
                _isDisposed = true;
            }

            public bool IsDisposed { get { return _isDisposed; } }

            /// <summary>
            /// Checks if the current StoreData is the same as the one specified by the item parameter
            /// </summary>
            public abstract bool CompareTo(StoreData item);
        }

        [Serializable]
        internal class MemberData : StoreData
        {
            private string _itemName;
            private string _member;
            /// <summary>
            /// Holds the raw value, a Guid for references, or the saved bytes of a persistable
            /// value; the two flags below tell the deserialize methods which form it has.
            /// </summary>
            private object _value;
            private bool _isReference;
            private bool _isPersistableObj;

            /// <summary>
            /// Builds a by-value entry; a PersistableObject value is then saved to bytes by the
            /// full constructor.
            /// </summary>
            public MemberData(string itemName, string member, object value)
                : this(itemName, member, false, value)
            {
            }

            /// <summary>
            /// Reads back the keys written by OnGetObjectData, so the names in both methods must
            /// stay the same.
            /// </summary>
            protected internal MemberData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                _member = (string)info.GetValue("Member", typeof(string));
                _itemName = (string)info.GetValue("ItemName", typeof(string));
                _value = info.GetValue("Value", typeof(object));

                _isReference = (bool)info.GetValue("Reference", typeof(bool));
                _isPersistableObj = (bool)info.GetValue("PersistableObject", typeof(bool));
            }

            public MemberData(string itemName, string member, bool isReference, object value)
            {
                _itemName = itemName;
                _member = member;
                // For a reference entry built with a Guid value, this flag is false and the
                // reference flag true, so the Guid is kept as is; a by-value PersistableObject
                // gives true and false and is saved to bytes below.
                _isPersistableObj = value is PersistableObject;
                _isReference = isReference;

                if (!_isReference && _isPersistableObj)
                {
                    using (var stream = new MemoryStream())
                    {
                        // The value is saved with its own Container as owner, and the byte array
                        // replaces the object, so later changes to the object do not reach this
                        // entry.
                        using (var infoProvider = new SerializationInfoProvider(((PersistableObject)value).Container))
                        {
                            infoProvider.Save((PersistableObject)value, stream);

                            stream.Flush();

                            _value = stream.ToArray();
                        }
                    }
                }
                else
                    _value = value;
            }

            protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Member", _member);
                info.AddValue("ItemName", _itemName);
                info.AddValue("Value", _value);
                info.AddValue("Reference", _isReference);
                info.AddValue("PersistableObject", _isPersistableObj);
            }

            /// <summary>
            /// Drops the entry's references; the entry's properties return null afterwards.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                _member = null;
                _value = null;
                _itemName = null;
            }

            public string Member
            {
                get { return _member; }
            }

            public object Value
            {
                get { return _value; }
            }

            public string ItemName
            {
                get { return _itemName; }
            }

            public bool IsReferencedObject
            {
                get { return _isReference; }
            }

            public bool IsPersistableObj
            {
                get { return _isPersistableObj; }
            }

            /// <summary>
            /// All five fields must match; strings compare by content, while _value uses the object
            /// == operator, which for boxed values and byte arrays compares references.
            /// </summary>
            public override bool CompareTo(StoreData item)
            {
                if (item is MemberData)
                {
                    MemberData member = item as MemberData;
                    return member._isPersistableObj == _isPersistableObj &&
                           member._isReference == _isReference &&
                           member._itemName == _itemName &&
                           member._member == _member &&
                           member._value == _value;
                }
                else
                    return false;
            }
        }

        [Serializable]
        internal class SaveItemData : StoreData
        {
            private string _containerName;
            private string _itemName;
            /// <summary>
            /// Position of the object in its persistable list when added, or -1 when it was in
            /// none.
            /// </summary>
            private int _itemIndex;
            private byte[] _data;

            protected internal SaveItemData(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
                // Reads the keys written by OnGetObjectData, so the names in both methods must
                // stay the same.
                _containerName = info.GetString("ContainerName");
                _itemName = (string)info.GetValue("ItemName", typeof(string));
                _itemIndex = (int)info.GetValue("ItemIndex", typeof(int));
                _data = (byte[])info.GetValue("Data", typeof(byte[]));
            }

            internal SaveItemData(string containerName, string itemName, int itemIndex, byte[] data)
            {
                _containerName = containerName;
                _itemName = itemName;
                _itemIndex = itemIndex;
                _data = data;
            }

            protected override void OnGetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("ContainerName", _containerName);
                info.AddValue("ItemName", _itemName);
                info.AddValue("ItemIndex", _itemIndex);
                info.AddValue("Data", _data, typeof (byte[]));
            }

            /// <summary>
            /// Drops the entry's references; Data, ItemName and ContainerName return null
            /// afterwards.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                _containerName = null;
                _itemName = null;
                _data = null;
            }

            public byte[] Data
            {
                get { return _data; }
            }

            public int ItemIndex
            {
                get { return _itemIndex; }
            }

            public string ItemName
            {
                get { return _itemName; }
            }

            public string ContainerName
            {
                get { return _containerName; }
            }

            /// <summary>
            /// Matches on container name, index and name only; the saved bytes are not compared, so
            /// entries holding different saved states at the same position still match.
            /// </summary>
            public override bool CompareTo(StoreData item)
            {
                if (item is SaveItemData)
                {
                    SaveItemData saveData = item as SaveItemData;

                    return saveData._containerName == _containerName &&
                           saveData._itemIndex == _itemIndex &&
                           saveData._itemName == _itemName;
                }
                else
                    return false;
            }
        }
    }
}
