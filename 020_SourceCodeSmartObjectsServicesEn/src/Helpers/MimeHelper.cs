/*
 * Chooses MIME types for media uploads and maps MIME types to file extensions.
 * GetDataServiceRequestArgs builds the content type and slug for an upload, GetMimeType infers a
 * type from a file name, and GetExtensionFromMime reads the Windows registry.
 */
using Microsoft.Win32;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Data.Services.Client;
using System.Globalization;
using System.Web;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Helpers
{
    internal static class MimeHelper
    {
        internal const string DefaultMimeType = "*/*";

        internal static DataServiceRequestArgs GetDataServiceRequestArgs(
          FileProperty fileProperty,
          Property mimeTypeProperty,
          Property pathProperty)
        {
            DataServiceRequestArgs serviceRequestArgs = new DataServiceRequestArgs();
            string mimeType = (string)null;
            string stringValue = mimeTypeProperty.GetStringValue();
            if (fileProperty != null)
                mimeType = fileProperty.GetMimeType(stringValue);
            else if (!string.IsNullOrEmpty(stringValue))
                mimeType = stringValue;
            if (mimeType == null)
                mimeType = "*/*";
            serviceRequestArgs.ContentType = mimeType;
            if (pathProperty != null && pathProperty.Value != null)
                serviceRequestArgs.Slug = pathProperty.GetFormattedValue().ToString();
            return serviceRequestArgs;
        }

        /// <summary>
        /// Looks up the Extension value under HKEY_CLASSES_ROOT\MIME\Database\Content
        /// Type\&lt;type&gt;. Blank input gives null, and a missing key or value gives an empty
        /// string.
        /// </summary>
        internal static string GetExtensionFromMime(string mimeType)
        {
            if (string.IsNullOrWhiteSpace(mimeType))
                return (string)null;
            string name = string.Format((IFormatProvider)CultureInfo.InvariantCulture, "MIME\\Database\\Content Type\\{0}", (object)mimeType);
            string str = string.Empty;
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(name, false);
            object obj = registryKey != null ? registryKey.GetValue("Extension", (object)null) : (object)null;
            if (obj != null)
                str = obj.ToString();
            return str;
        }

        internal static string GetMimeType(this FileProperty fileProperty, string mimeType) => string.IsNullOrEmpty(mimeType) && !string.IsNullOrEmpty(fileProperty.FileName) ? MimeMapping.GetMimeMapping(fileProperty.FileName) : mimeType;
    }
}
