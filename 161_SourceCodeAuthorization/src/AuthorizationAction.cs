using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Authorization.Filters;


namespace SourceCode.Authorization
{
    #region AuthorizationAction

    /// <summary>
    /// Provides an action implementation for security permissions.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name}, Class={ClassName}, Mask={Mask.ToString(\"x\")}")]
    public class AuthorizationAction : IAuthorizationAction
    {
        #region Properties

        /// <summary>
        /// Shared instance with an empty id and null name, reused so no new entity is allocated for
        /// each empty reference; callers must not rely on mutating it.
        /// </summary>
        private static readonly IAuthorizationEntity _emptyEntity = new AuthorizationEntity(Guid.Empty, null, EntityType.Action);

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
        /// Internal Constructor of the <see cref="AuthorizationAction" /> class.
        /// </summary>
        internal AuthorizationAction()
        {
        }

        /// <summary>
        /// Creates a instance of the <see cref="AuthorizationAction" /> class.
        /// </summary>
        /// <param name="actionId">The action id.</param>
        public AuthorizationAction(Guid actionId)
        {
            // Only the id is set here; Name stays null, Mask stays 0 and Class falls back to the
            // empty class entity when first read.
            this._actionId = actionId;
        }

        /// <summary>
        /// Creates a instance of the <see cref="AuthorizationAction" /> class.
        /// </summary>
        /// <param name="id">The id of this authorization action.</param>
        /// <param name="name">The name of this authorization action.</param>
        /// <param name="mask">The mask.</param>
        /// <param name="classEntity">The class entity.</param>
        public AuthorizationAction(Guid id, string name, long mask, IAuthorizationEntity classEntity)
        {
            // No validation is done here, so a null classEntity is accepted and later replaced by
            // the empty class entity on the first read of Class.
            this._actionId = id;
            this._name = name;
            this._mask = mask;
            this._class = classEntity;
        }

        /// <summary>
        /// Creates an empty instance of a authorization action entity.
        /// </summary>
        /// <param name="id">The id of the action.</param>
        /// <returns>An entity representation of a authorization class.</returns>
        public static IAuthorizationEntity CreateEntity(Guid id)
        {
            return CreateEntity(id, null);
        }

        /// <summary>
        /// Creates an empty instance of a authorization action entity.
        /// </summary>
        /// <param name="id">The id of the action.</param>
        /// <param name="name">The name of the action.</param>
        /// <returns>An entity representation of a authorization class. </returns>
        public static IAuthorizationEntity CreateEntity(Guid id, string name)
        {
            return new AuthorizationEntity(id, name, EntityType.Action);
        }

        #endregion

        #region IAuthorizationAction Members

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public Guid ID
        {
            get { return this._actionId; }
        }

        private Guid _actionId;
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
        /// Get the keyword <see cref="DisplayName" /> of the action.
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
        /// Gets or sets the mask.
        /// </summary>
        /// <value>
        /// The mask.
        /// </value>
        public long Mask
        {
            get { return this._mask; }
            set { this._mask = value; }
        }

        private long _mask;

        /// <summary>
        /// Gets or sets the authorization class for this action.
        /// </summary>
        /// <value>
        /// The authorization class.
        /// </value>
        public IAuthorizationEntity Class
        {
            get
            {
                // Lazily substitutes the shared empty class entity, so Class never returns null
                // even when the action was built without a class.
                if (null == _class)
                {
                    _class = AuthorizationClass.EmptyEntity;
                }

                return _class;
            }
            set
            {
                // Unlike the getter, the setter rejects null and any entity that is not a class,
                // so only the constructor can leave the field null.
                if (null == value)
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

        private IAuthorizationEntity _class;

        /// <summary>
        /// Gets the entity type.
        /// </summary>
        /// <value>
        /// The type of the entity.
        /// </value>
        public EntityType EntityType
        {
            get { return EntityType.Action; }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Read an instance of an IAuthorizationAction from an IDataReader.
        /// This method advances the reader to the next record itself,
        /// so do not call reader.Read() before calling it.
        /// </summary>
        /// <param name="reader">An IDataReader instance.</param>
        /// <returns>An IAuthorizationAction instance or null.</returns>
        /// <exception cref="System.ArgumentNullException">Throws an ArgumentNullException if the data reader is null.</exception>
        internal static IAuthorizationAction ReadAction(IDataReader reader)
        {
            if (null == reader)
                throw new ArgumentNullException("reader");

            // Advances the reader itself; if the caller already called Read, the first row is
            // skipped. Returns null when no row remains.
            if (reader.Read())
            {
                // Ordinals are looked up after Read succeeds, so a missing column throws only when
                // at least one row exists.
                int ordinalActionId = reader.GetOrdinal("ActionID");
                int ordinalClassId = reader.GetOrdinal("ClassID");
                int ordinalClassName = reader.GetOrdinal("ClassName");
                int ordinalName = reader.GetOrdinal("Name");
                int ordinalMask = reader.GetOrdinal("Mask");
                return ReadActionGivenOrdinals(reader, ordinalActionId, ordinalClassId, ordinalClassName, ordinalName, ordinalMask);
            }

            return null;
        }

        /// <summary>
        /// Read an instance of an IAuthorizationAction from a current position in an IDataReader.
        /// It is the caller's responsibility to read the data reader first, 
        /// since subsequent calls to MoveNext will fail.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="ordinalActionId">The ordinal of an ActionID column.</param>
        /// <param name="ordinalClassId">The ordinal of an ClassID column.</param>
        /// <param name="ordinalClassName">The ordinal for a ClassName column.</param>
        /// <param name="ordinalName">The ordinal for a Name column.</param>
        /// <param name="ordinalMask">The ordinal for a Mask column.</param>
        /// <returns>An instance of an IAuthorizationAction class.</returns>
        private static IAuthorizationAction ReadActionGivenOrdinals(
            IDataReader reader,
            int ordinalActionId,
            int ordinalClassId, int ordinalClassName,
            int ordinalName, int ordinalMask)
        {
            // Every column may be DBNull: ids fall back to Guid.Empty, names to null and the mask
            // to 0, so a row of nulls still yields an action rather than throwing.
            AuthorizationEntity authClass = new AuthorizationEntity(reader.IsDBNull(ordinalClassId) ? Guid.Empty : reader.GetGuid(ordinalClassId), reader.IsDBNull(ordinalClassName) ? null : reader.GetString(ordinalClassName), EntityType.Class);
            return new AuthorizationAction(reader.IsDBNull(ordinalActionId) ? Guid.Empty : reader.GetGuid(ordinalActionId), reader.IsDBNull(ordinalName) ? null : reader.GetString(ordinalName), reader.IsDBNull(ordinalMask) ? 0 : reader.GetInt64(ordinalMask), authClass);
        }


        /// <summary>
        /// Read an instance of an IAuthorizationAction collection from an IDataReader.
        /// This method reads all remaining records itself, so do not call reader.Read() before calling it.
        /// </summary>
        /// <param name="reader">The data reader.</param>
        /// <param name="criteria">The criteria.</param>
        /// <returns>A collection of IAuthorizationAction instances.</returns>
        internal static IEnumerable<IAuthorizationAction> ReadActions(IDataReader reader, Criteria criteria)
        {
            bool processTotalResults;
            if (null == reader)
                throw new ArgumentNullException("reader");

            // Ordinals are resolved once before the loop and reused for every row; this relies on
            // the column order being the same for each record.
            int ordinalActionId = reader.GetOrdinal("ActionID");
            int ordinalClassId = reader.GetOrdinal("ClassID");
            int ordinalClassName = reader.GetOrdinal("ClassName");
            int ordinalName = reader.GetOrdinal("Name");
            int ordinalMask = reader.GetOrdinal("Mask");

            // A null criteria turns off total-count capture entirely; the rows are still read.
            processTotalResults = (null != criteria);

            AuthorizationActionCollection result = new AuthorizationActionCollection();

            while (reader.Read())
            {
                // Read the total number of hits.
                if (processTotalResults)
                {
                    if (null != criteria)
                    {
                        // -1 marks the total as not yet known; any other value, including one set
                        // by an earlier call, is left untouched.
                        if (criteria.TotalResults == -1)
                        {
                            try
                            {
                                // TotalResults is looked up only here, so result sets without that
                                // column work only when criteria is null or TotalResults is
                                // already set.
                                int ordinalTotalResults = reader.GetOrdinal("TotalResults");
                                if (!reader.IsDBNull(ordinalTotalResults))
                                {
                                    // The count arrives as a 64-bit value; Convert.ToInt32 throws
                                    // OverflowException above int.MaxValue, for example
                                    // 3000000000.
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

                IAuthorizationAction action = ReadActionGivenOrdinals(reader, ordinalActionId,
                        ordinalClassId, ordinalClassName, ordinalName, ordinalMask);
                // ReadActionGivenOrdinals always returns an instance, so this check never skips a
                // row.
                if (null != action)
                {
                    result.Add(action);
                }
            }

            return result;
        }

        #endregion
    }

    #endregion

    #region AuthorizationActionCollection

    /// <summary>
    /// Provides an strongly typed collection of <see cref="IAuthorizationAction" />.
    /// </summary>
    [DebuggerDisplay("Count = {Count}"), DebuggerTypeProxy(typeof(SourceCode.Authorization.EnumerableDebuggerProxy))]
    public class AuthorizationActionCollection : IEnumerable<IAuthorizationAction>
    {
        #region Constructors

        /// <summary>
        /// Hide constructor
        /// </summary>
        internal AuthorizationActionCollection()
        {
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
        /// Gets the <see cref="IAuthorizationAction" /> at the specifiec index.
        /// </summary>
        /// <value>
        /// The <see cref="IAuthorizationAction" />.
        /// </value>
        /// <param name="index">The index (base 0).</param>
        /// <returns>The action.</returns>
        public IAuthorizationAction this[int index]
        {
            get { return this._items[index]; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds the specified item to this collection.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(IAuthorizationAction item)
        {
            this._items.Add(item);
        }

        #endregion

        #region IEnumerable<IAuthorizationAction> Members

        /// <summary>
        /// Gets an <see cref="IEnumerator`1" /> of <see cref="IAuthorizationAction" />.
        /// </summary>
        /// <returns>The collection of actions</returns>
        public IEnumerator<IAuthorizationAction> GetEnumerator()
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
        /// The collection is only filled through the internal readers and Add; the indexer throws
        /// ArgumentOutOfRangeException for an index outside 0 to Count - 1.
        /// </summary>
        private List<IAuthorizationAction> _items = new List<IAuthorizationAction>();

        #endregion
    }

    #endregion
}
