/*
 * Defines, finds and fills the media resource properties that carry an OData entity's binary
 * stream on a SmartObject service object. Each is tagged with CustomPropertyType.MediaResource and
 * a StreamPropertyType element, and every lookup matches on those tags, so
 * AddMediaResourceProperty reuses a tagged property rather than adding a second.
 * AddMediaResourceProperties attaches them to a method by method type. At run time
 * PopulateMediaResourceStream hands the upload stream to the DataServiceContext, and
 * PopulateMediaStreamProperty and PopulateMediaResourceStreamColumn fill content, file name and
 * hyperlink from the connector. The Get and Populate methods find nothing until the properties
 * exist and are tagged.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Data;
using System.Data.Services.Client;
using System.Data.Services.Common;
using System.IO;
using System.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Helpers
{
    internal static class MediaResourceHelper
    {
        /// <summary>
        /// Create and Update take path, stream and MIME type as inputs, in that order. Read and
        /// List with content take the MIME type as input and return the stream and a hyperlink;
        /// without content they return only the hyperlink. Delete and any other method type are
        /// left unchanged. The service object is taken from method.Parent.Parent, and the
        /// properties are created on it through AddMediaResourceProperty.
        /// </summary>
        internal static void AddMediaResourceProperties(
          this Method method,
          IEndpointFormatter endpointFormatter,
          bool withContent = true)
        {
            ServiceObject parent = method.Parent.Parent;
            switch (method.Type)
            {
                case MethodType.Create:
                case MethodType.Update:
                    Property serviceSdkType1 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream);
                    Property serviceSdkType2 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType);
                    Property serviceSdkType3 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Path);
                    method.InputProperties.Add(serviceSdkType3);
                    method.InputProperties.Add(serviceSdkType1);
                    method.InputProperties.Add(serviceSdkType2);
                    break;
                case MethodType.Read:
                case MethodType.List:
                    if (withContent)
                    {
                        Property serviceSdkType4 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream);
                        Property serviceSdkType5 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType);
                        Property serviceSdkType6 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink);
                        // The guard keeps repeated calls from adding the MIME input twice; on
                        // reads its value is the one PopulateMediaStreamProperty passes to
                        // FillWithStreamProperty.
                        if (!method.InputProperties.Contains(serviceSdkType5))
                            method.InputProperties.Add(serviceSdkType5);
                        method.ReturnProperties.Add(serviceSdkType4);
                        method.ReturnProperties.Add(serviceSdkType6);
                        break;
                    }
                    else
                    {
                        Property serviceSdkType7 = parent.AddMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink);
                        method.ReturnProperties.Add(serviceSdkType7);
                        break;
                    }
                case MethodType.Delete:
                    break;
            }
        }

        /// <summary>
        /// Get-or-add: an existing property with the same stream type is returned as is. A new one
        /// gets its display name from resources and a name made unique on the service object, then
        /// the two enum tags; without those tags GetMediaResourceProperty would never find it and
        /// each call would add another property. An undefined stream type throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static Property AddMediaResourceProperty(
          this ServiceObject serviceObject,
          IEndpointFormatter endpointFormatter,
          StreamPropertyType mediaResourcePropertyType)
        {
            Property mediaResourceProperty = serviceObject.GetMediaResourceProperty(mediaResourcePropertyType);
            if (mediaResourceProperty == null)
            {
                string mediaResourceDisplayName = GetMediaResourceDisplayName(mediaResourcePropertyType);
                string uniquePropertyName = serviceObject.GetUniquePropertyName(mediaResourceDisplayName);
                switch (mediaResourcePropertyType)
                {
                    case StreamPropertyType.Stream:
                        mediaResourceProperty = serviceObject.AddFileProperty(typeof(HasStreamAttribute), uniquePropertyName, mediaResourceDisplayName, endpointFormatter);
                        break;
                    case StreamPropertyType.MimeType:
                    case StreamPropertyType.Path:
                        // MIME type and path are plain text properties with a string SDK type,
                        // unlike the file and hyperlink properties built by their own helpers.
                        mediaResourceProperty = serviceObject.AddProperty(endpointFormatter, typeof(HasStreamAttribute), uniquePropertyName, mediaResourceDisplayName);
                        mediaResourceProperty.SoType = SoType.Text;
                        mediaResourceProperty.Type = typeof(string).GetServiceSDKType();
                        break;
                    case StreamPropertyType.Hyperlink:
                        mediaResourceProperty = serviceObject.AddHyperlinkProperty(typeof(HasStreamAttribute), uniquePropertyName, mediaResourceDisplayName, endpointFormatter);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mediaResourcePropertyType));
                }
                mediaResourceProperty.AddEnumServiceElement<CustomPropertyType>(CustomPropertyType.MediaResource);
                mediaResourceProperty.AddEnumServiceElement<StreamPropertyType>(mediaResourcePropertyType);
            }
            return mediaResourceProperty;
        }

        /// <summary>
        /// Maps each stream property type to its localized display name; an undefined value throws,
        /// with the value's name as the message.
        /// </summary>
        internal static string GetMediaResourceDisplayName(
          StreamPropertyType streamPropertyType)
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
        /// Returns the first property, in the service object's Properties order, tagged
        /// MediaResource with the requested stream type, or null when none is.
        /// </summary>
        internal static Property GetMediaResourceProperty(
          this ServiceObject serviceObject,
          StreamPropertyType mediaResourcePropertyType)
        {
            return serviceObject.Properties.OfType<Property>().Where<Property>((Func<Property, bool>)(i =>
            {
                CustomPropertyType? customPropertyType = CustomPropertyTypeHelper.GetCustomPropertyType(i);
                CustomPropertyType enumType = CustomPropertyType.MediaResource;
                // Checking HasValue alongside GetValueOrDefault keeps an untagged property (null)
                // from matching, even when the default enum value equals the target.
                if (!(customPropertyType.GetValueOrDefault() == enumType & customPropertyType.HasValue))
                    return false;
                StreamPropertyType? mediaResourcePropertyType1 = i.GetMediaResourcePropertyType();
                StreamPropertyType? nullable = mediaResourcePropertyType1;
                StreamPropertyType streamPropertyType = mediaResourcePropertyType;
                return nullable.GetValueOrDefault() == streamPropertyType & nullable.HasValue;
            })).FirstOrDefault<Property>();
        }

        /// <summary>
        /// Null for any property not tagged MediaResource; otherwise the stored StreamPropertyType
        /// element.
        /// </summary>
        internal static StreamPropertyType? GetMediaResourcePropertyType(
          this Property property)
        {
            CustomPropertyType? customPropertyType = CustomPropertyTypeHelper.GetCustomPropertyType(property);
            CustomPropertyType enumType = CustomPropertyType.MediaResource;
            return !(customPropertyType.GetValueOrDefault() == enumType & customPropertyType.HasValue) ? new StreamPropertyType?() : property.GetEnumServiceElement<StreamPropertyType>();
        }

        /// <summary>
        /// Any of the three lookups may yield null, and the stream is also null when the found
        /// property is not a FileProperty; MimeHelper decides the content type and slug from
        /// whatever is present.
        /// </summary>
        internal static DataServiceRequestArgs GetMediaStreamDataServiceRequestArgs(
          this ServiceObject serviceObject)
        {
            FileProperty fileProperty1 = serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) as FileProperty;
            Property mediaResourceProperty1 = serviceObject.GetMediaResourceProperty(StreamPropertyType.MimeType);
            Property mediaResourceProperty2 = serviceObject.GetMediaResourceProperty(StreamPropertyType.Path);
            FileProperty fileProperty2 = fileProperty1;
            Property mimeTypeProperty = mediaResourceProperty1;
            Property pathProperty = mediaResourceProperty2;
            return MimeHelper.GetDataServiceRequestArgs(fileProperty2, mimeTypeProperty, pathProperty);
        }

        /// <summary>
        /// Leaves the hyperlink's previous value when the URI is null or empty, and returns the
        /// property either way, so the result is null when the service object has no hyperlink
        /// property.
        /// </summary>
        internal static Property PopulateMediaResourceHyperlink(
          this ServiceObject serviceObject,
          string readStreamUri)
        {
            Property mediaResourceProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.Hyperlink);
            if (mediaResourceProperty == null || string.IsNullOrEmpty(readStreamUri))
                return mediaResourceProperty;
            mediaResourceProperty.Value = (object)readStreamUri;
            return mediaResourceProperty;
        }

        /// <summary>
        /// When the stream property holds encoded content, it is registered with SetSaveStream so
        /// the context sends it as the entity's media resource, with content type and slug from
        /// GetMediaStreamDataServiceRequestArgs. Passing true lets the context close the stream
        /// after sending. If there is no stream property or no content, nothing is registered.
        /// </summary>
        internal static void PopulateMediaResourceStream(
          this DataServiceContext dataServiceContext,
          ServiceObject serviceObject,
          object entityInstance)
        {
            FileProperty mediaResourceProperty = serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) as FileProperty;
            if (mediaResourceProperty == null)
                return;
            MemoryStream encodedStream = mediaResourceProperty.GetEncodedStream();
            if (encodedStream == null)
                return;
            DataServiceRequestArgs streamDataServiceRequestArgs = serviceObject.GetMediaStreamDataServiceRequestArgs();
            dataServiceContext.SetSaveStream(entityInstance, (Stream)encodedStream, true, streamDataServiceRequestArgs);
        }

        /// <summary>
        /// Fills the stream column of one result row, and does nothing if the table has no column
        /// named after the stream property. Content is fetched first with the MIME value as the
        /// requested type, then the file name is the entity type name with an extension taken from
        /// the MIME type. Example: entity type Photo with MIME image/png, on a machine whose
        /// registry maps it to .png, yields Photo.png; with no mapping it yields Photo.txt.
        /// </summary>
        internal static void PopulateMediaResourceStreamColumn(
          object entity,
          Property streamProperty,
          Property mimeTypeProperty,
          IODataConnector odataConnector,
          DataRow dataRow)
        {
            if (!dataRow.Table.Columns.Contains(streamProperty.Name))
                return;
            string stringValue = mimeTypeProperty.GetStringValue();
            string resourceContent = odataConnector.GetBase64EncodedMediaResourceContent(entity, stringValue);
            // An empty or wildcard MIME type says nothing about the file type, so the response's
            // Content-Type header is used for the extension.
            if (string.IsNullOrEmpty(stringValue) || stringValue == "*/*")
                stringValue = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
            string extensionFromMime = MimeHelper.GetExtensionFromMime(stringValue);
            // GetExtensionFromMime returns null for a blank type and an empty string when the
            // registry has no entry; both end up as .txt.
            if (string.IsNullOrEmpty(extensionFromMime))
                extensionFromMime = ".txt";
            dataRow[streamProperty.Name] = (object)((Property)new FileProperty()
            {
                FileName = Path.ChangeExtension(entity.GetType().Name, extensionFromMime),
                Content = resourceContent
            }).Value;
        }

        /// <summary>
        /// Fills a single read result. A null method, formatter or connector throws, while a null
        /// entity or a method with no service object simply returns. With content, the stream is
        /// filled using the MIME value and the file name is set from the MIME type, with the same
        /// Content-Type fallback as the column variant. If content is requested but the stream or
        /// MIME property is missing, the method returns before the hyperlink is set; otherwise the
        /// hyperlink is always filled from the entity's read-stream URI.
        /// </summary>
        internal static void PopulateMediaStreamProperty(
          this Method method,
          IEndpointFormatter endpointFormatter,
          IODataConnector odataConnector,
          object entityInstance,
          bool withContent)
        {
            if (method == null)
                throw new ArgumentNullException(nameof(method));
            if (endpointFormatter == null)
                throw new ArgumentNullException(nameof(endpointFormatter));
            if (odataConnector == null)
                throw new ArgumentNullException(nameof(odataConnector));
            if (entityInstance == null)
                return;
            ServiceObject serviceObject = method.GetServiceObject();
            if (serviceObject == null)
                return;
            if (withContent)
            {
                if (!(serviceObject.GetMediaResourceProperty(StreamPropertyType.Stream) is FileProperty mediaResourceProperty1))
                    return;
                Property mediaResourceProperty2 = serviceObject.GetMediaResourceProperty(StreamPropertyType.MimeType);
                if (mediaResourceProperty2 == null)
                    return;
                string stringValue = mediaResourceProperty2.GetStringValue();
                mediaResourceProperty1.FillWithStreamProperty(odataConnector, endpointFormatter, entityInstance, stringValue);
                if (string.IsNullOrEmpty(stringValue) || stringValue == "*/*")
                    stringValue = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                mediaResourceProperty1.SetFilePropertyFileName(stringValue);
            }
            serviceObject.PopulateMediaResourceHyperlink(odataConnector.GetReadStreamUri(entityInstance));
        }

        /// <summary>
        /// The hyperlink is only filled when the instance is non-null and the connector recognizes
        /// its type as an OData entity; other service operation results are left untouched.
        /// </summary>
        internal static void PopulateServiceOperationMediaResourceHyperlink(
          this ServiceObject serviceObject,
          object entityInstance,
          IODataConnector odataConnector)
        {
            if (entityInstance == null || !odataConnector.IsODataEntity(entityInstance.GetType()))
                return;
            serviceObject.PopulateMediaResourceHyperlink(odataConnector.GetReadStreamUri(entityInstance));
        }
    }
}
