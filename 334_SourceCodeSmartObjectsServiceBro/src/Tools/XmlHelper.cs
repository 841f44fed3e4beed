using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Xml;

/************************************************************************************************************
 * This is a Helper Class to support XML manipulation. It has Various Methods to replace xml node and query
 *  xml nodes using xpath expressions.
 ***********************************************************************************************************/
namespace SourceCode.SmartObjects.ServiceBrokerStore.Tools
{
    /// <summary>
    /// Static helper only; the private constructor stops instances being made.
    /// </summary>
    public class XmlHelper
    {
        private XmlHelper()
        {
        }

        /// <summary>
        /// 
        /// This function allow user to set the attribute value of a dom node.
        /// </summary>
        /// <param name="node">XML node</param>
        /// <param name="attributeName">Attribute Name you want to set</param>
        /// <param name="value">value of the attribute</param>
        /// <returns>True if Attribute found. False if attribute not found.</returns>
        #region setXMLAttributeValue
        static internal bool SetAttributeValue(XmlNode node, string attributeName, string value)
        {
            // Never creates the attribute; returns false when the node is null or lacks it.
            bool found = false;

            if (null != node)
            {
                XmlAttribute attrib = node.Attributes[attributeName];
                if (null != attrib)
                {
                    attrib.Value = value;
                    found = true;
                }
            }
            return found;
        }
        #endregion

        /// <summary>
        /// Unlike ReplaceNode, the imported copy always goes first among the children, and any old
        /// node of that name is removed.
        /// </summary>
        internal static void ReplaceObjectNode(XmlNode sourceNode, XmlNode destinationNode, string nodeName)
        {
            // ImportNode is needed because a node from another document cannot be added directly;
            // the source must hold a child named nodeName.
            XmlNode importNode = destinationNode.OwnerDocument.ImportNode(sourceNode[nodeName], true);
            XmlNode existingNode = destinationNode[nodeName];
            if (existingNode != null)
            {
                destinationNode.RemoveChild(existingNode);
            }
            destinationNode.PrependChild(importNode);
        }


        /// <summary>
        /// Keeps the old node's position when it exists, otherwise appends at the end.
        /// </summary>
        internal static void ReplaceNode(XmlNode sourceNode, XmlNode destinationNode, string nodeName)
        {
            XmlNode importNode = destinationNode.OwnerDocument.ImportNode(sourceNode[nodeName], true);
            XmlNode existingNode = destinationNode[nodeName];
            if (existingNode != null)
            {
                destinationNode.ReplaceChild(importNode, existingNode);
            }
            else
            {
                destinationNode.AppendChild(importNode);
            }

        }

        /// <summary>
        /// If an attribute of that name already exists, Append replaces it rather than adding a
        /// second one.
        /// </summary>
        internal static void CreateNewAttribute(XmlNode extending_object_node, string attributename, string attributevalue)
        {
            XmlAttribute newattribute = extending_object_node.OwnerDocument.CreateAttribute(attributename);
            newattribute.Value = attributevalue;

            extending_object_node.Attributes.Append(newattribute);
        }

        /// <summary>
        /// This function copies a specific xml node from one Document to another.
        /// </summary>
        /// <param name="destinationNode"></param>
        /// <param name="sourceNode"></param>
        #region CopyNode
        internal static void CopyNode(XmlNode destinationNode, XmlNode sourceNode)
        {
            // Reparsing the outer XML lets the node cross into the destination document without
            // ImportNode.
            using (XmlReader newreader = SourceCode.Xml.XmlExtensions.CreateXmlReader(sourceNode.OuterXml, true))
            {
                destinationNode.AppendChild(destinationNode.OwnerDocument.ReadNode(newreader));
            }
        }
        #endregion

        /// <summary>
        /// This method inserts an xml node in a document.
        /// </summary>
        /// <param name="document">XmlDocument</param>
        /// <param name="xmlString">String </param>
        internal static void InsertNode(XmlDocument document, string xmlString)
        {
            using (XmlReader newreader = SourceCode.Xml.XmlExtensions.CreateXmlReader(xmlString, true))
            {
                XmlNode node = document.ReadNode(newreader);
                // The node goes under the document's root element.
                document.DocumentElement.AppendChild(node);
            }
        }

        /// <summary>
        /// This method selects single (or no) node using an xpath expression and removes it from the document.
        /// WARNING: Function will always act on the last node (usually the only) child node of xml document.
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="xpath">xpath</param>
        #region delete
        internal static int Delete(XmlDocument doc, string xpath)
        {
            VerifyParameters(doc, xpath);

            //make the 'root' the last child node of the document which is usually the current node we're updating.
            XmlNodeList nodes = doc.LastChild.SelectNodes(xpath);
            foreach (XmlNode node in nodes)
            {
                // Removing while iterating works because SelectNodes returned the list already
                // evaluated here.
                node.ParentNode.RemoveChild(node);
            }

            // The count is the number of nodes removed, zero when nothing matched.
            return nodes.Count;
        }
        #endregion

        /// <summary>
        /// This method selects multiple nodes (that must only contain 0 or 1 field attribute at most) 
        /// using an xpath expression 
        /// and removes the found field attribute from the node.
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <param name="xpath">xpath</param>
        /// <param name="field">the name of the field attribute to remove.</param>
        #region delete
        internal static int Delete(XmlDocument doc, string xpath, string field)
        {
            VerifyParameters(doc, xpath);
            if (field == null)
            {
                throw new ArgumentNullException("field cannot be null.");
            }

            // This overload searches from the document itself, not from its last child.
            XmlNodeList nodes = doc.SelectNodes(xpath);
            foreach (XmlNode node in nodes)
            {
                XmlAttribute attrib = node.Attributes[field];
                // A node without the attribute passes null, which Remove ignores, so such nodes
                // are still counted.
                node.Attributes.Remove(attrib);
            }

            return nodes.Count;
        }
        #endregion

        private static void VerifyParameters(XmlDocument doc, string xpath)
        {
            if (doc == null)
            {
                throw new Exception("doc cannot be null.");
            }
            // A document holding only a declaration has no root to search from; an empty document
            // fails here on the null LastChild.
            if (doc.LastChild.GetType() == typeof(XmlDeclaration))
            {
                throw new Exception("XmlDocument requires at least the a root node");
            }
            if (xpath == null)
            {
                throw new ArgumentNullException("path cannot be null.");
            }

        }

        /// <summary>
        /// This function receives two XmlNode arguments. It updates all the attributes of target node
        /// with those of source node. Attributes that are only in the source node are added to the
        /// target node.
        /// </summary>
        /// <param name="target">XmlNode</param>
        /// <param name="source">XmlNode</param>
        #region UpdateAllAttributes
        /// <summary>
        /// Receives two XmlNode. Updates the all the attributes of first Node with the attributes of second Node.
        /// If the Attributes are not available in the first Node, function added those as well.
        /// </summary>
        /// <param name="target">Node to be updated</param>
        /// <param name="source">source of new attributes</param>
        public static void UpdateAllAttributes(XmlNode target, XmlNode source)
        {
            // Attributes only on the target are left untouched; nothing is removed.
            foreach (XmlAttribute attrib1 in source.Attributes)
            {
                // Search through the collection for an attribute with the same 
                // name that we are searching for.
                XmlAttribute attrib = target.Attributes[attrib1.Name];
                if (attrib == null)
                {
                    // no attribute in target, add one to target
                    attrib = target.OwnerDocument.CreateAttribute(attrib1.Name);
                    target.Attributes.Append(attrib);
                }
                // update attrib
                attrib.InnerXml = attrib1.InnerXml;
            }

        }
        #endregion

        /// <summary>
        /// Same merge for LINQ to XML: add missing attributes, overwrite existing ones, leave extra
        /// target attributes alone.
        /// </summary>
        public static void UpdateAllAttributes(XElement target, XElement source)
        {
            foreach (var sourceAttribute in source.Attributes())
            {
                var targetAttribute = target.Attribute(sourceAttribute.Name);
                if (targetAttribute == null)
                {
                    targetAttribute = new XAttribute(sourceAttribute.Name, sourceAttribute.Value);
                    target.Add(targetAttribute);
                }
                else
                {
                    targetAttribute.SetValue(sourceAttribute.Value);
                }
            }
        }

        internal static XmlReader CreateXmlReader(TextReader input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            XmlReader result = SourceCode.Xml.XmlExtensions.CreateXmlReader(input, true);
            // The reader is positioned on the first content node, skipping the declaration and
            // whitespace, before callers load from it.
            result?.MoveToContent();

            return result;
        }

        internal static XmlWriter CreateXmlWriter(TextWriter output)
        {
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }

            XmlWriterSettings settings = new XmlWriterSettings();
            // Default settings mean the writer emits an XML declaration, unlike ToXml.
            return XmlWriter.Create(output, settings);
        }

        public static XDocument CreateXDocument(string xml)
        {
            using(StringReader stringReader = new StringReader(xml))
            using(XmlReader xmlReader = CreateXmlReader(stringReader))
            {
                return XDocument.Load(xmlReader);
            }
        }

        internal static XElement CreateXElement(string xml)
        {
            using(StringReader stringReader = new StringReader(xml))
            using(XmlReader xmlReader = CreateXmlReader(stringReader))
            {
                return XElement.Load(xmlReader);
            }
        }

        internal static string ToXml(Action<XmlWriter> action)
        {
            // Auto conformance allows fragments or several roots; no declaration or indentation is
            // written.
            XmlWriterSettings settings = new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto, Indent = false, OmitXmlDeclaration = true };
            StringBuilder xml = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(xml, settings))
            {
                action.Invoke(xmlWriter);
            }
            // The writer must be disposed first so all buffered output reaches the builder.
            return xml.ToString();
        }

        internal static void FromXml(Action<XmlReader> action, string xml)
        {
            // Null or empty XML means the action never runs.
            if (string.IsNullOrEmpty(xml))
                return;

            using (XmlReader reader = SourceCode.Xml.XmlExtensions.CreateXmlReader(xml, true))
            {
                reader.MoveToContent();
                action.Invoke(reader);
            }
        }
    }
}
