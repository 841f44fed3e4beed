/*
 * Collects static extension helpers for the DocuSign service broker: enum attribute lookup,
 * mapping SoType values to .NET type names, reading and converting values from service
 * configuration and input dictionaries, joining URIs, changing string casing, and mapping
 * recipient and tab enums to JSON array names. The helpers are independent of one another except
 * for a few links. GetAttributeDescription builds on GetAttributeOfType, ToProper consumes
 * CharsToTitleCase, and the short TryGetValue overload forwards to the longer one. Missing keys
 * are reported through ThrowHelper when the caller asks for it, and GetNetType supplies the type
 * names that ServiceObjectBuilder writes into properties and parameters.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#endregion

namespace SourceCode.SmartObjects.Services.DocuSign.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the text of the member's DescriptionAttribute, or an empty string when the
        /// member has none.
        /// </summary>
        public static string GetAttributeDescription(this Enum enumValue)
        {
            var description = GetAttributeOfType<DescriptionAttribute>(enumValue);
            if (description != null)
                return description.Description;

            return string.Empty;
        }
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            // Resolves the member by the enum value's name, so the value must match a declared
            // member. Only the first attribute of type T is returned, inherited attributes are not
            // searched, and default(T) is returned when there is none.
            var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), false);
            return (attributes.Length == 0) ? default(T) : (T)attributes[0];
        }

        public static string GetNetType(this SoType type)
        {
            // Maps each SoType to a .NET full type name; for example, Number gives "System.Int64"
            // and Decimal gives "System.Double".
            switch (type)
            {
                case SoType.AutoGuid:
                    return typeof(Guid).FullName;
                case SoType.Autonumber:
                    return typeof(long).FullName;
                case SoType.Decimal:
                    return typeof(double).FullName;
                case SoType.DateTime:
                    return typeof(DateTime).FullName;
                case SoType.File:
                    return typeof(string).FullName;
                case SoType.Guid:
                    return typeof(Guid).FullName;
                case SoType.HyperLink:
                    return typeof(string).FullName;
                case SoType.Image:
                    return typeof(string).FullName;
                case SoType.Memo:
                    return typeof(string).FullName;
                case SoType.MultiValue:
                    return typeof(string).FullName;
                case SoType.Number:
                    return typeof(long).FullName;
                case SoType.Text:
                    return typeof(string).FullName;
                case SoType.Xml:
                    return typeof(string).FullName;
                case SoType.YesNo:
                    return "System.Bool";
            }
            // Any SoType without a case falls back to System.String.
            return typeof(string).FullName;
        }

        /// <summary>
        /// Adds every entry of set2 into set1 in place and returns set1 itself, not a copy. A key
        /// already present in set1 makes Dictionary.Add throw ArgumentException, and entries added
        /// before that point stay in set1.
        /// </summary>
        public static Dictionary<string, object> Merge(this Dictionary<string, object> set1, Dictionary<string, object> set2)
        {
            foreach (var item in set2)
                set1.Add(item.Key, item.Value);

            return set1;
        }

        public static DataRow SetValue(this DataRow row, string columnName, object value)
        {
            // Writes only when the row's table has the named column; a missing column is skipped
            // without error. A null value is stored as DBNull.Value, and the row is returned for
            // chaining.
            if (row.Table.Columns[columnName] != null)
                if (value != null)
                    row[columnName] = value;
                else
                    row[columnName] = DBNull.Value;

            return row;
        }

        /// <summary>
        /// Reads a service configuration entry and converts it with Convert.ChangeType; for
        /// example, a stored "30" read with T = int gives 30. A stored "abc" raises
        /// FormatException, which becomes an ArgumentException naming the key and the target type.
        /// </summary>
        public static T GetConfigValue<T>(this ServiceInstance service, string key, bool throwIfNullOrEmpty = true)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException(key);

                // Both null and an empty string form count as missing: either throws through
                // ThrowHelper or, when throwIfNullOrEmpty is false, returns default(T).
                if (service.ServiceConfiguration[key] == null || string.IsNullOrEmpty(service.ServiceConfiguration[key].ToString()))
                    if (throwIfNullOrEmpty)
                        Services.DocuSign.ThrowHelper.ThrowMissingServiceConfigurationKey(key);
                    else
                        return default(T);

                // Only FormatException is caught, so other conversion failures, such as
                // InvalidCastException for a value that is not IConvertible, propagate unchanged.
                return (T)Convert.ChangeType(service.ServiceConfiguration[key], typeof(T));
            }
            catch (FormatException)
            {
                throw new ArgumentException("Unable to convert " + key + " to type " + typeof(T).Name);
            }
        }

        /// <summary>
        /// Passes throwIfNotFound = false, so a missing key gives false and default(T) instead of a
        /// ThrowHelper call.
        /// </summary>
        public static bool TryGetValue<T>(this ServiceConfiguration config, string key, out T value) => config.TryGetValue(key, out value, false);
        /// <summary>
        /// Unlike GetConfigValue, this casts directly without conversion, so the stored object must
        /// already be a T; for example, a stored string "5" read as int throws
        /// InvalidCastException. Only null counts as missing, so an empty string is found.
        /// </summary>
        public static bool TryGetValue<T>(this ServiceConfiguration config, string key, out T value, bool throwIfNotFound)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(key);

            if (config[key] != null)
            {
                value = (T) config[key];
                return true;
            }

            // The out parameter is assigned before the optional throw because it must be set on
            // every path out of the method.
            value = default(T);

            if (throwIfNotFound)
                ThrowHelper.ThrowMissingServiceConfigurationKey(key);

            return false;
        }

        public static T GetTypeValue<T>(this KeyValuePair<string, object> kvp)
        {
            // Plain cast or unboxing with no conversion; the value's runtime type must match T.
            return (T)kvp.Value;
        }

        public static Uri Combine(this Uri uri, string path)
        {
            var absoluteUri = uri.AbsoluteUri;

            if (absoluteUri.EndsWith("/"))
                absoluteUri = absoluteUri.Substring(0, absoluteUri.Length - 1);

            if (!path.StartsWith("/"))
                absoluteUri += "/";

            absoluteUri += path;

            return new Uri(absoluteUri);
        }

        /// <summary>
        /// Reads an input property by key and converts it with Convert.ChangeType. A missing key
        /// returns default(T), or first calls ThrowHelper.ThrowInputPropertyNotFound when
        /// throwNotFound is true.
        /// </summary>
        public static T TryGetValue<T>(this Dictionary<string, object> collection, string key, bool throwNotFound = false)
        {
            var returnType = typeof(T);
            if (!collection.ContainsKey(key))
            {
                if(throwNotFound)
                    ThrowHelper.ThrowInputPropertyNotFound(key);

                return default(T);
            }

            // Convert.ChangeType cannot target Nullable<>, so for T = int? a null stored value
            // returns null directly and any other value converts to int. For example, a stored
            // "42" becomes 42, which the final cast wraps as int?.
            if (returnType.IsGenericType)
            {
                if(returnType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    if (collection[key] == null)
                    {
                        return default(T);
                    }

                    returnType = Nullable.GetUnderlyingType(returnType);
                }               
            }

            return (T)Convert.ChangeType(collection[key], returnType);
        }
        public static string FileExtension(this string fileName)
        {
            // Returns the text after the last dot, or empty for a null or empty name, a name with
            // no dot, or a dot only at index 0. For example, "a.tar.gz" gives "gz", ".gitignore"
            // gives "", and "file." gives "".
            return string.IsNullOrEmpty(fileName) || fileName.LastIndexOf(".", StringComparison.InvariantCulture) < 1 ? string.Empty : fileName.Substring(fileName.LastIndexOf(".", StringComparison.InvariantCulture) + 1);
        }
        /// <summary>
        ///     Gets the array object name for the recipients type.
        ///     Example: RecipientType.Signer = "signers"
        /// </summary>
        /// <param name="type">The type whose name needs to be returned</param>
        public static string ToJsonArrayName(this RecipientType type)
        {
            // Starts empty, so any RecipientType without a case yields an empty name; the TabType
            // overload returns "unknown" instead.
            var arrayName = string.Empty;

            switch (type)
            {
                case RecipientType.Agent:
                    arrayName = "agents";
                    break;
                case RecipientType.CarbonCopy:
                    arrayName = "carbonCopies";
                    break;
                case RecipientType.CertifiedDelivery:
                    arrayName = "certifiedDeliveries";
                    break;
                case RecipientType.Editor:
                    arrayName = "editors";
                    break;
                case RecipientType.InPersonSigner:
                    arrayName = "inPersonSigners";
                    break;
                case RecipientType.Intermediary:
                    arrayName = "intermediaries";
                    break;
                case RecipientType.Signer:
                    arrayName = "signers";
                    break;
                default:
                    break;
            }

            return arrayName;
        }

        /// <summary>
        ///     Gets the array object name for the tab (field) type.
        ///     Example: TabType.Approve = "approveTabs"
        /// </summary>
        /// <param name="type">The type whose name needs to be returned</param>
        public static string ToJsonArrayName(this TabType type)
        {
            var tabName = string.Empty;

            switch (type)
            {
                case TabType.Approve:
                    tabName = "approveTabs";
                    break;
                case TabType.Checkbox:
                    tabName = "checkboxTabs";
                    break;
                case TabType.Company:
                    tabName = "companyTabs";
                    break;
                case TabType.Date:
                    tabName = "dateTabs";
                    break;
                case TabType.DateSigned:
                    tabName = "dateSignedTabs";
                    break;
                case TabType.Decline:
                    tabName = "declineTabs";
                    break;
                case TabType.Email:
                    tabName = "emailTabs";
                    break;
                case TabType.EmailAddress:
                    tabName = "emailAddressTabs";
                    break;
                case TabType.FirstName:
                    tabName = "firstNameTabs";
                    break;
                case TabType.FullName:
                    tabName = "fullNameTabs";
                    break;
                case TabType.InitialHere:
                    tabName = "initialHereTabs";
                    break;
                case TabType.LastName:
                    tabName = "lastNameTabs";
                    break;
                case TabType.Note:
                    tabName = "noteTabs";
                    break;
                case TabType.Number:
                    tabName = "numberTabs";
                    break;
                case TabType.SSN:
                    tabName = "ssnTabs";
                    break;
                case TabType.SignHere:
                    tabName = "signHereTabs";
                    break;
                case TabType.SignerAttachment:
                    tabName = "signerAttachmentTabs";
                    break;
                case TabType.Text:
                    tabName = "textTabs";
                    break;
                case TabType.Title:
                    tabName = "titleTabs";
                    break;
                case TabType.Zip:
                    tabName = "zipTabs";
                    break;
                default:
                    // Unlisted tab types give the literal "unknown" rather than an empty string.
                    tabName = "unknown";
                    break;
            }

            return tabName;
        }
        public static string ToProper(this string s)
        {
            // For example, "hELLO wORLD" becomes "Hello World".
            return new string(s.CharsToTitleCase().ToArray());
        }
        /// <summary>
        /// Lazily yields each character, uppercasing the first one and each one after a space and
        /// lowercasing all others. Only a space starts a word, so "jean-luc" becomes "Jean-luc".
        /// </summary>
        public static IEnumerable<char> CharsToTitleCase(this string s)
        {
            var newWord = true;
            foreach (var c in s)
            {
                if (newWord) { yield return Char.ToUpper(c); newWord = false; }
                else yield return Char.ToLower(c);
                // The flag is set after the current character is yielded, so the space itself
                // passes through and the next character is capitalized; several spaces in a row
                // keep the flag set.
                if (c == ' ') newWord = true;
            }
        }
        /// <summary>
        /// Flattens the items of every public instance property typed exactly as List&lt;X&gt;,
        /// where X is assignable to T, into one new list. Properties typed as IList&lt;X&gt; or as
        /// a subclass of List&lt;X&gt; are not matched. A matched property holding null makes Cast
        /// throw ArgumentNullException.
        /// </summary>
        public static List<T> GetAllPropertyLists<T>(this Object obj) 
            where T: class
        {
            var lists = obj.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.PropertyType.IsGenericType && x.PropertyType.GetGenericTypeDefinition() == typeof(List<>) && typeof(T).IsAssignableFrom(x.PropertyType.GetGenericArguments()[0])).ToList();

            var results = new List<T>();

            foreach (var prop in lists)
            {
                results.AddRange(((IList)prop.GetValue(obj)).Cast<T>().ToList());
            }

            return results;
        }

        /// <summary>
        /// Lowercases the whole string with the current culture and then uppercases only its first
        /// character, so "hELLO World" becomes "Hello world"; null or empty input gives an empty
        /// string.
        /// </summary>
        public static string FirstCharToUpper(this string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            input = input.ToLower();

            return input.First().ToString().ToUpper() + string.Join("", input.Skip(1));
        }
    }
}
