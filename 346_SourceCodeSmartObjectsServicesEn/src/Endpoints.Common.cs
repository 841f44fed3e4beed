/*
 * Converts objects to and from XML or JSON text for endpoint messages, optionally gzip-compressed
 * and Base64-encoded, and keeps a process-wide keyed registry of assemblies. EndpointFormatterBase
 * exposes the string entry points: Serialize and Deserialize choose the plain or compressed path
 * from Compress, and the compressed path wraps a GZip stream around the subclass's stream-based
 * overrides. The XML and JSON formatters implement those overrides, and each string method routes
 * through a MemoryStream and the matching stream method. The JSON formatter keeps one settings
 * object for writing and a lazily built one for reading. The reading settings use
 * JsonDeserializerContractResolver, which skips members it cannot construct and reports them to
 * the formatter's message list and logger.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Xml;

#endregion

// The SourceCode.SmartObjects.Services.Endpoints.Common Namespace contains types for common functionality between the different Endpoint Managers  
namespace SourceCode.SmartObjects.Services.Endpoints.Common
{
    /// <summary>
    /// Utility class to manage assemblies
    /// </summary>
    public static class Assemblies
    {
        /// <summary>
        /// Contains the assemblies dictionary
        /// </summary>
        private static readonly Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();

        /// <summary>
        /// Gets an assembly based in the specified key
        /// </summary>
        public static Assembly GetAssembly(string key)
        {
            // GetAssembly returns null for an unregistered key, because TryGetValue leaves the out
            // variable at its default. The dictionary is static and shared by every caller in the
            // process, and a null key throws from the dictionary itself.
            _assemblies.TryGetValue(key, out var assembly);

            return assembly;
        }

        /// <summary>
        /// Updates the specified assembly in a new key
        /// </summary>
        public static void Update(string key, Assembly assembly)
        {
            // Removing an existing entry before Add makes Update an overwrite. Update("a", x)
            // followed by Update("a", y) leaves y under "a", whereas Add alone would throw on the
            // duplicate key.
            if (_assemblies.ContainsKey(key))
            {
                _assemblies.Remove(key);
            }

            _assemblies.Add(key, assembly);
        }
    }

    /// <summary>
    /// Provides shared data types used by Service Broker enumerations.
    /// </summary>
    public class MethodEnums
    {
        /// <summary>
        /// Duplicate property handling options
        /// </summary>
        public enum DuplicateNameHandler
        {
            /// <summary>
            /// Let the broker do its thing
            /// </summary>
            Default,

            /// <summary>
            /// Do not allow it
            /// </summary>
            Block
        }
    }

    /// <summary>
    /// Bag to hold the HTTP Headers of a request
    /// </summary>
    public class HttpHeader
    {
        /// <summary>
        /// The HTTP Header Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The HTTP Header Value
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// UsernameToken for WS-Security
    /// </summary>
    public class UsernameToken
    {
        /// <summary>
        /// mandatory. if present, indicates that the wsse:Security element must be understood by the receiving intermediary or ultimate receiver..
        /// </summary>
        public string SecurityActor { get; set; }

        /// <summary>
        /// mandatory, defined in SOAP 1.0/1.1 which indicates whether a header entry is mandatory or optional for the recipient to process.The recipient either processes the header entry (as defined by the appropriate SOAP Extension), or fails. The default value of this attribute is "0" (or "false" at the XML Schema level), and unless stated otherwise, the presence of this attribute with a value of "1" (or "true"), means that a UsernameToken must be understood by the intermediary or ultimate receiver.
        /// </summary>
        public bool MustUnderstand { get; set; }

        /// <summary>
        /// UsernameTokenId
        /// </summary>
        public string UsernameTokenId { get; set; }

        /// <summary>
        /// Unencrypted username.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Unencrypted user-password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Password Type
        /// </summary>
        public string PasswordType { get; set; }

        /// <summary>
        /// cryptographically random nonce (can be used to detect replays when combined with ts)
        /// </summary>
        public string Nonce { get; set; }

        /// <summary>
        /// Nonce encoding type
        /// </summary>
        public string NonceEncodingType { get; set; }

        /// <summary>
        /// untyped optional element, used for replay detection to indicate creation time
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// Salt.
        /// </summary>
        public string Salt { get; set; }

        /// <summary>
        /// Iteration.
        /// </summary>
        public string Iteration { get; set; }
    }

    /// <summary>
    /// Implementation class for Endpoint formatter based on XML serialization.
    /// </summary>
    public class XmlSerializerEndpointFormatter : EndpointFormatterBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="compress">Indicates if the message needs to be compressed.</param>
        /// <param name="assembly">Currently executing assembly.</param> 
        public XmlSerializerEndpointFormatter(bool compress, Assembly assembly)
            : base(compress, assembly)
        {
        }

        /// <summary>
        /// Deserializes data from a stream and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="stream">Data serialized in XML.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        public override object Deserialize(Stream stream, Type type)
        {
            // The whole stream is read by a new XmlSerializer built for the requested type, using
            // a reader from the CreateXmlReader extension on the stream.
            return CreateXmlSerializer(type).Deserialize(stream.CreateXmlReader(false));
        }

        /// <summary>
        /// Deserializes XML string data and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="value">Value to deserialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        public override object DeserializeValue(string value, Type type)
        {
            // Turning the string into UTF-8 bytes lets the string entry point reuse the
            // stream-based path.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
            {
                return Deserialize(stream, type);
            }
        }

        /// <summary>
        /// Serializes an instance to stream in XML format.
        /// </summary>
        /// <param name="stream">Stream output.</param>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param> 
        public override void Serialize(Stream stream, object value, Type type)
        {
            // When no type is given, the runtime type of value is used, so a null value with a
            // null type fails at this step.
            if (type == null)
            {
                type = value.GetType();
            }

            var serializer = CreateXmlSerializer(type);

            // The output has no XML declaration and no indentation and is written as UTF-8
            // straight into the caller's stream. Disposing the writer flushes it before the method
            // returns.
            using (var writer = XmlWriter.Create(
                stream,
                new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8, Indent = false }))
            {
                serializer.Serialize(writer, value);
            }
        }

        /// <summary>
        /// Serialize an instance to a data string representation in XML format.
        /// </summary>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param>
        /// <returns>Resultant data string in XML format.</returns>
        public override string SerializeValue(object value, Type type)
        {
            // The MemoryStream collects the bytes written by Serialize, and ToArray copies them
            // out before they are decoded as UTF-8 text.
            using (var stream = new MemoryStream())
            {
                Serialize(stream, value, type);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Creates System.Xml.SerializationXmlSerializer to be used when serializing an instance to stream or string.
        /// </summary>
        /// <param name="type">Result serializer type.</param>
        /// <returns>System.Xml.SerializationXmlSerializer.</returns>
        private static XmlSerializer CreateXmlSerializer(Type type)
        {
            // A serializer is built on every call. The XmlSerializer(Type) constructor reuses its
            // generated serialization assembly for a given type, so repeated calls do not
            // regenerate it.
            return new XmlSerializer(type);
        }
    }

    /// <summary>
    /// Implementation class for Endpoint formatter based on JSON serialization.
    /// </summary>
    public class JsonSerializerEndpointFormatter : EndpointFormatterBase
    {
        /// <summary>
        /// These are Json serializer settings used only during Deserialize process.
        /// </summary>
        private JsonSerializerSettings _jsonDeserializerSettings;

        /// <summary>
        /// These are Json serializer settings used only during Serialize process.
        /// </summary>
        private JsonSerializerSettings _jsonSerializerSettings = GetJsonSerializerSettings(TypeNameHandling.All);

        /// <summary>
        /// Gets Json serializer settings used only during Deserialize process.
        /// </summary>
        internal JsonSerializerSettings JsonDeserializerSettings
        {
            get
            {
                // The settings are built on first access and then kept. The resolver receives
                // BrokerName, Logger and MessagesToLog as they are at that moment, so assigning
                // Logger or BrokerName later never reaches it. Items added to the same
                // MessagesToLog list are still seen by both.
                if (_jsonDeserializerSettings == null)
                {
                    // Reading uses TypeNameHandling.None, unlike the writer's All, so objects are
                    // built from the requested type's contract rather than from type names.
                    _jsonDeserializerSettings = GetJsonSerializerSettings(TypeNameHandling.None);
                    _jsonDeserializerSettings.ContractResolver = new JsonDeserializerContractResolver(this.BrokerName, this.Logger, this.MessagesToLog);
                }

                return _jsonDeserializerSettings;
            }
        }

        /// <summary>
        /// Gets or sets couter part of the endpoint that inherits from this class.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets messages that needs to be logged.
        /// </summary>
        internal List<LogMessage> MessagesToLog { get; set; }

        /// <summary>
        /// Gets or sets the broker name that inherits the JsonSerializerEndpointFormatter.
        /// </summary>
        public string BrokerName { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="compress">Indicates if the message needs to be compressed.</param>
        /// <param name="assembly">Currently executing assembly.</param>    
        /// <param name="messagesToLog">Messages to log.</param>
        /// <param name="brokerName">Broker name</param>
        public JsonSerializerEndpointFormatter(bool compress, Assembly assembly, List<LogMessage> messagesToLog, string brokerName)
            : base(compress, assembly)
        {
            // This overload records messages in the given list and leaves Logger null; the ILogger
            // overload does the reverse. The null checks in DeserializeValue and in the resolver
            // allow either one to be missing.
            this.MessagesToLog = messagesToLog;
            this.BrokerName = brokerName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="compress">Indicates if the message needs to be compressed.</param>
        /// <param name="assembly">Currently executing assembly.</param>    
        /// <param name="logger">Logger to log.</param>
        /// <param name="brokerName">Broker name</param>
        public JsonSerializerEndpointFormatter(bool compress, Assembly assembly, ILogger logger, string brokerName)
            : base(compress, assembly)
        {
            this.Logger = logger;
            this.BrokerName = brokerName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="compress">Indicates if the message needs to be compressed.</param>
        /// <param name="assembly">Currently executing assembly.</param>    
        /// <param name="addNonSerializable">Indicates if non serializable can be showed.</param>    
        /// <param name="messagesToLog">Messages to log.</param>
        /// <param name="brokerName">Broker name</param>
        public JsonSerializerEndpointFormatter(bool compress, Assembly assembly, bool addNonSerializable, List<LogMessage> messagesToLog, string brokerName)
            : base(compress, assembly, addNonSerializable)
        {
            // The addNonSerializable flag is passed to the base class, which only stores it.
            this.MessagesToLog = messagesToLog;
            this.BrokerName = brokerName;
        }

        /// <summary>
        /// Gets setting for Json serializer.
        /// </summary>
        /// <param name="typeNameHandling">JSON.Net TypeNameHandling value to differentiate between serialization and deserialization.</param>
        /// <returns>JsonSerializerSettings instance.</returns>
        private static JsonSerializerSettings GetJsonSerializerSettings(TypeNameHandling typeNameHandling)
        {
            // One shape of settings serves both directions; only TypeNameHandling differs. Nulls
            // and default values are omitted unless Serialize switches them on, unknown JSON
            // members are skipped, and reference loops are cut rather than thrown. Existing
            // objects and collections on a target are replaced instead of merged into, and
            // non-public parameterless constructors may be used. With TypeNameHandling.All and
            // Full assembly format, written objects carry a $type with the complete assembly name.
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = typeNameHandling,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.None,
                PreserveReferencesHandling = PreserveReferencesHandling.None
            };

            return settings;
        }

        /// <summary>
        /// Verifies if a type has a property with ValueHandling equals to 0 (IncludeDefaultsHandling)
        /// </summary>
        /// <param name="type">type to verify</param>
        /// <param name="value">instance to check when the type is null</param>
        /// <returns>True/False if it has or not</returns>
        private bool HasPropertyLevelValueHandling(Type type, object value)
        {
            // The method returns false only when both inputs are null. Otherwise the declared type
            // takes precedence over the runtime type of value.
            if (type == null && value == null)
            {
                return false;
            }

            var typeToVerify = type ?? value.GetType();

            typeToVerify = typeToVerify.GetComplexType();

            // For a collection other than string, the properties inspected belong to the type of
            // the first element taken from value. If no first element is found, the collection
            // type itself is inspected.
            if (typeof(IEnumerable).IsAssignableFrom(typeToVerify) && typeToVerify != typeof(string))
            {
                var firstElement = (value as IEnumerable).GetFirstElement();

                if (firstElement != null)
                {
                    typeToVerify = firstElement.GetType().GetComplexType();
                }
            }

            // GetProperties without binding flags returns only public properties, so a
            // JsonProperty attribute on a non-public property is not considered here.
            var properties = typeToVerify.GetProperties();

            foreach (var info in properties)
            {
                // CustomAttributeData reads attribute metadata without constructing the attribute.
                // Because the declaring type is compared exactly, an attribute class deriving from
                // JsonPropertyAttribute does not match.
                var propertyAttribute = CustomAttributeData.GetCustomAttributes(info).FirstOrDefault(a => a.Constructor.DeclaringType == typeof(JsonPropertyAttribute));

                if (propertyAttribute != null)
                {
                    // Any explicit NullValueHandling or DefaultValueHandling argument counts,
                    // whatever its value. For example, [JsonProperty(NullValueHandling =
                    // NullValueHandling.Ignore)] also makes this return true.
                    if (propertyAttribute.NamedArguments.Any(a => a.MemberInfo != null &&
                        (a.MemberInfo.Name == "NullValueHandling" ||
                        a.MemberInfo.Name == "DefaultValueHandling")))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Deserializes data from a stream and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="stream">Data serialized in Json.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized from Json.</returns>
        public override object Deserialize(Stream stream, Type type)
        {
            string data;

            // Reading to the end and disposing the reader also closes the incoming stream,
            // including the GZip stream passed in by DeserializeCompressedValue.
            using (var reader = new StreamReader(stream))
            {
                data = reader.ReadToEnd();
            }

            return DeserializeValue(data, type);
        }

        /// <summary>
        /// Deserializes Json string data and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="serializedValue">Value to deserialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized from Json.</returns>
        public override object DeserializeValue(string serializedValue, Type type)
        {
            // Example: for type string, the text abc is returned untouched. The text "abc" with
            // quotes starts with a quote, so it goes through JSON parsing and yields abc without
            // quotes. A null or empty string also takes the JSON path.
            var isStringType = type.RuntimeTypeHandleEquals(typeof(string));
            var isStringValue = !string.IsNullOrEmpty(serializedValue) && !serializedValue.StartsWith("\"");

            if (isStringType && isStringValue)
            {
                // NB: string types are sent and returned raw and should not be attempted to be interpreted
                // as JSON. Returning the literal value now. Handling this here ensures all flows handle
                // string raw data correctly, without any exception.
                return serializedValue;
            }

            object value;

            try
            {
                // Only for this one array type, matched by full name, the text is first passed
                // through CleanThaiWrappersInLastRunDate.
                if (type?.FullName == "SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler.ProcessScheduleInfo[]")
                {
                    serializedValue = serializedValue.CleanThaiWrappersInLastRunDate();
                }

                value = JsonConvert.DeserializeObject(serializedValue, type, JsonDeserializerSettings);
            }
            catch (Exception)
            {
                // If typed deserialization throws for any reason, the text is parsed again without
                // a type, yielding Json.NET's own shapes such as JObject, JArray or a primitive.
                // An exception thrown here is not caught and reaches the caller.
                value = JsonConvert.DeserializeObject(serializedValue, JsonDeserializerSettings);
            }

            // A null result, or one whose assembly-qualified type name equals the requested
            // type's, is returned as is. Anything else, typically a result from the untyped
            // fallback, is passed to the ConvertValue extension.
            if (value == null || value.GetType().AssemblyQualifiedName == type.AssemblyQualifiedName)
            {
                return value;
            }

            value = type.ConvertValue(value);

            // When the converted value is still a JObject, message 10750 is recorded with the
            // broker name and the type's full name. It goes to whichever of MessagesToLog and
            // Logger is set, and the JObject is still returned.
            if (value is JObject)
            {
                var parameters = new[] { this.BrokerName, type.FullName };
                var position = $"{nameof(JsonSerializerEndpointFormatter)} - {nameof(DeserializeValue)}()";
                if (MessagesToLog != null)
                {
                    MessagesToLog.Add(new LogMessage(position, 10750L, parameters));
                }

                if (this.Logger != null)
                {
                    this.Logger.LogMessage(position, 10750L, parameters);
                }
            }

            return value;
        }

        /// <summary>
        /// Deserializes a Json string data and populates an existent instance of an object.
        /// </summary>
        /// <param name="value">Value to deserialize.</param>
        /// <param name="target">Object to populate.</param>
        public void PopulateObject(string value, object target)
        {
            // The reading settings fill the existing target. Members skipped by the contract
            // resolver are left untouched, and with ObjectCreationHandling.Replace, collections
            // present in the JSON replace the target's collections instead of being appended to.
            JsonConvert.PopulateObject(value, target, JsonDeserializerSettings);
        }

        /// <summary>
        /// Serializes an instance to stream in Json format.
        /// </summary>
        /// <param name="stream">Stream output.</param>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Instance type.</param>
        public override void Serialize(Stream stream, object value, Type type)
        {
            // Both options are set on every call because the writer settings object is kept across
            // calls; otherwise one call's Include would carry over into the next. One property
            // marked with an explicit NullValueHandling makes the whole graph include nulls and
            // defaults, not just that property.
            if (type.HasRequiredProperty(value) || this.HasPropertyLevelValueHandling(type, value))
            {
                _jsonSerializerSettings.NullValueHandling = NullValueHandling.Include;
                _jsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Include;
            }
            else
            {
                _jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                _jsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            }

            // Disposing the StreamWriter flushes the text and also closes the target stream.
            // MemoryStream.ToArray still works on a closed MemoryStream, and a GZipStream target
            // is finished here before SerializeCompressedValue reads its buffer.
            using (var writer = new StreamWriter(stream))
            {
                // The explicit Formatting.None matches the value already held in the settings.
                var jsonText = JsonConvert.SerializeObject(value, Newtonsoft.Json.Formatting.None, _jsonSerializerSettings);
                writer.Write(jsonText);
            }
        }

        /// <summary>
        /// Serializes an instance to a data string representation in Json format.
        /// </summary>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Resultant data string in Json format.</returns>
        public override string SerializeValue(object value, Type type)
        {
            using (var stream = new MemoryStream())
            {
                // Serialize closes the MemoryStream when its writer is disposed, but ToArray still
                // returns the written bytes, which StreamWriter encoded as UTF-8.
                Serialize(stream, value, type);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }

    /// <summary>
    /// Custom JSON.Net Contract Resolver that ignores and logs properties that cannot be deserialized.
    /// </summary>
    public class JsonDeserializerContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Creates a new instance of the JsonDeserializerContractResolver class
        /// </summary>
        /// <param name="brokerName">Broker name</param>
        /// <param name="logger">Logger</param>
        /// <param name="messagesToLog">List of messages</param>
        public JsonDeserializerContractResolver(string brokerName, ILogger logger, List<LogMessage> messagesToLog)
        {
            // The resolver only stores these values; CreateProperty reads them each time it
            // reports a skipped member.
            this.BrokerName = brokerName;
            this.Logger = logger;
            this.MessagesToLog = messagesToLog;
        }

        /// <summary>
        /// Gets or sets couter part of the endpoint that inherits from this class.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets messages that needs to be logged.
        /// </summary>
        public List<LogMessage> MessagesToLog { get; set; }

        /// <summary>
        /// Gets or sets the broker name that inherits the JsonSerializerEndpointFormatter.
        /// </summary>
        public string BrokerName { get; set; }

        /// <summary>
        /// Overrides CreateProperty
        /// </summary>
        /// <param name="member">member</param>
        /// <param name="memberSerialization">memberSerialization</param>
        /// <returns>Json property</returns>
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            // Json.NET calls CreateProperty while building a type's contract, and
            // DefaultContractResolver caches contracts per resolver instance. Each member is
            // therefore examined and reported once per resolver, not on every deserialization.
            var property = base.CreateProperty(member, memberSerialization);

            string[] parameters = null;
            // An ignored property is skipped while reading and keeps whatever value the
            // constructor gave it. Interfaces also report IsAbstract as true, so this check must
            // come first for them to be labelled "Interface".
            if (property.PropertyType.IsInterface)
            {
                property.Ignored = true;
                parameters = new[] { "Interface", member.Name, member.DeclaringType?.FullName, member.DeclaringType?.AssemblyQualifiedName, this.BrokerName };
            }
            else if (property.PropertyType.IsAbstract)
            {
                property.Ignored = true;
                parameters = new[] { "Abstract class", member.Name, member.DeclaringType?.FullName, member.DeclaringType?.AssemblyQualifiedName, this.BrokerName };
            }
            else if (property.PropertyType.FullName == "System.Object")
            {
                // Properties declared as plain object are skipped too, matched by the type's full
                // name.
                property.Ignored = true;
                parameters = new[] { "System.Object", member.Name, member.DeclaringType?.FullName, member.DeclaringType?.AssemblyQualifiedName, this.BrokerName };
            }

            // The parameters are the kind, member name, declaring type full name, its
            // assembly-qualified name and the broker name. Message 10751 goes to whichever of the
            // list and logger is set, and properties of any other type are returned unchanged.
            if (parameters != null)
            {
                var position = $"{nameof(JsonDeserializerContractResolver)} - {nameof(CreateProperty)}()";
                if (this.MessagesToLog != null)
                {
                    this.MessagesToLog.Add(new LogMessage(position, 10751L, parameters));
                }

                this.Logger?.LogMessage(position, 10751L, parameters);
            }

            return property;
        }
    }

    /// <summary>
    /// Base class for endpoint serialization and deserialization based on JSON and XML.
    /// </summary>
    public abstract class EndpointFormatterBase : IEndpointFormatter
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="compress">Indicates if the message needs to be compressed.</param>
        /// <param name="assembly">Currently executing assembly.</param>   
        /// <param name="addNonSerializable">Indicates if non serializable values need to be added to endpoint formatting.</param> 
        public EndpointFormatterBase(bool compress, Assembly assembly, bool addNonSerializable = false)
        {
            // The base only stores these values. Compress picks the path taken by the string-based
            // Serialize and Deserialize, and Assembly is the first place GetResolvedType searches.
            Compress = compress;
            Assembly = assembly;
            AddNonSerializable = addNonSerializable;
        }

        /// <summary>
        /// Gets or sets executing assembly.
        /// </summary>
        public Assembly Assembly { get; set; }

        /// <summary>
        /// Gets or sets if message needs to be compressed.
        /// </summary>
        public bool Compress { get; set; }

        /// <summary>
        /// Gets or sets if non serializable values need to be added to endpoint formatting.
        /// </summary>
        public bool AddNonSerializable { get; set; }

        #endregion Constructor

        #region Abstract Methods

        /// <summary>
        /// Deserializes data from a stream and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="stream">Data serialized in XML or Json.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        public abstract object Deserialize(Stream stream, Type type);

        /// <summary>
        /// Deserializes XML or Json string data and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="value">Value to deserialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        public abstract object DeserializeValue(string value, Type type);

        /// <summary>
        /// Serializes an instance to stream in XML or Json format.
        /// </summary>
        /// <param name="stream">Stream output.</param>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param>
        public abstract void Serialize(Stream stream, object value, Type type);

        /// <summary>
        /// Serializes an instance to a data string representation in XML or Json format.
        /// </summary>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param>
        /// <returns>Resultant data string.</returns>
        public abstract string SerializeValue(object value, Type type);

        #endregion Abstract Methods

        #region Generic methods

        /// <summary>
        /// Deserializes data from a string that can be compressed and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="value">Value to deserialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        [DebuggerHidden]
        public virtual object Deserialize(string value, Type type)
        {
            // Any failure, including Base64 or GZip errors on the compressed path, is wrapped in a
            // plain Exception whose message names the type, with the original kept as
            // InnerException. DebuggerHidden keeps the debugger from stepping into this method.
            try
            {
                return this.Compress
                    ? this.DeserializeCompressedValue(value, type)
                    : this.DeserializeValue(value, type);
            }
            catch (Exception inner)
            {
                throw new Exception(String.Format("{0} {1}", Resources.ErrorDeserializeValue, type.GetDisplayName()), inner);
            }
        }

        /// <summary>
        /// Deserializes a compressed data from a string and returns an instance of <paramref name="type"/>.
        /// </summary>
        /// <param name="value">Value to deserialize.</param>
        /// <param name="type">Instance type.</param>
        /// <returns>Instance deserialized.</returns>
        [DebuggerHidden]
        public object DeserializeCompressedValue(string value, Type type)
        {
            // This reverses SerializeCompressedValue: Base64 text becomes bytes, the bytes are
            // GZip-decompressed, and the subclass's stream Deserialize reads the result. Input
            // that is not valid Base64 throws FormatException before any decompression.
            using (var baseMemStream = new MemoryStream(Convert.FromBase64String(value)))
            {
                using (var decompressMemStream = new GZipStream(baseMemStream, CompressionMode.Decompress))
                {
                    return this.Deserialize(decompressMemStream, type);
                }
            }
        }

        /// <summary>
        /// Looks for an instance of type <see cref="Type"/> by <paramref name="typeName"/> and returns it.
        /// </summary>
        /// <param name="typeName">Type full name.</param>
        /// <returns>Type instance.</returns>
        public Type GetResolvedType(string typeName)
        {
            // The lookup order is first the stored Assembly by exact name, then Type.GetType.
            // Without an assembly name in the string, Type.GetType only searches the calling
            // assembly and the core library.
            var type = this.Assembly.GetType(typeName);
            if (type == null)
            {
                type = Type.GetType(typeName);
            }
            if (type == null)
            {
                // The last attempt drops everything from the first comma, so "Ns.Foo,
                // OtherAssembly" becomes "Ns.Foo", which is then looked up in the stored Assembly.
                var temp = typeName.Split(',').FirstOrDefault();
                if (temp != null)
                {
                    type = this.Assembly.GetType(temp);
                }
            }

            // If all three lookups fail, a NullReferenceException carrying the resource message
            // and the requested name is thrown instead of returning null.
            if (type == null)
            {
                // NB: this error MUST remain in english due to tests which are looking for this error (which also is in english)
                // It also because this error is really a bug on the client library and has to be addressed there.
                throw new NullReferenceException(string.Format("{0}. {1}", Resources.ErrorUnableToResolveType, typeName));
            }

            return type;
        }

        /// <summary>
        /// Serializes an instance to a data string representation in XML or Json format.
        /// </summary>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param>
        /// <returns>Resultant data string.</returns>
        [DebuggerHidden]
        public virtual string Serialize(object value, Type type)
        {
            // Failures are wrapped the same way as in Deserialize, and the message also includes
            // value's string form in brackets.
            try
            {
                return this.Compress
                    ? this.SerializeCompressedValue(value, type)
                    : this.SerializeValue(value, type);
            }
            catch (Exception inner)
            {
                throw new Exception(string.Format("{0} [{1}] to type {2}", Resources.ErrorSerializeValue, value, type.GetDisplayName()), inner);
            }
        }

        /// <summary>
        /// Serializes an instance to a data compressed string representation in XML or Json format.
        /// </summary>
        /// <param name="value">Instance to serialize.</param>
        /// <param name="type">Only used if the constructor allows generic type serialization.</param>
        /// <returns>Resultant data string.</returns>
        public string SerializeCompressedValue(object value, Type type)
        {
            using (var memStream = new MemoryStream())
            {
                // The inner using must close before ToArray, because disposing the GZipStream
                // writes its final block and footer into memStream. Without that, the Base64 text
                // would hold an incomplete GZip stream. Disposal also closes memStream, which
                // ToArray still allows.
                using (var compressMemStream = new GZipStream(memStream, CompressionMode.Compress))
                {
                    this.Serialize(compressMemStream, value, type);
                }
                var compressedValue = Convert.ToBase64String(memStream.ToArray());

                return compressedValue;
            }
        }

        /// <summary>
        /// Clean invlid characters <see cref="string"/>.
        /// </summary>
        /// <param name="text">Text to check.</param>
        /// <returns>The text without the characters that are not valid in XML.</returns>
        protected static string CleanInvalidXmlChars(string text)
        {
            var re = @"[^\u0009\u000A\u000D\u0020-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]";

            return Regex.Replace(text, re, "");
        }
        #endregion Generic methods
    }
}
