/*
 * Builds and fills the SmartObject properties that stand for named stream properties of OData
 * entities, and also resolves custom property kinds and merges query-option strings. For each
 * reflected entity property, AddNamedMediaResourceProperties creates or reuses up to four sibling
 * properties (stream, MIME type, path, hyperlink). Each sibling is tagged with NamedResource, its
 * StreamPropertyType, and the entity property name stored under NamedResourcePropertyInfoName. All
 * later lookups find siblings only through those tags. The Populate methods then read entity
 * values by reflection, or fetch content through the connector, into those properties or into
 * DataRow columns. PopulateNamedResourceStream queues uploads on a DataServiceContext.
 */
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.OData.Enums;
using SourceCode.SmartObjects.Services.Endpoints.OData.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.OData.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Services.Client;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Common = SourceCode.SmartObjects.Services.Endpoints.Common;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Helpers
{
    static internal class NamedResourceHelper
    {
        /// <summary>
        /// Key in MetaData.ServiceProperties that holds the reflected property name;
        /// GetNamedResourcePropertyInfoName and GetNamedResourcePropertyType both read it back to
        /// tie siblings together.
        /// </summary>
        internal const string NamedResourcePropertyInfoName = "namedresourcepropertyinfoname";

        /// <summary>
        /// Because AddNamedMediaResourceProperty returns an existing sibling when one matches,
        /// calling this for several methods makes them share the same Property objects. Method
        /// types other than Create, Update, Read and List get nothing.
        /// </summary>
        internal static void AddNamedMediaResourceProperties(this ServiceSDK.Objects.Method method, Common.IEndpointFormatter endpointFormatter, IEnumerable<PropertyInfo> properties, bool withContent = true)
        {
            ServiceObject serviceObject = method.Parent.Parent;

            foreach (PropertyInfo pi in properties)
                switch (method.Type)
                {
                    case ServiceSDK.Types.MethodType.Create:
                    case ServiceSDK.Types.MethodType.Update:
                        // Creation order (stream, MIME, path) can differ from the order the
                        // properties are added as inputs below.
                        Property streamProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream, pi);
                        Property mimeTypeProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType, pi);
                        Property pathProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Path, pi);

                        method.InputProperties.Add(pathProperty);
                        method.InputProperties.Add(streamProperty);
                        method.InputProperties.Add(mimeTypeProperty);
                        break;
                    case ServiceSDK.Types.MethodType.Read:
                    case ServiceSDK.Types.MethodType.List:
                        if (withContent)
                        {
                            Property dataStreamProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Stream, pi);
                            Property dataMimeTypeProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.MimeType, pi);
                            Property dataLinkProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink, pi);
                            // The MIME property is an input on reads too:
                            // PopulateNamedResourceProperties reads its value and passes it to
                            // FillWithStreamProperty. The check keeps a shared property from being
                            // added twice.
                            if (!method.InputProperties.Contains(dataMimeTypeProperty))
                            {
                                method.InputProperties.Add(dataMimeTypeProperty);
                            }
                            method.ReturnProperties.Add(dataStreamProperty);
                            method.ReturnProperties.Add(dataLinkProperty);
                        }
                        else
                        {
                            Property dataLinkProperty = serviceObject.AddNamedMediaResourceProperty(endpointFormatter, StreamPropertyType.Hyperlink, pi);
                            method.ReturnProperties.Add(dataLinkProperty);
                        }
                        break;
                }
        }
        /// <summary>
        /// Get-or-create: it first looks up a sibling by kind and reflected name, and only builds a
        /// new one when none exists. For a property named Photo and kind MimeType, the display name
        /// is "Photo " followed by the MIME type label, and GetUniquePropertyName makes the stored
        /// name unique on the service object.
        /// </summary>
        internal static Property AddNamedMediaResourceProperty(this ServiceObject serviceObject, Common.IEndpointFormatter endpointFormatter,
            StreamPropertyType mediaResourcePropertyType, PropertyInfo propertyInfo)
        {
            Property property = serviceObject.GetNamedMediaResourceProperty(mediaResourcePropertyType, propertyInfo.Name);
            if (property == null)
            {
                string displayName = GetNamedMediaResourcePropertyDisplayName(mediaResourcePropertyType, propertyInfo);
                string uniqueName = serviceObject.GetUniquePropertyName(displayName);

                switch (mediaResourcePropertyType)
                {
                    case StreamPropertyType.Stream:
                        property = serviceObject.AddFileProperty(propertyInfo.PropertyType, uniqueName, displayName, endpointFormatter);
                        break;
                    case StreamPropertyType.MimeType:
                    case StreamPropertyType.Path:
                        property = serviceObject.AddProperty(endpointFormatter, propertyInfo.PropertyType, uniqueName, displayName);
                        // MIME type and path always hold text, so the SoType and Type derived from
                        // the reflected property type are overwritten with text and string.
                        property.SoType = ServiceSDK.Types.SoType.Text;
                        property.Type = typeof(string).GetServiceSDKType();
                        break;
                    case StreamPropertyType.Hyperlink:
                        property = serviceObject.AddHyperlinkProperty(propertyInfo.PropertyType, uniqueName, displayName, endpointFormatter);
                        break;
                    default:
                        // Any StreamPropertyType value without a case throws here, before a
                        // property exists.
                        throw new ArgumentOutOfRangeException("mediaResourcePropertyType");
                }
                // These two tags plus the stored name are what GetNamedMediaResourceProperty
                // matches on. Without them, a second call would not find this property and would
                // create a duplicate.
                property.AddEnumServiceElement(CustomPropertyType.NamedResource);
                property.AddEnumServiceElement(mediaResourcePropertyType);
                property.MetaData.ServiceProperties.Add(NamedResourcePropertyInfoName, propertyInfo.Name);
            }
            return property;
        }
        /// <summary>
        /// Maps each StreamPropertyType to its label from Resources; any other value throws.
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
        /// Returns the first property whose named-resource kind for this name equals the requested
        /// kind, or null. GetNamedResourcePropertyType throws on a null or empty name, so callers
        /// must pass a non-empty name.
        /// </summary>
        internal static Property GetNamedMediaResourceProperty(this ServiceObject serviceObject, StreamPropertyType mediaResourcePropertyType, string propertyInfoName)
        {
            return serviceObject.Properties.FirstOrDefault(i => mediaResourcePropertyType == i.GetNamedResourcePropertyType(propertyInfoName));
        }
        internal static string GetNamedMediaResourcePropertyDisplayName(StreamPropertyType mediaResourcePropertyType, PropertyInfo propertyInfo)
        {
            // Formats with the current culture as "<name> <label>", for example "Photo " plus the
            // stream label.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture,
                "{0} {1}", propertyInfo.Name, GetNamedMediaResourceDisplayName(mediaResourcePropertyType));
        }
        /// <summary>
        /// Builds the upload request arguments for a stream property from its MIME type and path
        /// siblings. It throws ArgumentNullException when the file property carries no stored
        /// reflected name.
        /// </summary>
        internal static DataServiceRequestArgs GetNamedResourceDataServiceRequestArgs(this ServiceObject serviceObject, FileProperty fileProperty)
        {
            string propertyInfoName = fileProperty.GetNamedResourcePropertyInfoName();
            if (string.IsNullOrEmpty(propertyInfoName))
            {
                throw new ArgumentNullException("propertyInfoName");
            }

            serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Stream, propertyInfoName);
            Property mimeTypeProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.MimeType, propertyInfoName);
            Property pathProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Path, propertyInfoName);
            return MimeHelper.GetDataServiceRequestArgs(fileProperty, mimeTypeProperty, pathProperty);
        }
        /// <summary>
        /// Returns null when the property, its metadata or the key is missing; otherwise returns
        /// the stored value as a string.
        /// </summary>
        internal static string GetNamedResourcePropertyInfoName(this Property property)
        {
            return property == null || property.MetaData == null || !property.MetaData.ServiceProperties.Contains(NamedResourcePropertyInfoName)
                ? null
                : property.MetaData.ServiceProperties[NamedResourcePropertyInfoName].ToString();
        }
        /// <summary>
        /// Returns the sibling kind only when the property is tagged NamedResource and its stored
        /// name equals propertyInfoName; otherwise it returns null. A null property or empty name
        /// throws instead.
        /// </summary>
        internal static StreamPropertyType? GetNamedResourcePropertyType(this Property property, string propertyInfoName)
        {
            if (property is null)
                throw new ArgumentNullException(nameof(property));

            if (string.IsNullOrEmpty(propertyInfoName))
                throw new ArgumentNullException(nameof(propertyInfoName));

            CustomPropertyType? customPropertyType = property.GetCustomPropertyType();
            if (customPropertyType == null || customPropertyType != CustomPropertyType.NamedResource)
            {
                return null;
            }
            object propertyInfoValue = property.MetaData.ServiceProperties[NamedResourcePropertyInfoName];
            // string.Equals(object) is ordinal and case-sensitive, and it is false for a stored
            // value that is not a string.
            if (!propertyInfoName.Equals(propertyInfoValue))
            {
                return null;
            }
            return property.GetEnumServiceElement<StreamPropertyType>();
        }
        /// <summary>
        /// Always returns the hyperlink sibling, which may be null. Its value is only set when the
        /// entity exposes a DataServiceStreamLink under that name.
        /// </summary>
        internal static Property PopulateNamedResourceHyperlink(this ServiceObject serviceObject, object entityInstance, string propertyInfoName)
        {
            Property hyperlinkProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.Hyperlink, propertyInfoName);
            if (hyperlinkProperty == null || entityInstance == null)
            {
                return hyperlinkProperty;
            }
            PropertyInfo propertyInfo = entityInstance.GetType().GetProperty(propertyInfoName);
            if (propertyInfo == null)
            {
                return hyperlinkProperty;
            }
            object propertyInfoValue = propertyInfo.GetValue(entityInstance);
            if (propertyInfoValue == null || !(propertyInfoValue is DataServiceStreamLink))
            {
                return hyperlinkProperty;
            }
            // EditLink, the stream's edit URI, is read by name through reflection and becomes the
            // hyperlink value.
            hyperlinkProperty.Value = typeof(DataServiceStreamLink).GetProperty("EditLink").GetValue(propertyInfoValue);
            return hyperlinkProperty;
        }
        /// <summary>
        /// Copies each stream link's EditLink into the row column named after the property. Each
        /// property must carry a stored reflected name, because Type.GetProperty throws on null.
        /// The row must also have a matching column, because the DataRow indexer throws for unknown
        /// names.
        /// </summary>
        internal static void PopulateNamedResourceHyperlinkColumns(object entity, IEnumerable<Property> hyperlinkProperties, DataRow dataRow)
        {
            foreach (Property property in hyperlinkProperties)
            {
                PropertyInfo propertyInfo = entity.GetType().GetProperty(property.GetNamedResourcePropertyInfoName());
                if (propertyInfo == null)
                {
                    continue;
                }
                object propertyInfoValue = propertyInfo.GetValue(entity);
                if (propertyInfoValue == null || !(propertyInfoValue is DataServiceStreamLink))
                {
                    continue;
                }
                dataRow[property.Name] = typeof(DataServiceStreamLink).GetProperty("EditLink").GetValue(propertyInfoValue);
            }
        }
        /// <summary>
        /// A null method, formatter or connector throws. A null entity or missing service object
        /// returns without changes. With content, each tagged file property is filled through the
        /// connector; without content, only hyperlinks are set.
        /// </summary>
        internal static void PopulateNamedResourceProperties(this ServiceSDK.Objects.Method method, Common.IEndpointFormatter endpointFormatter,
            IODataConnector odataConnector, object entityInstance, bool withContent)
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
            ServiceObject serviceObject = method.GetServiceObject();
            if (serviceObject == null)
            {
                return;
            }
            if (withContent)
            {
                foreach (FileProperty fileProperty in serviceObject.Properties.OfType<FileProperty>())
                {
                    string propertyInfoName = fileProperty.GetNamedResourcePropertyInfoName();
                    if (string.IsNullOrEmpty(propertyInfoName))
                    {
                        continue;
                    }
                    // A file property without a MIME sibling is skipped, so it gets neither
                    // content, file name nor hyperlink.
                    Property mimeTypeProperty = serviceObject.GetNamedMediaResourceProperty(StreamPropertyType.MimeType, propertyInfoName);
                    if (mimeTypeProperty == null)
                    {
                        continue;
                    }
                    string value = mimeTypeProperty.GetStringValue();
                    fileProperty.FillWithStreamProperty(odataConnector, endpointFormatter, entityInstance, value);
                    if (string.IsNullOrEmpty(value) || value == "*/*")
                    {
                         value = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                    }
                    fileProperty.SetFilePropertyFileName(value);
                    serviceObject.PopulateNamedResourceHyperlink(entityInstance, propertyInfoName);
                } // stream
            }
            else
            { // no content
                // This matches every tagged sibling (stream, MIME, path, hyperlink), so one
                // reflected name can be visited several times; each visit writes the same link
                // value.
                IEnumerable<Property> linkPropertyInfos = serviceObject.Properties.Where(x => !string.IsNullOrEmpty(x.GetNamedResourcePropertyInfoName()));
                foreach (Property property in linkPropertyInfos)
                {
                    string propertyInfoName = property.GetNamedResourcePropertyInfoName();
                    if (string.IsNullOrEmpty(propertyInfoName))
                    {
                        continue;
                    }

                    serviceObject.PopulateNamedResourceHyperlink(entityInstance, propertyInfoName);
                }
            } // link
        }
        /// <summary>
        /// Queues uploads. File properties for which IsMediaResourceStream is true are skipped, as
        /// are those with no encoded stream. Each remaining stream is attached under its reflected
        /// name, with closeStream true so the context closes it after saving.
        /// </summary>
        internal static void PopulateNamedResourceStream(this DataServiceContext dataServiceContext, ServiceObject serviceObject,
            object entityInstance, Common.IEndpointFormatter endpointFormatter)
        {
            foreach (FileProperty mediaResourceProperty in serviceObject.Properties.OfType<FileProperty>())
            {

                if (mediaResourceProperty.IsMediaResourceStream(endpointFormatter))
                {
                    continue;
                }
                MemoryStream encodedStream = mediaResourceProperty.GetEncodedStream();
                if (encodedStream == null)
                {
                    continue;
                }
                DataServiceRequestArgs dataServiceRequestArgs = serviceObject.GetNamedResourceDataServiceRequestArgs(mediaResourceProperty);
                dataServiceContext.SetSaveStream(entityInstance, mediaResourceProperty.GetNamedResourcePropertyInfoName(), encodedStream, true, dataServiceRequestArgs);
            }
        }
        /// <summary>
        /// For each stream property with a column in the row, a stored name and a MIME sibling,
        /// fetches base64 content and names the file after the reflected name. For example, Photo
        /// with extension ".png" becomes "Photo.png"; with no extension found it becomes
        /// "Photo.txt".
        /// </summary>
        internal static void PopulateNamedResourceStreamColumns(object entity, IEnumerable<Property> streamProperties, IEnumerable<Property> mimeTypeProperties,
            IODataConnector odataConnector, DataRow dataRow)
        {
            foreach (FileProperty streamProperty in streamProperties.OfType<FileProperty>())
            {
                if (!dataRow.Table.Columns.Contains(streamProperty.Name))
                {
                    continue;
                }
                string propertyInfoName = streamProperty.GetNamedResourcePropertyInfoName();
                if (string.IsNullOrEmpty(propertyInfoName))
                {
                    continue;
                }
                // MIME siblings are matched to the stream by stored reflected name, and the first
                // match wins.
                Property mimeTypeProperty = mimeTypeProperties.Where(p => p.GetNamedResourcePropertyInfoName() == propertyInfoName).FirstOrDefault();
                if (mimeTypeProperty == null)
                {
                    continue;
                }
                string value = mimeTypeProperty.GetStringValue();
                string content = odataConnector.GetBase64EncodedNamedResourceContent(entity, propertyInfoName, value);
                // A missing or wildcard MIME type is replaced by the Content-Type of the response,
                // and the ".txt" fallback below applies if no extension is found.
                if (string.IsNullOrEmpty(value) || value == "*/*")
                {
                    value = odataConnector.HttpResponseHeaders.GetHeaderByKey("Content-Type");
                }
                string extension = MimeHelper.GetExtensionFromMime(value);
                if (string.IsNullOrEmpty(extension))
                {
                    extension = ".txt";
                }

                // The column receives the Value of a FileProperty built from file name and
                // content, not the raw base64 string.
                dataRow[streamProperty.Name] = new FileProperty()
                {
                    FileName = System.IO.Path.ChangeExtension(propertyInfoName, extension),
                    Content = content
                }.Value;
            }
        }
        /// <summary>
        /// Only entity types the connector recognises as OData entities are handled. A hyperlink is
        /// set for each public property whose type IsFileType reports true.
        /// </summary>
        internal static void PopulateServiceOperationNamedResourceHyperlink(this ServiceObject serviceObject, object entityInstance, IODataConnector odataConnector)
        {
            if (entityInstance == null || !odataConnector.IsODataEntity(entityInstance.GetType()))
            {
                return;
            }
            foreach (PropertyInfo pi in entityInstance.GetType().GetProperties().Where(x => x.PropertyType.IsFileType()))
            {
                serviceObject.PopulateNamedResourceHyperlink(entityInstance, pi.Name);
            }
        }
    }
    #region Helper classes

    /// <summary>
    /// Resolves and creates properties marked with a CustomPropertyType tag, such as the single
    /// query-options property.
    /// </summary>
    static internal class CustomPropertyTypeHelper
    {
        /// <summary>
        /// Get-or-create for the one QueryOptions property. The tag is added after Create; without
        /// it GetCustomProperty would not find the property, and every call would add another one.
        /// </summary>
        internal static Property AddQueryOptionsProperty(this ServiceObject serviceObject)
        {
            Property queryOptionsProperty = serviceObject.GetCustomProperty(CustomPropertyType.QueryOptions);
            if (queryOptionsProperty == null)
            {
                string displayName = Resources.QueryOptions_DisplayName;
                string uniqueName = serviceObject.GetUniquePropertyName(displayName);

                queryOptionsProperty = new Property();
                queryOptionsProperty.Name = uniqueName;
                queryOptionsProperty.MetaData.DisplayName = displayName;

                serviceObject.Properties.Create(queryOptionsProperty);
                queryOptionsProperty.AddEnumServiceElement(CustomPropertyType.QueryOptions);
            }
            return queryOptionsProperty;
        }
        /// <summary>
        /// Returns the first property whose resolved custom kind matches, or null when none does.
        /// </summary>
        internal static Property GetCustomProperty(this ServiceObject serviceObject, CustomPropertyType customPropertyType)
        {
            return serviceObject.Properties.OfType<Property>().FirstOrDefault(i => customPropertyType == i.GetCustomPropertyType());
        }
        /// <summary>
        /// An explicit CustomPropertyType tag takes precedence over the endpoint property type. A
        /// null property, or one with neither, gives null.
        /// </summary>
        internal static CustomPropertyType? GetCustomPropertyType(this Property property)
        {
            if (property == null)
            {
                return null;
            }
            CustomPropertyType? serviceOperationPropertyType = property.GetEnumServiceElement<CustomPropertyType>();
            if (serviceOperationPropertyType != null)
            {
                return serviceOperationPropertyType;
            }

            // An endpoint property of the HTTP-header kind is reported as HttpHeader, and any
            // other endpoint property as Endpoint.
            Common.EndpointPropertyType? endpointPropertyType = property.GetEndpointPropertyType();
            if (endpointPropertyType != null && endpointPropertyType != Common.EndpointPropertyType.HttpHeaders)
            {
                return CustomPropertyType.Endpoint;
            }
            endpointPropertyType = property.GetEndpointPropertyType();
            if (endpointPropertyType != null)
            {
                if (endpointPropertyType == Common.EndpointPropertyType.HttpHeaders)
                {
                    return CustomPropertyType.HttpHeader;
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Value type pairing a reflected property with a flag; as a struct, each copy holds its own
    /// values.
    /// </summary>
    struct PropertyInfoExtension
    {
        internal PropertyInfo PropertyInfo { get; set; }
        internal bool IsNonEntityComplexProperty { get; set; }
    }
    static class QueryOptionsHelper
    {
        /// <summary>
        /// Merges several query strings into one dictionary. A repeated $filter is joined with "
        /// and ", and a repeated $orderby with ", ". A repeated $top or $skip throws. Any other
        /// repeated key keeps its first value. For example, "$filter=a eq 1&amp;$top=5" and
        /// "$filter=b eq 2" give $filter "a eq 1 and b eq 2" and $top "5".
        /// </summary>
        internal static Dictionary<string, string> MergeQueryOptions(params string[] queryOptionValues)
        {
            Dictionary<string, string> queryOptions = new Dictionary<string, string>();
            foreach (string queryOptionValue in queryOptionValues)
            {
                // While nothing has been collected, the next parse replaces the dictionary, so
                // leading null or empty inputs are harmless.
                if (!queryOptions.Any())
                {
                    queryOptions = ParseQueryOptions(queryOptionValue);
                }
                else
                {
                    foreach (KeyValuePair<string, string> queryOption in ParseQueryOptions(queryOptionValue))
                    {
                        if (queryOptions.ContainsKey(queryOption.Key))
                        {
                            string newValue = queryOptions[queryOption.Key];
                            switch (queryOption.Key)
                            {
                                case "$filter":
                                    newValue = newValue + " and " + queryOption.Value;
                                    break;
                                case "$orderby":
                                    newValue = newValue + ", " + queryOption.Value;
                                    break;
                                case "$top":
                                    // $top or $skip appearing in more than one input cannot be
                                    // merged and aborts the whole merge.
                                    throw new Exception(Resources.TopQueryOption_And_Paging_Cant_Be_Combined);
                                case "$skip":
                                    throw new Exception(Resources.SkipQueryOption_And_Paging_Cant_Be_Combined);
                            }
                            queryOptions[queryOption.Key] = newValue;
                        }
                        else
                        {
                            queryOptions.Add(queryOption.Key, queryOption.Value);
                        }
                    }
                }
            }
            return queryOptions;
        }
        /// <summary>
        /// Splits "$name=value&amp;..." into pairs; null or empty input gives an empty dictionary.
        /// Values are kept as written, without URL decoding.
        /// </summary>
        internal static Dictionary<string, string> ParseQueryOptions(string queryOptions)
        {
            if (string.IsNullOrEmpty(queryOptions))
            {
                return new Dictionary<string, string>();
            }
            const RegexOptions regexOptions = RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant;
            // The name starts at a "$" and runs lazily to the first "=". The value runs lazily to
            // the next "&" or the end, so "$filter=a=b" gives value "a=b". Text not starting with
            // "$" is scanned past. Singleline lets values span newlines.
            const string regex = @"(?<queryoptionname>\$.*?)=(?<queryoptionvalue>.*?)(\&|$)";
            MatchCollection matchCollection = Regex.Matches(queryOptions, regex, regexOptions);
            IDictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (Match match in matchCollection)
            {
                string queryOptionName = match.Groups["queryoptionname"].Value;
                string queryOptionValue = match.Groups["queryoptionvalue"].Value;
                // Add throws ArgumentException when the same name appears twice in one string.
                dictionary.Add(queryOptionName, queryOptionValue);
            }
            // The copy uses the default comparer, which is case-sensitive, so "$Filter" and
            // "$filter" are separate keys even though the regex ignores case.
            return new Dictionary<string, string>(dictionary);
        }
    }
    #endregion
}
