/*
 * Adds media-resource (stream) properties to service objects and their methods, and fills them
 * from OData entities. AddMediaResourceProperty first looks for an existing property through
 * GetMediaResourceProperty, which matches on the two enum service elements tagged onto every
 * property it creates, so repeated calls reuse one property per StreamPropertyType kind. On save,
 * PopulateMediaResourceStream passes the file property's encoded stream to the DataServiceContext
 * along with request arguments built by MimeHelper. On read, PopulateMediaStreamProperty and
 * PopulateMediaResourceStreamColumn fetch content through the connector, and hyperlink properties
 * receive the entity's read-stream URI. The populate methods return without effect when the
 * properties are missing, so AddMediaResourceProperties has to have run first.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.OData.Client;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Enums;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    internal static class MediaResourceHelper
    {
        #region Internal Methods

        /// <summary>
        /// Create and Update get path, stream and MIME type as inputs. List and Read with content
        /// take MIME type as an input and return stream and hyperlink. Without content they return
        /// only the hyperlink. Other method types are left unchanged.
        /// </summary>
        internal static void AddMediaResourceProperties(this Method method, IEndpointFormatter endpointFormatter, bool withContent = true)
        {
            Property streamProperty;
            Property mimeTypeProperty;
            Property pathProperty;
            
            // The method's parent's parent is the service object, which owns the shared properties
            // that every method of that object then references.
            ServiceObject serviceObject = method.Parent.Parent;

            switch (method.Type)
            {
                case ServiceSDK.Types.MethodType.Create:
                case ServiceSDK.Types.MethodType.Update:
                    streamProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream);
                    mimeTypeProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType);
                    pathProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Path);
                    method.InputProperties.Add(pathProperty);
                    method.InputProperties.Add(streamProperty);
                    method.InputProperties.Add(mimeTypeProperty);
                    break;

                case ServiceSDK.Types.MethodType.List:
                case ServiceSDK.Types.MethodType.Read:
                    if (withContent)
                    {
                        Property mediaResourceStreamProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream);
                        Property mediaResourceMimeTypeProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType);
                        Property mediaResourceHyperlinkProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink);
                        // The MIME type input is read back later by PopulateMediaStreamProperty
                        // and passed to the connector. The check stops a second call from adding
                        // it twice to the same method.
                        if (!method.InputProperties.Contains(mediaResourceMimeTypeProperty))
                        {
                            method.InputProperties.Add(mediaResourceMimeTypeProperty);
                        }
                        method.ReturnProperties.Add(mediaResourceStreamProperty);
                        method.ReturnProperties.Add(mediaResourceHyperlinkProperty);
                    }
                    else
                    {
                        Property mediaResourceHyperlinkProperty = serviceObject.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink);
                        method.ReturnProperties.Add(mediaResourceHyperlinkProperty);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the existing property of this kind if one exists. Otherwise it creates one under
        /// a unique name derived from the localized display name.
        /// </summary>
        internal static Property AddMediaResourceProperty(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, StreamPropertyType mediaResourcePropertyType)
        {
            Property property = serviceObject.GetMediaResourceProperty(mediaResourcePropertyType);
            if (property == null)
            {
                string propertyDisplayName = GetMediaResourceDisplayName(mediaResourcePropertyType);
                string propertyName = serviceObject.GetUniquePropertyName(propertyDisplayName);
                switch (mediaResourcePropertyType)
                {
                    case StreamPropertyType.Stream:
                        property = serviceObject.AddFileProperty(typeof(HasStreamAttribute), propertyName, propertyDisplayName, endpointFormatter);
                        break;

                    case StreamPropertyType.MimeType:
                    case StreamPropertyType.Path:
                        property = serviceObject.AddProperty(endpointFormatter, typeof(HasStreamAttribute), propertyName, propertyDisplayName);
                        // MIME type and path are plain text values, so both the SmartObject type
                        // and the SDK type are forced to string.
                        property.SoType = ServiceSDK.Types.SoType.Text;
                        property.Type = typeof(string).GetServiceSDKType();
                        break;

                    case StreamPropertyType.Hyperlink:
                        property = serviceObject.AddHyperlinkProperty(typeof(HasStreamAttribute), propertyName, propertyDisplayName, endpointFormatter);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(mediaResourcePropertyType));
                }

                // These two tags are what GetMediaResourceProperty matches on. Without them the
                // property would not be found again, and each call would add a new one.
                property.AddEnumServiceElement(CustomPropertyType.MediaResource);
                property.AddEnumServiceElement(mediaResourcePropertyType);
            }

            return property;
        }

        /// <summary>
        /// Maps each of the four kinds to its localized display name and throws for any other enum
        /// value.
        /// </summary>
        internal static string GetMediaResourceDisplayName(StreamPropertyType streamPropertyType)
        {
            switch (streamPropertyType)
            {
                case StreamPropertyType.Stream:
                    return Resources.MediaResourceStream_DisplayName;
                
                case StreamPropertyType.MimeType:
                    return Resources.MediaResourceStreamMimeType_DisplayName;

                case StreamPropertyType.Path:
                    return Resources.MediaResourceStreamPath_DisplayName;

                case StreamPropertyType.Hyperlink:
                    return Resources.MediaResourceStreamHyperlink_DisplayName;

                default:
                    throw new ArgumentOutOfRangeException(nameof(streamPropertyType), streamPropertyType.ToString());
            }
        }

        /// <summary>
        /// Returns the first property, in collection order, that is tagged as a media resource with
        /// the requested kind, or null if there is none. Non-Property entries are skipped by
        /// OfType.
        /// </summary>
        internal static Property GetMediaResourceProperty(this ServiceObject serviceObject, StreamPropertyType mediaResourcePropertyType)
        {
            return serviceObject.Properties
                .OfType<Property>()
                .Where(i =>
                {
                    CustomPropertyType? customPropertyType = i.GetCustomPropertyType();
                    if ((customPropertyType.HasValue) && (customPropertyType.Value == CustomPropertyType.MediaResource))
                    {
                        StreamPropertyType? streamPropertyType = i.GetMediaResourcePropertyType();
                        if ((streamPropertyType.HasValue) && (streamPropertyType.Value == mediaResourcePropertyType))
                        {
                            return true;
                        }
                    }

                    return false;
                })
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns null for any property not tagged as a media resource, so callers can use it on
        /// arbitrary properties.
        /// </summary>
        internal static StreamPropertyType? GetMediaResourcePropertyType(this Property property)
        {
            CustomPropertyType? customPropertyType = property.GetCustomPropertyType();
            if ((!customPropertyType.HasValue) || (customPropertyType.Value != CustomPropertyType.MediaResource))
            {
                return null;
            }

            return property.GetEnumServiceElement<StreamPropertyType>();
        }

        internal static DataServiceRequestArgs GetMediaStreamDataServiceRequestArgs(this ServiceObject serviceObject)
        {
            // The `as` cast yields null when the stream property is missing or is not a
            // FileProperty. MimeHelper then falls back to the MIME type property or the default.
            FileProperty fileProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) as FileProperty;
            Property mimeTypeProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.MimeType);
            Property pathProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.Path);

            return MimeHelper.GetDataServiceRequestArgs(fileProperty, mimeTypeProperty, pathProperty);
        }

        /// <summary>
        /// Leaves the value untouched when the URI is null or empty, and returns the property
        /// either way. The result is null if the object has no hyperlink property.
        /// </summary>
        internal static Property PopulateMediaResourceHyperlink(this ServiceObject serviceObject, string readStreamUri)
        {
            Property property = serviceObject.GetMediaResourceProperty(StreamPropertyType.Hyperlink);
            if ((property == null) || string.IsNullOrEmpty(readStreamUri))
            {
                return property;
            }

            property.Value = readStreamUri;
            return property;
        }

        /// <summary>
        /// Used when saving. It does nothing unless a FileProperty stream property exists and
        /// yields a non-null encoded stream.
        /// </summary>
        internal static void PopulateMediaResourceStream(this DataServiceContext dataServiceContext, ServiceObject serviceObject, object entityInstance)
        {
            if (!(serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) is FileProperty fileProperty))
            {
                return;
            }

            MemoryStream stream = fileProperty.GetEncodedStream();
            if (stream != null)
            {
                DataServiceRequestArgs dataServiceRequestArgs = serviceObject.GetMediaStreamDataServiceRequestArgs();
                // Passing true lets the context close the MemoryStream once the request is sent.
                dataServiceContext.SetSaveStream(entityInstance, stream, true, dataServiceRequestArgs);
            }
        }

        /// <summary>
        /// Writes the stream content into the DataRow column named after the stream property. It
        /// does nothing if the table has no such column.
        /// </summary>
        internal static void PopulateMediaResourceStreamColumn(object entity, Property streamProperty, Property mimeTypeProperty, IODataConnector odataConnector, DataRow dataRow)
        {
            if (!dataRow.Table.Columns.Contains(streamProperty.Name))
            {
                return;
            }

            string contentType = mimeTypeProperty.GetStringValue();
            // The content is requested with the MIME type as stored. The fallback below only
            // affects the file extension, not this request.
            string base64EncodedContent = odataConnector.GetBase64EncodedMediaResourceContent(entity, contentType);

            // An empty or wildcard type cannot give an extension, so the connector's Content-Type
            // response header is used instead.
            if (string.IsNullOrEmpty(contentType) || contentType == MimeHelper.DefaultMimeType)
            {
                contentType = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
            }

            // Example: for an entity of type Photo, if the registry maps the content type to
            // ".jpg", the file name becomes "Photo.jpg". With no mapping it becomes "Photo.txt".
            string fileExtension = MimeHelper.GetExtensionFromMime(contentType);
            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = ".txt";
            }

            Property property = new FileProperty
            {
                FileName = Path.ChangeExtension(entity.GetType().Name, fileExtension),
                Content = base64EncodedContent
            };

            // The value is taken from a temporary FileProperty so the column holds the same form
            // that a file property would produce.
            dataRow[streamProperty.Name] = property.Value;
        }
        
        /// <summary>
        /// Method, formatter and connector are required. A null entity or a method without a
        /// service object simply returns. In content mode, both the stream and MIME type properties
        /// must exist or nothing at all is filled, including the hyperlink.
        /// </summary>
        internal static void PopulateMediaStreamProperty(this Method method, IEndpointFormatter endpointFormatter, IODataConnector odataConnector, object entityInstance, bool withContent)
        {
            if (method == null)
            {
                throw new ArgumentNullException(nameof(method));
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException(nameof(endpointFormatter));
            }

            if (odataConnector == null)
            {
                throw new ArgumentNullException(nameof(odataConnector));
            }

            if (entityInstance == null)
            {
                return;
            }

            ServiceObject serviceObject = method.GetServiceObject();
            if (serviceObject == null)
            {
                return;
            }
                        
            if (withContent)
            {
                if (!(serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) is FileProperty fileProperty))
                {
                    return;
                }

                Property mimeTypeProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.MimeType);
                if (mimeTypeProperty == null)
                {
                    return;
                }

                string mimeType = mimeTypeProperty.GetStringValue();
                // The stored MIME type is used for the fetch before any fallback is applied,
                // matching PopulateMediaResourceStreamColumn.
                fileProperty.FillWithStreamProperty(odataConnector, endpointFormatter, entityInstance, mimeType);                                

                if (string.IsNullOrEmpty(mimeType) || mimeType == MimeHelper.DefaultMimeType)
                {
                    mimeType = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                }

                // The file name is derived from the resolved type, which may come from the
                // response header.
                fileProperty.SetFilePropertyFileName(mimeType);
            }

            // The hyperlink is set in both modes, provided the connector returns a non-empty
            // read-stream URI.
            serviceObject.PopulateMediaResourceHyperlink(odataConnector.GetReadStreamUri(entityInstance));
        }

        /// <summary>
        /// Only entities whose type the connector recognizes as an OData entity get a hyperlink.
        /// Null and other results are skipped.
        /// </summary>
        internal static void PopulateServiceOperationMediaResourceHyperlink(this ServiceObject serviceObject, object entityInstance, IODataConnector odataConnector)
        {
            if ((entityInstance == null) || !odataConnector.IsODataEntity(entityInstance.GetType()))
            {
                return;
            }

            serviceObject.PopulateMediaResourceHyperlink(odataConnector.GetReadStreamUri(entityInstance));
        }
        #endregion
    }
}
