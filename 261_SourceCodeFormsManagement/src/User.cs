using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// A user is someone who has access to the server. The user must be a member of the Everyone security label
    /// at minimum with Read permissions, or he will be unable to request a connection.
    /// </summary>
    public sealed class User
    {
        /// <summary>
        /// Only the constructor taking a client is used from outside, so Settings can always pass a
        /// client along.
        /// </summary>
        private User() { }

        internal User(FormsManager client) { _client = client; }

        internal FormsManager Client { get { return _client; } }
        private FormsManager _client;

        /// <summary>
        /// Gets the name of this user.
        /// </summary>
        public string Name { get { return _name; } }
        private string _name;

        /// <summary>
        /// Gets the fully qualified name of this user.
        /// </summary>
        public string FQN { get { return _fqn; } }
        private string _fqn;

        /// <summary>
        /// Gets the email address for this user.
        /// </summary>
        public string Email { get { return _email; } }
        private string _email;

        /// <summary>
        /// Gets a brief description associated with this user.
        /// </summary>
        public string Description { get { return _description; } }
        private string _description;

        /// <summary>
        /// Gets the display name for this user.
        /// </summary>
        public string DisplayName { get { return _displayName; } }
        private string _displayName;

        /// <summary>
        /// Gets the name of this user's immediate manager.
        /// </summary>
        public string Manager { get { return _manager; } }
        private string _manager;

        /// <summary>
        /// Gets a collection of user properties.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null) { _properties = new PropertyCollection(); }
                return _properties;
            }
        }
        private PropertyCollection _properties;

        /// <summary>
        /// Gets the collection of settings associated with this user.
        /// </summary>
        public SettingCollection Settings
        {
            get
            {
                // A user that was never loaded gets user-scoped settings, but Load creates them as
                // global-scoped; the scope therefore depends on which path created the collection.
                if (_settings == null) { _settings = new SettingCollection(_client, SettingType.User, Guid.Empty); }
                return _settings;
            }
        }
        private string _preferencesXml;
        private SettingCollection _settings;

        #region Security

        /// <summary>
        /// Gets a collection of groups the user is a member of.
        /// </summary>
        public ICollection<string> Groups
        {
            get
            {
                // Empty read-only lists are handed out before Load, so callers never see null.
                if (_groups == null) { _groups = new ReadOnlyCollection<string>(new string[0]); }
                return _groups;
            }
        }
        private ReadOnlyCollection<string> _groups;

        /// <summary>
        /// Gets a collection of roles the user is a member of.
        /// </summary>
        public ICollection<string> Roles
        {
            get
            {
                if (_roles == null) { _roles = new ReadOnlyCollection<string>(new string[0]); }
                return _roles;
            }
        }
        private ReadOnlyCollection<string> _roles;

        #endregion

        /// <summary>
        /// Determines whether this instance represents the containers this user has access to.
        /// </summary>
        public bool ContainersIncluded { get; internal set; }

        /// <summary>
        /// Reads fields in a fixed archive order: FQN, preferences, optional properties, optional
        /// settings, then counted groups and roles.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            _fqn = ax.GetString();
            _preferencesXml = ax.GetString();
            if (ax.GetBool())
            {
                _properties = new PropertyCollection();
                _properties.Load(ax);
                // The named profile values are copied out of the property bag; they stay null when
                // no properties were archived.
                _name = _properties["Name"];
                _displayName = Properties["DisplayName"];
                _description = _properties["Description"];
                _manager = _properties["Manager"];
                _email = _properties["Email"];
            }
            else { _properties = null; }
            if (ax.GetBool())
            {
                _settings = new SettingCollection(_client, SettingType.Global, Guid.Empty);
                _settings.Load(ax);
            }
            else { _settings = null; }
            var count = ax.GetInt32();
            // The count read from the archive sets the list capacity, so a negative count throws
            // here.
            var groups = new List<string>(count);
            while (count-- > 0) { groups.Add(ax.GetString()); }
            _groups = new ReadOnlyCollection<string>(groups);
            count = ax.GetInt32();
            var roles = new List<string>(count);
            while (count-- > 0) { roles.Add(ax.GetString()); }
            _roles = new ReadOnlyCollection<string>(roles);
        }
    }
}
