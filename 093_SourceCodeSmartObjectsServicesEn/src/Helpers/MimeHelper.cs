/*
 * Builds OData stream request arguments and converts between MIME types and file extensions.
 * GetDataServiceRequestArgs picks the content type: a MIME type mapped from the file property's
 * name only when no explicit value is given, else the explicit value, else the wildcard default.
 * It also puts any path into the Slug. GetExtensionFromMime looks up the MIME database under the
 * Windows registry's classes root.
 */
using System.Globalization;
using System.Web;
using Microsoft.OData.Client;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using Microsoft.Win32;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    internal static class MimeHelper
    {
        #region Constants
        /// <summary>
        /// Wildcard content type. MediaResourceHelper treats it the same as an empty type when
        /// choosing a file extension.
        /// </summary>
        internal const string DefaultMimeType = "*/*";
        #endregion

        #region Internal Methods
        internal static DataServiceRequestArgs GetDataServiceRequestArgs(this FileProperty fileProperty, Property mimeTypeProperty, Property pathProperty)
        {

            DataServiceRequestArgs dataServiceRequestArguments = new DataServiceRequestArgs();

            string mimeType = null;
            string mimeTypeValue = mimeTypeProperty.GetStringValue();

            if (fileProperty != null)
            {
                mimeType = fileProperty.GetMimeType(mimeTypeValue);
            }
            else if (!string.IsNullOrEmpty(mimeTypeValue))
            {
                mimeType = mimeTypeValue;
            }

            if (mimeType is null)
            {
                mimeType = DefaultMimeType;
            }

            dataServiceRequestArguments.ContentType = mimeType;

            // The path travels as the Slug header of the stream request.
            if (pathProperty != null && pathProperty.Value != null)
            {
                dataServiceRequestArguments.Slug = pathProperty.GetFormattedValue().ToString();
            }

            return dataServiceRequestArguments;
        }

        internal static string GetExtensionFromMime(this string mimeType)
        {
            if (string.IsNullOrWhiteSpace(mimeType))
            {
                return null;
            }

            // Returns null only for blank input, and an empty string when the key or its Extension
            // value is absent. Callers treat both as no extension.
            string mimeKey = string.Format(CultureInfo.InvariantCulture, @"MIME\Database\Content Type\{0}", mimeType);
            string fileExtension = string.Empty;
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(mimeKey, false);
            object value = registryKey?.GetValue("Extension", null);
            if (value != null)
            {
                fileExtension = value.ToString();
            }

            return fileExtension;
        }

        /// <summary>
        /// A non-empty MIME type is returned as given. The file name is consulted only when the
        /// type is empty and a file name exists.
        /// </summary>
        internal static string GetMimeType(this FileProperty fileProperty, string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType) && !string.IsNullOrEmpty(fileProperty.FileName))
            {
                return MimeMapping.GetMimeMapping(fileProperty.FileName);
            }

            return mimeType;
        }
        #endregion
    }
}
