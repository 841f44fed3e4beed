/*
 * Builds the inner XML of a SharePoint CAML query inside an XmlDocument whose root is a Query
 * element. Each AddExpresion call creates one comparison element, and InsertNewNode folds it into
 * a single condition tree held in currentNode. Reading Query puts that tree under a Where element
 * and returns the inner XML of Query, so every expression should be added before Query is read.
 */
using System;
using System.Xml;

namespace SourceCode.SharePoint.WebServices.K2SPFunctions.SharedClasses
{
    class CamlBuilder
    {
        private XmlDocument xmlDoc;
        private XmlNode whereNode;
        /// <summary>
        /// Root of the condition tree built so far; while it is null, Query returns the empty inner
        /// XML of the Query element.
        /// </summary>
        private XmlNode currentNode;
        /// <summary>
        /// Counts AddExpresion calls and is exposed through Count.
        /// </summary>
        private int _count;

        internal CamlBuilder()
        {
            xmlDoc = new XmlDocument();
            xmlDoc.LoadXml("<Query></Query>");
        }

        public string Query
        {
            get
            {
                if (currentNode != null)
                {
                    whereNode = xmlDoc.CreateNode(XmlNodeType.Element, "Where", null);
                    whereNode.AppendChild(currentNode);
                    xmlDoc.SelectSingleNode("Query").AppendChild(whereNode);
                }

                return xmlDoc.SelectSingleNode("Query").InnerXml;
            }
        }
        public int Count
        {
            get { return _count; }
        }

        /// <summary>
        /// Type must not be null, because both helpers call ToLower on it; ComparisonOperator and
        /// expression are used as element names, so they must be valid XML names, such as Eq or
        /// And.
        /// </summary>
        internal void AddExpresion(string FieldRef, string ComparisonOperator, string Value, string Type, string expression, bool filterTrue)
        {
            _count++;

            XmlNode cmp = xmlDoc.CreateNode(XmlNodeType.Element, ComparisonOperator, null);
            XmlNode property = CreateProperty(FieldRef, Type);
            cmp.AppendChild(property);
            XmlNode nodeValue = CreateValue(Value, Type);
            cmp.AppendChild(nodeValue);

            InsertNewNode(cmp, expression, filterTrue);
        }

        private XmlNode CreateProperty(string FieldRef, string Type)
        {
            XmlNode property = xmlDoc.CreateNode(XmlNodeType.Element, "FieldRef", null);
            XmlAttribute propertyName = xmlDoc.CreateAttribute("Name");
            propertyName.Value = FieldRef;
            property.Attributes.Append(propertyName);
            // The check ignores case, so "User" also adds LookupId="TRUE", and CreateValue then
            // writes the Value type as Lookup.
            if (Type.ToLower() == "user")
            {
                XmlAttribute propertyLookupId = xmlDoc.CreateAttribute("LookupId");
                propertyLookupId.Value = "TRUE";
                property.Attributes.Append(propertyLookupId);
            }
            return property;
        }

        private XmlNode CreateValue(string Value, string Type)
        {
            XmlNode nodeValue = xmlDoc.CreateNode(XmlNodeType.Element, "Value", null);
            XmlAttribute valueType = xmlDoc.CreateAttribute("Type");

            if (Type.ToLower() == "user")
                valueType.Value = "Lookup";
            else
                valueType.Value = Type;

            nodeValue.Attributes.Append(valueType);
            nodeValue.InnerText = Value;
            return nodeValue;
        }

        private void InsertNewNode(XmlNode newNode, string expression, bool filterTrue)
        {
            if (currentNode == null)
            {
                // With filterTrue set, even a single comparison is wrapped, giving for example
                // <And><Eq>…</Eq></And>.
                if (filterTrue)
                {
                    XmlNode andNode = xmlDoc.CreateNode(XmlNodeType.Element, expression, null);
                    andNode.AppendChild(newNode);
                    currentNode = andNode;
                }
                else
                    currentNode = newNode;
            }
            else
            {
                // Later expressions nest to the left: adding A, B and C with "And" gives A, then
                // And(A,B), then And(And(A,B),C).
                XmlNode andNode = xmlDoc.CreateNode(XmlNodeType.Element, expression, null);

                andNode.AppendChild(currentNode);
                andNode.AppendChild(newNode);
                currentNode = andNode;
            }
        }
    }
}
