/*
 * Models one securable object in an authorization tree: its own id and names, its class, its
 * parent object and the parent's class, inherit and propagate flags, and an owner identity. Every
 * class slot must hold a Class entity, and the parent slot must hold an Object entity. An object
 * counts as a root when it has no real parent, and its parent getters then report the object
 * itself and an empty class. The two reader methods resolve column ordinals and share one row
 * mapper, which builds each object through the full validating constructor. ReadObjects also
 * copies a TotalResults value from the first row into the caller's Criteria.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization
{
    /// <summary>
    /// Its state can be changed after construction through the setters, but the parent getters do
    /// not return the stored parent for a root object; they substitute values, as IsRoot decides.
    /// </summary>
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("{ClassName} {Name}, Parent={ParentObjectClassName} {ParentObjectName}")]
    public class AuthorizationObject : IAuthorizationObject
    {
        /// <summary>
        /// No setter exists, so the id is fixed once a constructor runs. Only the internal
        /// parameterless constructor leaves it at Guid.Empty.
        /// </summary>
        private Guid _objectId;
        private string _name;
        private IAuthorizationEntity _class;
        private IAuthorizationEntity _parentObject;
        private IAuthorizationEntity _parentObjectClass;
        /// <summary>
        /// With the Guid-only constructor, both flags start as true; the full constructors take
        /// them from their arguments.
        /// </summary>
        private bool _inherit;
        private bool _propagate;
        private IIdentityReference _owner;

        /// <summary>
        /// Shared sentinel with id Guid.Empty, no name and EntityType.Object. ParentObjectClass
        /// does not use it; a root reports AuthorizationClass.EmptyEntity instead.
        /// </summary>
        private static readonly IAuthorizationEntity _emptyEntity = new AuthorizationEntity(Guid.Empty, null, EntityType.Object);

        public static IAuthorizationEntity EmptyEntity
        {
            get { return _emptyEntity; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationObject"/> class.
        /// </summary>
        internal AuthorizationObject()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationObject"/> class.
        /// </summary>
        /// <param name="objectId">The object id.</param>
        public AuthorizationObject(Guid objectId)
        {
            // Guid.Empty is the "no entity" marker in this type, for example in EmptyEntity and
            // for DBNull ids read from a row, so a real object must not carry it.
            if (objectId.Equals(Guid.Empty))
            {
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");
            }

            _objectId = objectId;
            // Name, class, parent and owner stay null here. A null parent makes IsRoot true, so
            // ParentObject returns this object.
            _inherit = true;
            _propagate = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationObject"/> class, using the name as display name.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="inherit">if set to <c>true</c> [inherit].</param>
        /// <param name="propagate">if set to <c>true</c> [propagate].</param>
        /// <param name="classEntity">The class entity.</param>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="parentObjectClass">The parent object class.</param>
        /// <param name="owner">The owner.</param>
        public AuthorizationObject(Guid id, string name, bool inherit, bool propagate, IAuthorizationEntity classEntity, IAuthorizationEntity parentObject, IAuthorizationEntity parentObjectClass, IIdentityReference owner)
            : this(id, name, name, inherit, propagate, classEntity, parentObject, parentObjectClass, owner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationObject"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="inherit">if set to <c>true</c> [inherit].</param>
        /// <param name="propagate">if set to <c>true</c> [propagate].</param>
        /// <param name="classEntity">The class entity.</param>
        /// <param name="parentObject">The parent object.</param>
        /// <param name="parentObjectClass">The parent object class.</param>
        /// <param name="owner">The owner.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        public AuthorizationObject(Guid id, string name, string displayName, bool inherit, bool propagate, IAuthorizationEntity classEntity, IAuthorizationEntity parentObject, IAuthorizationEntity parentObjectClass, IIdentityReference owner)
        {
            // Checks run in order: the id, the name, the four null references, and then the entity
            // kinds. An empty name throws ArgumentNullException just as null does.
            if (id == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException("id");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            if (classEntity == null)
            {
                throw new ArgumentNullException("classEntity");
            }
            if (parentObject == null)
            {
                throw new ArgumentNullException("parentObject");
            }
            if (parentObjectClass == null)
            {
                throw new ArgumentNullException("parentObjectClass");
            }
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            // Kind checks keep the class slots limited to Class entities and the parent slot
            // limited to an Object entity. A parent with id Guid.Empty still passes, and it later
            // makes the object a root.
            if (classEntity.EntityType != EntityType.Class)
            {
                throw new ArgumentOutOfRangeException("classEntity");
            }
            if (parentObject.EntityType != EntityType.Object)
            {
                throw new ArgumentOutOfRangeException("parentObject");
            }
            if (parentObjectClass.EntityType != EntityType.Class)
            {
                throw new ArgumentOutOfRangeException("parentObjectClass");
            }

            _objectId = id;
            _name = name;
            // Unlike the name, the display name is not validated and may be null or empty.
            DisplayName = displayName;
            _inherit = inherit;
            _propagate = propagate;
            _class = classEntity;
            _parentObject = parentObject;
            _parentObjectClass = parentObjectClass;
            _owner = owner;
        }

        /// <summary>
        /// Creates an <see cref="IAuthorizationEntity"/> object.
        /// </summary>
        /// <param name="id">The id.</param>
        public static IAuthorizationEntity CreateEntity(Guid id)
        {
            // Both overloads always produce an Object entity, never a Class entity, so their
            // result fits the parent slot and not the class slots.
            return CreateEntity(id, null);
        }

        /// <summary>
        /// Creates an <see cref="IAuthorizationEntity"/> object.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        public static IAuthorizationEntity CreateEntity(Guid id, string name)
        {
            return new AuthorizationEntity(id, name, EntityType.Object);
        }

        /// <summary>
        /// True when the parent is null, when the parent id is Guid.Empty, or when the parent id
        /// equals this object's ID. For example, an object with ID A and parent B is not a root,
        /// and an object with ID A and parent A is a root.
        /// </summary>
        private bool IsRoot
        {
            get
            {
                if (_parentObject != null)
                {
                    if (!_parentObject.ID.Equals(Guid.Empty))
                    {
                        return _parentObject.ID.Equals(ID);
                    }
                }
                return true;
            }
        }

        #region IAuthorizationObject Members

        public Guid ID
        {
            get { return _objectId; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DisplayName { get; set; }

        public IAuthorizationEntity ParentObject
        {
            // For a root, this returns the object itself rather than the stored parent, so a
            // non-null value comes back even when no parent was ever set.
            get { return IsRoot ? this : _parentObject; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (value.EntityType != EntityType.Object)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // Assigning a parent with an empty id, or with this object's own ID, turns the
                // object into a root, and both parent getters change their results.
                _parentObject = value;
            }
        }

        public IAuthorizationEntity ParentObjectClass
        {
            // The stored parent class is ignored for roots. There is no setter, so only a
            // constructor can set this value.
            get { return IsRoot ? AuthorizationClass.EmptyEntity : _parentObjectClass; }
        }

        public IAuthorizationEntity Class
        {
            get { return _class; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                if (value.EntityType != EntityType.Class)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _class = value;
            }
        }

        public bool Inherit
        {
            get { return _inherit; }
            set { _inherit = value; }
        }

        public bool Propagate
        {
            get { return _propagate; }
            set { _propagate = value; }
        }

        public IIdentityReference Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region IAuthorizationSecurableEntity Members

        public EntityType EntityType
        {
            // Fixed to Object whatever Class holds; this is what lets an AuthorizationObject be
            // used where the constructor's parent check expects an Object entity.
            get { return EntityType.Object; }
        }

        #endregion

        /// <summary>
        /// Consumes at most one row. It returns null when the reader has no rows, and later rows
        /// stay unread. Ordinals are looked up only after Read succeeds, and a missing column makes
        /// GetOrdinal throw.
        /// </summary>
        internal static IAuthorizationObject ReadObject(IDataReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.Read())
            {
                var ordinalObjectId = reader.GetOrdinal("ObjectID");
                var ordinalName = reader.GetOrdinal("Name");
                var ordinalDisplayName = reader.GetOrdinal("DisplayName");
                var ordinalClassId = reader.GetOrdinal("ClassID");
                var ordinalClassName = reader.GetOrdinal("ClassName");
                var ordinalParentObjectId = reader.GetOrdinal("Parent_ObjectID");
                var ordinalParentObjectName = reader.GetOrdinal("Parent_ObjectName");
                var ordinalParentObjectDisplayName = reader.GetOrdinal("Parent_ObjectDisplayName");
                var ordinalParentObjectClassId = reader.GetOrdinal("Parent_ObjectClassID");
                var ordinalParentObjectClassName = reader.GetOrdinal("Parent_ObjectClassName");
                var ordinalInherit = reader.GetOrdinal("Inherit");
                var ordinalPropagate = reader.GetOrdinal("Propagate");
                var ordinalOwnerIdentityId = reader.GetOrdinal("Owner_IdentityID");
                var ordinalOwnerIdentityFQN = reader.GetOrdinal("Owner_IdentityFQN");
                var ordinalOwnerIdentityType = reader.GetOrdinal("Owner_IdentityType");

                return ReadObjectGivenOrdinals(reader, ordinalObjectId, ordinalName, ordinalDisplayName, ordinalClassId, ordinalClassName, ordinalParentObjectId, ordinalParentObjectName, ordinalParentObjectDisplayName, ordinalParentObjectClassId, ordinalParentObjectClassName, ordinalInherit, ordinalPropagate, ordinalOwnerIdentityId, ordinalOwnerIdentityFQN, ordinalOwnerIdentityType);
            }

            return null;
        }

        private static IAuthorizationObject ReadObjectGivenOrdinals(IDataReader reader, int ordinalObjectId, int ordinalName, int ordinalDisplayName, int ordinalClassId, int ordinalClassName, int ordinalParentObjectId, int ordinalParentObjectName, int ordinalParentObjectDisplayName, int ordinalParentObjectClassId, int ordinalParentObjectClassName, int ordinalInherit, int ordinalPropagate, int ordinalOwnerIdentityId, int ordinalOwnerIdentityFQN, int ordinalOwnerIdentityType)
        {
            // A DBNull id becomes Guid.Empty and a DBNull name becomes null. The entity kind is
            // fixed for each slot, so the constructor's kind checks always pass for these three
            // entities.
            var classEntity = new AuthorizationEntity(reader.IsDBNull(ordinalClassId) ? Guid.Empty : reader.GetGuid(ordinalClassId),
                reader.IsDBNull(ordinalClassName) ? null : reader.GetString(ordinalClassName), EntityType.Class);
            // The parent gets its display name from its own column, while the parent class gets a
            // null display name.
            var parentObjectEntity = new AuthorizationEntity(reader.IsDBNull(ordinalParentObjectId) ? Guid.Empty : reader.GetGuid(ordinalParentObjectId),
                reader.IsDBNull(ordinalParentObjectName) ? null : reader.GetString(ordinalParentObjectName),
                reader.IsDBNull(ordinalParentObjectDisplayName) ? null : reader.GetString(ordinalParentObjectDisplayName),
                EntityType.Object);
            var parentObjectClassEntity = new AuthorizationEntity(reader.IsDBNull(ordinalParentObjectClassId) ? Guid.Empty : reader.GetGuid(ordinalParentObjectClassId),
                reader.IsDBNull(ordinalParentObjectClassName) ? null : reader.GetString(ordinalParentObjectClassName), null, EntityType.Class);
            // A DBNull owner id becomes 0. A DBNull type falls back to User; otherwise the column
            // is read as a byte and cast to IdentityType.
            int identityId = reader.IsDBNull(ordinalOwnerIdentityId) ? 0 : reader.GetInt32(ordinalOwnerIdentityId);
            var identityFQN = reader.IsDBNull(ordinalOwnerIdentityFQN) ? new FQName() : new FQName(reader.GetString(ordinalOwnerIdentityFQN));
            int identityType = reader.IsDBNull(ordinalOwnerIdentityType) ? (byte)IdentityType.User : reader.GetByte(ordinalOwnerIdentityType);
            var ownerIdentity = new ConcreteAuthorizationIdentity(identityId, identityFQN, (IdentityType)identityType, false);

            // A DBNull ObjectID becomes Guid.Empty and the constructor throws
            // ArgumentOutOfRangeException. A DBNull Name becomes null and throws
            // ArgumentNullException. A DBNull Inherit or Propagate value reads as false.
            return new AuthorizationObject(reader.IsDBNull(ordinalObjectId) ? Guid.Empty : reader.GetGuid(ordinalObjectId),
                reader.IsDBNull(ordinalName) ? null : reader.GetString(ordinalName),
                reader.IsDBNull(ordinalDisplayName) ? null : reader.GetString(ordinalDisplayName),
                !reader.IsDBNull(ordinalInherit) && reader.GetBoolean(ordinalInherit),
                !reader.IsDBNull(ordinalPropagate) && reader.GetBoolean(ordinalPropagate),
                classEntity,
                parentObjectEntity,
                parentObjectClassEntity,
                ownerIdentity);
        }

        /// <summary>
        /// Ordinals are resolved once, before the loop, and reused for every row. This is not an
        /// iterator, so a null reader throws immediately and every row is read before the method
        /// returns. A reader with no rows yields an empty collection.
        /// </summary>
        internal static IEnumerable<IAuthorizationObject> ReadObjects(IDataReader reader, Criteria criteria)
        {
            #region Throw Exception if Null
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            #endregion

            var ordinalObjectId = reader.GetOrdinal("ObjectID");
            var ordinalName = reader.GetOrdinal("Name");
            var ordinalDisplayName = reader.GetOrdinal("DisplayName");
            var ordinalClassId = reader.GetOrdinal("ClassID");
            var ordinalClassName = reader.GetOrdinal("ClassName");
            var ordinalParentObjectId = reader.GetOrdinal("Parent_ObjectID");
            var ordinalParentObjectName = reader.GetOrdinal("Parent_ObjectName");
            var ordinalParentObjectDisplayName = reader.GetOrdinal("Parent_ObjectDisplayName");
            var ordinalParentObjectClassId = reader.GetOrdinal("Parent_ObjectClassID");
            var ordinalParentObjectClassName = reader.GetOrdinal("Parent_ObjectClassName");
            var ordinalInherit = reader.GetOrdinal("Inherit");
            var ordinalPropagate = reader.GetOrdinal("Propagate");
            var ordinalOwnerIdentityId = reader.GetOrdinal("Owner_IdentityID");
            var ordinalOwnerIdentityFQN = reader.GetOrdinal("Owner_IdentityFQN");
            var ordinalOwnerIdentityType = reader.GetOrdinal("Owner_IdentityType");

            // True only when criteria is supplied, so the TotalResults lookup runs on the first
            // row at most and never when criteria is null.
            bool firstTime = criteria != null;
            var collection = new AuthorizationObjectCollection();
            while (reader.Read())
            {
                if (firstTime)
                {
                    // Only a TotalResults value of -1 is replaced. A DBNull column leaves it at
                    // -1, and a missing column makes GetOrdinal throw past the catch below.
                    if (criteria != null && criteria.TotalResults == -1)
                    {
                        try
                        {
                            int ordinalTotalResults = reader.GetOrdinal("TotalResults");
                            if (!reader.IsDBNull(ordinalTotalResults))
                            {
                                // The count is read as Int64 and narrowed to int. For example,
                                // 3,000,000,000 exceeds Int32.MaxValue, so Convert.ToInt32 throws
                                // OverflowException.
                                criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ordinalTotalResults));
                            }
                        }
                        //should never happen
                        catch (OverflowException)
                        {
                            // A value of -2 records that the total was present but too large for
                            // an int.
                            criteria.TotalResults = -2;
                        }
                    }
                    firstTime = false;
                }

                var item = ReadObjectGivenOrdinals(reader, ordinalObjectId, ordinalName, ordinalDisplayName, ordinalClassId, ordinalClassName, ordinalParentObjectId, ordinalParentObjectName, ordinalParentObjectDisplayName, ordinalParentObjectClassId, ordinalParentObjectClassName, ordinalInherit, ordinalPropagate, ordinalOwnerIdentityId, ordinalOwnerIdentityFQN, ordinalOwnerIdentityType);
                if (item != null)
                {
                    collection.Add(item);
                }
            }

            return collection;
        }
    }

    /// <summary>
    /// Wraps a list with append-only access. The constructor is internal, so outside code receives
    /// instances only from ReadObjects.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Count = {Count}")]
    [System.Diagnostics.DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class AuthorizationObjectCollection : IEnumerable<IAuthorizationObject>
    {
        private List<IAuthorizationObject> _items = new List<IAuthorizationObject>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationObjectCollection"/> class.
        /// </summary>
        internal AuthorizationObjectCollection()
        {
        }

        public int Count { get { return _items.Count; } }

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the underlying
        /// list.
        /// </summary>
        public IAuthorizationObject this[int index]
        {
            get { return _items[index]; }
        }

        /// <summary>
        /// Items are appended in read order, with no null or duplicate check.
        /// </summary>
        public void Add(IAuthorizationObject item)
        {
            _items.Add(item);
        }

        #region IEnumerable<IAuthorizationObject> Members

        /// <summary>
        /// Returns the list's own enumerator, so adding items while enumerating makes the next
        /// MoveNext throw InvalidOperationException.
        /// </summary>
        public IEnumerator<IAuthorizationObject> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion
    }
}
