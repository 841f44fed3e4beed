/*
 * Fills and reads the base64 content of file properties backed by OData streams.
 * FillWithStreamProperty chooses by the property's resolved type between a media resource and a
 * named stream, fetches it through the connector and stores it in Content. GetEncodedStream turns
 * Content back into bytes. SetFilePropertyFileName builds a file name from display names and the
 * MIME type.
 */
#region Imports

using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Globalization;
using System.IO;
using Microsoft.OData.Client;

#endregion Imports

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    #region Member Classes

    internal static class FilePropertyExtensions
    {
        #region Methods

        internal static void FillWithStreamProperty(this FileProperty fileProperty, IODataConnector odataConnector, IEndpointFormatter endpointFormatter, object entityInstance, string mimeType)
        {
            if (fileProperty == null)
            {
                throw new ArgumentNullException(nameof(fileProperty));
            }

            if (odataConnector == null)
            {
                throw new ArgumentNullException(nameof(odataConnector));
            }

            // A null entity leaves Content unchanged. So does a property whose resolved type
            // matches neither stream kind below.
            if (entityInstance == null)
            {
                return;
            }

            try
            {
                if (fileProperty.IsMediaResourceStream(endpointFormatter))
                {
                    fileProperty.Content = odataConnector.GetBase64EncodedMediaResourceContent(entityInstance, mimeType);
                }
                else if (fileProperty.IsNamedResourceStream(endpointFormatter))
                {
                    fileProperty.Content = odataConnector.GetBase64EncodedNamedResourceContent(entityInstance, fileProperty.GetNamedResourcePropertyInfoName(), mimeType);
                }
            }
            catch (Exception ex)
            {
                // Generate the correct error message.
                var resultEx = ex.GenerateException();
                // Any failure is rethrown as InvalidDataException. Its message adds the innermost
                // or parsed service error from GenerateException, or the original message when
                // that returns null.
                throw new InvalidDataException(string.Format(CultureInfo.CurrentCulture, "{0}\nService Error: {1}",
                     Properties.Resources.Failed_To_Retrieve_File_Content, resultEx != null ? resultEx.Message : ex.Message));
            }
        }

        internal static MemoryStream GetEncodedStream(this FileProperty fileProperty)
        {
            // The literal scnull counts as no content, so null, scnull and content decoding to
            // zero bytes all return null. Content that is not valid base64 makes
            // Convert.FromBase64String throw FormatException.
            if (fileProperty.Content != null && fileProperty.Content != "scnull")
            {
                // convert base64 to bytes
                byte[] bytes = Convert.FromBase64String(fileProperty.Content);
                if (bytes.Length != 0)
                {
                    // Convert bytes to a stream representation
                    return new MemoryStream(bytes) { Position = 0 };
                }
            }

            return null;
        }

        internal static bool IsMediaResourceStream(this FileProperty fileProperty, IEndpointFormatter endpointFormatter)
        {
            return fileProperty.GetResolvedType(endpointFormatter) == typeof(HasStreamAttribute);
        }

        internal static bool IsNamedResourceStream(this FileProperty fileProperty, IEndpointFormatter endpointFormatter)
        {
            return fileProperty.GetResolvedType(endpointFormatter) == typeof(DataServiceStreamLink);
        }

        internal static void SetFilePropertyFileName(this FileProperty fileProperty, string mimeType)
        {
            var filename = fileProperty.MetaData.DisplayName;
            // Without a named stream property name, the file name comes from the grandparent's
            // display name instead of the property's own.
            if (string.IsNullOrEmpty(fileProperty.GetNamedResourcePropertyInfoName()))
            {
                filename = fileProperty.Parent.Parent.MetaData.DisplayName;
            }
            // look for extension based on mimeType
            var extension = MimeHelper.GetExtensionFromMime(mimeType);
            if (string.IsNullOrEmpty(extension))
            {
                extension = ".txt";
            }
            // Path.ChangeExtension replaces any existing extension. With display name Report and a
            // MIME type MimeHelper maps to nothing, the result is Report.txt.
            fileProperty.FileName = Path.ChangeExtension(filename, extension);
        }

        #endregion Methods
    }

    #endregion Member Classes
}
