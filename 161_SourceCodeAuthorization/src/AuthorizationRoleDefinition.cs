/*
 * Holds one role definition's identifiers, descriptive text, audit stamps and member identities,
 * and reads or writes itself through the ArchiveX role extensions. Load reads a whole role record
 * into a temporary instance and copies its values over this one; Save writes this instance's
 * properties in the same layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SourceCode.Authorization.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Authorization
{
    using IAuthorizationIdentity = IIdentityReference;

    [Serializable]
    [DebuggerDisplay("Name={Name}")]
    public class AuthorizationRoleDefinition : IAuthorizationRoleDefinition
    {
        private int _id;
        private Guid _guid;
        private string _name;
        private string _displayName;
        private string _description;
        private string _createdBy;
        private DateTime _createdDateUtc;
        private string _modifiedBy;
        private DateTime _modifiedDateUtc;
        /// <summary>
        /// Members live in a HashSet, so adding an identity that is already present, by its
        /// equality, keeps a single copy. Members returns this set itself, so callers add and
        /// remove members through it.
        /// </summary>
        private ICollection<IAuthorizationIdentity> _members = new HashSet<IAuthorizationIdentity>();

        /// <summary>
        /// Leaves every field at its default with an empty member set, ready for Load to fill in.
        /// </summary>
        public AuthorizationRoleDefinition() { }

        public AuthorizationRoleDefinition(Guid guid, string name, string displayName, string description)
        {
            _guid = guid;
            _name = name;
            _displayName = displayName;
            _description = description;
        }

        public AuthorizationRoleDefinition(int id, Guid guid, string name, string displayName, string description, string createdBy, DateTime createdDateUtc, string modifiedBy, DateTime modifiedDateUtc, IEnumerable<IAuthorizationIdentity> members)
        {
            _id = id;
            _guid = guid;
            _name = name;
            _displayName = displayName;
            _description = description;
            _createdBy = createdBy;
            _createdDateUtc = createdDateUtc;
            _modifiedBy = modifiedBy;
            _modifiedDateUtc = modifiedDateUtc;
            // Members are copied into the set rather than kept by reference, so later changes to
            // the passed sequence have no effect, and duplicates collapse.
            foreach (IAuthorizationIdentity member in members)
            {
                _members.Add(member);
            }
        }

        #region IAuthorizationRoleDefinition members

        public int ID { get { return _id; } set { _id = value; } }
        public Guid Guid { get { return _guid; } set { _guid = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string DisplayName { get { return _displayName; } set { _displayName = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public string CreatedBy { get { return _createdBy; } set { _createdBy = value; } }
        public DateTime CreatedDateUtc { get { return _createdDateUtc; } set { _createdDateUtc = value; } }
        public string ModifiedBy { get { return _modifiedBy; } set { _modifiedBy = value; } }
        public DateTime ModifiedDateUtc { get { return _modifiedDateUtc; } set { _modifiedDateUtc = value; } }
        public ICollection <IAuthorizationIdentity> Members { get { return _members; } }

        #endregion

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            IAuthorizationRoleDefinition role = ax.GetAuthorizationRoleDefinition();
            _id = role.ID;
            _guid = role.Guid;
            _name = role.Name;
            _displayName = role.DisplayName;
            _description = role.Description;
            _createdBy = role.CreatedBy;
            _createdDateUtc = role.CreatedDateUtc;
            _modifiedBy = role.ModifiedBy;
            _modifiedDateUtc = role.ModifiedDateUtc;
            // The member set is replaced by the one the temporary role built, not merged into it,
            // so any members present before Load are dropped.
            _members = role.Members;
        }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            // Uses the same extension as the collection writers, so a single role and a role
            // inside a collection share one layout.
            ax.AddAuthorizationRoleDefinition(this);
        }
    }
}
