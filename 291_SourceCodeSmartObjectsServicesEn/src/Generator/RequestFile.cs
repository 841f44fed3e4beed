/*
 * Holds a file's bytes together with its name, content type and length. The private constructor
 * leaves the two Create factories as the only way to build one, and each sets the privately
 * settable properties once through an object initializer.
 */
using System;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator.Descriptors;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using static System.Convert;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
    /// <summary>
    /// Request file.
    /// </summary>
    public class RequestFile
    {
        public string FileName { get; private set; }

        public string ContentType { get; private set; }

        public long ContentLength { get; private set; }

        private readonly byte[] _data;

        private RequestFile(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Returns the stored array itself, not a copy, so a caller that changes it also changes
        /// this instance's data.
        /// </summary>
        public byte[] GetData() => _data;

        public static RequestFile Create(FileProperty fileProperty)
        {
            if (fileProperty == null)
                throw new ArgumentNullException(nameof(fileProperty));

            // Convert.FromBase64String throws on text that isn't valid Base64.
            var data = FromBase64String(fileProperty.Content);
            // ContentLength is the decoded byte count, not the length of the Base64 text: 8 Base64
            // characters decode to at most 6 bytes.
            return new RequestFile(data) {
                    FileName = fileProperty.FileName ?? Resources.UnknownFileName,
                    ContentType = fileProperty.GetMimeType(),
                    ContentLength = data.Length,
                };
        }

        /// <summary>
        /// A file from the bytes of a response, under the given name and content type.
        /// </summary>
        public static RequestFile Create(byte[] data, string fileName, string contentType)
        {
            // Only the bytes are checked; a null contentType is stored as given.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            return new RequestFile(data)
            {
                FileName = fileName ?? Resources.UnknownFileName,
                ContentType = contentType,
                ContentLength = data.Length,
            };
        }
    }
}
