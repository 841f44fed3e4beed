/*
 * Builds and fills the SmartObject properties that stand for an OData entity's named stream
 * properties. AddNamedMediaResourceProperties uses AddNamedMediaResourceProperty to create up to
 * four sibling properties per stream PropertyInfo: Stream, MimeType, Path and Hyperlink. Each
 * sibling is tagged with the NamedResource custom type, its StreamPropertyType and the
 * PropertyInfo name stored in its service metadata. Every later lookup finds siblings by that tag
 * and name through GetNamedMediaResourceProperty and GetNamedResourcePropertyType, so the tags
 * must exist before the Populate methods run. The Populate methods then move data: outgoing
 * streams go into a DataServiceContext, and incoming content, MIME types and edit links go into
 * properties or DataRow columns.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Helpers
{
    using Common;
    using Common.Extensions;
    using Data;
    using Enums;
    using Extensions;
    using Management;
    using Microsoft.OData.Client;
    using Microsoft.OData.Edm;
    using Microsoft.OData.Edm.Csdl;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Reflection;

    internal static class NamedResourceHelper
    {
        #region Properties

        /// <summary>
        /// Key in a property's MetaData.ServiceProperties that holds the name of the source CLR
        /// stream property; this recorded name is what links the four siblings of one named stream.
        /// </summary>
        internal const string NamedResourcePropertyInfoName = "namedresourcepropertyinfoname";        

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds named-stream properties to the method for each given stream PropertyInfo. The
        /// properties themselves live on the owning ServiceObject, and the method only lists them.
        /// Create and Update take Path, Stream and MimeType as inputs. Read and List with content
        /// take MimeType as input and return Stream and Hyperlink; without content they return only
        /// Hyperlink. Any other method type gets nothing.
        /// </summary>
        internal static void AddNamedMediaResourceProperties(this Method method, IEndpointFormatter endpointFormatter, IEnumerable<PropertyInfo> properties, bool withContent = true)
        {
            // Two levels above the method is the ServiceObject that owns the properties; because
            // existing siblings are reused, several methods end up sharing one property instance.
            var serviceObject = method.Parent.Parent; //ask for entity's ServiceObject

            foreach (var propertyInfo in properties)
            {
                switch (method.Type)
                {
                    case MethodType.Create:
                    case MethodType.Update:
                    {
                        // Each call returns the sibling already tagged for this PropertyInfo if
                        // there is one, so repeated calls do not create new service object
                        // properties.
                        Property namedResourceStreamProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream, propertyInfo);
                        Property namedResourceMimeTypeProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType, propertyInfo);
                        Property namedResourcePathProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Path, propertyInfo);

                        method.InputProperties.Add(namedResourcePathProperty);
                        method.InputProperties.Add(namedResourceStreamProperty);
                        method.InputProperties.Add(namedResourceMimeTypeProperty);
                        break;
                    }
                    case MethodType.Read:
                    case MethodType.List:
                        if (withContent)
                        {
                            Property namedResourceStreamProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream, propertyInfo);
                            Property namedResourceMimeTypeProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType, propertyInfo);
                            Property namedResourceHyperlinkProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink, propertyInfo);

                            // The MIME type is also an input on reads, because
                            // PopulateNamedResourceProperties later passes its value to
                            // FillWithStreamProperty; the Contains check stops it from being
                            // listed twice.
                            if (!method.InputProperties.Contains(namedResourceMimeTypeProperty))
                            {
                                method.InputProperties.Add(namedResourceMimeTypeProperty);
                            }

                            method.ReturnProperties.Add(namedResourceStreamProperty);
                            method.ReturnProperties.Add(namedResourceHyperlinkProperty);
                        }
                        else
                        {
                            Property namedResourceHyperlinkProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink, propertyInfo);
                            method.ReturnProperties.Add(namedResourceHyperlinkProperty);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the sibling of the given kind for propertyInfo and creates it only when none is
        /// tagged yet. A new property gets a display name from
        /// GetNamedMediaResourcePropertyDisplayName and a name made unique on the service object.
        /// Stream becomes a file property and Hyperlink becomes a hyperlink property. MimeType and
        /// Path become memo strings whatever the CLR property type is.
        /// </summary>
        internal static Property AddNamedMediaResourceProperty(this ServiceObject serviceObject, IEndpointFormatter endpointFormatter, StreamPropertyType mediaResourcePropertyType, PropertyInfo propertyInfo)
        {
            var namedMediaResourceProperty = serviceObject.GetNamedMediaResourceProperty(mediaResourcePropertyType, propertyInfo.Name);

            if (namedMediaResourceProperty == null)
            {
                var namedMediaResourcePropertyDisplayName = GetNamedMediaResourcePropertyDisplayName(mediaResourcePropertyType, propertyInfo);
                var uniqueMediaResourcePropertyName = serviceObject.GetUniquePropertyName(namedMediaResourcePropertyDisplayName);

                switch (mediaResourcePropertyType)
                {
                    case StreamPropertyType.Stream:
                        namedMediaResourceProperty = serviceObject.AddFileProperty(propertyInfo.PropertyType, uniqueMediaResourcePropertyName, namedMediaResourcePropertyDisplayName, endpointFormatter);
                        break;
                    case StreamPropertyType.MimeType:
                    case StreamPropertyType.Path:
                        namedMediaResourceProperty = serviceObject.AddProperty(endpointFormatter, propertyInfo.PropertyType, uniqueMediaResourcePropertyName, namedMediaResourcePropertyDisplayName);
                        namedMediaResourceProperty.SoType = SoType.Memo;
                        namedMediaResourceProperty.Type = typeof(string).GetServiceSDKType();
                        break;
                    case StreamPropertyType.Hyperlink:
                        namedMediaResourceProperty = serviceObject.AddHyperlinkProperty(propertyInfo.PropertyType, uniqueMediaResourcePropertyName, namedMediaResourcePropertyDisplayName, endpointFormatter);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("mediaResourcePropertyType");
                }

                // GetNamedResourcePropertyType matches on these three tags, so a property lacking
                // any of them would never be found again and the next call would create another
                // one.
                namedMediaResourceProperty.AddEnumServiceElement(CustomPropertyType.NamedResource);
                namedMediaResourceProperty.AddEnumServiceElement(mediaResourcePropertyType);
                namedMediaResourceProperty.MetaData.ServiceProperties.Add(NamedResourcePropertyInfoName, propertyInfo.Name);
            }

            return namedMediaResourceProperty;
        }

        /// <summary>
        /// Maps a stream kind to its localized label from Resources; any value outside the four
        /// kinds throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string GetNamedMediaResourceDisplayName(StreamPropertyType streamPropertyType)
        {
            switch (streamPropertyType)
            {
                case StreamPropertyType.Stream:
                    return Resources.ResourceStream;
                case StreamPropertyType.MimeType:
                    return Resources.ResourceMimeType;
                case StreamPropertyType.Path:
                    return Resources.ResourcePath;
                case StreamPropertyType.Hyperlink:
                    return Resources.ResourceHyperlink;
                default:
                    throw new ArgumentOutOfRangeException("streamPropertyType", streamPropertyType.ToString());
            }
        }

        /// <summary>
        /// Returns the first property on the service object tagged as the given kind for the named
        /// stream, or null. The predicate throws on an empty name whenever the object has at least
        /// one property.
        /// </summary>
        internal static Property GetNamedMediaResourceProperty(this ServiceObject serviceObject, StreamPropertyType mediaResourcePropertyType, string propertyInfoName)
        {
            var namedMediaResourceProperty = serviceObject.Properties.FirstOrDefault(i => GetNamedResourcePropertyType(i, propertyInfoName) == mediaResourcePropertyType);
            return namedMediaResourceProperty;
        }

        internal static string GetNamedMediaResourcePropertyDisplayName(StreamPropertyType mediaResourcePropertyType, PropertyInfo propertyInfo)
        {
            // For PropertyInfo "Photo" and kind Path, this gives "Photo", a space, then the Path
            // resource text, formatted with the current culture.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0} {1}", propertyInfo.Name, GetNamedMediaResourceDisplayName(mediaResourcePropertyType));
        }

        /// <summary>
        /// Builds the request arguments for saving one named stream from the MimeType and Path
        /// siblings of its file property. The file property must carry the recorded name; without
        /// it, ArgumentNullException is thrown.
        /// </summary>
        internal static DataServiceRequestArgs GetNamedResourceDataServiceRequestArgs(this ServiceObject serviceObject, FileProperty fileProperty)
        {
            var propertyInfoName = fileProperty.GetNamedResourcePropertyInfoName();

            if (string.IsNullOrEmpty(propertyInfoName))
            {
                throw new ArgumentNullException("propertyInfoName");
            }

            var streamProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Stream, propertyInfoName);
            var mimeTypeProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.MimeType, propertyInfoName);
            var pathProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Path, propertyInfoName);

            var dataServiceRequestArgs = fileProperty.GetDataServiceRequestArgs(mimeTypeProperty, pathProperty);
            return dataServiceRequestArgs;
        }

        /// <summary>
        /// Returns the recorded stream name, or null when the property, its metadata or the key is
        /// absent; the Populate methods treat null or empty as "not a named-stream property".
        /// </summary>
        internal static string GetNamedResourcePropertyInfoName(this Property property)
        {
            if (property == null || property.MetaData == null || !property.MetaData.ServiceProperties.Contains(NamedResourcePropertyInfoName))
            {
                return null;
            }

            return property.MetaData.ServiceProperties[NamedResourcePropertyInfoName].ToString();
        }
        
        /// <summary>
        /// Returns the stored stream kind only when the property is tagged NamedResource and its
        /// recorded name equals propertyInfoName; otherwise it returns null. The comparison is
        /// string.Equals against the stored object, so it is case-sensitive and fails when the
        /// stored value is not a string.
        /// </summary>
        internal static StreamPropertyType? GetNamedResourcePropertyType(this Property property, string propertyInfoName)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (string.IsNullOrEmpty(propertyInfoName))
            {
                throw new ArgumentNullException("propertyInfoName");
            }

            var customPropertyType = property.GetCustomPropertyType();

            if (customPropertyType != CustomPropertyType.NamedResource)
            {
                return null;
            }

            // Properties tagged by AddNamedMediaResourceProperty also carry this key, and the
            // indexer here relies on that.
            var propertyInfoNameValue = property.MetaData.ServiceProperties[NamedResourcePropertyInfoName];

            if (!propertyInfoName.Equals(propertyInfoNameValue))
            {
                return null;
            }

            var streamPropertyType = property.GetEnumServiceElement<StreamPropertyType>();
            return streamPropertyType;
        }

        /// <summary>
        /// Copies the entity's edit link for the named stream into the stream's Hyperlink sibling.
        /// The CLR property is found by name through reflection. If the sibling, the entity or the
        /// CLR property is missing, or the value is not a DataServiceStreamLink, the sibling is
        /// returned unchanged and may be null.
        /// </summary>
        internal static Property PopulateNamedResourceHyperlink(this ServiceObject serviceObject, object entityInstance, string propertyInfoName)
        {
            var hyperlinkProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Hyperlink, propertyInfoName);

            if (hyperlinkProperty == null || entityInstance == null)
            {
                return hyperlinkProperty;
            }

            var propertyInfo = entityInstance.GetType().GetProperty(propertyInfoName);

            if (propertyInfo == null)
            {
                return hyperlinkProperty;
            }

            var value = propertyInfo.GetValue(entityInstance);

            if (value == null || !(value is DataServiceStreamLink))
            {
                return hyperlinkProperty;
            }

            // EditLink is read from DataServiceStreamLink through reflection and stored as the
            // hyperlink value.
            hyperlinkProperty.Value = typeof(DataServiceStreamLink).GetProperty("EditLink").GetValue(value);
            return hyperlinkProperty;
        }

        /// <summary>
        /// List counterpart of PopulateNamedResourceHyperlink: writes each stream's edit link into
        /// the row column named after its Hyperlink property. Each property must carry a recorded
        /// name because Type.GetProperty rejects null. CLR properties not found on the entity are
        /// skipped, and values that are not links leave the cell as it is.
        /// </summary>
        internal static void PopulateNamedResourceHyperlinkColumns(object entity, IEnumerable<Property> hyperlinkProperties, DataRow dataRow)
        {
            foreach (var hyperlinkProperty in hyperlinkProperties)
            {
                var propertyInfo = entity.GetType().GetProperty(hyperlinkProperty.GetNamedResourcePropertyInfoName());

                if (propertyInfo == null)
                {
                    continue;
                }

                var value = propertyInfo.GetValue(entity);

                if (value != null && value is DataServiceStreamLink)
                {
                    dataRow[hyperlinkProperty.Name] = typeof(DataServiceStreamLink).GetProperty("EditLink").GetValue(value);
                }
            }
        }

        /// <summary>
        /// Fills named-stream values on a read result. A null entity, or a method with no service
        /// object, returns silently, while the other arguments must not be null. With content, each
        /// tagged file property that has a MimeType sibling gets its stream, file name and
        /// hyperlink; without content, only hyperlinks are set.
        /// </summary>
        internal static void PopulateNamedResourceProperties(this Method method, IEndpointFormatter endpointFormatter, IODataConnector odataConnector, object entityInstance, bool withContent)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }

            if (endpointFormatter == null)
            {
                throw new ArgumentNullException("endpointFormatter");
            }

            if (odataConnector == null)
            {
                throw new ArgumentNullException("odataConnector");
            }

            if (entityInstance == null)
            {
                return;
            }

            var serviceObject = method.GetServiceObject();

            if (serviceObject == null)
            {
                return;
            }

            if (withContent)
            {
                var streamProperties = serviceObject.Properties.OfType<FileProperty>();

                foreach (var streamProperty in streamProperties)
                {
                    var propertyInfoName = streamProperty.GetNamedResourcePropertyInfoName();

                    if (string.IsNullOrEmpty(propertyInfoName))
                    {
                        continue;
                    }

                    var mimeTypeProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.MimeType, propertyInfoName);

                    if (mimeTypeProperty != null)
                    {
                        var mimeType = mimeTypeProperty.GetStringValue();
                        // The fallback below reads the connector's response headers, so it has to
                        // come after this fetch.
                        streamProperty.FillWithStreamProperty(odataConnector, endpointFormatter, entityInstance, mimeType);

                        if (string.IsNullOrEmpty(mimeType) || mimeType == "*/*")
                        {
                            mimeType = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                        }

                        // The file name comes from the resolved MIME type; for example, an empty
                        // input together with a Content-Type of image/png uses image/png here.
                        streamProperty.SetFilePropertyFileName(mimeType);

                        serviceObject.PopulateNamedResourceHyperlink(entityInstance, propertyInfoName);
                    }
                }
            }

            else
            {
                // Every tagged sibling qualifies, so each recorded name is visited once per
                // sibling, and PopulateNamedResourceHyperlink writes the same value each time.
                var hyperlinkProperties = serviceObject.Properties.Where(x => !string.IsNullOrEmpty(x.GetNamedResourcePropertyInfoName()));

                foreach (var hyperlinkProperty in hyperlinkProperties)
                {
                    var propertyInfoName = hyperlinkProperty.GetNamedResourcePropertyInfoName();

                    if (!string.IsNullOrEmpty(propertyInfoName))
                    {
                        serviceObject.PopulateNamedResourceHyperlink(entityInstance, propertyInfoName);
                    }
                }
            }
        }

        /// <summary>
        /// Queues each file property that is not the media resource and has content for upload with
        /// SetSaveStream, under its recorded stream name, and asks the context to close the stream.
        /// Such a file property must carry the recorded name, or
        /// GetNamedResourceDataServiceRequestArgs throws.
        /// </summary>
        internal static void PopulateNamedResourceStream(this DataServiceContext dataServiceContext, ServiceObject serviceObject, object entityInstance, IEndpointFormatter endpointFormatter)
        {
            var streamProperties = serviceObject.Properties.OfType<FileProperty>();

            foreach (var streamFileProperty in streamProperties)
            {
                //if is media resource, is already saved in the stream property, otherwise needs binary data
                if (streamFileProperty.IsMediaResourceStream(endpointFormatter))
                {
                    continue;
                }

                // A null encoded stream means there is nothing to upload for this property, so it
                // is left alone.
                var dataserviceStream = streamFileProperty.GetEncodedStream();

                if (dataserviceStream != null)
                {
                    var dataServiceRequestArgs = serviceObject.GetNamedResourceDataServiceRequestArgs(streamFileProperty);
                    dataServiceContext.SetSaveStream(entityInstance, streamFileProperty.GetNamedResourcePropertyInfoName(), dataserviceStream, true, dataServiceRequestArgs);
                }
            }
        }

        /// <summary>
        /// List counterpart of the content path in PopulateNamedResourceProperties. For each file
        /// property that has a row column and a matching MimeType property, it fetches the content
        /// as Base64 and stores it in the row as a file value. Properties without a column, a
        /// recorded name or a MimeType sibling are skipped.
        /// </summary>
        internal static void PopulateNamedResourceStreamColumns(object entity, IEnumerable<Property> streamProperties, IEnumerable<Property> mimeTypeProperties, IODataConnector odataConnector, DataRow dataRow)
        {
            var streamFileProperties = streamProperties.OfType<FileProperty>();

            foreach (var streamFileProperty in streamFileProperties)
            {
                if (!dataRow.Table.Columns.Contains(streamFileProperty.Name))
                {
                    continue;
                }

                var propertyInfoName = streamFileProperty.GetNamedResourcePropertyInfoName();

                if (!string.IsNullOrEmpty(propertyInfoName))
                {
                    // Siblings are paired by recorded name, and the first match wins.
                    var streamMimeTypeProperty = mimeTypeProperties.Where(p => p.GetNamedResourcePropertyInfoName() == propertyInfoName).FirstOrDefault();

                    if (streamMimeTypeProperty != null)
                    {
                        //get content
                        var mimeType = streamMimeTypeProperty.GetStringValue();
                        var content = odataConnector.GetBase64EncodedNamedResourceContent(entity, propertyInfoName, mimeType);

                        // As on the single-entity path, an empty or wildcard MIME type is replaced
                        // by the response's Content-Type.
                        if (string.IsNullOrEmpty(mimeType) || mimeType == "*/*")
                        {
                            mimeType = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                        }

                        var extension = mimeType.GetExtensionFromMime();

                        // An empty extension from GetExtensionFromMime falls back to .txt, so the
                        // stream "Photo" becomes the file name "Photo.txt".
                        if (string.IsNullOrEmpty(extension))
                        {
                            extension = ".txt";
                        }
                            
                        //set content
                        var valueFileProperty = new FileProperty
                        {
                            FileName = System.IO.Path.ChangeExtension(propertyInfoName, extension),
                            Content = content
                        };

                        // The cell receives the Value of the temporary FileProperty rather than
                        // the content string itself.
                        dataRow[streamFileProperty.Name] = valueFileProperty.Value;
                    }
                }
            }
        }
        
        /// <summary>
        /// For service operation results, sets the hyperlink for each public file-typed property of
        /// the entity; null results and results that are not OData entities are ignored.
        /// </summary>
        internal static void PopulateServiceOperationNamedResourceHyperlink(this ServiceObject serviceObject, object entityInstance, IODataConnector odataConnector)
        {
            if (entityInstance != null && odataConnector.IsODataEntity(entityInstance.GetType()))
            {
                //this logic is when you retrieve an edm.stream that is not an MR, can have multiple of this type per serviceObject. And when you return a hyperlink to the content.
                var properties = entityInstance.GetType().GetProperties().Where(x => x.PropertyType.IsFileType());

                foreach (var property in properties)
                {
                    serviceObject.PopulateNamedResourceHyperlink(entityInstance, property.Name);
                }
            }
        }
        #endregion
    }
}
