using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Constants;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    internal static class StringExtensions
    {
        /// <summary>
        /// Validates if a string is null or empty.  If returns true (is empty) also updates the 
        /// passed in IServicePackage parameter to return an error message specifying that the 
        /// property is required.
        /// </summary>
        public static bool IsEmpty(this string value, IServicePackage package, string requiredPropertyName, string customMessage = null)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                package.IsSuccessful = false;
                package.ServiceMessages.Add(customMessage ?? string.Format(Resources.ErrorRequiredProperty, requiredPropertyName), MessageSeverity.Error);
                return true;
            }

            return false;
        }

        public static bool IsUrlEncoded(this string value)
        {
            return HttpUtility.UrlDecode(value) != value;
        }

        public static string UrlEncode(this string value)
        {
            return HttpUtility.UrlEncode(value);
        }

        public static string UrlDecode(this string value)
        {
            return HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// Every property and method name is prefixed, e.g. "Path" becomes
        /// "com_k2_cloud_storage_Path"; a blank name throws.
        /// </summary>
        public static string ToK2SystemName(this string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return "com_k2_cloud_storage_" + name;
        }

        /// <summary>
        /// Removes the k2 system name from a fully qualified name (string)
        /// e.g. from "com_k2_cloud_storage_type.method.property" to "type.method.property"
        /// </summary>
        /// <param name="systemName"></param>
        /// <returns></returns>
        public static string WithoutK2SystemName(this string systemName)
        {
            // Strips the prefix only if something follows it; otherwise the input comes back
            // untrimmed as given.
            if (systemName?.Trim().StartsWith("com_k2_cloud_storage_") == true && systemName.Trim().Length - CloudStorageConstants.K2SystemNameLength > 0)
            {
                return systemName.Trim().Remove(0, CloudStorageConstants.K2SystemNameLength);
            }

            return systemName;
        }

        /// <summary>
        /// True only for a prefixed name with at least one character after the prefix.
        /// </summary>
        public static bool IsValidSystemName(this string systemName)
        {
            return !string.IsNullOrWhiteSpace(systemName) && systemName.Trim().StartsWith("com_k2_cloud_storage_", StringComparison.InvariantCulture) && systemName.Trim().Length - CloudStorageConstants.K2SystemNameLength > 0;
        }

        #region [Co near pingCloud Specific]

        /// <summary>
        /// Converts a value of "YES" or "True" to true, otherwise false
        /// </summary>
        /// <param name="value">"YES" | "True"</param>
        /// <returns>bool</returns>
        public static bool ToBool(this string value)
        {
            // Case-insensitive; null and any other text give false.
            return value?.Equals("Yes", StringComparison.OrdinalIgnoreCase) == true || value?.Equals("True", StringComparison.OrdinalIgnoreCase) == true;
        }

        /// <summary>
        /// Converts tags in string format (e.g. "tag1", "tag2") to
        /// JArray, e.g. ["tag1","tag2"].
        /// </summary>
        /// <param name="value">Tags - e.g. "tag1", "tag2"</param>
        /// <returns>JArray</returns>
        public static JArray ToTagsArray(this string value)
        {
            try
            {
                // Outer brackets are removed and added back, so both "a","b" and ["a","b"] parse
                // to the same array. A null value throws here rather than as a JSON error.
                var newTags = new StringBuilder(value.Trim('[', ']'));

                return JArray.Parse(newTags.Insert(0, '[').Append(']').ToString());
            }
            catch (JsonReaderException ex)
            {
                // Only JSON parse errors are rewrapped with the localized message.
                throw new Exception(string.Format(Resources.ErrorInvalidJsonTags, ex.Message));
            }
        }

        public static string GetFileName(this string value)
        {
            CheckString(value, nameof(value));
            var filename = System.IO.Path.GetFileName(value);
            // A path ending in a separator has no file name and is rejected.
            if (string.IsNullOrWhiteSpace(filename))
            {
                throw new Exception(Resources.ErrorInvalidFileName);
            }

            return System.IO.Path.GetFileName(value);
        }

        /// <summary>
        /// Blank input throws; a path already starting with "/" is returned unchanged.
        /// </summary>
        public static string FixStartSlash(this string value)
        {
            CheckString(value, nameof(value));

            if (!value.StartsWith("/"))
            {
                return "/" + value;
            }
            else
            {
                return value;
            }

        }

        public static void CheckString(this string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentNullException(nameof(name));
                }

                throw new ArgumentNullException(name);
            }
        }

        #endregion

        /// <summary>
        /// Converts string to base64, then back - required to ensure Content-Type is accurate when file is uploaded and cast to byte[].
        /// If we keep the string as is, the Content-Type is set to application/json.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static byte[] ToBase64ByteArray(this string value)
        {
            return Convert.FromBase64String(Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
        }
    }
}
