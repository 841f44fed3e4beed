using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces.Internal;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Authorization
{
    #region AuthorizationClass

    /// <summary>
    /// An authorization class implementation.  This class abstracts the 
    /// authorization class as stored in the database and provides run-time
    /// access to it.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name}, Parent={ParentClassName}")]
    public class AuthorizationClass : IAuthorizationClass
    {
        #region Properties

        /// <summary>
        /// Shared class entity with an empty id; Action.Class falls back to it when no class was
        /// given.
        /// </summary>
        private static readonly IAuthorizationEntity _emptyEntity = new AuthorizationEntity(Guid.Empty, null, EntityType.Class);

        /// <summary>
        /// Gets the Empty singleton instance.
        /// </summary>
        /// <value>
        /// The empty entity.
        /// </value>
        public static IAuthorizationEntity EmptyEntity 
        {
            get { return _emptyEntity; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Internal Constructor of the <see cref="AuthorizationClass" /> class.
        /// </summary>
        internal AuthorizationClass()
        {
        }

        /// <summary>
        /// Create an instance of the <see cref="AuthorizationClass" /> class.
        /// </summary>
        /// <param name="classId">The class id.</param>
        /// <exception cref="System.ArgumentException">Throws an ArgumentException if the passed in classId is empty.</exception>
        public AuthorizationClass(Guid classId)
        {
            // Unlike the entity factories, a real class needs a non-empty id. Inherit and
            // propagate default to true; the parent stays null, so the class counts as a root.
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            this._classId = classId;
            this._inherit = true;
            this._propagate = true;
        }

        /// <summary>
        /// Create an instance of the <see cref="AuthorizationClass" /> class.
        /// </summary>
        /// <param name="id">The class id.</param>
        /// <param name="name">The name of the class.</param>
        /// <param name="inherit">if set to <c>true</c> [inherit].</param>
        /// <param name="propagate">if set to <c>true</c> [propagate].</param>
        /// <param name="parentClass">The parent class.</param>
        /// <param name="owner">The owner.</param>
        public AuthorizationClass(Guid id, string name, bool inherit, bool propagate, IAuthorizationEntity parentClass, IIdentityReference owner)
        {
            // An empty id is reported as ArgumentNullException, not ArgumentException as in the
            // single-id constructor.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException("id");
            }

            // The name must be non-empty, so a row with a null Name makes ReadClassGivenOrdinals
            // throw here.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (null == owner)
            {
                throw new ArgumentNullException("owner");
            }

            // The parent must not be null, but an entity with an empty id is accepted and makes
            // the class a root.
            if (null == parentClass)
            {
                throw new ArgumentNullException("parentClass");
            }

            this._classId = id;
            this._name = name;
            this._parentClass = parentClass;
            this._inherit = inherit;
            this._propagate = propagate;
            this._owner = owner;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates an empty instance of a authorization class entity.
        /// </summary>
        /// <param name="id">The id of the class.</param>
        /// <returns>An entity representation of an authorization class.</returns>
        public static IAuthorizationEntity CreateEntity(Guid id)
        {
            return CreateEntity(id, null);
        }

        /// <summary>
        /// Creates an empty instance of a authorization class entity.
        /// </summary>
        /// <param name="id">The id of the class.</param>
        /// <param name="name">The name of the class.</param>
        /// <returns>An entity representation of an authorization class.</returns>
        public static IAuthorizationEntity CreateEntity(Guid id, string name)
        {
            return new AuthorizationEntity(id, name, EntityType.Class);
        }

        #endregion

        #region Private Stuff

        /// <summary>
        /// Gets a value indicating whether this instance is root.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is root; otherwise, <c>false</c>.
        /// </value>
        private bool IsRoot
        {
            get
            {
                // A class is a root when it has no parent, its parent id is empty, or the parent
                // id equals its own id.
                if ((null != this._parentClass) && !_parentClass.ID.Equals(Guid.Empty))
                {
                    return _parentClass.ID.Equals(this.ID);
                }

                // Covers both a null parent and an empty parent id.
                return true;
            }
        }

        #endregion

        #region IAuthorizationClass Members
        
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid ID
        {
            get { return this._classId; }
        }

        private Guid _classId;

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Get the keyword <see cref="DisplayName" /> of the class.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName
        {
            get { return this._name; }
        }

        private string _name;

        /// <summary>
        /// Gets or sets the parent class.
        /// </summary>
        /// <value>
        /// The parent class.
        /// </value>
        public IAuthorizationEntity ParentClass
        {
            get 
            {
                // A root reports itself as its own parent, so callers never see null or an empty
                // id here.
                return this.IsRoot ? this : this._parentClass; 
            }
            set
            {
                // Assigning an entity with an empty id or this class's own id is allowed and makes
                // the class a root again.
                if (null == value)
                {
                    throw new ArgumentNullException("value");
                }

                if (value.EntityType != EntityType.Class)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                this._parentClass = value;
            }
        }

        private IAuthorizationEntity _parentClass;

        /// <summary>
        /// Gets or sets  a value indicating whether to inherit.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if inherit; otherwise, <c>false</c>.
        /// </value>
        public bool Inherit
        {
            get { return this._inherit; }
            set { this._inherit = value; }
        }

        private bool _inherit;
        /// <summary>
        /// Gets or sets a value indicating whether to propogate.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if propagate; otherwise, <c>false</c>.
        /// </value>
        public bool Propagate
        {
            get { return this._propagate; }
            set { this._propagate = value; }
        }

        private bool _propagate;

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        /// <exception cref="System.ArgumentNullException">The value may not be null</exception>
        public IIdentityReference Owner
        {
            get { return this._owner; }
            set
            {
                // Owner can never be cleared once set; the single-id constructor still leaves it
                // null until assigned.
                if (null == value)
                {
                    throw new ArgumentNullException("value");
                }

                this._owner = value;
            }
        }

        private IIdentityReference _owner;

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        public EntityType EntityType
        {
            get { return EntityType.Class; }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Read a single authorization class from the next record of the IDataReader.
        /// This method advances the reader itself, so do not call IDataReader.Read() before calling it.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <returns>An IAuthorizationClass or a null reference.</returns>
        internal static IAuthorizationClass ReadClass(IDataReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            // Advances the reader itself and returns null when no row remains; the caller must not
            // call Read first.
            if (reader.Read())
            {
                int ordinalClassId = reader.GetOrdinal("ClassID");
                int ordinalName = reader.GetOrdinal("Name");
                int ordinalParentClassId = reader.GetOrdinal("Parent_ClassID");
                int ordinalParentClassName = reader.GetOrdinal("Parent_ClassName");
                int ordinalInherit = reader.GetOrdinal("Inherit");
                int ordinalPropagate = reader.GetOrdinal("Propagate");
                int ordinalOwnerIdentityId = reader.GetOrdinal("Owner_IdentityID");
                int ordinalOwnerIdentityFQN = reader.GetOrdinal("Owner_IdentityFQN");
                int ordinalOwnerIdentityType = reader.GetOrdinal("Owner_IdentityType");
                return ReadClassGivenOrdinals(reader, ordinalClassId, ordinalName, ordinalParentClassId, ordinalParentClassName,
                    ordinalInherit, ordinalPropagate, ordinalOwnerIdentityId, ordinalOwnerIdentityFQN, ordinalOwnerIdentityType);
            }

            return null;
        }


        /// <summary>
        /// Reads the class given ordinals.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="ordinalClassId">The ordinal of the IClass column for ClassID.</param>
        /// <param name="ordinalName">The ordinal of the IClass column for Name.</param>
        /// <param name="ordinalParentClassId">The ordinal of the IClass column for ParentClassID.</param>
        /// <param name="ordinalParentClassName">Name of the ordinal of the IClass column for ParentClassName.</param>
        /// <param name="ordinalInherit">The ordinal of the IClass column for Inherit.</param>
        /// <param name="ordinalPropagate">The ordinal of the IClass column for Propagate.</param>
        /// <param name="ordinalOwnerIdentityId">The ordinal of the IClass column for Owner_IdentityID.</param>
        /// <param name="ordinalOwnerIdentityFQN">The ordinal of the IClass column for Owner_IdentityFQN.</param>
        /// <param name="ordinalOwnerIdentityType">Type of the ordinal of the IClass column for Owner_IdentitType.</param>
        /// <returns>An instance of a IClass class.</returns>
        private static IAuthorizationClass ReadClassGivenOrdinals(IDataReader reader, int ordinalClassId, int ordinalName,
            int ordinalParentClassId, int ordinalParentClassName,
            int ordinalInherit, int ordinalPropagate, int ordinalOwnerIdentityId, int ordinalOwnerIdentityFQN, int ordinalOwnerIdentityType)
        {
            // A DBNull parent id becomes Guid.Empty, which turns the class into a root rather than
            // failing the non-null parent check.
            AuthorizationEntity parent = new AuthorizationEntity(reader.IsDBNull(ordinalParentClassId) ? Guid.Empty : reader.GetGuid(ordinalParentClassId), reader.IsDBNull(ordinalParentClassName) ? null : reader.GetString(ordinalParentClassName), EntityType.Class);
            // A missing owner id becomes 0 while the row is still used.
            int identityId = reader.IsDBNull(ordinalOwnerIdentityId) ? 0 : reader.GetInt32(ordinalOwnerIdentityId);
            // The FQN is read without a DBNull check, so a null owner name throws here.
            FQName identityFQN = new FQName(reader.GetString(ordinalOwnerIdentityFQN));
            // The owner type is read as a byte, whereas the audit reader reads identity types as
            // Int32; a null type defaults to Group.
            IdentityType identityType = reader.IsDBNull(ordinalOwnerIdentityType) ? IdentityType.Group : (IdentityType)reader.GetByte(ordinalOwnerIdentityType);
            ConcreteAuthorizationIdentity owner = new ConcreteAuthorizationIdentity(identityId, identityFQN, identityType, false);
            // A DBNull class id or name is passed on as empty or null and is rejected by the
            // constructor. A null Inherit or Propagate reads as false.
            return new AuthorizationClass(reader.IsDBNull(ordinalClassId) ? Guid.Empty : reader.GetGuid(ordinalClassId), reader.IsDBNull(ordinalName) ? null : reader.GetString(ordinalName), !reader.IsDBNull(ordinalInherit) && reader.GetBoolean(ordinalInherit), !reader.IsDBNull(ordinalPropagate) && reader.GetBoolean(ordinalPropagate), parent, owner);
        }

        /// <summary>
        /// Read a collection of authorization classes from the remaining records of the IDataReader.
        /// This method advances the reader itself, so do not call IDataReader.Read() before calling it.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="criteria">The criteria.</param>
        /// <returns>A collection of IAuthorizationClass instances.</returns>
        internal static IEnumerable<IAuthorizationClass> ReadClasses(IDataReader reader, Criteria criteria)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            int ordinalClassId = reader.GetOrdinal("ClassID");
            int ordinalName = reader.GetOrdinal("Name");
            int ordinalParentClassId = reader.GetOrdinal("Parent_ClassID");
            int ordinalParentClassName = reader.GetOrdinal("Parent_ClassName");
            int ordinalInherit = reader.GetOrdinal("Inherit");
            int ordinalPropagate = reader.GetOrdinal("Propagate");
            int ordinalOwnerIdentityId = reader.GetOrdinal("Owner_IdentityID");
            int ordinalOwnerIdentityFQN = reader.GetOrdinal("Owner_IdentityFQN");
            int ordinalOwnerIdentityType = reader.GetOrdinal("Owner_IdentityType");

            // Total count capture works as in the other readers: only for non-null criteria, only
            // on the first row, -1 means unknown and -2 marks an overflow.
            bool processTotalResults = (null != criteria);

            AuthorizationClassCollection result = new AuthorizationClassCollection();

            // Note: Assumes that ordinals within result-set are the same for each record.
            while (reader.Read())
            {
                // Read the total number of hits.
                if (processTotalResults)
                {
                    if (null != criteria)
                    {
                        if (criteria.TotalResults == -1)
                        {
                            try
                            {
                                int ordinalTotalResults = reader.GetOrdinal("TotalResults");
                                if (!reader.IsDBNull(ordinalTotalResults))
                                {
                                    criteria.TotalResults = Convert.ToInt32(reader.GetInt64(ordinalTotalResults));
                                }
                            }
                            catch (OverflowException)
                            {
                                criteria.TotalResults = -2; // Indicate total hits overflow.
                            }
                        }
                    }

                    // Only try to get total hits on frist result.
                    processTotalResults = false;
                }

                IAuthorizationClass authClass = ReadClassGivenOrdinals(reader, ordinalClassId, ordinalName,
                        ordinalParentClassId, ordinalParentClassName,
                        ordinalInherit, ordinalPropagate, ordinalOwnerIdentityId, ordinalOwnerIdentityFQN, ordinalOwnerIdentityType);

                result.Add(authClass);
            }

            return result;
        }
        #endregion
    }

    #endregion

    #region AuthorizationClassCollection

    /// <summary>
    /// Provides a strongly typed collection of <see cref="IAuthorizationClass" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(SourceCode.Authorization.EnumerableDebuggerProxy))]
    public class AuthorizationClassCollection : IEnumerable<IAuthorizationClass>
    {
        #region Constructors

        /// <summary>
        /// Hide constructor
        /// </summary>
        internal AuthorizationClassCollection()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified item to this collection.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(IAuthorizationClass item)
        {
            this._items.Add(item);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the count of items in this collection.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get { return this._items.Count; }
        }

        /// <summary>
        /// Gets the <see cref="IAuthorizationClass" /> instance at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="IAuthorizationClass" />.
        /// </value>
        /// <param name="index">The index (base 0).</param>
        /// <returns>An authorization class.</returns>
        public IAuthorizationClass this[int index]
        {
            get { return this._items[index]; }
        }

        #endregion

        #region IEnumerable<IAuthorizationClass> Members

        /// <summary>
        /// Gets an <see cref="IEnumerator{IAuthorizationClass}" />..
        /// </summary>
        /// <returns>An enumerator</returns>
        public IEnumerator<IAuthorizationClass> GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._items.GetEnumerator();
        }

        #endregion

        #region Members

        /// <summary>
        /// Filled only through Add; the indexer throws ArgumentOutOfRangeException for an index
        /// outside 0 to Count - 1.
        /// </summary>
        private List<IAuthorizationClass> _items = new List<IAuthorizationClass>();

        #endregion
    }

    #endregion
}
