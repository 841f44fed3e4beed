/*
 * Reads and writes SmartObject values as JSON for an OData endpoint, on top of the base JSON
 * formatter. Before it serializes or deserializes a type, AddIgnoredTypes tells a contract
 * resolver to skip that type's collection properties, properties that fail a
 * serialize-and-deserialize check, and properties typed as OData entities. It then records in a
 * shared cache whether anything was skipped. The check is given a second, nested formatter whose
 * parent type is the type being scanned. Serialize and DeserializeValue share one settings object,
 * and Serialize changes it on each call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    internal class ODataJsonSerializerEndpointFormatter : JsonSerializerEndpointFormatter
    {
        private readonly IODataConnector _odataConnector;
        /// <summary>
        /// Drops null and default values, ignores unknown JSON members and skips reference loops;
        /// with TypeNameHandling.None no type names are written or read.
        /// </summary>
        private static JsonSerializerSettings GetJsonSerializerSettings(TypeNameHandling typeNameHandling)
        {
            return new JsonSerializerSettings()
            {
                TypeNameHandling = typeNameHandling,
                TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Full,
                NullValueHandling = NullValueHandling.Ignore,
                ObjectCreationHandling = ObjectCreationHandling.Replace,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
                DefaultValueHandling = DefaultValueHandling.Ignore,
                Formatting = Formatting.None,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
            };
        }

        /// <summary>
        /// Shared by all calls: Serialize rewrites its null and default handling, and
        /// AddIgnoredTypes may install a contract resolver, so later calls see both changes.
        /// </summary>
        public JsonSerializerSettings ODataJsonSerializerSettings { get; } = GetJsonSerializerSettings(TypeNameHandling.None);

        private ODataJsonSerializerEndpointFormatter _ignoredTypesFormatter;
        /// <summary>
        /// True only on the nested formatter, which keeps it from running AddIgnoredTypes again and
        /// recursing.
        /// </summary>
        private bool _isSerializationValidation;
        private List<LogMessage> _messagesToLog;
        /// <summary>
        /// Set only on the nested formatter, to the type being scanned; its Serialize writes
        /// nothing for a type that has a property of this type, unless the connector reports the
        /// parent type as an OData entity.
        /// </summary>
        private Type _parentType;

        internal ODataJsonSerializerEndpointFormatter(bool compress, Assembly assembly, IODataConnector odataConnector, System.Collections.Generic.List<LogMessage> messagesToLog, string brokerName)
            : base(compress, assembly, messagesToLog, brokerName)
        {
            _odataConnector = odataConnector;
            _messagesToLog = messagesToLog;
            BrokerName = brokerName;
        }

        /// <summary>
        /// For a non-array collection such as List&lt;int&gt;, the base result is cast to Array and
        /// copied into a new instance of the collection. This happens only when the array is
        /// non-empty and the instance implements IList; in every other case the value goes to the
        /// base formatter again.
        /// </summary>
        public override object Deserialize(string value, Type type)
        {
            if (type.IsArrayOrEnumerable() && !type.IsArray)
            {
                var itemType = type.GetArrayOrEnumerableElementType().GetArrayType();
                var deserializedArray = base.Deserialize(value, type) as Array;
                if (deserializedArray != null && deserializedArray.Length > 0)
                {
                    if (Activator.CreateInstance(type) is IList list)
                    {
                        foreach (var item in deserializedArray)
                        {
                            list.Add(item);
                        }
                        return list;
                    }
                }
            }
            return base.Deserialize(value, type);
        }

        public override object DeserializeValue(string serializedValue, Type type)
        {
            if (!string.IsNullOrEmpty(serializedValue))
            {
                // A bare token is quoted so the JSON parser reads it as a string: for an int
                // target, 5 becomes "5" here and gets its closing quote below. For a string
                // target, the bare text is returned as it is; a null or empty value is passed on
                // unchanged.
                if (!serializedValue.StartsWith("\"", StringComparison.OrdinalIgnoreCase) && !serializedValue.StartsWith("{", StringComparison.OrdinalIgnoreCase) && !serializedValue.StartsWith("[", StringComparison.OrdinalIgnoreCase))
                {
                    if (type.RuntimeTypeHandleEquals(typeof(string)))
                    {
                        return serializedValue;
                    }
                    else
                    {
                        serializedValue = serializedValue.Insert(0, "\"");
                    }
                }
                if (!serializedValue.EndsWith("\"", StringComparison.OrdinalIgnoreCase) && !serializedValue.EndsWith("}", StringComparison.OrdinalIgnoreCase) && !serializedValue.EndsWith("]", StringComparison.OrdinalIgnoreCase))
                {
                    serializedValue += "\"";
                }
            }
            if (!_isSerializationValidation)
            {
                AddIgnoredTypes(type);
            }

            object value;
            try
            {
                // If typed parsing throws, the value is parsed untyped, giving a JToken or
                // primitive that ConvertValue then tries to turn into the target type.
                value = JsonConvert.DeserializeObject(serializedValue, type, ODataJsonSerializerSettings);
            }
            catch (Exception)
            {
                value = JsonConvert.DeserializeObject(serializedValue, ODataJsonSerializerSettings);
            }

            // An exact type match, compared by assembly-qualified name, needs no conversion.
            if (value == null || value.GetType().AssemblyQualifiedName == type.AssemblyQualifiedName)
            {
                return value;
            }

            value = type.ConvertValue(value);

            // A result that is still a JObject was not converted; message 10750, with the broker
            // and type names, goes both to the pending list and to the logger.
            if (value is JObject)
            {
                var message = new string[] { BrokerName, type.FullName };
                var source = string.Format("{0} - {1}()", nameof(ODataJsonSerializerEndpointFormatter), nameof(DeserializeValue));

                _messagesToLog?.Add(new LogMessage(source, 10750, message));
                Logger?.LogMessage(source, 10750, message);
            }

            return value;
        }

        public override void Serialize(Stream stream, object value, Type type)
        {
            // When the type reports a required property for this value, nulls and defaults are
            // written; otherwise they are dropped. The choice stays in the shared settings after
            // this call.
            if (!type.HasRequiredProperty(value))
            {
                ODataJsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                ODataJsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
            }
            else
            {
                ODataJsonSerializerSettings.NullValueHandling = NullValueHandling.Include;
                ODataJsonSerializerSettings.DefaultValueHandling = DefaultValueHandling.Include;
            }

            if (!_isSerializationValidation)
            {
                AddIgnoredTypes(type);
            }
            
            if (_parentType != null && _odataConnector != null && !_odataConnector.IsODataEntity(_parentType) && type.GetProperties().Where(x => x.PropertyType == _parentType).Any())
            {
                return;
            }
            
            // Disposing the writer also closes the caller's stream.
            using (StreamWriter streamWriter = new StreamWriter(stream))
            {
                string valueAsString = JsonConvert.SerializeObject(value, Formatting.None, ODataJsonSerializerSettings);
                streamWriter.Write(valueAsString);
            }
        }

        internal void AddIgnoredTypes(Type type)
        {
            bool? hasIgnoredTypes = InstanceCache.Instance.HasIgnoredTypes(type);
            // A cached false means the type was scanned and had nothing to ignore; null or true
            // runs the scan.
            if (hasIgnoredTypes != null && !hasIgnoredTypes.Value)
            {
                return;
            }
            // Created once and reused; only its parent type changes on each call.
            if (_ignoredTypesFormatter == null)
            {
                _ignoredTypesFormatter = new ODataJsonSerializerEndpointFormatter(Compress, Assembly, _odataConnector, _messagesToLog, BrokerName);
                _ignoredTypesFormatter._isSerializationValidation = true;
            }
            _ignoredTypesFormatter._parentType = type;
            // An existing resolver of another type gives null, and the method stops without
            // caching anything.
            var resolver = ODataJsonSerializerSettings.ContractResolver == null ? new IgnorableSerializerContractResolver() : ODataJsonSerializerSettings.ContractResolver as IgnorableSerializerContractResolver;
            if (resolver == null)
            {
                return;
            }
            var complexType = type.GetComplexType();
            foreach (var pi in complexType.GetProperties())
            {
                // byte[] is kept because Json.NET writes it as a base64 string. Other collections,
                // and properties that fail the check, are ignored by name on the complex type and
                // as a type everywhere.
                if ((pi.PropertyType.IsArrayOrEnumerable() && pi.PropertyType != typeof(byte[])) || !pi.PropertyType.IsSerializableAndDeserializable(_ignoredTypesFormatter))
                {
                    resolver.Ignore(complexType, pi.Name);
                    resolver.Ignore(pi.PropertyType);
                }
                if (_odataConnector != null && _odataConnector.IsODataEntity(pi.PropertyType))
                {
                    resolver.Ignore(pi.PropertyType);
                }
            }
            // A new resolver is installed only if it ignored something, but the cache records the
            // result either way.
            if (ODataJsonSerializerSettings.ContractResolver == null && resolver.HasIgnoredTypes)
            {
                ODataJsonSerializerSettings.ContractResolver = resolver;
            }
            InstanceCache.Instance.AddHasIgnoredTypes(type, resolver.HasIgnoredTypes);
        }
    }
}
