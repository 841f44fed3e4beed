/*
 * Writes the service-broker model (service types and instances, service objects, folders,
 * authentication, SmartObjects with their methods, properties, associations and execution blocks)
 * as XML through one XmlWriter. The public ToXml, ToXmlCompact and ToXmlDefaults methods each open
 * a writer over a StringBuilder with the shared settings, call one writer overload and return the
 * text once the writer is disposed. Each overload opens its element, writes its own attributes and
 * values, then hands nested collections to a collection overload that adds a wrapper and calls the
 * single-item overload per entry, so calls mirror the element tree.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlTypes;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Model;
    using SourceCode.SmartObjects.MetadataRepository;
    using SourceCode.SmartObjects.ServiceBrokerStore.FeatureConfiguration;

    /// <summary>
    /// Xml string serialization extensions.
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Shared by every string-producing entry point. ConformanceLevel.Auto lets the writer
        /// infer document or fragment rules from what is written, OmitXmlDeclaration keeps an
        /// &lt;?xml ...?&gt; header out of the returned string, and with Indent off the whole
        /// result comes out on one line.
        /// </summary>
        private static readonly XmlWriterSettings XmlWriterSettings = new XmlWriterSettings
        {
            ConformanceLevel = ConformanceLevel.Auto,
            Indent = false,
            OmitXmlDeclaration = true,
        };

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceInstance">The service instance.</param>
        /// <returns>The service instance Xml string that represents the serialized state of using this extension class with <paramref name="serviceInstance"/>.</returns>
        public static string ToXml(this IServiceInstance serviceInstance)
        {
            // The StringBuilder only collects the writer's output; it is read after the writer has
            // been disposed, never while writing is in progress.
            var stringBuilder = new StringBuilder();

            // Disposing the writer at the end of the using block flushes any buffered output into
            // the StringBuilder, which is why ToString runs only after the block closes. The cast
            // needs the ServiceInstance implementation; any other IServiceInstance throws
            // InvalidCastException before anything is written.
            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                ((ServiceInstance)serviceInstance).WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceObject">The service instance.</param>
        /// <returns>The service object Xml string that represents the serialized state of using this extension class with <paramref name="serviceObject"/>.</returns>
        public static string ToXml(this ServiceObject serviceObject)
        {
            var stringBuilder = new StringBuilder();

            // A null serviceObject makes the writer overload return before writing, so the result
            // is an empty string; otherwise it is a single <object> element.
            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                serviceObject.WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>The service type Xml string that represents the serialized state of using this extension class with <paramref name="serviceType"/>.</returns>
        public static string ToXml(this IServiceType serviceType)
        {
            var stringBuilder = new StringBuilder();

            // Casting a null reference succeeds and yields null, which the ServiceType overload
            // ignores, so a null input returns an empty string; a non-null value that is not a
            // ServiceType throws InvalidCastException here.
            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                ((ServiceType)serviceType).WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceTypes">The service types.</param>
        /// <param name="startElementName">The start element name.</param>
        /// <returns> The service types Xml string that represents the serialized state of using this extension class with <paramref name="serviceTypes"/>.</returns>
        public static string ToXml(this IEnumerable<IServiceType> serviceTypes, string startElementName = "servicetypes")
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // OfType keeps only the ServiceType instances and drops null entries and other
                // IServiceType implementations without error, so the wrapper can end up empty. A
                // null serviceTypes makes OfType throw ArgumentNullException. With the default
                // name the output is <servicetypes> holding one <servicetype> per kept entry.
                serviceTypes.OfType<ServiceType>().WriteXml(writer, startElementName);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to XML.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns>The smartObject Xml string that represents the serialized state of using this extension class with <paramref name="smartObject"/>.</returns>
        public static string ToXml(this SmartObject smartObject)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // Writes the full form rooted at <smartobjectroot>; ToXmlCompact writes the
                // shorter <smartobject> form instead. A null SmartObject gives an empty string.
                smartObject.WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceFolder">The service folder.</param>
        /// <returns>The service folder Xml string that represents the serialized state of using this extension class with <paramref name="serviceFolder"/>.</returns>
        public static string ToXml(this ServiceFolder serviceFolder)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // The result is a <servicefolder> element wrapping the folder tree, or an empty
                // string when serviceFolder is null.
                serviceFolder.WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to xml.
        /// </summary>
        /// <param name="serviceObjects">The service objects.</param>
        /// <returns>The service objects Xml string that represents the serialized state of using this extension class with <paramref name="serviceObjects"/>.</returns>
        public static string ToXml(this IEnumerable<ServiceObject> serviceObjects)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // Each service object becomes an <object> inside one <objects> wrapper; a null
                // collection gives an empty string, while an empty collection still gives the bare
                // wrapper element.
                serviceObjects.WriteXml(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to compact xml.
        /// </summary>
        /// <param name="smartObjects">The smart objects.</param>
        /// <param name="options">The smart object serialize options.</param>
        /// <returns>The compact smart objects Xml string.</returns>
        public static string ToXmlCompact(this IEnumerable<SmartObject> smartObjects, SerializeOptions options = SerializeOptions.Default)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // options travels down to every method of every SmartObject and decides there
                // whether execution blocks are written.
                smartObjects.WriteXmlCompact(writer, options);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts to compact xml.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns>The compact smart object Xml string.</returns>
        public static string ToXmlCompact(this SmartObject smartObject)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // SerializeOptions.Default is passed, so execution blocks appear only if that
                // value carries the IncludeExecutionBlocksCompact flag.
                smartObject.WriteXmlCompact(writer, SerializeOptions.Default);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Converts the default service authentications to xml.
        /// </summary>
        /// <param name="serviceAuthentications">The service authentications.</param>
        /// <returns>The default service authentications Xml string.</returns>
        public static string ToXmlDefaults(this IEnumerable<ServiceAuthentication> serviceAuthentications)
        {
            var stringBuilder = new StringBuilder();

            using (var writer = XmlWriter.Create(stringBuilder, XmlWriterSettings))
            {
                // Produces <defaults><serviceauthentications> with one <serviceauthentication> per
                // entry; a null collection writes nothing, so the result is an empty string, and
                // an empty one gives the two wrappers with nothing inside.
                serviceAuthentications.WriteXmlDefaults(writer);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes the smart object collection XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectCollection">The <see cref="System.Xml.XmlWriter"/> output collection. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        public static void WriteXml(this IEnumerable<SmartObject> smartObjectCollection, XmlWriter writer)
        {
            // The subject is checked before the writer, a pattern repeated across this class: a
            // null collection returns silently even when the writer is null, and the writer is
            // checked only once there is something to write.
            if (smartObjectCollection == null)
            {
                return;
            }

            // Checked only now, after the subject check; if the check fails nothing has been
            // written yet.
            writer.ThrowIfNull(nameof(writer));

            // Each SmartObject below is written in its full <smartobjectroot> form, so the result
            // nests those roots under one <smartobjectdefinitions> element.
            writer.WriteStartElement("smartobjectdefinitions");

            foreach (var smartObject in smartObjectCollection)
            {
                smartObject.WriteXml(writer);
            }

            // This single end call closes <smartobjectdefinitions>; each SmartObject has already
            // closed its own root.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the smart object XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="smartObject">The <see cref="System.Xml.XmlWriter" /> output SmartObject. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        public static void WriteXmlAssociationSmartObjectInfo(this SmartObject smartObject, XmlWriter writer)
        {
            if (smartObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // A slimmer SmartObject description than the full form: identity as child elements
            // rather than attributes, then metadata and properties, with no methods, types,
            // defaults, lookup or associations.
            writer.WriteStartElement("smartobject");

            writer.WriteElementStringIfNotNull("name", smartObject.Name);
            // Guid and Version pass through FormatString and go out as element text, whereas the
            // full form hands them to the attribute helper directly.
            writer.WriteElementStringIfNotNull("guid", smartObject.Guid.FormatString());
            writer.WriteElementStringIfNotNull("version", smartObject.Version.FormatString());

            smartObject.Metadata.WriteXml(writer);
            smartObject.Properties.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the smart object dependent XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectAssociation">The <see cref="System.Xml.XmlWriter" /> output smart object association. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        public static void WriteXmlDependent(this SmartObjectAssociation smartObjectAssociation, XmlWriter writer)
        {
            if (smartObjectAssociation == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Association details go out as child elements, with the composite SmartObject guid
            // formatted through FormatString just like SmartObject identities.
            writer.WriteStartElement("association");

            writer.WriteElementStringIfNotNull("name", smartObjectAssociation.AssociationName);
            writer.WriteElementStringIfNotNull("displayname", smartObjectAssociation.DisplayName);
            writer.WriteElementStringIfNotNull("description", smartObjectAssociation.Description);
            writer.WriteElementStringIfNotNull("compositename", smartObjectAssociation.CompositeSmartObjectName);
            writer.WriteElementStringIfNotNull("compositeguid", smartObjectAssociation.CompositeSmartObjectGuid.FormatString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the smart object collection dependent style XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectCollection">The <see cref="System.Xml.XmlWriter" /> output collection. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        public static void WriteXmlDependent(this System.Collections.Generic.IEnumerable<SmartObject> smartObjectCollection, XmlWriter writer)
        {
            if (smartObjectCollection == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Each entry becomes a <smartobject> written by the single-item overload; a null entry
            // is skipped there, because that overload returns for null.
            writer.WriteStartElement("smartobjects");

            foreach (var smartObject in smartObjectCollection)
            {
                smartObject.WriteXmlDependent(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the smart object dependent style XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="smartObject">The <see cref="System.Xml.XmlWriter" /> output smart object. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        public static void WriteXmlDependent(this SmartObject smartObject, XmlWriter writer)
        {
            if (smartObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // The dependent form writes identity, metadata, types, default methods, lookup and at
            // most one association, but no properties or methods.
            writer.WriteStartElement("smartobject");

            writer.WriteElementStringIfNotNull("name", smartObject.Name);
            writer.WriteElementStringIfNotNull("guid", smartObject.Guid.FormatString());
            writer.WriteElementStringIfNotNull("version", smartObject.Version.FormatString());

            smartObject.Metadata.WriteXml(writer);

            // The null-conditional skips <types> when Types is null; an empty Types list still
            // yields an empty <types/> element.
            smartObject.Types?.WriteNameCollectionXml(writer, "types", "type");

            smartObject.WriteDefaultsXml(writer);

            // Lookup is written before the association, so <lookup> precedes <association> inside
            // <smartobject>.
            smartObject.Lookup.WriteXml(writer);

            (smartObject.Associations?.FirstOrDefault()).WriteXmlDependent(writer);

            // Only the first association, if any, was written just above: the null-conditional
            // yields null when Associations is null, FirstOrDefault yields null when it is empty,
            // and the association overload returns for null, so in both cases no <association>
            // element appears.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes name collection XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="nameValues">The <see cref="System.Xml.XmlWriter" /> output name string collection.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="collectionLocalName">The collection local name that represents the outer start/end element. It cannot be null.</param>
        /// <param name="itemLocalName">The item local name that represents the inner start/end element.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer" /> or <paramref name="collectionLocalName" /> is null.</exception>
        /// <remarks>
        /// <para>As an example,  <code>&lt;types&gt;&lt;type name=&quot;document&quot; /&gt;&lt;type name=&quot;system&quot; /&gt;&lt;/types&gt;</code>
        /// would have been written by calling this member on the string Enumerable <c>nameValues</c>
        /// with a <c>collectionLocalName</c> of <code>types</code> and an <c>itemLocalName</c> of <code>type</code>.</para>
        /// <para>A <c>nameValue</c> will only be produced in the output if is exists (i.e. is not null or empty).</para>
        /// <para>The collection element will only be written if the <paramref name="nameValues"/> parameter != null. The collection item element will
        /// only be written if the nameValue is not null or empty.</para>
        /// </remarks>
        internal static void WriteNameCollectionXml(this IEnumerable<string> nameValues, XmlWriter writer, string collectionLocalName, string itemLocalName)
        {
            // A null collection writes nothing at all, while an empty one still yields the bare
            // wrapper element.
            if (nameValues == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // collectionLocalName goes straight to WriteStartElement, so it must be a valid XML
            // element name.
            writer.WriteStartElement(collectionLocalName);

            foreach (var nameValue in nameValues)
            {
                // Null entries are dropped by the per-item helper, which returns for null; every
                // other entry becomes an item element with a name attribute. Example: ["a", null,
                // "b"] with objects and object gives <objects><object name="a"/><object
                // name="b"/></objects>.
                nameValue.WriteNodeWithNameAttributeIfNotNull(writer, itemLocalName);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes enumeration type collection XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="nameValues">The <see cref="System.Xml.XmlWriter" /> output name enumeration collection.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="collectionLocalName">The collection local name that represents the outer start/end element. It cannot be null.</param>
        /// <param name="itemLocalName">The item local name that represents the inner start/end element.</param>
        /// <typeparam name="T">Type struct, returned lower case as Xml string.</typeparam>
        internal static void WriteNameCollectionXml<T>(
            this IEnumerable<T> nameValues,
            XmlWriter writer,
            string collectionLocalName,
            string itemLocalName)
            where T : struct, IComparable
        {
            // The null check has to happen here, because Select on a null source would throw
            // ArgumentNullException instead of writing nothing.
            if (nameValues == null)
            {
                return;
            }

            // Select is lazy, so each value is turned into text only while the string overload
            // enumerates it. An enum value named Document becomes name="document". The writer
            // itself is checked by the string overload, not here.
            nameValues
                .Select(i => i.ToString().ToLowerInvariant()) // only optimized for enumerations
                .WriteNameCollectionXml(writer, collectionLocalName, itemLocalName);
        }

        /// <summary>
        /// Nests required-property names two levels deep: ["Id"] gives
        /// &lt;validation&gt;&lt;requiredproperties&gt;&lt;property
        /// name="Id"/&gt;&lt;/requiredproperties&gt;&lt;/validation&gt;. A null list writes no
        /// &lt;validation&gt; element at all, unlike the extend-object method writer, which always
        /// opens one.
        /// </summary>
        internal static void WriteRequiredPropertiesXml(this IEnumerable<string> requiredProperties, XmlWriter writer)
        {
            if (requiredProperties == null)
            {
                return;
            }

            writer.WriteStartElement("validation");

            requiredProperties.WriteNameCollectionXml(writer, "requiredproperties", "property");

            writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike most writers here, the writer is checked before the collection. Non-null objects
        /// are written as &lt;serviceextend&gt;&lt;objects&gt; with one &lt;objectdata&gt; per
        /// extend object; a null collection writes nothing.
        /// </summary>
        internal static void WriteServiceExtendXml(this IEnumerable<ExtendObject> extendObjects, XmlWriter writer)
        {
            writer.ThrowIfNull(nameof(writer));

            if (extendObjects != null)
            {
                writer.WriteStartElement("serviceextend");

                extendObjects.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes service type XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="serviceTypes">The <see cref="System.Xml.XmlWriter" /> output collection.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="startElementName">The start element name.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this IEnumerable<ServiceType> serviceTypes, XmlWriter writer, string startElementName = "servicetypes")
        {
            if (serviceTypes == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));
            // The element name is checked after the collection and writer checks but before any
            // output, so a rejected name leaves the writer untouched.
            startElementName.ThrowIfNullOrWhiteSpace(nameof(startElementName));

            writer.WriteStartElement(startElementName);

            // Each ServiceType writes a complete <servicetype> element including its service
            // instances, so this loop emits the whole type tree.
            foreach (var s in serviceTypes)
            {
                s.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one extend-object method as &lt;methoddata&gt; with name, type and isdefined
        /// attributes, then metadata, validation, parameters, input and return sections, in that
        /// order.
        /// </summary>
        internal static void WriteXml(this ExtendObjectMethod extendObjectMethod, XmlWriter writer)
        {
            if (extendObjectMethod == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("methoddata");

            writer.WriteAttributeIfNotNull("name", extendObjectMethod.Name);
            writer.WriteAttributeIfNotNull("type", extendObjectMethod.Type);
            writer.WriteAttributeIfNotNull("isdefined", extendObjectMethod.IsDefined);

            extendObjectMethod.Metadata.WriteXml(writer);

            // <validation> is always opened here, even when both the required properties and the
            // required extend types are null; the helper then writes nothing, leaving it empty.
            writer.WriteStartElement("validation");
            extendObjectMethod.RequiredProperties.WriteExtendMethodPropertiesXml(writer, extendObjectMethod.RequiredExtendTypes, "requiredproperties");
            writer.WriteEndElement();

            extendObjectMethod.Parameters.WriteXml(writer, "parameters", (item, xmlWriter) => item.WriteXml(xmlWriter, "parameter"));

            // Input and return sections each pair a property-name list with an extend-type list;
            // the section element appears when either list is non-null.
            extendObjectMethod.InputProperties.WriteExtendMethodPropertiesXml(writer, extendObjectMethod.InputExtendTypes, "input");

            extendObjectMethod.ReturnProperties.WriteExtendMethodPropertiesXml(writer, extendObjectMethod.ReturnExtendTypes, "return");

            writer.WriteEndElement();
        }

        /// <summary>
        /// localName defaults to propertydata; callers that reuse this layout for parameters pass
        /// their own element name.
        /// </summary>
        internal static void WriteXml(this ExtendObjectProperty extendObjectProperty, XmlWriter writer, string localName = "propertydata")
        {
            if (extendObjectProperty == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement(localName);

            writer.WriteAttributeIfNotNull("name", extendObjectProperty.Name);
            writer.WriteAttributeIfNotNull("sotype", extendObjectProperty.SoType);
            writer.WriteAttributeIfNotNull("type", extendObjectProperty.Type);
            writer.WriteAttributeIfNotNull("extendtype", extendObjectProperty.ExtendType);

            extendObjectProperty.Metadata.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes &lt;objectdata&gt; with name and type attributes, then metadata,
        /// &lt;properties&gt; and &lt;methods&gt;; each nested collection is skipped when it is
        /// null.
        /// </summary>
        internal static void WriteXml(this ExtendObject extendObject, XmlWriter writer)
        {
            if (extendObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("objectdata");

            writer.WriteAttributeIfNotNull("name", extendObject.Name);
            writer.WriteAttributeIfNotNull("type", extendObject.Type);

            extendObject.Metadata.WriteXml(writer);
            extendObject.Properties.WriteXml(writer);
            extendObject.Methods.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the folder as &lt;folder name=...&gt;, its object names as
        /// &lt;objects&gt;&lt;object name=.../&gt;&lt;/objects&gt;, and its child folders through
        /// the collection overload, which calls back here for each child, so nesting follows the
        /// folder tree to any depth.
        /// </summary>
        internal static void WriteXml(this Folder folder, XmlWriter writer)
        {
            if (folder == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("folder");

            writer.WriteAttributeIfNotNull("name", folder.Name);

            folder.Metadata.WriteXml(writer);
            folder.Objects.WriteNameCollectionXml(writer, "objects", "object");
            folder.Folders.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Always produces the full skeleton of method, key and display sections; the method type
        /// goes through WriteAttribute, not the IfNotNull helper used for the name.
        /// </summary>
        internal static void WriteXml(this Lookup lookup, XmlWriter writer)
        {
            if (lookup == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("lookup");

            writer.WriteStartElement("method");

            writer.WriteAttributeIfNotNull("name", lookup.MethodName);
            writer.WriteAttribute("type", lookup.MethodType);

            writer.WriteEndElement();

            // <key> and <display> are opened whatever their lists hold, so a null KeyProperties or
            // DisplayProperties leaves an empty <key/> or <display/>, while a non-null list adds a
            // nested <properties> element.
            writer.WriteStartElement("key");
            lookup.KeyProperties.WriteNameCollectionXml(writer, "properties", "property");
            writer.WriteEndElement();

            writer.WriteStartElement("display");
            lookup.DisplayProperties.WriteNameCollectionXml(writer, "properties", "property");
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// These element names are PascalCase, unlike the rest of the output, and XML names are
        /// case-sensitive, so they must keep this exact spelling and casing.
        /// </summary>
        internal static void WriteXml(this MetadataSchemas metadataSchemas, XmlWriter writer)
        {
            if (metadataSchemas == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("MetadataSchemas");

            writer.WriteAttributeIfNotNull("xsd", "xmlns", metadataSchemas.XmlSchemaDefinition);
            writer.WriteAttributeIfNotNull("xsi", "xmlns", metadataSchemas.XmlSchemaInstance);
            writer.WriteElementStringIfNotNull("StreamBytes", metadataSchemas.StreamBytes);
            writer.WriteElementStringIfNotNull("SerializedSchemas", metadataSchemas.SerializedSchemas);

            // The list wrapper appears only when ImportedWSDLBytesList is non-null; each entry
            // becomes one <base64Binary> element, in list order.
            if (metadataSchemas.ImportedWSDLBytesList != null)
            {
                writer.WriteStartElement("ImportedWSDLBytesList");
                foreach (var item in metadataSchemas.ImportedWSDLBytesList)
                {
                    writer.WriteElementStringIfNotNull("base64Binary", item);
                }

                writer.WriteEndElement();
            }

            writer.WriteElementStringIfNotNull("WsdlBase64", metadataSchemas.WsdlBase64);
            writer.WriteElementStringIfNotNull("ImportedWSDLBase64ListSerialized", metadataSchemas.ImportedWSDLBase64ListSerialized);

            writer.WriteEndElement();
        }

        /// <summary>
        /// &lt;metadata&gt; is written whenever the object exists, even when nothing ends up inside
        /// it.
        /// </summary>
        internal static void WriteXml(this Metadata metadata, XmlWriter writer)
        {
            if (metadata == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("metadata");

            // The <display> block depends on DisplayName alone: a Description with a null
            // DisplayName is not written at all, while a non-null DisplayName with a null
            // Description still opens <display>.
            if (metadata.DisplayName != null)
            {
                writer.WriteStartElement("display");

                writer.WriteElementStringIfNotNull("displayname", metadata.DisplayName);
                writer.WriteElementStringIfNotNull("description", metadata.Description);

                writer.WriteEndElement();
            }

            // Service keys go inside a <service> element, each as its own <key> element.
            metadata.ServiceKeyCollection.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes service authentication XML into the <see cref="System.Xml.XmlWriter"/>.
        /// </summary>
        /// <param name="serviceAuthentication">The <see cref="System.Xml.XmlWriter" /> output ServiceAuthentication.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this ServiceAuthentication serviceAuthentication, XmlWriter writer)
        {
            if (serviceAuthentication == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("serviceauthentication");

            // securityprovider is always present: a null provider becomes an empty attribute
            // value, securityprovider="".
            writer.WriteAttributeString("securityprovider", serviceAuthentication.SecurityProvider ?? string.Empty);

            writer.WriteAttributeIfNotNull("oauthresourceid", serviceAuthentication.OAuthResourceId);
            writer.WriteAttributeIfNotNull("oauthresourceaudience", serviceAuthentication.OAuthResourceAudience);
            writer.WriteAttributeIfNotNull("impersonate", serviceAuthentication.Impersonate);
            writer.WriteAttributeIfNotNull("isrequired", serviceAuthentication.IsRequired);
            writer.WriteAttributeIfNotNull("enforceimpersonation", serviceAuthentication.EnforceImpersonation);
            writer.WriteAttributeIfNotNull("cacheOAuthTokenForServiceAccount", serviceAuthentication.CacheOAuthTokenForServiceAccount);
            writer.WriteAttributeIfNotNull("useoauth", serviceAuthentication.UseOAuth);
            writer.WriteAttributeIfNotNull("haspassword", serviceAuthentication.HasPassword);

            // username, password and extra are always emitted, as empty elements when the value is
            // null, so their presence never depends on the data; only oauthtoken goes through the
            // IfNotNull helper.
            writer.WriteElementString("username", serviceAuthentication.UserName ?? string.Empty);
            writer.WriteElementString("password", serviceAuthentication.Password ?? string.Empty);
            writer.WriteElementString("extra", serviceAuthentication.Extra ?? string.Empty);
            writer.WriteElementStringIfNotNull("oauthtoken", serviceAuthentication.OAuthToken);

            writer.WriteEndElement();
        }

        /// <summary>
        /// &lt;servicefolder&gt; is written even when Folders is null, in which case it stays
        /// empty.
        /// </summary>
        internal static void WriteXml(this ServiceFolder serviceFolder, XmlWriter writer)
        {
            if (serviceFolder == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("servicefolder");

            serviceFolder.Folders.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts with the writer check and writes &lt;serviceinstance&gt; with its children in a
        /// fixed order: metadata, service objects, folder, extend objects, config, metadata XML and
        /// metadata schemas.
        /// </summary>
        internal static void WriteXml(this ServiceInstance serviceInstance, XmlWriter writer)
        {
            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeIfNotNull("name", serviceInstance.Name);
            writer.WriteAttributeIfNotNull("guid", serviceInstance.Guid);
            writer.WriteAttributeIfNotNull("type", serviceInstance.ServiceType);
            writer.WriteAttributeIfNotNull("servicename", serviceInstance.ServiceTypeName);

            serviceInstance.Metadata.WriteXml(writer);

            // <serviceobject> is always written as a wrapper; when ServiceObjects is null it stays
            // empty, otherwise it holds one <objects> element with an <object> per service object.
            writer.WriteStartElement("serviceobject");
            serviceInstance.ServiceObjects.WriteXml(writer);
            writer.WriteEndElement();

            serviceInstance.ServiceFolder.WriteXml(writer);
            serviceInstance.ServiceExtendObjects.WriteServiceExtendXml(writer);
            // The config section, including the service authentication, appears only when
            // SettingKeys is non-null.
            serviceInstance.WriteServiceConfigXml(writer);

            // The metadata XML string is placed in a <string> child of <serviceMetadataXML>; the
            // wrapper is skipped when the value is null.
            if (serviceInstance.ServiceMetadataXml != null)
            {
                writer.WriteStartElement("serviceMetadataXML");
                writer.WriteElementStringIfNotNull("string", serviceInstance.ServiceMetadataXml);
                writer.WriteEndElement();
            }

            // The metadata schemas are wrapped in <webSeriveMetadataStream>, spelled exactly as
            // written here, and the wrapper is skipped when MetadataSchemas is null.
            if (serviceInstance.MetadataSchemas != null)
            {
                writer.WriteStartElement("webSeriveMetadataStream");
                serviceInstance.MetadataSchemas.WriteXml(writer);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one join condition as &lt;condition&gt; with its attributes, then the target
        /// property inside &lt;to&gt; and the source property inside &lt;from&gt;.
        /// </summary>
        internal static void WriteXml(this ServiceJoinCondition serviceJoinCondition, XmlWriter writer)
        {
            if (serviceJoinCondition == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("condition");

            writer.WriteAttributeIfNotNull("name", serviceJoinCondition.Name);
            writer.WriteAttributeIfNotNull("on", serviceJoinCondition.On);
            writer.WriteAttributeIfNotNull("propertyname", serviceJoinCondition.PropertyName);
            writer.WriteAttributeIfNotNull("frompropertyname", serviceJoinCondition.FromPropertyName);

            // <to> and <from> are written even when the matching property is null; what goes
            // inside depends on that property's own writer.
            writer.WriteStartElement("to");
            serviceJoinCondition.ToProperty.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("from");
            serviceJoinCondition.FromProperty.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Starts the join chain: &lt;from&gt; with source attributes, then &lt;joins&gt;, where
        /// each &lt;join&gt; holds one &lt;table&gt; and each table holds its &lt;conditions&gt;.
        /// </summary>
        internal static void WriteXml(this ServiceJoinDetailsFrom serviceJoinDetailsFrom, XmlWriter writer)
        {
            if (serviceJoinDetailsFrom == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("from");

            writer.WriteAttributeIfNotNull("name", serviceJoinDetailsFrom.Name);
            writer.WriteAttributeIfNotNull("resultname", serviceJoinDetailsFrom.ResultName);
            writer.WriteAttributeIfNotNull("servicename", serviceJoinDetailsFrom.ServiceName);
            writer.WriteAttributeIfNotNull("serviceguid", serviceJoinDetailsFrom.ServiceGuid);
            writer.WriteAttributeIfNotNull("serviceobject", serviceJoinDetailsFrom.ServiceObject);
            writer.WriteAttributeIfNotNull("execblock", serviceJoinDetailsFrom.ExecutionBlock);

            serviceJoinDetailsFrom.Joins.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one join table with service and result attributes, followed by its
        /// &lt;conditions&gt; collection.
        /// </summary>
        internal static void WriteXml(this ServiceJoinTable serviceJoinTable, XmlWriter writer)
        {
            if (serviceJoinTable == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("table");

            writer.WriteAttributeIfNotNull("servicename", serviceJoinTable.ServiceName);
            writer.WriteAttributeIfNotNull("serviceguid", serviceJoinTable.ServiceGuid);
            writer.WriteAttributeIfNotNull("execblock", serviceJoinTable.ExecutionBlock);
            writer.WriteAttributeIfNotNull("resultname", serviceJoinTable.ResultName);
            writer.WriteAttributeIfNotNull("serviceobject", serviceJoinTable.ServiceObject);

            serviceJoinTable.Conditions.WriteXml(writer);

            writer.WriteEndElement();
        }

        internal static void WriteXml(this ServiceJoin serviceJoin, XmlWriter writer)
        {
            if (serviceJoin == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("join");

            writer.WriteAttributeIfNotNull("name", serviceJoin.Name);
            // type and scope use WriteAttribute, while the other attributes use the IfNotNull
            // helper; the join's table follows as its only child.
            writer.WriteAttribute("type", serviceJoin.Type);
            writer.WriteAttribute("scope", serviceJoin.Scope);
            writer.WriteAttributeIfNotNull("fromservicename", serviceJoin.FromServiceName);
            writer.WriteAttributeIfNotNull("fromserviceguid", serviceJoin.FromServiceGuid);
            writer.WriteAttributeIfNotNull("fromserviceobject", serviceJoin.FromServiceObject);
            writer.WriteAttributeIfNotNull("fromresultname", serviceJoin.FromResultName);
            writer.WriteAttributeIfNotNull("execblock", serviceJoin.ExecutionBlock);

            serviceJoin.Table.WriteXml(writer);

            writer.WriteEndElement();
        }

        internal static void WriteXml(this ServiceKey serviceKey, XmlWriter writer)
        {
            writer.ThrowIfNull(nameof(writer));
            writer.WriteStartElement("key");

            writer.WriteAttributeIfNotNull("name", serviceKey.Name);
            // A value containing a closing </object> tag is treated as embedded XML and written
            // raw, with no escaping, so it must already be well-formed; any other value goes to
            // WriteValueIfNotNull. The ?? false makes a null Value take the else branch.
            if (serviceKey.Value?.Contains("</object>") ?? false)
            {
                writer.WriteRaw(serviceKey.Value);
            }
            else
            {
                writer.WriteValueIfNotNull(serviceKey.Value);
            }

            writer.WriteEndElement();
        }

        internal static void WriteXml(this ServiceObjectMethodParameter serviceObjectMethodParameter, XmlWriter writer)
        {
            if (serviceObjectMethodParameter == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("parameter");

            writer.WriteAttributeIfNotNull("name", serviceObjectMethodParameter.Name);
            writer.WriteAttributeIfNotNull("type", serviceObjectMethodParameter.Type);
            writer.WriteAttribute("sotype", serviceObjectMethodParameter.SoType);

            // isrequired is emitted only when IsRequired is false; a true value leaves the
            // attribute out.
            if (serviceObjectMethodParameter.IsRequired == false)
            {
                writer.WriteAttribute("isrequired", serviceObjectMethodParameter.IsRequired);
            }

            writer.WriteAttributeIfNotNull("class", serviceObjectMethodParameter.Class);

            serviceObjectMethodParameter.Metadata.WriteXml(writer);

            // Schema and XmlDocument are inserted with WriteRaw, which copies the text as it is
            // without escaping or checking, so they must hold well-formed XML fragments for the
            // output to stay valid.
            writer.WriteRaw(serviceObjectMethodParameter.Schema);
            writer.WriteRaw(serviceObjectMethodParameter.XmlDocument);

            serviceObjectMethodParameter.XPaths.WriteXml(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a service-object method as &lt;method&gt; with metadata, validation, parameters,
        /// input and return sections, in that order.
        /// </summary>
        internal static void WriteXml(this ServiceObjectMethod serviceObjectMethod, XmlWriter writer)
        {
            if (serviceObjectMethod == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("method");

            writer.WriteAttributeIfNotNull("name", serviceObjectMethod.Name);
            writer.WriteAttribute("type", serviceObjectMethod.Type);
            writer.WriteAttributeIfNotNull("class", serviceObjectMethod.Class);

            serviceObjectMethod.Metadata.WriteXml(writer);

            serviceObjectMethod.RequiredProperties.WriteRequiredPropertiesXml(writer);

            // Parameters go through the generic collection writer, which adds the <parameters>
            // wrapper and invokes the lambda once per entry.
            serviceObjectMethod.Parameters.WriteXml(writer, "parameters", (parameter, xmlWriter) => parameter.WriteXml(xmlWriter));

            // Input and return names share the item element property and are told apart only by
            // their <input> and <return> wrappers.
            serviceObjectMethod.InputProperties.WriteNameCollectionXml(writer, "input", "property");

            serviceObjectMethod.ReturnProperties.WriteNameCollectionXml(writer, "return", "property");

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes &lt;property&gt; with its attributes, metadata, the raw Schema and XmlDocument
        /// fragments, then its &lt;xpaths&gt;.
        /// </summary>
        internal static void WriteXml(this ServiceObjectProperty serviceObjectProperty, XmlWriter writer)
        {
            if (serviceObjectProperty == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("property");

            writer.WriteAttributeIfNotNull("name", serviceObjectProperty.Name);
            writer.WriteAttributeIfNotNull("type", serviceObjectProperty.Type);
            writer.WriteAttributeIfNotNull("extendtype", serviceObjectProperty.ExtendType);
            writer.WriteAttribute("sotype", serviceObjectProperty.SoType);
            writer.WriteAttributeIfNotNull("class", serviceObjectProperty.Class);

            serviceObjectProperty.Metadata.WriteXml(writer);

            // As with method parameters, these fragments are written raw, unescaped and unchecked.
            writer.WriteRaw(serviceObjectProperty.Schema);
            writer.WriteRaw(serviceObjectProperty.XmlDocument);

            serviceObjectProperty.XPaths.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes &lt;association&gt; with name, soname and associationtype attributes, then an
        /// optional display block, metadata and property mappings; unlike most neighbours it begins
        /// with the writer check.
        /// </summary>
        internal static void WriteXml(this ServiceObjectAssociation serviceObjectAssociation, XmlWriter writer)
        {
            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("association");

            writer.WriteAttributeIfNotNull("name", serviceObjectAssociation.Name);
            writer.WriteAttributeIfNotNull("soname", serviceObjectAssociation.AssociatedServiceObjectName);
            writer.WriteAttribute("associationtype", serviceObjectAssociation.AssociationType);

            // <display> appears only for a non-empty AssociationDisplayName; a description without
            // a display name is not written.
            if (string.IsNullOrEmpty(serviceObjectAssociation.AssociationDisplayName) == false)
            {
                writer.WriteStartElement("display");
                writer.WriteElementStringIfNotNull("displayname", serviceObjectAssociation.AssociationDisplayName);
                writer.WriteElementStringIfNotNull("description", serviceObjectAssociation.AssociationDescription);
                writer.WriteEndElement();
            }

            serviceObjectAssociation.Metadata.WriteXml(writer);
            serviceObjectAssociation.Properties.WriteXml(writer);

            writer.WriteEndElement();
        }

        internal static void WriteXml(this ServiceObjectAssociationProperty serviceObjectAssociationProperty, XmlWriter writer)
        {
            if (serviceObjectAssociationProperty == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("property");

            writer.WriteAttributeIfNotNull("name", serviceObjectAssociationProperty.Name);
            writer.WriteAttributeIfNotNull("mapto", serviceObjectAssociationProperty.MapTo);

            serviceObjectAssociationProperty.Metadata.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one service object as &lt;object&gt; with name, type, version and active
        /// attributes, then metadata, properties, methods and associations.
        /// </summary>
        internal static void WriteXml(this ServiceObject serviceObject, XmlWriter writer)
        {
            if (serviceObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("object");

            writer.WriteAttributeIfNotNull("name", serviceObject.Name);
            writer.WriteAttributeIfNotNull("type", serviceObject.Type);
            writer.WriteAttributeIfNotNull("version", serviceObject.Version);
            writer.WriteAttributeIfNotNull("active", serviceObject.Active);

            serviceObject.Metadata.WriteXml(writer);
            serviceObject.Properties.WriteXml(writer);
            serviceObject.Methods.WriteXml(writer);
            // The associations writer returns for an empty collection as well as for null, so no
            // empty <associations/> is produced, unlike the properties and methods wrappers above.
            serviceObject.Associations.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one service type as &lt;servicetype&gt;, then a &lt;metadata&gt;&lt;display&gt;
        /// block, an optional &lt;config&gt; section and its &lt;serviceinstances&gt;.
        /// </summary>
        internal static void WriteXml(this ServiceType serviceType, XmlWriter writer)
        {
            if (serviceType == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("servicetype");

            writer.WriteAttributeIfNotNull("name", serviceType.Name);
            writer.WriteAttributeIfNotNull("guid", serviceType.Guid);

            // Here <metadata><display> is always written, even when DisplayName and Description
            // are both null, whereas Metadata.WriteXml skips <display> when DisplayName is null.
            writer.WriteStartElement("metadata");

            writer.WriteStartElement("display");
            writer.WriteElementStringIfNotNull("displayname", serviceType.DisplayName);
            writer.WriteElementStringIfNotNull("description", serviceType.Description);
            writer.WriteEndElement();

            writer.WriteEndElement();

            // The whole <config> section, with the assembly entry, the integration block and the
            // default authentications, depends on AssemblyLocation being non-null.
            if (serviceType.AssemblyLocation != null)
            {
                writer.WriteStartElement("config");
                writer.WriteStartElement("assembly");
                writer.WriteAttributeIfNotNull("path", serviceType.AssemblyLocation);
                writer.WriteAttributeIfNotNull("class", serviceType.TypeFullName);
                writer.WriteEndElement();
                // <serviceintegration> needs a non-empty ConfigForm, and <configdata> inside it
                // needs ConfigData with at least one non-whitespace character; ConfigData of two
                // spaces writes the integration element without <configdata>.
                if (!string.IsNullOrEmpty(serviceType.ConfigForm))
                {
                    writer.WriteStartElement("serviceintegration");
                    writer.WriteAttributeIfNotNull("configform", serviceType.ConfigForm);
                    writer.WriteAttributeIfNotNull("isfeature", serviceType.IsFeature);
                    if (!string.IsNullOrWhiteSpace(serviceType.ConfigData))
                    {
                        writer.WriteElementStringIfNotNull("configdata", serviceType.ConfigData);
                    }

                    writer.WriteEndElement();
                }

                // Default authentications sit inside <config>, so they are not written when
                // AssemblyLocation is null, even if the list is set.
                serviceType.DefaultServiceAuthentications.WriteXmlDefaults(writer);

                writer.WriteEndElement();
            }

            // Service instances follow the config section, each written as a full
            // <serviceinstance>.
            serviceType.ServiceInstances.WriteXml(writer);

            writer.WriteEndElement();
        }

        internal static void WriteXml(this SettingKey settingKey, XmlWriter writer)
        {
            if (settingKey == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("key");

            writer.WriteAttributeIfNotNull("name", settingKey.Name);
            writer.WriteAttributeIfNotNull("isrequired", settingKey.IsRequired);
            writer.WriteAttributeIfNotNull("isprotectedfield", settingKey.IsProtectedField);
            writer.WriteAttributeIfNotNull("hasprotectedvalue", settingKey.HasProtectedValue);
            // A null Value writes no text, leaving an empty <key>. Otherwise a value containing
            // </object> is copied raw as embedded XML, and any other value goes to WriteValue,
            // which escapes markup characters, so a<b is written as a&lt;b.
            if (settingKey.Value != null)
            {
                if (settingKey.Value.Contains("</object>"))
                {
                    writer.WriteRaw(settingKey.Value);
                }
                else
                {
                    writer.WriteValue(settingKey.Value);
                }
            }

            writer.WriteEndElement();
        }

        internal static void WriteXml(this IEnumerable<SmartObjectAssociation> smartObjectAssociations, XmlWriter writer)
        {
            if (smartObjectAssociations == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Wraps the SmartObject associations in <associations>; an empty collection still
            // yields the bare wrapper.
            writer.WriteStartElement("associations");

            foreach (var smartObjectAssociation in smartObjectAssociations)
            {
                smartObjectAssociation.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectAssociation">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this SmartObjectAssociation smartObjectAssociation, XmlWriter writer)
        {
            if (smartObjectAssociation == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Each association is written as <association name=...><serviceextend
            // serviceguid=...><objects><objectdata name=...
            // serviceinstanceguid=.../></objects></serviceextend></association>; the same
            // ServiceExtendObjectServiceInstanceGuid fills both serviceguid and
            // serviceinstanceguid.
            writer.WriteStartElement("association");

            writer.WriteAttributeIfNotNull("name", smartObjectAssociation.AssociationName);

            writer.WriteStartElement("serviceextend");

            writer.WriteAttributeIfNotNull("serviceguid", smartObjectAssociation.ServiceExtendObjectServiceInstanceGuid);

            writer.WriteStartElement("objects");
            writer.WriteStartElement("objectdata");

            writer.WriteAttributeIfNotNull("name", smartObjectAssociation.ServiceExtendObjectName);
            writer.WriteAttributeIfNotNull("serviceinstanceguid", smartObjectAssociation.ServiceExtendObjectServiceInstanceGuid);

            // These three calls close objectdata, objects and serviceextend, innermost first; the
            // last one closes the association. Adding or removing a start element above needs a
            // matching change here.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="executionBlock">The <see cref="System.Xml.XmlWriter" /> execution block to output. This cannot be null.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this ExecutionBlock executionBlock, XmlWriter writer)
        {
            // Writes one execution block as a <serviceinstance> holding one <object> with
            // <properties> and one <method> with <parameters>; the property and parameter entries
            // come from ExecutionBlockMappings built from the block.
            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeIfNotNull("name", executionBlock.ServiceInstanceName);
            writer.WriteAttributeIfNotNull("guid", executionBlock.ServiceInstanceGuid);
            writer.WriteAttributeIfNotNull("type", executionBlock.ServiceType);
            // The block number goes out as the execblock attribute on <serviceinstance>, so the
            // nested object and method are read under that block.
            writer.WriteAttributeIfNotNull("execblock", executionBlock.ExecutionBlockNumber);
            writer.WriteStartElement("objects");
            writer.WriteStartElement("object");

            writer.WriteAttributeIfNotNull("name", executionBlock.ServiceObjectName);
            writer.WriteAttributeIfNotNull("version", executionBlock.ServiceObjectVersion);

            // Built once and used for both PropertyMappings and ParameterMappings, which are
            // enumerated as key/value pairs.
            var mappings = new ExecutionBlockMappings(executionBlock);

            writer.WriteStartElement("properties");

            // Each entry becomes <property name=key>, and its value writes its own nested XML
            // through the matching writer overload.
            foreach (var groupedProperties in mappings.PropertyMappings)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeIfNotNull("name", groupedProperties.Key);

                groupedProperties.Value.WriteXml(writer);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement("methods");
            writer.WriteStartElement("method");

            writer.WriteAttributeIfNotNull("name", executionBlock.MethodName);
            writer.WriteStartElement("parameters");

            foreach (var parameter in mappings.ParameterMappings)
            {
                writer.WriteStartElement("parameter");
                writer.WriteAttributeIfNotNull("name", parameter.Key);

                parameter.Value.WriteXml(writer);

                writer.WriteEndElement();
            }

            // Six end calls close parameters, method, methods, object, objects and
            // serviceinstance, innermost first; <properties> was closed earlier. The count must
            // match the start elements opened above.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="mapping">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this Mapping mapping, XmlWriter writer)
        {
            if (mapping == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("mapping");

            // The lower-cased enum name serves both as the type attribute and as the name of the
            // child element for SmartObjectElementName; a value named Property gives
            // type="property" and <property name=...>.
            var type = mapping.MappingType.ToString().ToLower();

            writer.WriteAttributeIfNotNull("type", type);

            // Each of the three optional children, element, xpath and value, appears only when its
            // text is non-empty.
            if (string.IsNullOrEmpty(mapping.SmartObjectElementName) == false)
            {
                writer.WriteStartElement(type);
                writer.WriteAttributeIfNotNull("name", mapping.SmartObjectElementName);
                writer.WriteEndElement();
            }

            if (string.IsNullOrEmpty(mapping.XPathValue) == false)
            {
                writer.WriteStartElement("xpath");
                // XPathXmlMappingType is lower-cased with the invariant culture and written as
                // xmlmappingtype on <xpath>, with the path value as element text.
                writer.WriteAttributeIfNotNull("xmlmappingtype", mapping.XPathXmlMappingType.ToString().ToLowerInvariant());
                writer.WriteValueIfNotNull(mapping.XPathValue);
                writer.WriteEndElement();
            }

            if (string.IsNullOrEmpty(mapping.MappedValue) == false)
            {
                writer.WriteStartElement("value");
                writer.WriteValueIfNotNull(mapping.MappedValue);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectMethodParameter">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this SmartObjectMethodParameter smartObjectMethodParameter, XmlWriter writer)
        {
            if (smartObjectMethodParameter == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("parameter");
            writer.WriteAttributeIfNotNull("name", smartObjectMethodParameter.Name);
            writer.WriteAttribute("type", smartObjectMethodParameter.Type);

            // required is written only for non-zero values, so a zero Required leaves the
            // attribute out.
            if (smartObjectMethodParameter.Required != 0)
            {
                writer.WriteAttribute("required", smartObjectMethodParameter.Required);
            }

            // write metadata if exists
            smartObjectMethodParameter.Metadata.WriteXml(writer);

            // write default value
            if (smartObjectMethodParameter.DefaultValue != null)
            {
                // Reached whenever DefaultValue is non-null, so an empty string yields an empty
                // <defaultvalue/> while null writes no element; SmartObject properties, by
                // contrast, skip empty defaults.
                writer.WriteStartElement("defaultvalue");

                if (!string.IsNullOrEmpty(smartObjectMethodParameter.DefaultValue))
                {
                    writer.WriteValue(smartObjectMethodParameter.DefaultValue);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectMethod">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this SmartObjectMethod smartObjectMethod, XmlWriter writer)
        {
            if (smartObjectMethod == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Writes the full form of a SmartObject method: attributes, metadata, execution blocks
            // under <serviceinstances>, optional join details, then parameters.
            writer.WriteStartElement("method");

            writer.WriteAttributeIfNotNull("name", smartObjectMethod.Name);
            writer.WriteAttribute("type", smartObjectMethod.Type);
            // Transaction is written as its enum name lower-cased with the invariant culture.
            writer.WriteAttributeIfNotNull("transaction", smartObjectMethod.Transaction.ToString().ToLowerInvariant());
            writer.WriteAttributeIfNotNull("execblockno", smartObjectMethod.ExecutionBlockNumber);

            smartObjectMethod.Metadata.WriteXml(writer);

            // Execution blocks are always included in this full form; the compact writer includes
            // them only when its options ask for it.
            smartObjectMethod.ExecutionBlocks.WriteXml(writer);

            // <servicejoindetails> is written only when join details exist, and it wraps the
            // <from> chain.
            if (smartObjectMethod.ServiceJoinDetailsFrom != null)
            {
                writer.WriteStartElement("servicejoindetails");
                smartObjectMethod.ServiceJoinDetailsFrom.WriteXml(writer);
                writer.WriteEndElement();
            }

            smartObjectMethod.Parameters.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object method XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectProperty">The <see cref="System.Xml.XmlWriter" /> SmartObject method output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this SmartObjectProperty smartObjectProperty, XmlWriter writer)
        {
            if (smartObjectProperty == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("property");

            // The property type's enum name is lower-cased for the type attribute.
            var type = smartObjectProperty.Type.ToString().ToLower();

            writer.WriteAttributeIfNotNull("name", smartObjectProperty.Name);
            writer.WriteAttributeIfNotNull("type", type);
            writer.WriteAttributeIfNotNull("unique", smartObjectProperty.Unique);
            writer.WriteAttributeIfNotNull("system", smartObjectProperty.System);
            writer.WriteAttributeIfNotNull("required", smartObjectProperty.Required);

            // write metadata if exists
            smartObjectProperty.Metadata.WriteXml(writer);

            // write default value
            if (string.IsNullOrEmpty(smartObjectProperty.DefaultValue) == false)
            {
                // Inside this block the default is known to be non-empty; an empty default writes
                // no element here, unlike method parameters, which write an empty one.
                writer.WriteStartElement("defaultvalue");
                writer.WriteValueIfNotNull(smartObjectProperty.DefaultValue);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObject">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this SmartObject smartObject, XmlWriter writer)
        {
            if (smartObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // The full form uses <smartobjectroot> with name, guid, version, isextendible, mode
            // and createdfromlocal attributes; the compact form uses <smartobject> with authoring
            // attributes instead.
            writer.WriteStartElement("smartobjectroot");
            writer.WriteAttributeIfNotNull("name", smartObject.Name);
            writer.WriteAttributeIfNotNull("guid", smartObject.Guid);
            writer.WriteAttributeIfNotNull("version", smartObject.Version);
            writer.WriteAttributeIfNotNull("isextendible", smartObject.IsExtendible);
            writer.WriteAttribute("mode", smartObject.Mode);
            writer.WriteAttributeIfNotNull("createdfromlocal", smartObject.CreatedFromLocal);

            // write metadata if exists
            smartObject.Metadata.WriteXml(writer);

            // write the object properties
            smartObject.Types?.WriteNameCollectionXml(writer, "types", "type");
            // After the types, children follow in a fixed order: properties, methods, default
            // methods, lookup and associations.
            smartObject.Properties.WriteXml(writer);
            smartObject.Methods.WriteXml(writer);

            smartObject.WriteDefaultsXml(writer);

            smartObject.Lookup.WriteXml(writer);

            // Every association is written here, whereas the dependent form writes only the first.
            smartObject.Associations.WriteXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="xPath">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this XPath xPath, XmlWriter writer)
        {
            if (xPath == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Writes <xpath path=...> with Data as its text content.
            writer.WriteStartElement("xpath");

            writer.WriteAttributeIfNotNull("path", xPath.Path);
            writer.WriteValueIfNotNull(xPath.Data);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="serviceObjects">The <see cref="System.Xml.XmlWriter" /> service object output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this IEnumerable<ServiceObject> serviceObjects, XmlWriter writer)
        {
            if (serviceObjects == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("objects");

            foreach (var serviceObject in serviceObjects)
            {
                serviceObject.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Generic wrapper writer: opens collectionLocalName, hands each item and the writer to
        /// writeXml, then closes the wrapper. The delegate decides how each item is written,
        /// including which overload and element name; it is invoked for every item, so it must be
        /// non-null whenever the collection has entries.
        /// </summary>
        internal static void WriteXml<T>(
            this IEnumerable<T> collection,
            XmlWriter writer,
            string collectionLocalName,
            Action<T, XmlWriter> writeXml)
        {
            if (collection == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // The wrapper is written even for an empty collection, giving for example
            // <parameters/>.
            writer.WriteStartElement(collectionLocalName);

            foreach (var item in collection)
            {
                // The same writer is passed into the delegate, so the item's elements land inside
                // the wrapper opened above.
                writeXml.Invoke(item, writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="serviceObjectAssociationProperties">The <see cref="System.Xml.XmlWriter" /> SmartObject output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this IEnumerable<ServiceObjectAssociationProperty> serviceObjectAssociationProperties, XmlWriter writer)
        {
            if (serviceObjectAssociationProperties == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Property mappings of a service-object association are grouped in <properties>, each
            // written as <property> with name and mapto attributes.
            writer.WriteStartElement("properties");

            foreach (var serviceObjectAssociationProperty in serviceObjectAssociationProperties)
            {
                serviceObjectAssociationProperty.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes xpaths XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="xPaths">The <see cref="System.Xml.XmlWriter" /> xpath output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        internal static void WriteXml(this IEnumerable<XPath> xPaths, XmlWriter writer)
        {
            if (xPaths == null)
            {
                return;
            }
            writer.ThrowIfNull(nameof(writer));

            // Each XPath becomes its own <xpath> element inside <xpaths>, in collection order.
            writer.WriteStartElement("xpaths");

            foreach (var xpath in xPaths)
            {
                xpath.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteDefaultsXml(this SmartObject smartObject, XmlWriter writer)
        {
            // The <defaults><methods> wrapper appears only when at least one default method name
            // is set, and inside it each name is written only if non-null. DefaultMethodRead
            // "Load" with the others null gives <defaults><methods><read
            // name="Load"/></methods></defaults>.
            if (smartObject.DefaultMethodRead != null ||
                smartObject.DefaultMethodList != null ||
                smartObject.DefaultMethodReport != null)
            {
                writer.WriteStartElement("defaults");
                writer.WriteStartElement("methods");

                smartObject.DefaultMethodRead.WriteNodeWithNameAttributeIfNotNull(writer, "read");
                smartObject.DefaultMethodList.WriteNodeWithNameAttributeIfNotNull(writer, "list");
                smartObject.DefaultMethodReport.WriteNodeWithNameAttributeIfNotNull(writer, "report");

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes element that contains the specified localName AND a name attribute XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <remarks>If the nameValue is null, nothing will be written.</remarks>
        /// <param name="nameValue">The name attribute.</param>
        /// <param name="writer">The <see cref="System.Xml.XmlWriter" />.</param>
        /// <param name="localName">The local element name.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer" /> is null.</exception>
        private static void WriteNodeWithNameAttributeIfNotNull(this string nameValue, XmlWriter writer, string localName)
        {
            // Returning before the writer check lets callers pass optional names without testing
            // them first.
            if (nameValue == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement(localName);
            writer.WriteAttributeIfNotNull("name", nameValue);
            writer.WriteEndElement();
        }

        private static void WriteExtendMethodPropertiesXml(this IEnumerable<string> properties, XmlWriter writer, IEnumerable<string> extendTypes, string collectionElementName)
        {
            // The section element is written when either list is non-null, and each list then adds
            // its own wrapper only if it is non-null. Properties ["A"] with null extendTypes gives
            // the section holding <properties><property name="A"/></properties> and no
            // <extendtypes>.
            if (properties == null && extendTypes == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement(collectionElementName);

            properties.WriteNameCollectionXml(writer, "properties", "property");
            extendTypes.WriteNameCollectionXml(writer, "extendtypes", "extendtype");

            writer.WriteEndElement();
        }

        private static void WriteServiceConfigXml(this ServiceInstance serviceInstance, XmlWriter writer)
        {
            writer.ThrowIfNull(nameof(writer));
            // SettingKeys gates the whole <serviceconfig> element, so a service authentication
            // with null SettingKeys is not written; with SettingKeys set, the authentication comes
            // before <settings>.
            if (serviceInstance.SettingKeys != null)
            {
                writer.WriteStartElement("serviceconfig");

                serviceInstance.ServiceAuthentication.WriteXml(writer);

                serviceInstance.SettingKeys.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        internal static void WriteXml(this IEnumerable<ISettingKey> settingKeys, XmlWriter writer)
        {
            if (settingKeys == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("settings");

            // OfType keeps only SettingKey instances, so other ISettingKey implementations and
            // null entries are skipped.
            foreach (var settingKey in settingKeys.OfType<SettingKey>())
            {
                settingKey.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        internal static void WriteXml(this IEnumerable<ServiceKey> serviceKeys, XmlWriter writer)
        {
            if (serviceKeys == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Service keys are collected under <service>, each written as <key name=...>.
            writer.WriteStartElement("service");

            foreach (var serviceKey in serviceKeys)
            {
                serviceKey.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ExtendObject> extendObjects, XmlWriter writer)
        {
            if (extendObjects == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Extend objects are grouped in <objects>, each written as one <objectdata> element.
            writer.WriteStartElement("objects");

            foreach (var extendObject in extendObjects)
            {
                extendObject.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ExtendObjectMethod> extendObjectMethods, XmlWriter writer)
        {
            if (extendObjectMethods == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Extend-object methods are grouped in <methods>, each written as <methoddata>.
            writer.WriteStartElement("methods");

            foreach (var extendObjectMethod in extendObjectMethods)
            {
                extendObjectMethod.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ExtendObjectProperty> extendObjectProperties, XmlWriter writer)
        {
            if (extendObjectProperties == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Extend-object properties are grouped in <properties>, each in the default
            // <propertydata> form.
            writer.WriteStartElement("properties");

            foreach (var smartObjectProperty in extendObjectProperties)
            {
                smartObjectProperty.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceInstance> serviceInstances, XmlWriter writer)
        {
            if (serviceInstances == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // A service type's instances are grouped in <serviceinstances>, each a full
            // <serviceinstance>.
            writer.WriteStartElement("serviceinstances");

            foreach (var serviceInstance in serviceInstances)
            {
                serviceInstance.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceJoin> serviceJoins, XmlWriter writer)
        {
            if (serviceJoins == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Joins are grouped in <joins> under the join-details <from>, one <join> each.
            writer.WriteStartElement("joins");

            foreach (var serviceJoin in serviceJoins)
            {
                serviceJoin.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceJoinCondition> serviceJoinConditions, XmlWriter writer)
        {
            if (serviceJoinConditions == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Conditions are grouped in <conditions> inside their join table, one <condition>
            // each.
            writer.WriteStartElement("conditions");

            foreach (var serviceJoinCondition in serviceJoinConditions)
            {
                serviceJoinCondition.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceObjectAssociation> serviceObjectAssociations, XmlWriter writer)
        {
            // Any reads the first element before the foreach enumerates again, so the source is
            // traversed twice; an empty collection returns here, so no wrapper is written.
            if (serviceObjectAssociations == null || !serviceObjectAssociations.Any())
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("associations");

            foreach (var serviceObjectAssociation in serviceObjectAssociations)
            {
                serviceObjectAssociation.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<SmartObjectMethod> smartObjectMethods, XmlWriter writer)
        {
            if (smartObjectMethods == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // SmartObject methods are grouped in <methods>, each written in the full form with its
            // execution blocks.
            writer.WriteStartElement("methods");

            foreach (var smartObjectMethod in smartObjectMethods)
            {
                smartObjectMethod.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ExecutionBlock> executionBlocks, XmlWriter writer)
        {
            if (executionBlocks == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Execution blocks are wrapped in <serviceinstances>, the same element name used for a
            // service type's instances, since each block is itself written as a <serviceinstance>.
            writer.WriteStartElement("serviceinstances");

            foreach (var executionBlock in executionBlocks)
            {
                executionBlock.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<Mapping> mappings, XmlWriter writer)
        {
            if (mappings == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Mappings are grouped under <mappings>, each written as one <mapping> element.
            writer.WriteStartElement("mappings");

            foreach (var mapping in mappings)
            {
                mapping.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<SmartObjectMethodParameter> smartObjectMethodParameters, XmlWriter writer)
        {
            if (smartObjectMethodParameters == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("parameters");

            foreach (var smartObjectMethodParameter in smartObjectMethodParameters)
            {
                smartObjectMethodParameter.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes Service Authentication XML into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="serviceAuthentications">The collection.</param>
        /// <param name="writer">The writer.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer" /> is null.</exception>
        private static void WriteXml(this IEnumerable<ServiceAuthentication> serviceAuthentications, XmlWriter writer)
        {
            if (serviceAuthentications == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // No wrapper element is written here; the caller supplies it, as WriteXmlDefaults does
            // with <defaults><serviceauthentications>.
            foreach (var serviceAuthentication in serviceAuthentications)
            {
                serviceAuthentication.WriteXml(writer);
            }
        }

        /// <summary>
        /// Writes smart object XML without names into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectMethods">The <see cref="System.Xml.XmlWriter" /> SmartObject method output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="options">The smart object serialize options.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        private static void WriteXmlCompact(this IEnumerable<SmartObjectMethod> smartObjectMethods, XmlWriter writer, SerializeOptions options = SerializeOptions.Default)
        {
            if (smartObjectMethods == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Uses the same <methods> wrapper as the full form and passes options to each method.
            writer.WriteStartElement("methods");

            foreach (var smartObjectMethod in smartObjectMethods)
            {
                smartObjectMethod.WriteXmlCompact(writer, options);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML without names into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjectMethod">The <see cref="System.Xml.XmlWriter" /> SmartObject method output. If null, nothing will be written.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="options">The smart object serialize options.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="writer"/> is null.</exception>
        private static void WriteXmlCompact(this SmartObjectMethod smartObjectMethod, XmlWriter writer, SerializeOptions options = SerializeOptions.Default)
        {
            if (smartObjectMethod == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            writer.WriteStartElement("method");

            writer.WriteAttributeIfNotNull("name", smartObjectMethod.Name);
            writer.WriteAttribute("type", smartObjectMethod.Type);
            writer.WriteAttributeIfNotNull("transaction", smartObjectMethod.Transaction.ToString().ToLowerInvariant());
            writer.WriteAttributeIfNotNull("execblockno", smartObjectMethod.ExecutionBlockNumber);

            smartObjectMethod.Metadata.WriteXml(writer);
            // In the compact form parameters come before any execution blocks, and no join details
            // are written.
            smartObjectMethod.Parameters.WriteXml(writer);

            // The test needs every bit of IncludeExecutionBlocksCompact to be set in options;
            // options combined with that flag by bitwise OR always pass, while Default alone
            // passes only if it already carries the flag.
            if ((options & SerializeOptions.IncludeExecutionBlocksCompact) == SerializeOptions.IncludeExecutionBlocksCompact)
            {
                smartObjectMethod.ExecutionBlocks.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML without names into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObjects">IEnumerable&lt;T&gt;.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="options">The smart object serialize options.</param>
        internal static void WriteXmlCompact(this IEnumerable<SmartObject> smartObjects, XmlWriter writer, SerializeOptions options = SerializeOptions.Default)
        {
            if (smartObjects == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Compact SmartObjects are collected under <smartobjects>, the same wrapper name the
            // dependent form uses.
            writer.WriteStartElement("smartobjects");

            foreach (var smartObject in smartObjects)
            {
                smartObject.WriteXmlCompact(writer, options);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes smart object XML without names into the <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="smartObject">The Smart Object.</param>
        /// <param name="writer">The Xml writer this extension method operates on.</param>
        /// <param name="options">The smart object serialize options.</param>
        internal static void WriteXmlCompact(this SmartObject smartObject, XmlWriter writer, SerializeOptions options = SerializeOptions.Default)
        {
            if (smartObject == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // The compact form adds createdby, createdate, modifiedby, modifieddate and
            // categorypath attributes and leaves out isextendible, mode, createdfromlocal and
            // associations.
            writer.WriteStartElement("smartobject");
            writer.WriteAttributeIfNotNull("name", smartObject.Name);
            writer.WriteAttributeIfNotNull("guid", smartObject.Guid);
            writer.WriteAttributeIfNotNull("version", smartObject.Version);
            writer.WriteAttributeIfNotNull("createdby", smartObject.CreatedBy);
            writer.WriteAttributeIfNotNull("createdate", smartObject.CreateDate);
            writer.WriteAttributeIfNotNull("modifiedby", smartObject.ModifiedBy);
            writer.WriteAttributeIfNotNull("modifieddate", smartObject.ModifiedDate);
            writer.WriteAttributeIfNotNull("categorypath", smartObject.CategoryPath);

            smartObject.Metadata.WriteXml(writer);

            smartObject.Types?.WriteNameCollectionXml(writer, "types", "type");

            smartObject.Properties.WriteXml(writer);

            // Methods use the compact writer, so options decides there whether execution blocks
            // are included.
            smartObject.Methods.WriteXmlCompact(writer, options);

            smartObject.WriteDefaultsXml(writer);

            smartObject.Lookup.WriteXml(writer);

            writer.WriteEndElement();
        }

        private static void WriteXmlDefaults(this IEnumerable<ServiceAuthentication> defaultServiceAuthentications, XmlWriter writer)
        {
            // The writer is checked before the collection here. A non-null list gives
            // <defaults><serviceauthentications> with one entry per authentication, and an empty
            // list leaves the two wrappers with nothing inside.
            writer.ThrowIfNull(nameof(writer));

            if (defaultServiceAuthentications != null)
            {
                writer.WriteStartElement("defaults");
                writer.WriteStartElement("serviceauthentications");

                defaultServiceAuthentications.WriteXml(writer);

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteXml(this IEnumerable<Folder> folders, XmlWriter writer)
        {
            if (folders == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Child folders are wrapped in <folders>, and each folder recurses back through this
            // overload for its own children.
            writer.WriteStartElement("folders");

            foreach (var folder in folders)
            {
                folder.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceObjectMethod> serviceObjectMethods, XmlWriter writer)
        {
            if (serviceObjectMethods == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Service-object methods are grouped in <methods>, each written as one <method>.
            writer.WriteStartElement("methods");

            foreach (var serviceObjectMethod in serviceObjectMethods)
            {
                serviceObjectMethod.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<ServiceObjectProperty> serviceObjectProperties, XmlWriter writer)
        {
            if (serviceObjectProperties == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // Service-object properties and SmartObject properties share the <properties> wrapper
            // name but use different per-item writers.
            writer.WriteStartElement("properties");

            foreach (var serviceObjectProperty in serviceObjectProperties)
            {
                serviceObjectProperty.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private static void WriteXml(this IEnumerable<SmartObjectProperty> smartObjectProperties, XmlWriter writer)
        {
            if (smartObjectProperties == null)
            {
                return;
            }

            writer.ThrowIfNull(nameof(writer));

            // SmartObject properties are grouped in <properties>, each written as one <property>
            // with lower-cased type.
            writer.WriteStartElement("properties");

            foreach (var smartObjectProperty in smartObjectProperties)
            {
                smartObjectProperty.WriteXml(writer);
            }

            writer.WriteEndElement();
        }
    }
}
