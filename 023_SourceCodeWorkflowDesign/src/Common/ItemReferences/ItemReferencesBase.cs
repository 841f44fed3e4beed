/*
 * Lets a subclass keep a set of itemReference elements inside an XML string it stores elsewhere.
 * GetXmlValue supplies the string, which is parsed once on first use and cached. SetXmlFieldValue
 * receives the updated XML after each change. Elements are identified by their name and type
 * attributes. The XML needs an itemReferences root element, because new and replaced entries are
 * appended to it.
 */
using System.Collections.Generic;
using System.Xml;
using SourceCode.Workflow.Common.ItemReferences;

namespace SourceCode.Workflow.Design.Common.ItemReferences
{
    /// <summary>
    /// Class that will append XML Item references to a string (XmlField value) 
    /// </summary>
    public abstract class ItemReferencesBase
    {
        /// <summary>
        /// Parsed once from GetXmlValue; later changes to the stored value are not reread.
        /// </summary>
        private XmlDocument _xmlDocument;

        /// <summary>
        /// Returns a XmlField Value.
        /// </summary>
        /// <returns>String</returns>
        protected abstract string GetXmlValue();

        /// <summary>
        /// Used to Set the Xml field value.
        /// </summary>
        protected abstract void SetXmlFieldValue(string value);

        /// <summary>
        /// Get the Xml Document
        /// </summary>
        protected XmlDocument XmlDocument
        {
            get
            {
                if (_xmlDocument == null)
                {
                    this._xmlDocument = new XmlDocument();
                    // LoadXml throws when the supplied value is not well-formed XML.
                    this._xmlDocument.LoadXml(GetXmlValue());
                }
                return this._xmlDocument;
            }
        }


        public ItemReference GetItemReference(string name, string type)
        {
            foreach (XmlNode itemRef in XmlDocument.GetElementsByTagName("itemReference"))
            {
                if (MatchItemRef(itemRef, name, type))
                    return new ItemReference(itemRef as XmlElement, XmlDocument);
            }

            // No item ref found - return a new one
            var newItemRef = XmlDocument.CreateElement("itemReference");
            // No element matched both name and type, so a new one is built with displayName
            // defaulting to name.
            var attName = XmlDocument.CreateAttribute("name");
            attName.Value = name;
            var attDisplayName = XmlDocument.CreateAttribute("displayName");
            attDisplayName.Value = name;

            var attType = XmlDocument.CreateAttribute("type");
            attType.Value = type;

            newItemRef.Attributes.Append(attName);
            newItemRef.Attributes.Append(attType);
            newItemRef.Attributes.Append(attDisplayName);

            // The new element joins only the cached document; the stored value changes on a later
            // SetItemReference or RemoveItemReference.
            XmlDocument["itemReferences"].AppendChild(newItemRef);

            return new ItemReference(newItemRef, XmlDocument);
        }


        public IEnumerable<ItemReference> GetItemReferences(string type)
        {
            foreach (XmlNode itemRef in XmlDocument.GetElementsByTagName("itemReference"))
            {
                if (MatchAttribute(itemRef, "type", type))
                {
                    yield return new ItemReference(itemRef as XmlElement, XmlDocument);
                }
            }
        }

        public void SetItemReference(ItemReference item)
        {
            // Removing first leaves at most one element per name and type; the given node is then
            // placed last.
            RemoveItemReference(item);
            XmlDocument["itemReferences"].AppendChild(item.Node);
            SetXmlFieldValue(XmlDocument.OuterXml);
        }



        public void RemoveItemReference(ItemReference item)
        {
            foreach (XmlNode itemRef in XmlDocument.GetElementsByTagName("itemReference"))
            {
                if (MatchItemRef(itemRef, item.ItemReferenceName, item.ItemReferenceType))
                {
                    // Returning right after removal stops enumerating the live node list that the
                    // removal changed. Only the first match is removed, and nothing is written
                    // back when none matches.
                    itemRef.ParentNode.RemoveChild(itemRef);
                    SetXmlFieldValue(XmlDocument.OuterXml);
                    return;
                }
            }
        }

        private bool MatchItemRef(XmlNode itemRef, string name, string type)
        {
            return MatchAttribute(itemRef, "name", name) &&
                   MatchAttribute(itemRef, "type", type);
        }

        private bool MatchAttribute(XmlNode xmlNode, string name, string value)
        {
            // A missing attribute never matches; values compare ordinally and case-sensitively.
            return xmlNode.Attributes[name] != null && xmlNode.Attributes[name].Value == value;
        }
    }
}
