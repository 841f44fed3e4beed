/*
 * Turns a SharePoint REST JSON response into SpUser or SpGroup objects keyed by Id, streaming it
 * token by token with Json.NET's JsonTextReader instead of loading a document tree. Each parse
 * call scans for the token "value" and then hands the reader to a collection reader. That reader
 * walks the array object by object, buffers the wanted scalar properties by name, and converts
 * them at each closing brace. The group reader passes any array nested inside a group to the user
 * reader on the same reader position, so that group's member list is built in place.
 * SpoIdentityProvider.GroupPropertiesQueryString and LoadedUserProperties decide which properties
 * are kept.
 */
using Newtonsoft.Json;
using SourceCode.Sync.Providers.SP.Entities;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;

namespace SourceCode.Sync.Providers.SP.Json
{
    /// <summary>
    /// Parser to convert json string to group and user data.
    /// </summary>
    internal sealed class JsonParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonParser"/> class.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <exception cref="System.ArgumentNullException">json string is null</exception>
        internal JsonParser(string jsonString)
        {
            // A null body throws at once, while an empty string yields empty results because the
            // reader finds no tokens.
            _jsonString = jsonString ?? throw new System.ArgumentNullException(nameof(jsonString));
        }

        /// <summary>
        /// Parses the user result.
        /// </summary>
        /// <returns>IDictionary&lt;System.Int32, SpUser&gt;.</returns>
        internal IDictionary<int, SpUser> ParseUserResult()
        {
            var spUserCollection = new Dictionary<int, SpUser>();
            using (var jsonTextReader = new JsonTextReader(new StringReader(_jsonString)))
            {
                while (jsonTextReader.Read())
                {
                    // Value is an object, so this matches any token whose value is the string
                    // "value", in practice the name of the top-level result array. With no match
                    // the empty dictionary is returned, and a later match replaces the earlier
                    // result.
                    if (jsonTextReader.Value != null && jsonTextReader.Value.Equals("value"))
                    {
                        // The user reader consumes tokens up to the end of that array, so this
                        // loop resumes just after it.
                        spUserCollection = ReadUserValueCollection(jsonTextReader);
                    }
                }
            }

            return spUserCollection;
        }

        /// <summary>
        /// Parses the group result.
        /// </summary>
        /// <returns>IDictionary&lt;System.Int32, SpGroup&gt;.</returns>
        internal IDictionary<int, SpGroup> ParseGroupResult()
        {
            var spGroupCollection = new Dictionary<int, SpGroup>();
            using (var jsonTextReader = new JsonTextReader(new StringReader(_jsonString)))
            {
                while (jsonTextReader.Read())
                {
                    if (jsonTextReader.Value != null && jsonTextReader.Value.Equals("value"))
                    {
                        // Unlike the user scan, the group reader does not stop at the array's end;
                        // it reads on to the end of the document.
                        spGroupCollection = ReadGroupValueCollection(jsonTextReader);
                    }
                }
            }

            return spGroupCollection;
        }

        /// <summary>
        /// Reads group value collection.
        /// </summary>
        /// <param name="jsonTextReader">The json text reader.</param>
        /// <returns>Dictionary&lt;System.Int32, SpGroup&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">json text reader</exception>
        private Dictionary<int, SpGroup> ReadGroupValueCollection(JsonTextReader jsonTextReader)
        {
            if (jsonTextReader == null)
            {
                throw new System.ArgumentNullException(nameof(jsonTextReader));
            }

            var spGroups = new Dictionary<int, SpGroup>();
            var scalarPropertyDictionary = new Dictionary<string, string>();

            string currentProperty = string.Empty;
            // Holds the members read from the most recent nested array until the closing brace of
            // the enclosing group attaches them.
            var spUserToAdd = new List<SpUser>();
            // The list of groups is itself an array; only an array inside a group is a user list.
            var listDepth = jsonTextReader.Depth;

            while (jsonTextReader.Read())
            {
                // Start and end tokens of objects and arrays, and JSON nulls, carry no Value, so
                // only property names and scalars enter this block; a property whose value is null
                // is never stored.
                if (jsonTextReader.Value != null)
                {
                    if (jsonTextReader.TokenType == JsonToken.PropertyName)
                    {
                        currentProperty = jsonTextReader.Value.ToString();
                    }

                    // Booleans are kept for groups but not for users. Json.NET gives them as bool,
                    // whose ToString yields True or False, which bool.Parse later accepts.
                    if (jsonTextReader.TokenType == JsonToken.Integer ||
                        jsonTextReader.TokenType == JsonToken.String ||
                        jsonTextReader.TokenType == JsonToken.Boolean)
                    {
                        if (SpoIdentityProvider.GroupPropertiesQueryString.Contains(currentProperty))
                        {
                            var propertyValue = jsonTextReader.Value.ToString();
                            // Each scalar is filed under the last property name seen. Add throws
                            // ArgumentException if one group object repeats a kept property.
                            scalarPropertyDictionary.Add(currentProperty, propertyValue);
                        }
                    }
                }

                // Example: for {"value":[{"Id":5,"Users":[...]}]} the reader starts on the value
                // name at depth 1. The outer array also starts at depth 1 and is passed over,
                // while the Users array starts at depth 3, so only that array goes to the user
                // reader.
                if (jsonTextReader.TokenType == JsonToken.StartArray && jsonTextReader.Depth > listDepth)
                {
                    // The user reader stops on this array's closing bracket, so the closing braces
                    // of the member objects never reach the group check below.
                    spUserToAdd = ReadUserValueCollection(jsonTextReader).Values.ToList();
                }

                // A closing brace ends a group only when scalars were collected, so an object with
                // no kept properties produces no group. The members read since the previous group
                // are attached to this one.
                if (jsonTextReader.TokenType == JsonToken.EndObject && scalarPropertyDictionary.Any())
                {
                    var spGroup = ParseSpGroup(scalarPropertyDictionary);
                    if (spUserToAdd.Any())
                    {
                        // ToList copies the members, so clearing spUserToAdd below leaves the
                        // group's list intact.
                        spGroup.Users = spUserToAdd.ToList();
                    }

                    // Groups are keyed by the parsed Id, and Add throws ArgumentException if two
                    // groups share an Id. A group whose object had no Id property is stored under
                    // 0.
                    spGroups.Add(spGroup.Id, spGroup);
                    scalarPropertyDictionary.Clear();
                    spUserToAdd.Clear();
                }
            }

            return spGroups;
        }

        /// <summary>
        /// Reads the value collection.
        /// </summary>
        /// <param name="jsonTextReader">The json text reader.</param>
        /// <returns>Dictionary&lt;System.Int32, SpUser&gt;.</returns>
        /// <exception cref="System.ArgumentNullException">json text reader</exception>
        private Dictionary<int, SpUser> ReadUserValueCollection(JsonTextReader jsonTextReader)
        {
            if (jsonTextReader == null)
            {
                throw new System.ArgumentNullException(nameof(jsonTextReader));
            }

            var spUsers = new Dictionary<int, SpUser>();
            var scalarPropertyDictionary = new Dictionary<string, string>();

            string currentProperty = string.Empty;

            // Reading starts at the token after the caller's position. After the value name, that
            // token is the array start, which has no Value and falls through every check.
            while (jsonTextReader.Read())
            {
                if (jsonTextReader.Value != null)
                {
                    if (jsonTextReader.TokenType == JsonToken.PropertyName)
                    {
                        currentProperty = jsonTextReader.Value.ToString();
                    }

                    // Users keep only integer and string values, so a listed property holding a
                    // boolean is not stored for a user.
                    if (jsonTextReader.TokenType == JsonToken.Integer ||
                        jsonTextReader.TokenType == JsonToken.String)
                    {
                        if (SpoIdentityProvider.LoadedUserProperties.Contains(currentProperty))
                        {
                            var propertyValue = jsonTextReader.Value.ToString();
                            scalarPropertyDictionary.Add(currentProperty, propertyValue);
                        }
                    }
                }

                // Every closing brace read here yields a user from the buffered scalars; if none
                // were kept, the user has Id 0. spUsers.Add throws ArgumentException on a repeated
                // Id.
                if (jsonTextReader.TokenType == JsonToken.EndObject)
                {
                    var spUser = ParseSpUser(scalarPropertyDictionary);
                    spUsers.Add(spUser.Id, spUser);
                    scalarPropertyDictionary.Clear();
                }

                // The first closing bracket ends the collection. This lets the group reader carry
                // on with the rest of its group object after a nested member list.
                if (jsonTextReader.TokenType == JsonToken.EndArray)
                {
                    return spUsers;
                }
            }

            return spUsers;
        }

        /// <summary>
        /// Parses the sp user.
        /// </summary>
        /// <param name="scalarPropertyDictionary">The scalar property dictionary.</param>
        /// <returns>SpUser.</returns>
        /// <exception cref="System.ArgumentNullException">scalar property dictionary</exception>
        private static SpUser ParseSpUser(Dictionary<string, string> scalarPropertyDictionary)
        {
            if (scalarPropertyDictionary == null)
            {
                throw new System.ArgumentNullException(nameof(scalarPropertyDictionary));
            }

            var spUser = new SpUser();

            // Keys are compared ignoring case, and a key that matches none of the checks below is
            // ignored.
            foreach (var scalarProperty in scalarPropertyDictionary)
            {
                if (scalarProperty.Key.Equals("Id", System.StringComparison.OrdinalIgnoreCase))
                {
                    // An integer token is stored as its text, so 7 becomes "7" and parses back to
                    // 7. Non-numeric or out-of-range text makes int.Parse throw.
                    spUser.Id = int.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("Title", System.StringComparison.OrdinalIgnoreCase))
                {
                    spUser.Title = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("LoginName", System.StringComparison.OrdinalIgnoreCase))
                {
                    spUser.LoginName = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("Email", System.StringComparison.OrdinalIgnoreCase))
                {
                    spUser.Email = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("PrincipalType", System.StringComparison.OrdinalIgnoreCase))
                {

                    PrincipalType dirType;

                    // Enum.TryParse accepts a member name or its numeric text, so an integer
                    // PrincipalType from the JSON parses. On failure dirType keeps the enum's zero
                    // value.
                    System.Enum.TryParse(scalarProperty.Value, out dirType);

                    // Only PrincipalType.User maps to DirectoryIdentityType.User; every other
                    // type, including a failed parse, maps to Group.
                    spUser.DirectoryIdentityType = Equals(dirType, PrincipalType.User)
                        ? (DirectoryIdentityType.User)
                        : DirectoryIdentityType.Group;
                }
            }

            return spUser;
        }

        /// <summary>
        /// Parses the SharePoint group.
        /// </summary>
        /// <param name="scalarPropertyDictionary">The scalar property dictionary.</param>
        /// <returns>SpGroup.</returns>
        /// <exception cref="System.ArgumentNullException">scalar property values</exception>
        private static SpGroup ParseSpGroup(Dictionary<string, string> scalarPropertyDictionary)
        {
            if (scalarPropertyDictionary == null)
            {
                throw new System.ArgumentNullException(nameof(scalarPropertyDictionary));
            }

            var spGroup = new SpGroup();

            foreach (var scalarProperty in scalarPropertyDictionary)
            {
                if (scalarProperty.Key.Equals("Id", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.Id = int.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("Title", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.Title = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("LoginName", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.LoginName = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("AllowMembersEditMembership", System.StringComparison.OrdinalIgnoreCase))
                {
                    // The stored text is True or False from a boolean token; bool.Parse ignores
                    // case and throws FormatException on any other text.
                    spGroup.AllowMembersEditMembership = bool.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("AllowRequestToJoinLeave", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.AllowRequestToJoinLeave = bool.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("AutoAcceptRequestToJoinLeave", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.AutoAcceptRequestToJoinLeave = bool.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("Description", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.Description = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("IsHiddenInUI", System.StringComparison.OrdinalIgnoreCase))
                {
                    // IsHiddenInUI is kept as raw text, such as True, rather than parsed to bool.
                    spGroup.IsHiddenInUI = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("OnlyAllowMembersViewMembership", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.OnlyAllowMembersViewMembership = bool.Parse(scalarProperty.Value);
                }

                if (scalarProperty.Key.Equals("OwnerTitle", System.StringComparison.OrdinalIgnoreCase))
                {
                    spGroup.OwnerTitle = scalarProperty.Value;
                }

                if (scalarProperty.Key.Equals("RequestToJoinLeaveEmailSetting", System.StringComparison.OrdinalIgnoreCase))
                {
                    // The JSON key RequestToJoinLeaveEmailSetting fills the property named
                    // RequestToJoinLeaveMailSetting.
                    spGroup.RequestToJoinLeaveMailSetting = scalarProperty.Value;
                }
            }

            return spGroup;
        }

        /// <summary>
        /// Raw response body. It is never modified, and each parse call opens its own reader over
        /// it, so one instance can be parsed for both users and groups.
        /// </summary>
        private readonly string _jsonString;
    }
}
