/*
 * Builds User objects from a data reader row or from a resolved cached identity, and compares
 * users by their FQN. Both Convert overloads fall back to GetUserGroupDisplayName when no display
 * name is present. That fallback prefers the email, and otherwise uses the part of the name after
 * the first backslash. The reader overload takes the security label from the FQN prefix before the
 * first colon.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Security.UserRoleManager.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.K2Management.Properties;

    /// <summary>
    /// User entity
    /// </summary>
    public class User : UserGroup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        /// <param name="securityLabel">The security label.</param>
        /// <param name="domain">The domain.</param>
        public User(string securityLabel, string domain)
            : base("User", securityLabel, domain)
        {
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            // Exact runtime types are compared, so a User and a subclass instance with the same
            // FQN are not equal.
            if (obj == null || obj.GetType() != this.GetType())
            {
                return false;
            }

            var other = (User)obj;
            // The comparison is ordinal and case-sensitive on FQN, and a null FQN on this instance
            // throws.
            return this.FQN.Equals(other.FQN);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Hashes the same FQN that Equals compares, so equal users share a hash code; a null
            // FQN throws here too.
            return this.FQN.GetHashCode();
        }

        /// <summary>
        /// Converts ADO.NET <see cref="IDataReader"/> object to User Management API User object
        /// </summary>
        /// <param name="dataReader">dataRow</param>
        /// <param name="securityLabel">Security label</param>
        /// <returns>User object</returns>
        internal static User Convert(IDataReader dataReader, string securityLabel)
        {
            var name = dataReader["Name"] as string;
            var fqn = dataReader["FQN"] as string;
            // The label is the FQN text before the first colon, so "LBL:DOM\\jo" gives "LBL".
            // Without a colon the passed label is used, and a null FQN throws.
            var label = fqn.IndexOf(":") > -1 ? fqn.Substring(0, fqn.IndexOf(":")) : securityLabel;
            // A missing or non-string email becomes an empty string, so Email is never null for
            // users built from a reader.
            var email = dataReader["Email"] as string ?? string.Empty;

            return new User(label, name)
            {
                Description = dataReader["Description"] as string,
                DisplayName = GetUserGroupDisplayName(dataReader["DisplayName"] as string, email, name),
                Email = email,
                FQN = fqn,
            };
        }

        /// <summary>
        /// Converts ICachedIdentity value to User object
        /// </summary>
        /// <param name="value">ICachedIdentity value</param>
        /// <returns>User object</returns>
        internal static User Convert(ICachedIdentity value)
        {
            // An unresolved identity yields null rather than a partial user, so callers must check
            // the result.
            if (value == null || !value.Resolved)
            {
                return null;
            }

            // FullName sets both Name and Domain. A "Name" property below overwrites Name, but
            // Domain keeps the value derived from FullName.
            var item = new User(value.FullyQualifiedName.Label, value.FullyQualifiedName.FullName)
            {
                FQN = value.FullyQualifiedName.FQN,
            };

            // Only these four keys are copied, matched case-sensitively; any other property is
            // ignored.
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
                    case "DisplayName":
                        item.DisplayName = System.Convert.ToString(pair.Value);
                        break;
                }
            }

            // The fallback applies only when the identity supplied no DisplayName or an empty one.
            if (string.IsNullOrEmpty(item.DisplayName))
            {
                item.DisplayName = GetUserGroupDisplayName(string.Empty, item.Email, item.Name);
            }

            return item;
        }

        /// <summary>
        /// Gets the User or Group displayName.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <param name="email">The email.</param>
        /// <param name="name">The name.</param>
        /// <returns>The display name.</returns>
        internal static string GetUserGroupDisplayName(string displayName, string email, string name)
        {
            // With an empty display name and email, a name of "DOM\\jo" gives "jo". With no
            // backslash, IndexOf returns -1 and the whole name is kept. A null name with no email
            // throws.
            if (string.IsNullOrEmpty(displayName))
            {
                if (string.IsNullOrEmpty(email))
                {
                    displayName = name.Substring(name.IndexOf(@"\") + 1);
                }
                else
                {
                    displayName = email;
                }
            }

            return displayName;
        }
    }
}
