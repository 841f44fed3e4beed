/*
 * Keeps the "ItemReferences" XML field of a workflow item as an in-memory document.
 * GetItemReference finds or builds an itemReference element by name and type, and SetItemReference
 * stores one under the root and writes the whole document back to the field. Edits made through an
 * ItemReference change the shared document, but the field value is rewritten only when
 * SetItemReference runs.
 */
using System;
using System.Linq;
using System.Xml;
using SourceCode.KO;

namespace SourceCode.Workflow.Common.ItemReferences
{
    public class ItemReferences
    {
        public const string ADUserType = "ADUser";
        public const string ADGroupType = "ADGroup";
        
        protected XmlField XmlField { get; private set; }
        protected XmlDocument XmlDocument { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemReferences"/> class.
        /// </summary>
        /// <param name="xmlFields">The XML fields collection.</param>
        public ItemReferences(SourceCode.KO.XmlFields xmlFields)
        {
            // The field must exist; without it the constructor throws, so no instance ever lacks a
            // document.
            if (xmlFields.Contains("ItemReferences"))
            {
                this.XmlField = xmlFields["ItemReferences"];
                this.XmlDocument = XmlHelper.CreateXmlDocument(this.XmlField.Value);
            }
            else
                throw new InvalidProgramException("The ItemReferencesField does not exist");
        }

        /// <summary>
        /// Gets the item reference if exists, otherwise it creates a unattached item reference node.
        /// </summary>
        /// <param name="name">The name of the item reference.</param>
        /// <param name="type">The type of the item reference.</param>
        /// <returns></returns>
        public ItemReference GetItemReference(string name, string type)
        {
            // The search covers elements at any depth. The first element whose name and type both
            // match exactly (case-sensitive) is returned. When none matches, a new element is
            // built but not attached, so it stays outside the document until SetItemReference adds
            // it.
            XmlNodeList itemRefs = this.XmlDocument.GetElementsByTagName("itemReference");
            foreach(XmlNode itemRef in itemRefs)
            {
                if(this.MatchItemRef(itemRef, name, type))
                {
                    return new ItemReference(itemRef as XmlElement, this.XmlDocument);
                }
            }
            XmlElement newItemRef = this.XmlDocument.CreateElement("itemReference");
            XmlAttribute itemRefNameAttr = this.XmlDocument.CreateAttribute("name");
            itemRefNameAttr.Value = name;
            XmlAttribute itemRefTypeAttr = this.XmlDocument.CreateAttribute("type");
            itemRefTypeAttr.Value = type;
            newItemRef.Attributes.Append(itemRefNameAttr);
            newItemRef.Attributes.Append(itemRefTypeAttr);
            // node -> create a unattached element, to attach it just use xmlDocument.AppendChild(Item);
            return new ItemReference(newItemRef, this.XmlDocument);
        }

        public void SetItemReference(ItemReference item)
        {
            foreach (XmlNode itemRef in this.XmlDocument.GetElementsByTagName("itemReference"))
            {
                if (this.MatchItemRef(itemRef, item.ItemReferenceName, item.ItemReferenceType))
                {
                    // Only the first match is removed. For an item taken from this document, the
                    // removed node is item.Node itself, so the append below moves it to the end of
                    // the root.
                    itemRef.ParentNode.RemoveChild(itemRef);
                    break;
                }
            }
            // The document's root element must be named "itemReferences".
            this.XmlDocument["itemReferences"].AppendChild(item.Node);
            this.XmlField.Value = this.XmlDocument.OuterXml;
        }

        private bool MatchItemRef(XmlNode itemRef, string name, string type)
        {
            // Elements that lack either attribute never match.
            return (
                itemRef.Attributes["name"] != null &&
                itemRef.Attributes["type"] != null &&
                itemRef.Attributes["name"].Value == name &&
                itemRef.Attributes["type"].Value == type);
        }
    }
}
