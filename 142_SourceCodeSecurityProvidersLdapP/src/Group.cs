/*
 * Holds a group as a property bag whose name and ID are stored as strings under the keys "Name"
 * and "ID". The dictionary is created on the first set if none was supplied. Reading GroupID
 * passes the stored ID with Ldap._label to FQName and returns its FQN, so the getter does not
 * return what the setter stored.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    [System.Serializable]
    public class Group : IGroup
    {
        public Group(Dictionary<string, object> properties)
        {
            this.Properties = properties;
        }

        public Group()
        {
        }

        /// <summary>
        /// Returns string.Empty when the dictionary is null, the key is absent or the value's text
        /// is null or empty.
        /// </summary>
        private string GetPropertyForName(string name)
        {
            if (this.Properties != null && this.Properties.ContainsKey(name) && !string.IsNullOrEmpty(this.Properties[name].ToString()))
            {
                return this.Properties[name].ToString();
            }
            return string.Empty;
        }

        private void SetPropertyForName(string name, string value)
        {
            if (this.Properties == null)
            {
                this.Properties = new Dictionary<string, object>();
            }

            // Assigns over an existing key because Add would throw on a duplicate.
            if (Properties.ContainsKey(name))
            {
                Properties[name] = value;
            }
            else
            {
                Properties.Add(name, value);
            }
        }

        public string GroupID
        {
            get
            {
                string id = GetPropertyForName("ID");
                string label = Ldap._label;
                return new FQName(label, id).FQN;
            }
            // Stores the raw ID, so setting "42" and reading it back yields FQName(label,
            // "42").FQN rather than "42".
            set { SetPropertyForName("ID", value); }
        }
        public string GroupName
        {
            get
            {
                object name = GetPropertyForName("Name");
                return name.ToString();
            }
            set { SetPropertyForName("Name", value); }
        }
        public IDictionary<string, object> Properties { get; set; }



    }
}
