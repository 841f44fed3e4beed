/*
 * Gathers string constants in one static class so callers share one spelling of each key; because
 * they are const, their values are compiled into every assembly that uses them.
 */
namespace SourceCode.SmartObjects.Services.ConnectService
{
    public static class Constants
    {
        public const string Connect = "connect";
        /// <summary>
        /// Camel-cased, unlike the ConnectMethodType enum name.
        /// </summary>
        public const string ConnectMethodType = "connectMethodType";
        public const string ConnectObjects = "ConnectObjects";
        public const string Deserialize = "Deserialize";
        public const string DeserializeArray = "DeserializeArray";
        public const string DeserializeTypedArray = "DeserializeTypedArray";
        public const string ObjectTypes = "ObjectTypes";
        /// <summary>
        /// All lowercase, unlike the SerializationPropertyType enum name.
        /// </summary>
        public const string SerializationPropertyType = "serializationpropertytype";
        public const string Serialize = "Serialize";
        public const string SerializeAddItemToArray = "SerializeAddItemToArray";
        public const string ServiceObject = "serviceobject";
        public const string XmlProperty = "xmlproperty";
        public const string XmlSchemaElement = "XmlSchemaElement";
    }
}
