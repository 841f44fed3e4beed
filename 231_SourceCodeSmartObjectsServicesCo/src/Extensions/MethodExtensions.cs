/*
 * Moves a service method's property values to and from XML whose root element is named connect,
 * and adds properties to a method's input and return lists. Serializing writes one child block
 * under connect that holds the method's input values, and can append that block to an existing
 * document to build an array. Deserializing treats each child of connect as one result row. It
 * copies matching elements into the return properties and binds a row for each child. The service
 * object and its result table are reached through the method's parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class MethodExtensions
    {

        /// <summary>
        /// Skips any property whose name the list already holds, so repeated calls add no
        /// duplicates; a null sequence throws when the loop enumerates it.
        /// </summary>
        public static void AddInputProperties(this Method method, IEnumerable<Property> properties)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            foreach (Property p in properties)
            {
                if (!method.InputProperties.Contains(p.Name))
                    method.InputProperties.Add(p);
            }
        }

        public static void AddReturnProperties(this Method method, IEnumerable<Property> properties)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            foreach (Property p in properties)
            {
                if (!method.ReturnProperties.Contains(p.Name))
                    method.ReturnProperties.Add(p);
            }
        }

        /// <summary>
        /// The result table is reset once, and then each child of connect becomes one bound row;
        /// the root element must be named connect.
        /// </summary>
        public static void Deserialize(this Method method, string value)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            if (string.IsNullOrEmpty(value))
                return;

            XElement node = XDocument.Parse(value).Element("connect");

            ServiceObject serviceObject = method.GetServiceObject();
            serviceObject.Properties.InitResultTable();

            string stringType = typeof(string).FullName;
            foreach (XElement property in node.Elements())
            {
                foreach (string name in method.ReturnProperties)
                {
                    Property p = serviceObject.Properties[name];
                    string xmlSchemaElement = p.MetaData.GetXmlSchemaElement();

                    var xElement = property.Element(xmlSchemaElement);
                    // A missing element clears the value, so the row shows null.
                    if (xElement == null)
                    {
                        p.Value = null;
                        continue;
                    }

                    // An empty element leaves a non-string property as it was, so it keeps its
                    // earlier value, possibly from the previous row; string properties take the
                    // empty text.
                    if (!string.IsNullOrEmpty(xElement.Value) || p.Type == stringType)
                        p.Value = xElement.Value;
                }

                serviceObject.Properties.BindPropertiesToResultTable();
            }
        }

        /// <summary>
        /// Runs lazily, so the result table is reset only once enumeration starts. Each child of
        /// connect comes back as its own connect document:
        /// &lt;connect&gt;&lt;a/&gt;&lt;b/&gt;&lt;/connect&gt; yields two strings.
        /// </summary>
        public static IEnumerable<string> DeserializeArray(this Method method, string value)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            if (string.IsNullOrEmpty(value))
                yield break;

            XElement node = XDocument.Parse(value).Element("connect");
            method.GetServiceObject().Properties.InitResultTable();

            foreach (var element in node.Elements())
            {
                yield return new XDocument(new XElement("connect", element)).ToString();
            }
        }

        public static void DeserializeTypedArray(this Method method, string value)
        {
            Deserialize(method, value);
        }

        public static ServiceObject GetServiceObject(this Method method)
        {
            return method.Parent.Parent;
        }

        public static string Serialize(this Method method)
        {
            return SerializeAddItemToArray(method, null);
        }

        /// <summary>
        /// Null or empty input starts a fresh connect document. Otherwise the new block goes after
        /// the existing children of the first connect element, which is how array items build up.
        /// Input properties with no schema element are left out, and the output has no formatting
        /// whitespace.
        /// </summary>
        public static string SerializeAddItemToArray(this Method method, string serializedValue)
        {
            XDocument xDocument;
            if (!string.IsNullOrEmpty(serializedValue))
            {
                xDocument = XDocument.Parse(serializedValue);
            }
            else
            {
                xDocument = new XDocument(new XElement(new XElement("connect")));
            }
            
            ServiceObject serviceObject = method.GetServiceObject();
            var buildingBlockElement = new XElement(serviceObject.MetaData.GetXmlProperty());

            foreach (string inputPropertyName in method.InputProperties)
            {
                Property inputProperty = serviceObject.Properties[inputPropertyName];

                string elementName = inputProperty.MetaData.GetXmlSchemaElement();
                if (elementName == null)
                    continue;

                buildingBlockElement.Add(new XElement(elementName, inputProperty.GetFormattedStringValue()));
            }

            xDocument.Descendants("connect").FirstOrDefault().Add(buildingBlockElement);

            return xDocument.ToString(SaveOptions.DisableFormatting);
        }

    }
}
