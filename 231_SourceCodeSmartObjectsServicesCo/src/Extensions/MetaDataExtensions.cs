/*
 * Stores connect settings as string entries in a MetaData's ServiceProperties bag, each under a
 * fixed key, and reads them back. Writers store an enum's name or an object's Name. Readers cast
 * the stored value to string and return null when the key is absent, and the enum readers then
 * parse that text through EnumExtensions.TryParse. A reader only finds what its matching writer
 * stored, so each key spelling, including its mixed case, must stay identical in both.
 */
using System.Linq;
using System.Xml.Schema;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class MetaDataExtensions
    {
        public static void AddConnectMethodType(this MetaData metaData, ConnectMethodType endpointMethodType)
        {
            metaData.ServiceProperties.Add("connectMethodType", endpointMethodType.ToString());
        }

        public static void AddSerializationPropertyType(this MetaData metaData, SerializationPropertyType serializationPropertyType)
        {
            metaData.ServiceProperties.Add("serializationpropertytype", serializationPropertyType.ToString());
        }

        public static void AddServiceObject(this MetaData metaData, ServiceObject serviceObject)
        {
            metaData.ServiceProperties.Add("serviceobject", serviceObject.Name);
        }

        public static void AddXmlProperty(this MetaData metaData, Property xmlProperty)
        {
            metaData.ServiceProperties.Add("xmlproperty", xmlProperty.Name);
        }

        public static void AddXmlSchemaElement(this MetaData metaData, XmlSchemaElement xmlSchemaElement)
        {
            metaData.ServiceProperties.Add("XmlSchemaElement", xmlSchemaElement.Name);
        }

        public static ConnectMethodType? GetConnectMethodType(this MetaData metaData)
        {
            string value = metaData.GetServicePropertyValue("connectMethodType") as string;
            // The seed value Method is only the receiver that TryParse needs; a missing key or an
            // inexact name yields null, never this default.
            ConnectMethodType result = ConnectMethodType.Method;
            return result.TryParse(value, out result) ? new ConnectMethodType?(result) : null;
        }

        public static string GetConnectServiceObject(this MetaData metaData)
        {
            return metaData.GetServicePropertyValue("serviceobject") as string;
        }

        public static SerializationPropertyType? GetSerializationPropertyType(this MetaData metaData)
        {
            string value = metaData.GetServicePropertyValue("serializationpropertytype") as string;
            // SerializedItem plays the same receiver-only role here; a null or unmatched string
            // returns null.
            SerializationPropertyType result = SerializationPropertyType.SerializedItem;
            return result.TryParse(value, out result) ? new SerializationPropertyType?(result) : null;
        }

        public static string GetXmlProperty(this MetaData metaData)
        {
            return metaData.GetServicePropertyValue("xmlproperty") as string;
        }

        public static string GetXmlSchemaElement(this MetaData metaData)
        {
            return metaData.GetServicePropertyValue("XmlSchemaElement") as string;
        }

        /// <summary>
        /// Checking Contains first turns an absent key into null rather than leaving the outcome to
        /// the indexer.
        /// </summary>
        private static object GetServicePropertyValue(this MetaData metaData, string key)
        {
            if (metaData.ServiceProperties.Contains(key))
                return metaData.ServiceProperties[key];
            return null;
        }
    }
}
