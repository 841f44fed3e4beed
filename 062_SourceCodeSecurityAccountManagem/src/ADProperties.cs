/*
 * Holds the settings for a directory user or group as string key/value pairs. Every incoming value
 * is converted to text once, in the constructors. The typed properties read back the well-known
 * keys Name, Password, AccountDisabled, ChangePasswordAtLogon, Groups and Members. Boolean keys
 * are parsed through the ToBoolean extension, and list keys are split on ';'. ADUser.MapProperties
 * passes an instance on to a mapping extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Security.AccountManagement.Extensions;

namespace SourceCode.Security.AccountManagement
{
    public class ADProperties : Dictionary<string, string>
    {
        /// <summary>
        /// Each value goes through ToString, so a bool is stored as "True" or "False". The copy
        /// uses the default string comparer, which makes keys case-sensitive: "name" is not "Name".
        /// </summary>
        public ADProperties(Dictionary<string, object> properties) : base(properties.ToDictionary(kv => kv.Key, kv => kv.Value.ToString()))
        {

        }

        /// <summary>
        /// For example, ("user1", "pw", true, false) stores Name=user1, Password=pw,
        /// AccountDisabled="True" and ChangePasswordAtLogon="False".
        /// </summary>
        public ADProperties(string name, string password, bool accountDisabled, bool changePasswordAtLogon)
            : this(GetDefaultUserProperties(name, password, accountDisabled, changePasswordAtLogon))
        {
        }

        /// <summary>
        /// Only Name is set, so Password is absent and Groups and Members both return empty arrays.
        /// </summary>
        public ADProperties(string groupName)
            : this(new Dictionary<string, object>
                {
                    {"Name", groupName}
                })
        {
        }

        public string SamAccountName
        {
            get { return this.GetValueOrDefault("Name"); }
        }

        public string Password
        {
            get { return this.GetValueOrDefault("Password"); }
        }

        public bool Enabled
        {
            // A missing AccountDisabled key counts as enabled. When the key is present, this
            // returns the negation of its parsed value, since the key holds the disabled flag.
            get { return !ContainsKey("AccountDisabled") || !this["AccountDisabled"].ToBoolean(); }
        }

        public bool ChangePasswordAtLogon
        {
            get { return this.GetValueOrDefault("ChangePasswordAtLogon").ToBoolean(); }
        }

        public string[] Groups
        {
            get
            {
                if (ContainsKey("Groups"))
                {
                    // Empty segments are dropped, so "a;;b;" gives ["a", "b"]. A missing key gives
                    // an empty array rather than null.
                    return this["Groups"].Split(';').Where(s => !string.IsNullOrEmpty(s)).ToArray();
                }

                return new string[0];
            }
        }

        private static Dictionary<string, object> GetDefaultUserProperties(string name, string password, bool accountDisabled, bool changePasswordAtLogon)
        {
            return new Dictionary<string, object>
                {
                    {"AccountDisabled", accountDisabled},
                    {"Name", name},
                    {"Password", password},
                    {"ChangePasswordAtLogon", changePasswordAtLogon}
                };
        }

        public string[] Members
        {
            get
            {
                if (ContainsKey("Members"))
                {
                    // Uses the same ';'-separated format as Groups. For example, ";x;y" gives
                    // ["x", "y"].
                    return this["Members"].Split(';').Where(s => !string.IsNullOrEmpty(s)).ToArray();
                }

                return new string[0];
            }
        }
    }
}
