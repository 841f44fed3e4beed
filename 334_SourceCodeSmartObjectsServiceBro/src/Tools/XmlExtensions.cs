/*
 * Small LINQ-to-XML helpers for reaching the first child element, an attribute or a node's text,
 * for converting between XDocument and XmlDocument, and for writing markup without formatting.
 * Both conversions go through serialized text, so the result is a separate parsed document, not a
 * shared tree.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tools
{
    public static class XmlExtensions
    {
        public static XElement FirstElement(this XContainer container)
        {
            if(container == null)
            {
                throw new ArgumentNullException("container");
            }

            // Returns null when the container has no child elements.
            return container.Elements().FirstOrDefault();
        }
        
        public static XAttribute GetAttribute(this XNode node, string name)
        {
            if(node == null)
            {
                throw new ArgumentNullException("node");
            }

            // Returns null for non-element nodes, for elements without attributes, and when the
            // named attribute is absent.
            if (node.NodeType.Equals(XmlNodeType.Element))
            {
                XElement element = node as XElement;
                if(element != null && element.HasAttributes)
                {
                    return element.Attribute(name);
                }
            }

            return null;
        }

        /// <summary>
        /// For an element, this gives the concatenated text of all its descendants. Any other node
        /// kind, and also null, throws NotImplementedException rather than ArgumentNullException.
        /// </summary>
        public static string GetValue(this XNode node)
        {
            if (node is XElement)
            {
                return (node as XElement).Value;
            }

            if (node is XText)
            {
                return (node as XText).Value;
            }
            
            throw new NotImplementedException();
        }

        public static XmlDocument Convert(this XDocument doc, XmlDocument ret = null)
        {
            if(doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            // When a target document is passed, it is reloaded in place and returned; otherwise a
            // new one is created.
            string xmlString = doc.ToString();
            
            if(ret == null)
            {
                ret = xmlString.CreateXmlDocument(false);
            }
            else
            {
                ret.LoadXmlDocument(xmlString, false);
            }

            return ret;
        }

        public static XDocument Convert(this XmlDocument doc)
        {
            if(doc == null)
            {
                throw new ArgumentNullException("doc");
            }

            // Parses the document's OuterXml through XmlHelper.CreateXDocument.
            return XmlHelper.CreateXDocument(doc.OuterXml);
        }

        public static string InnerXml(this XDocument doc)
        {
            if (doc != null)
            {
                XElement element = doc.Root;
                if (element != null)
                {
                    // Returns the root element's full markup, including its own tag, with no
                    // indentation.
                    return element.ToString(SaveOptions.DisableFormatting);
                }
            }
            return null;
        }

        public static string InnerXml(this XElement element)
        {
            if(element != null)
            {
                // Joins only the child elements' markup, dropping text nodes and the element's own
                // tag. For example, <a>x<b/><c/></a> gives "<b /><c />".
                return String.Join(String.Empty, element.Elements().Select(o => o.ToString(SaveOptions.DisableFormatting)).ToArray());
            }

            return null;
        }

        public static string OuterXml(this XNode node)
        {
            // Null input gives null.
            return node?.ToString(SaveOptions.DisableFormatting);
        }

    }
}
