namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    /// <summary>
    /// Group entity
    /// </summary>
    public class Group : UserGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Group"/> class.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <param name="name">The name.</param>
        public Group(string securityLabel, string name)
            : base("Group", securityLabel, name)
        {
        }

        /// <summary>
        /// Converts ADO.NET <see cref="DataRow"/> object to User Management API Group object
        /// </summary>
        /// <param name="dataRow">DataRow object</param>
        /// <param name="securityLabel">Security label</param>
        /// <returns>Group object</returns>
        internal static Group Convert(DataRow dataRow, string securityLabel)
        {
            var name = dataRow["Name"] as string;
            var fqn = dataRow["FQN"] as string;
            // The label is the FQN part before the first colon, for example "CALRELIO:DOM\\Sales"
            // gives "CALRELIO"; otherwise the label passed in is used. A null FQN throws.
            var label = fqn.IndexOf(":") > -1 ? fqn.Substring(0, fqn.IndexOf(":")) : securityLabel;

            var item = new Group(label, name)
            {
                Description = dataRow["Description"] as string,
            };

            // A missing or DBNull email becomes an empty string.
            item.Email = dataRow["Email"] as string ?? string.Empty;
            item.FQN = dataRow["FQN"] as string;
            // This must run after the constructor has set Name and Domain from the name column.
            item.SetDisplayName();
            return item;
        }

        /// <summary>
        /// Converts ICachedIdentity value to Group object
        /// </summary>
        /// <param name="value">ICachedIdentity value</param>
        /// <returns>Group object</returns>
        internal static Group Convert(ICachedIdentity value)
        {
            // Unresolved identities produce null, so callers must allow null entries.
            if (value == null || !value.Resolved)
            {
                return null;
            }

            var item = new Group(value.FullyQualifiedName.Label, value.FullyQualifiedName.FullName)
            {
                FQN = value.FullyQualifiedName.FQN,
            };

            foreach (var pair in (IDictionary<string, object>)value.Properties)
            {
                switch (pair.Key)
                {
                    case "Name":
                        item.Name = System.Convert.ToString(pair.Value);
                        break;
                    case "Description":
                        item.Description = System.Convert.ToString(pair.Value);
                        break;
                    case "Email":
                        item.Email = System.Convert.ToString(pair.Value);
                        break;
                }
            }

            // The display name is always taken from the FQN's Name and overrides any property
            // value.
            item.DisplayName = value.FullyQualifiedName.Name;
            return item;
        }

        /// <summary>
        /// Conversion method
        /// </summary>
        /// <param name="dataTable">ADO.NET DataTable</param>
        /// <param name="securityLabel">Security Label</param>
        /// <returns>Enumerable collection of Group objects</returns>
        internal static IEnumerable<Group> GetEnumerable(DataTable dataTable, string securityLabel)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                yield return Convert(row, securityLabel);
            }
        }

        private void SetDisplayName()
        {
            // The built-in everyone group keeps its full name as its display name. A null Name
            // throws here.
            if (this.Name.Equals(Resources.EveryoneGroup, StringComparison.InvariantCultureIgnoreCase))
            {
                this.DisplayName = this.Name;
                return;
            }

            // Without a domain or name, DisplayName stays null.
            if (string.IsNullOrEmpty(this.Domain) || string.IsNullOrEmpty(this.Name))
            {
                return;
            }

            // The domain prefix is removed, for example "DOM\\Sales" with domain "DOM" gives
            // "Sales".
            this.DisplayName = this.Name.Replace(this.Domain + "\\", string.Empty);
        }
    }
}
