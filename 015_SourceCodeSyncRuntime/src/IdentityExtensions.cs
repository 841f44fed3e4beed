/*
 * Converts stored identity records into SCIM user and group resources, and wraps Json.NET for
 * serializing them. ToScimUser and ToScimGroup check the identity's kind, copy the shared fields,
 * and call CreateReference to build relative links for managers and members. ToScimUser rebuilds
 * e-mail entries from flat indexed properties. GetArrayProperties gets a prefix and factory from
 * GetArrayElemementCreateInfo, splits each property name with TryParseIdentityPropertyName, and
 * writes values through SetPropertyValue, which uses ConvertValue for the target property's type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Sync.Identity.Interfaces;
using SourceCode.Models.Scim;
using SourceCode.Sync.Identity.Enums;

namespace SourceCode.Sync.Runtime
{
    public static class IdentityExtensions
    {
        public static ScimUser ToScimUser(this IScimIdentity identity)
        {
            if (identity is null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            // Only user identities convert; a group passed here throws InvalidOperationException
            // instead of producing a partial user.
            if (identity.Type != IdentityType.User)
            {
                throw new InvalidOperationException($"{nameof(identity)} not of type {nameof(IdentityType.User)}");
            }

            // Starts empty so Emails is never null; indexed "Email." properties replace it only
            // when the identity has any properties at all.
            IEnumerable<ScimEmail> emails = Enumerable.Empty<ScimEmail>();
            if (identity.Properties != null && identity.Properties.Any())
            {
                emails = GetArrayProperties<ScimEmail>(identity.Properties);
            }

            // Name parts come from properties whose names equal "Name.FirstName" and
            // "Name.LastName" exactly, case included, and missing ones stay null. Active is true
            // only for Enabled, so every other status maps to inactive. LastModified is taken as
            // UTC from the stored offset.
            ScimUser scimUser =

                new ScimUser
                {
                    Id = identity.ScimID,
                    Metadata = new ScimMetadata { ResourceType = nameof(IdentityType.User), LastModified = identity.LastModifiedDateOffset.UtcDateTime },
                    DisplayName = identity.DisplayName,
                    Username = identity.Name,
                    Name = new ScimUserName
                    {
                        FirstName = identity.Properties?.FirstOrDefault(x => x.Name.Equals("Name.FirstName"))?.Value,
                        LastName = identity.Properties?.FirstOrDefault(x => x.Name.Equals("Name.LastName"))?.Value,
                    },
                    Emails = emails.ToArray(),
                    ExternalId = identity.ExternalID,
                    Active = identity.Status.Equals(SourceCode.Sync.Identity.Enums.IdentityStatus.Enabled),
                };

            // The plain Email field becomes a single primary address only when no indexed e-mail
            // entries were built. An indexed entry holding only blank values still counts, so it
            // also suppresses this fallback.
            if (!scimUser.Emails.Any() && !string.IsNullOrWhiteSpace(identity.Email))
            {
                scimUser.Emails = new[]
                    {
                        new ScimEmail
                        {
                            Value = identity.Email,
                            IsPrimary = true
                        }
                    };
            }

            // The enterprise extension is created on demand only when a manager is present.
            if (identity.Manager != null)
            {
                if (scimUser.EnterpriseUser == null)
                {
                    scimUser.EnterpriseUser = new ScimEnterpriseUser();
                }

                scimUser.EnterpriseUser.Manager = new ScimManager
                {
                    Value = identity.Manager.ScimID,
                    DisplayName = identity.Manager.DisplayName,
                    Reference = CreateReference(identity.Manager)
                };
            }

            return scimUser;
        }

        public static ScimGroup ToScimGroup(this IScimIdentity identity)
        {
            if (identity is null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            if (identity.Type != IdentityType.Group)
            {
                throw new InvalidOperationException($"{nameof(identity)} not of type {nameof(IdentityType.Group)}");
            }

            ScimGroup scimGroup =
                new ScimGroup
                {
                    Id = identity.ScimID,
                    Metadata = new ScimMetadata { ResourceType = nameof(IdentityType.Group), LastModified = identity.LastModifiedDateOffset.UtcDateTime },
                    DisplayName = identity.DisplayName,
                    ExternalId = identity.ExternalID,
                };

            // Members is assigned only when there is at least one member; otherwise it keeps
            // ScimGroup's own default.
            if (identity.Members != null && identity.Members.Any())
            {
                // Each member's link follows its own kind, so nested groups get "groups/" links
                // and users get "users/" links; ToArray runs the projection once.
                var members = identity.Members.Select(x => new ScimMember()
                {
                    Value = x.ScimID,
                    DisplayName = x.DisplayName,
                    Reference = CreateReference(x)
                });

                scimGroup.Members = members.ToArray();
            }

            return scimGroup;
        }

        /// <summary>
        /// Builds a relative SCIM link from the kind and ScimID, so a User with ScimID "42" yields
        /// "users/42". Any kind other than User or Group throws InvalidOperationException.
        /// </summary>
        internal static string CreateReference(IScimIdentity scimIdentity)
        {
            switch (scimIdentity.Type)
            {
                case IdentityType.User:
                    return $"users/{scimIdentity.ScimID}";

                case IdentityType.Group:
                    return $"groups/{scimIdentity.ScimID}";

                default:
                    throw new InvalidOperationException($"Unsupported scim resource type: {scimIdentity.Type.ToString()}");
            }
        }

        /// <summary>
        /// Rebuilds a list of T from flat properties named
        /// "&lt;prefix&gt;.&lt;field&gt;.&lt;index&gt;", with one T per distinct index. For
        /// example, "Email.Value.0"="a@x", "Email.IsPrimary.0"="true" and "Email.Value.1"="b@x"
        /// give two items: index 0 with both fields set and index 1 with Value only. Results come
        /// in dictionary order, not sorted by index, and names that fail parsing are skipped.
        /// </summary>
        private static IEnumerable<T> GetArrayProperties<T>(IEnumerable<IScimIdentityProperty> scimIdentityProperties) where T : class, new()
        {
            if (!scimIdentityProperties.Any())
            {
                return Enumerable.Empty<T>();
            }

            var info = GetArrayElemementCreateInfo<T>();

            var items = new Dictionary<int, T>();
            foreach (var property in scimIdentityProperties.Where(x => x.Name != null && x.Name.StartsWith($"{info?.PropertyIdentifier}.")))
            {
                if (TryParseIdentityPropertyName(property.Name, out Tuple<int, string> parsed))
                {
                    var index = parsed.Item1;
                    var name = parsed.Item2;
                    // The first property seen for an index creates the element; later properties
                    // with the same index fill more fields on that same instance.
                    if (!items.TryGetValue(index, out T result))
                    {
                        result = info?.Creator?.Invoke();
                        // Blank values are not written, but the element is still created and
                        // added, so an index with only blank values yields an element with default
                        // fields.
                        if (!string.IsNullOrWhiteSpace(property.Value))
                        {
                            SetPropertyValue(typeof(T), result, name, property.Value);
                        }

                        items.Add(index, result);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(property.Value))
                        {
                            SetPropertyValue(typeof(T), result, name, property.Value);
                        }

                        items[index] = result;  // Probably not needed since we have reference semantics but lets be safe.
                    }
                }
            }

            return items.Select(x => x.Value);
        }

        /// <summary>
        /// Finds the property by name ignoring case, so "value" matches Value. An unknown name
        /// throws InvalidOperationException, which aborts the whole conversion.
        /// </summary>
        internal static void SetPropertyValue(System.Type type, object component, string propName, string value)
        {
            var prop = TypeDescriptor.GetProperties(type).Find(propName, true);
            if (prop == null)
            {
                throw new InvalidOperationException($"Property with name '{propName}' not found for type '{type.Name}'");
            }

            prop.SetValue(component, ConvertValue(prop.PropertyType, value));
        }

        internal class ArrayElemementCreateInfo<T> where T : class, new()
        {
            internal string PropertyIdentifier { get; set; }

            internal Func<T> Creator { get; set; }
        }

        /// <summary>
        /// Chooses by the type's simple name: ScimEmail is the only supported type and maps to the
        /// "Email" prefix, and any other type throws.
        /// </summary>
        internal static ArrayElemementCreateInfo<T> GetArrayElemementCreateInfo<T>() where T : class, new()
        {
            var name = typeof(T).Name;
            switch (name)
            {
                case nameof(ScimEmail):
                    return new ArrayElemementCreateInfo<T> { PropertyIdentifier = "Email", Creator = () => (new ScimEmail() as T) };
                default:
                    throw new InvalidOperationException($"Unsupported array elementType: {typeof(T).Name}");
            }
        }

        /// <summary>
        /// Needs exactly two dots. The text between them is the field name and the text after the
        /// last dot is a non-negative index, so "Email.Value.3" gives (3, "Value"). "Email.Value",
        /// "Email.Value.x", "Email.Value.-1" and "Email..0" all return false with a null result.
        /// </summary>
        internal static bool TryParseIdentityPropertyName(string propertyName, out Tuple<int, string> indexAndName)
        {
            // Minimum we need to parse a name = category, . separator, single digit number, . separator, single character name
            int minLength = 5;

            indexAndName = null;
            if (string.IsNullOrWhiteSpace(propertyName) ||
                propertyName.Length < minLength ||
                propertyName.Count(x => x == '.') < 2 ||
                propertyName.Count(x => x == '.') > 2)
            {
                return false;
            }

            var secondPeriod = propertyName.LastIndexOf('.');
            if (!int.TryParse(propertyName.Substring(secondPeriod + 1, propertyName.Length - secondPeriod - 1), out int index))
            {
                return false;
            }

            if (index < 0)
            {
                return false;
            }

            var firstPeriod = propertyName.IndexOf('.');
            var name = propertyName.Substring(firstPeriod + 1, secondPeriod - firstPeriod - 1);

            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            indexAndName = Tuple.Create(index, name);

            return true;
        }

        /// <summary>
        /// Only Boolean targets are converted. A value bool.TryParse cannot read, such as "yes",
        /// yields null, and every other type gets the raw string unchanged.
        /// </summary>
        internal static object ConvertValue(System.Type propertyType, string value)
        {
            object result = null;
            switch (propertyType.ToString())
            {
                case "System.Boolean":
                    if (bool.TryParse(value, out bool parsedValue))
                    {
                        result = parsedValue;
                    }

                    break;
                default:
                    result = value;
                    break;
            }

            return result;
        }

        public static string ToJson<T>(this T obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Not an extension method, so it is called as IdentityExtensions.FromJson&lt;T&gt;(json),
        /// using Json.NET's default settings.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
