/*
 * Holds one state node, possibly with child states, and moves it between a binary ArchiveX stream
 * and flat database rows. Load and Save read and write the fields in one fixed order and must stay
 * in step, since the archive carries no field names and a reordered or skipped call shifts every
 * later value. The static Read turns rows into a tree of root states by linking each row to a
 * parent already built, and can also attach roots to their containers.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Data;
    using System.Diagnostics;
    using SourceCode.Serialization;

    /// <summary>
    /// State represents a managed state, which may contain child states.
    /// </summary>
    [DebuggerDisplay("{Name}, Guid={Guid}")]
    public sealed class State
    {
        private Guid _guid;
        private string _name;
        private string _displayName;
        private string _description;
        private bool _isAttached;
        private bool _isBase;
        private bool _isDefault;
        private string _modifiedBy;
        /// <summary>
        /// Kept in local time: Load and Read convert to local, and Save converts back to UTC before
        /// writing.
        /// </summary>
        private DateTime _modifiedDate;
        private int _version;
        private bool _isCheckedOut;
        /// <summary>
        /// Read from or written to the archive only when _isCheckedOut is true; otherwise it keeps
        /// the value it already had.
        /// </summary>
        private string _checkedOutBy;
        /// <summary>
        /// Null until first asked for through States or set by Load; Save writes an empty
        /// collection the same as null, so after a round trip it comes back null.
        /// </summary>
        private StateCollection _states;

        /// <summary>
        /// States are made only inside this assembly, by Load on a new instance or by Read.
        /// </summary>
        internal State() { }

        /// <summary>
        /// Gets the identifier of this state.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name of this state.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the user-friendly representation of this state.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Gets the free-text description of this state.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        /// <summary>
        /// Gets the attachment status of this state.
        /// </summary>
        public bool IsAttached
        {
            get { return _isAttached; }
        }

        /// <summary>
        /// Gets the initial status of this state.
        /// </summary>
        public bool IsBase
        {
            get { return _isBase; }
        }

        /// <summary>
        /// Gets the default status of this state.
        /// </summary>
        public bool IsDefault
        {
            get { return _isDefault; }
        }

        /// <summary>
        /// Gets the child states of this state.
        /// </summary>
        public StateCollection States
        {
            get
            {
                if (_states == null) { _states = new StateCollection(); }
                return _states;
            }
        }

        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _guid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();
            _description = ax.GetString();
            _isAttached = ax.GetBool();
            _isBase = ax.GetBool();
            _isDefault = ax.GetBool();
            _modifiedBy = ax.GetString();
            _modifiedDate = ax.GetDateTime().ToLocalTime();
            _version = ax.GetInt32();
            _isCheckedOut = ax.GetBool();
            // Save writes the checkout user only when checked out, so the read is skipped under
            // the same condition to keep later fields aligned.
            if (_isCheckedOut) { _checkedOutBy = ax.GetString(); }

            // A flag tells whether a nested StateCollection follows; its Load reads a count and
            // that many states, each one recursing back into this method.
            if (ax.GetBool())
            {
                _states = new StateCollection();
                _states.Load(ax);
            }
            else { _states = null; }
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            ax.AddGuid(_guid);
            ax.AddString(_name);
            ax.AddString(_displayName);
            ax.AddString(_description);
            ax.AddBool(_isAttached);
            ax.AddBool(_isBase);
            ax.AddBool(_isDefault);
            ax.AddString(_modifiedBy);
            ax.AddDateTime(_modifiedDate.ToUniversalTime());
            ax.AddInt32(_version);
            ax.AddBool(_isCheckedOut);
            if (_isCheckedOut) { ax.AddString(_checkedOutBy); }

            if (_states != null && _states.Count > 0)
            {
                ax.AddBool(true);
                _states.Save(ax);
            }
            else { ax.AddBool(false); }
        }

        /// <summary>
        /// Builds a forest from flat rows: rows with a null ParentID become roots, and each other
        /// row is added to its parent's States. A parent's row must come before its children's
        /// rows, since the parent is looked up in a map filled as rows are read and a missing key
        /// throws. For rows A (no parent), B (parent A) and C (parent B), roots holds only A,
        /// A.States holds B and B.States holds C.
        /// </summary>
        internal static StateCollection Read(IDataReader reader, IStateContainerCollection containers)
        {
            ThrowHelper.CheckNull("reader", reader);

            int guidIndex, containerIndex, parentIndex, nameIndex, displayNameIndex, descriptionIndex;
            int isAttachedIndex, isBaseIndex, isDefaultIndex, modifiedByIndex, modifiedDateIndex;
            int versionIndex, isCheckedOutIndex, checkedOutByIndex;
            guidIndex = reader.GetOrdinal("ID");
            containerIndex = reader.GetOrdinal("ContextID");
            parentIndex = reader.GetOrdinal("ParentID");
            nameIndex = reader.GetOrdinal("Name");
            displayNameIndex = reader.GetOrdinal("DisplayName");
            descriptionIndex = reader.GetOrdinal("Description");
            isAttachedIndex = reader.GetOrdinal("IsAttached");
            isBaseIndex = reader.GetOrdinal("IsBase");
            isDefaultIndex = reader.GetOrdinal("IsDefault");
            modifiedByIndex = reader.GetOrdinal("ModifiedBy");
            modifiedDateIndex = reader.GetOrdinal("ModifiedDate");
            versionIndex = reader.GetOrdinal("Version");
            isCheckedOutIndex = reader.GetOrdinal("IsCheckedOut");
            checkedOutByIndex = reader.GetOrdinal("CheckedOutBy");

            StateCollection roots = new StateCollection();
            var map = new System.Collections.Generic.Dictionary<Guid, State>();

            // These keep the last container and parent found, so consecutive rows with the same
            // ContextID or ParentID reuse them instead of looking them up again.
            var containerId = Guid.Empty;
            var container = default(IStateContainer);
            var parentId = Guid.Empty;
            var parent = default(State);

            while (reader.Read())
            {
                // With no containers given, container stays null for every row and roots are only
                // returned.
                if (containers != null)
                {
                    if (!reader.IsDBNull(containerIndex))
                    {
                        containerId = reader.GetGuid(containerIndex);
                        if (container == null || container.Guid != containerId) { container = containers[containerId]; }
                    }
                    else
                    {
                        containerId = Guid.Empty;
                        container = null;
                    }
                }
                if (!reader.IsDBNull(parentIndex))
                {
                    parentId = reader.GetGuid(parentIndex);
                    if (parent == null || parent.Guid != parentId) { parent = map[parentId]; }
                }
                else
                {
                    parentId = Guid.Empty;
                    parent = null;
                }

                var item = new State();
                // A null column leaves the field at its default: Guid.Empty, null, false, zero or
                // DateTime.MinValue.
                if (!reader.IsDBNull(guidIndex)) { item._guid = reader.GetGuid(guidIndex); }
                if (!reader.IsDBNull(nameIndex)) { item._name = reader.GetString(nameIndex); }
                if (!reader.IsDBNull(displayNameIndex)) { item._displayName = reader.GetString(displayNameIndex); }
                if (!reader.IsDBNull(isAttachedIndex)) { item._isAttached = reader.GetBoolean(isAttachedIndex); }
                if (!reader.IsDBNull(isBaseIndex)) { item._isBase = reader.GetBoolean(isBaseIndex); }
                if (!reader.IsDBNull(isDefaultIndex)) { item._isDefault = reader.GetBoolean(isDefaultIndex); }
                if (!reader.IsDBNull(descriptionIndex)) { item._description = reader.GetString(descriptionIndex); }
                if (!reader.IsDBNull(modifiedByIndex)) { item._modifiedBy = reader.GetString(modifiedByIndex); }
                if (!reader.IsDBNull(modifiedDateIndex)) { item._modifiedDate = reader.GetDateTime(modifiedDateIndex).ToLocalTime(); }
                if (!reader.IsDBNull(versionIndex)) { item._version = reader.GetInt32(versionIndex); }
                if (!reader.IsDBNull(isCheckedOutIndex)) { item._isCheckedOut = reader.GetBoolean(isCheckedOutIndex); }
                if (!reader.IsDBNull(checkedOutByIndex)) { item._checkedOutBy = reader.GetString(checkedOutByIndex); }

                // Throws on a repeated ID, including two rows whose ID column is null, since both
                // use Guid.Empty as the key.
                map.Add(item.Guid, item);
                // Every StateCollection is keyed by Name, so two siblings with the same name make
                // Add throw.
                if (parentId.Equals(Guid.Empty))
                {
                    roots.Add(item);
                    // A root is added both to roots and to its container's States.
                    if (container != null) { container.States.Add(item); }
                }
                else { parent.States.Add(item); }
            }

            return roots;
        }
    }
}
