/*
 * Records how a SmartObject method call was made: GUID, method, method type, non-empty input
 * properties and parameters, and, for list methods, row filters. CreateEncodedString writes this
 * as JSON and encrypts it with MachineKeyUtility under the "SMOCacheRequestInfo" purpose.
 * AmendSmartPropertyHash puts that token in place of "[RDATA]" inside File or Image property
 * values. Parse reverses the process by decrypting with the same flags and purpose and reading the
 * JSON into a new instance. Both sides must agree on key names and on the dictionary layout of an
 * array of single-pair objects.
 */
using SourceCode.Json;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// Used for creating the SmartObject Cache Request
    /// </summary>
    internal class FileRequestData
    {
        /// <summary>
        /// Creates all four dictionaries, so the Count checks in CreateEncodedString and
        /// ReadDictionary in Parse never meet null.
        /// </summary>
        private FileRequestData()
        {
            InputProperties = new Dictionary<string, string>();
            Parameters = new Dictionary<string, string>();
            UniquePropertyFilters = new Dictionary<string, string>();
            PropertyFilters = new Dictionary<string, string>();
        }

        /// <summary>
        /// Methods is searched before ListMethods. If MethodToExecute is in neither,
        /// SmartObjectMethodType keeps its default and both dictionaries stay empty.
        /// </summary>
        internal FileRequestData(SmartObject smartObject)
            : this()
        {
            SmartObjectGUID = smartObject.Guid;
            MethodName = smartObject.MethodToExecute;

            PropertyReferenceCollection inputProperties = null;
            SmartParameterCollection parameters = null;

            if (smartObject.Methods.Contains(smartObject.MethodToExecute))
            {
                var method = smartObject.Methods[smartObject.MethodToExecute];
                SmartObjectMethodType = method.Type;
                inputProperties = method.InputProperties;
                parameters = method.Parameters;
            }
            else if (smartObject.ListMethods.Contains(smartObject.MethodToExecute))
            {
                var method = smartObject.ListMethods[smartObject.MethodToExecute];
                SmartObjectMethodType = method.Type;
                inputProperties = method.InputProperties;
                parameters = method.Parameters;
            }

            if (inputProperties != null)
            {
                foreach (SmartProperty property in inputProperties)
                {
                    // Empty values and File or Image properties are left out; a repeated name
                    // would make Dictionary.Add throw.
                    if (string.IsNullOrEmpty(property.Value) ||
                        property.Type == PropertyType.File ||
                        property.Type == PropertyType.Image)
                    {
                        continue;
                    }

                    InputProperties.Add(property.Name, property.Value);
                }
            }

            if (parameters != null)
            {
                foreach (SmartParameter param in parameters)
                {
                    if (string.IsNullOrEmpty(param.Value) ||
                        param.Type == PropertyType.File ||
                        param.Type == PropertyType.Image)
                    {
                        continue;
                    }

                    Parameters.Add(param.Name, param.Value);
                }
            }
        }

        /// <summary>
        /// Only list methods get filters. An entry qualifies if it is not Image or File and is a
        /// return property of that list method on the property's own SmartObject. The first unique
        /// property clears the non-unique filters and blocks new ones. For example, Name
        /// (non-unique), ID (unique), Status (non-unique) leaves UniquePropertyFilters {ID} and
        /// PropertyFilters empty.
        /// </summary>
        internal FileRequestData(SmartObject smartObject, Dictionary<SmartProperty, string> smartPropertyCollection)
            : this(smartObject)
        {
            if (SmartObjectMethodType == MethodType.list)
            {
                foreach (KeyValuePair<SmartProperty, string> kvp in smartPropertyCollection)
                {
                    if (kvp.Key.Type != PropertyType.Image &&
                        kvp.Key.Type != PropertyType.File &&
                        kvp.Key.SmartObject.ListMethods[MethodName].ReturnProperties.Contains(kvp.Key))
                    {
                        if (kvp.Key.IsUnique)
                        {
                            UniquePropertyFilters.Add(kvp.Key.Name, kvp.Value);

                            if (PropertyFilters.Count > 0)
                            {
                                PropertyFilters.Clear();
                            }
                        }
                        else if (UniquePropertyFilters.Count == 0)
                        {
                            PropertyFilters.Add(kvp.Key.Name, kvp.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Image and File properties change. Every "[RDATA]" in the value gets the same token,
        /// and each call re-encrypts and overwrites TargetSmartProperty.
        /// </summary>
        internal string AmendSmartPropertyHash(SmartProperty smartprop, string currentValue)
        {
            if (smartprop.Type == PropertyType.Image ||
                smartprop.Type == PropertyType.File)
            {
                return currentValue.Replace("[RDATA]", CreateEncodedString(smartprop.Name));
            }

            return currentValue;
        }

        /// <summary>
        /// Sets TargetSmartProperty as a side effect before serializing. Empty dictionaries are
        /// left out of the JSON, and Parse then leaves them empty.
        /// </summary>
        internal string CreateEncodedString(string targetSmartProperty)
        {
            TargetSmartProperty = targetSmartProperty;

            StringBuilder output = new StringBuilder();

            var writer = new JsonWriter(output, null);
            {
                writer.WriteStartObject();
                writer.WriteNameValue("SmartObjectGUID", SmartObjectGUID.ToString());
                writer.WriteNameValue("MethodName", MethodName);
                writer.WriteNameValue("SmartObjectMethodType", SmartObjectMethodType.ToString());

                if (InputProperties.Count > 0)
                {
                    WriteDictionary("InputProperties", InputProperties, writer);
                }

                if (Parameters.Count > 0)
                {
                    WriteDictionary("Parameters", Parameters, writer);
                }

                if (UniquePropertyFilters.Count > 0)
                {
                    WriteDictionary("UniquePropertyFilters", UniquePropertyFilters, writer);
                }

                if (PropertyFilters.Count > 0)
                {
                    WriteDictionary("PropertyFilters", PropertyFilters, writer);
                }

                writer.WriteNameValue("TargetSmartProperty", TargetSmartProperty);
                writer.WriteEndObject();
            }
            writer.Dispose();

            // Parse must decrypt with the same flags and purpose string, or the token cannot be
            // read back.
            return MachineKeyUtility.Encrypt(output.ToString(), true, true, new[] { "SMOCacheRequestInfo" });
        }

        /// <summary>
        /// Each entry becomes its own one-member object inside the array, for example
        /// "InputProperties":[{"ID":"5"},{"Name":"x"}].
        /// </summary>
        private void WriteDictionary(string name, Dictionary<string, string> dict, JsonWriter writer)
        {
            writer.WriteName(name);
            writer.WriteStartArray();
            foreach (var entry in dict)
            {
                writer.WriteStartObject();
                writer.WriteNameValue(entry.Key, entry.Value);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Returns null when the decrypted text yields nothing to read. A malformed SmartObjectGUID
        /// makes Guid.Parse throw. An unrecognised SmartObjectMethodType string leaves the default
        /// method type.
        /// </summary>
        public static FileRequestData Parse(string enryptedCacheRequestString)
        {
            var reader = new JsonReader(MachineKeyUtility.Decrypt(enryptedCacheRequestString, true, true, new[] { "SMOCacheRequestInfo" }), null);

            if (reader.Read())
            {
                FileRequestData fileRequest = new FileRequestData();

                reader.ReadStartObject();
                while (reader.JsonType != JsonReaderTypes.EndObject)
                {
                    var name = reader.ReadName();

                    switch (name)
                    {
                        case "SmartObjectGUID":
                            fileRequest.SmartObjectGUID = Guid.Parse(reader.ReadString());
                            break;
                        case "MethodName":
                            fileRequest.MethodName = reader.ReadString();
                            break;
                        case "SmartObjectMethodType":
                            if (Enum.TryParse(reader.ReadString(), out MethodType methodType))
                            {
                                fileRequest.SmartObjectMethodType = methodType;
                            }
                            break;
                        case "InputProperties":
                            ReadDictionary(fileRequest.InputProperties, reader);
                            break;
                        case "Parameters":
                            ReadDictionary(fileRequest.Parameters, reader);
                            break;
                        case "UniquePropertyFilters":
                            ReadDictionary(fileRequest.UniquePropertyFilters, reader);
                            break;
                        case "PropertyFilters":
                            ReadDictionary(fileRequest.PropertyFilters, reader);
                            break;
                        case "TargetSmartProperty":
                            fileRequest.TargetSmartProperty = reader.ReadString();
                            break;
                    }
                }
                reader.ReadEndObject();

                reader.Dispose();

                return fileRequest;
            }

            return null;
        }

        /// <summary>
        /// Reads the layout written by WriteDictionary, taking one name and string value per
        /// object; a repeated key makes Dictionary.Add throw.
        /// </summary>
        private static void ReadDictionary(Dictionary<string, string> dict, JsonReader reader)
        {
            reader.ReadStartArray();
            while (reader.JsonType != JsonReaderTypes.EndArray)
            {
                reader.ReadStartObject();

                var key = reader.ReadName();
                var value = reader.ReadString();

                dict.Add(key, value);

                reader.ReadEndObject();
            }
            reader.ReadEndArray();
        }

        public Guid SmartObjectGUID { get; set; }
        public string MethodName { get; set; }
        public MethodType SmartObjectMethodType { get; set; }
        public Dictionary<string, string> InputProperties { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        public Dictionary<string, string> UniquePropertyFilters { get; set; }
        public Dictionary<string, string> PropertyFilters { get; set; }
        public string TargetSmartProperty { get; set; }
    }
}
