/*
 * Read-only user identity whose fields are set only through the two internal Refresh overloads.
 * One overload copies a workflow client user; the other reads a hosting server user's property bag
 * by key. ExtendedProperties starts empty, and only the property-bag overload adds to it.
 */
namespace SourceCode.Client.Identities
{
    public class User : IUser
    {
        private readonly ExtendedPropertyDictionary _extendedProperties;
        public User()
        {
            _extendedProperties = new ExtendedPropertyDictionary();
        }

        private string _username;
        public string Username
        {
            get { return _username; }
        }

        private string _fqn;
        public string Fqn
        {
            get { return _fqn; }
        }

        private string _email;
        public string Email
        {
            get { return _email; }
        }

        private string _manager;
        public string Manager
        {
            get { return _manager; }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
        }

        public IExtendedPropertyDictionary ExtendedProperties
        {
            get { return _extendedProperties; }
        }

        internal void Refresh(SourceCode.Workflow.Client.User user)
        {
            _manager = user.Manager;
            _username = user.Name;
            _email = user.Email;
            _fqn = user.FQN;
            _displayName = user.DisplayName;
        }

        internal void Refresh(Hosting.Server.Interfaces.IUser item)
        {
            _manager = GetString(item, "Manager");
            _username = GetString(item, "Name");
            _email = GetString(item, "Email");
            _fqn = item.UserID;
            _displayName = GetString(item, "DisplayName");
            // A missing or empty display name falls back to the user name.
            if (string.IsNullOrEmpty(_displayName))
                _displayName = _username;

            // Every property is copied, including those already mapped to fields above. Same keys
            // are overwritten, and entries from earlier refreshes remain.
            foreach (var kvp in item.Properties)
                ExtendedProperties[kvp.Key] = new ExtendedProperty(kvp.Key, kvp.Value);
        }

        /// <summary>
        /// A missing key and a null value both give null; any other value uses its ToString.
        /// </summary>
        private static string GetString(Hosting.Server.Interfaces.IUser user, string property)
        {
            object value;
            user.Properties.TryGetValue(property, out value);
            if (value == null)
                return null;
            return value.ToString();
        }
    }
}
