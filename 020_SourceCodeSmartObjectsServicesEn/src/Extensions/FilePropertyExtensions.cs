using System;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.Globalization;
using System.IO;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    /// <summary>
    /// FileProperty extension methods.
    /// </summary>
    internal static class FilePropertyExtensions
    {
        #region Internal Methods

        /// <summary>
        /// Gets the stream content of a file property on the <see cref="object" /> instance.
        /// </summary>
        /// <param name="fileProperty">File property.</param>
        /// <param name="odataConnector">OData Connector.</param>
        /// <param name="endpointFormatter">Endpoint Formatter.</param>
        /// <param name="entityInstance">Entity instance.</param>
        /// <param name="mimeType">MIME type.</param>
        /// <exception cref="ArgumentNullException">Thrown when a <paramref name="fileProperty"/> or <paramref name="odataConnector"/> is <see langref="null"/>.</exception>
        /// <exception cref="InvalidDataException">Thrown when file content retrieval fails.</exception>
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

            // A null entity leaves Content untouched and raises no error.
            if (entityInstance == null)
            {
                return;
            }

            try
            {
                // The media resource stream is checked before the named stream. A property that is
                // neither keeps its existing Content.
                if (fileProperty.IsMediaResourceStream(endpointFormatter))
                {
                    fileProperty.Content = odataConnector.GetBase64EncodedMediaResourceContent(entityInstance, mimeType);
                }
                else if (fileProperty.IsNamedResourceStream(endpointFormatter))
                {
                    var namedResourceName = NamedResourceHelper.GetNamedResourcePropertyInfoName(fileProperty);
                    fileProperty.Content = odataConnector.GetBase64EncodedNamedResourceContent(entityInstance, namedResourceName, mimeType);
                }
            }
            catch (Exception exception)
            {
                // The innermost or service message is preferred. The original message is used only
                // if no exception comes back.
                var generatedException = exception.GenerateException();

                // Every failure is rethrown as InvalidDataException. Only the message is carried
                // over, not the original exception.
                throw new InvalidDataException(string.Format(
                    CultureInfo.CurrentCulture,
                    "{0}\nService Error: {1}",
                    Resources.Failed_To_Retrieve_File_Content,
                    generatedException is null ? exception.Message : generatedException.Message));
            }
        }

        /// <summary>
        /// Gets encoded stream of the file property.
        /// </summary>
        /// <param name="fileProperty">File property.</param>
        /// <returns>Encoded memory stream.</returns>
        internal static MemoryStream GetEncodedStream(this FileProperty fileProperty)
        {
            // "scnull" is treated the same as no content. Any other value must be valid Base64, or
            // Convert throws FormatException.
            if (fileProperty.Content != null && fileProperty.Content != "scnull")
            {
                var bytes = Convert.FromBase64String(fileProperty.Content);
                // Content that decodes to zero bytes, such as an empty string, gives null instead
                // of an empty stream.
                if (bytes.Length != 0)
                {
                    return new MemoryStream(bytes)
                    {
                        Position = 0,
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether a file property is of type HasStreamAttribute.
        /// </summary>
        /// <param name="fileProperty">File property.</param>
        /// <param name="endpointFormatter">Endpoint formatter.</param>
        /// <returns><see langref="true" /> when <paramref name="fileProperty" /> is <see cref="HasStreamAttribute" />; <see langref="false" /> otherwise.</returns>
        internal static bool IsMediaResourceStream(this FileProperty fileProperty, IEndpointFormatter endpointFormatter)
            => fileProperty.GetResolvedType(endpointFormatter) == typeof(HasStreamAttribute);

        /// <summary>
        /// Determines whether a file property is of type DataServiceStreamLink.
        /// </summary>
        /// <param name="fileProperty">File property.</param>
        /// <param name="endpointFormatter">Endpoint formatter.</param>
        /// <returns><see langref="true" /> when <paramref name="fileProperty" /> is <see cref="DataServiceStreamLink" />; <see langref="false" /> otherwise.</returns>
        internal static bool IsNamedResourceStream(this FileProperty fileProperty, IEndpointFormatter endpointFormatter)
            => fileProperty.GetResolvedType(endpointFormatter) == typeof(DataServiceStreamLink);

        /// <summary>
        /// Sets filename for the file property.
        /// </summary>
        /// <param name="fileProperty">File property.</param>
        /// <param name="mimeType">MIME type.</param>
        internal static void SetFilePropertyFileName(this FileProperty fileProperty, string mimeType)
        {
            // Set File Property Name.
            var fileName = fileProperty.MetaData.DisplayName;

            // When there is no named stream name, the file takes the display name from two levels
            // up the parent chain.
            if (string.IsNullOrEmpty(NamedResourceHelper.GetNamedResourcePropertyInfoName(fileProperty)))
            {
                fileName = fileProperty.Parent.Parent.MetaData.DisplayName;
            }

            // Set File Property Type.
            var extension = MimeHelper.GetExtensionFromMime(mimeType);

            // Make sure we have a value.
            if (string.IsNullOrEmpty(extension))
            {
                // MIME types with no known extension fall back to ".txt".
                extension = ".txt";
            }

            // Any existing extension is replaced. For example, "Photo.png" with ".jpg" gives
            // "Photo.jpg", and "Report" gives "Report.txt".
            fileProperty.FileName = Path.ChangeExtension(fileName, extension);
        }

        #endregion Internal Methods
    }
}
