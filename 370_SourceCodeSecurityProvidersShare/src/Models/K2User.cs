/*
 * Holds a user as a dictionary of named properties exposed through IUser. UserID, GroupID and
 * UserName read and write the "ID", "GroupID" and "Name" keys. The parameterless constructor seeds
 * seven keys with empty strings. The FQName constructors build on it and then overwrite ID and
 * Name.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Providers.SharePoint.Models
{
    [System.Serializable()]
    public class K2User : IUser
    {
        #region Constructors
        public K2User()
        {
            Dictionary<string, object> props = new Dictionary<string, object>();
            props.Add("ID", "");
            props.Add("GroupID", "");
            props.Add("Name", "");
            props.Add("Email", "");
            props.Add("DisplayName", "");
            props.Add("Description", "");
            props.Add("Manager", "");
            this.Properties = props;
        }

        /// <summary>
        /// Uses the given dictionary as is, so no keys are seeded and the caller shares it. A null
        /// argument leaves Properties null until a setter runs.
        /// </summary>
        public K2User(Dictionary<string, object> props)
        {
            this.Properties = props;
        }

        public K2User(FQName k2Fqn) : this()
        {
            this.Properties["ID"] = k2Fqn.FQN;
            this.Properties["Name"] = k2Fqn.FullName;
        }
        /// <summary>
        /// Copying may add keys beyond the seeded seven, but ID and Name are set last, so the
        /// FQName values win over copied ones.
        /// </summary>
        public K2User(FQName k2Fqn, IUser user) : this()
        {
            foreach (var item in user.Properties)
            {
                this.Properties[item.Key] = item.Value;
            }
            this.Properties["ID"] = k2Fqn.FQN;
            this.Properties["Name"] = k2Fqn.FullName;

        }

        /// <summary>
        /// Returns empty for a null dictionary, an absent key or empty text, so callers cannot tell
        /// these cases apart.
        /// </summary>
        private string GetPropertyForName(string name)
        {
            // A null stored value is checked before ToString and read as empty.
            if (Properties != null && Properties.ContainsKey(name) && !string.IsNullOrEmpty(Properties[name]?.ToString()))
                return Properties[name].ToString();
            else
                return string.Empty;
        }
        /// <summary>
        /// Creates the dictionary on demand and then updates or inserts, so a set never fails on a
        /// missing key.
        /// </summary>
        private void SetPropertyForName(string name, string value)
        {
            if (Properties == null)
            {
                Properties = new Dictionary<string, object>();
            }

            if (Properties.ContainsKey(name))
            {
                Properties[name] = value;
                return;
            }
            Properties.Add(name, value);

        }
        #endregion


        #region public properties

        public string UserID
        {
            get { return GetPropertyForName("ID"); }
            set { SetPropertyForName("ID", value); }
        }

        public string GroupID
        {
            get { return GetPropertyForName("GroupID"); }
            set { SetPropertyForName("GroupID", value); }
        }

        public string UserName
        {
            get { return GetPropertyForName("Name"); }
            set { SetPropertyForName("Name", value); }
        }

        #endregion

        #region IUser

        public IDictionary<string, object> Properties { get; set;  }

        #endregion
    }
}
