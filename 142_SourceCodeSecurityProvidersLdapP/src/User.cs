/*
 * Wraps the property dictionary built by Ldap.ApplyAttributeProperties as an IUser and exposes its
 * ID, GroupID and Name entries as typed properties. IDs are stored raw but read back qualified by
 * the static Ldap._label through FQName, so reads depend on Init having set the label.
 */
using SourceCode.Hosting.Server.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    [Serializable]
    public class User : IUser
    {
        public User(Dictionary<string,object> properties)
        {
            this.Properties = properties;
        }

        public User()
        {

        }

        private string GetPropertyForName(string name)
        {
            if (Properties != null)
            {
                // A missing key, or a value whose text is empty, gives an empty string.
                if (Properties.ContainsKey(name) && !String.IsNullOrEmpty(Properties[name].ToString()))
                {
                    return Properties[name].ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Creates the dictionary on first write and overwrites an existing key instead of letting
        /// Add throw.
        /// </summary>
        private void SetPropertyForName(string name, string value)
        {
            if (Properties == null)
            {
                Properties = new Dictionary<string, object>();
            }

            //Normal dictionary wont do this like ListDictionaries did so check first
            if (Properties.ContainsKey(name))
            {
                Properties[name] = value;
            }
            else
            {
                Properties.Add(name, value);
            }
        }

        public string UserID
        {
            get
            {
                return (new FQName(Ldap._label, GetPropertyForName("ID")).FQN);
            }
            set
            {
                SetPropertyForName("ID", value);
            }
        }

        public string GroupID
        {
            get
            {
                return (new FQName(Ldap._label, GetPropertyForName("GroupID")).FQN);
            }
            set
            {
                SetPropertyForName("GroupID", value);
            }
        }

        public string UserName
        {
            get
            {
                return GetPropertyForName("Name");
            }
            set
            {
                SetPropertyForName("Name", value);
            }
        }

        public IDictionary<string,object> Properties { get; set; }
    }
}
