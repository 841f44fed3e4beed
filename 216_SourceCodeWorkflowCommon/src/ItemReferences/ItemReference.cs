using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.Workflow.Common.ItemReferences
{
    /// <summary>
    /// Wrapper over one itemReference element that edits it in place inside the shared document.
    /// </summary>
    public class ItemReference
    {
        public ItemReference(XmlElement node, XmlDocument xmlDoc)
        {
            Node = node;
            XmlDoc = xmlDoc;
        }

        /// <summary>
        /// Gets the underlying xml document.
        /// </summary>
        /// <value>The XML document.</value>
        public XmlDocument XmlDoc { get; private set; }

        /// <summary>
        /// The underlying node
        /// </summary>
        public XmlNode Node { get; private set; }


        /// <summary>
        /// Gets or sets the itemReference's name.
        /// </summary>
        /// <value>The itemReference's name.</value>
        public string ItemReferenceName
        {
            get
            {
                // Throws if the element has no "name" attribute; the setter cannot create one.
                return this.Node.Attributes["name"].Value;
            }
            set
            {
                this.Node.Attributes["name"].Value = value;
            }
        }

        /// <summary>
        /// Gets the attributes collection.
        /// </summary>
        /// <value>The items.</value>
        public XmlElement Items
        {
            get
            {
                // The getter adds an empty "items" child when it is missing, so even a read
                // changes the XML.
                if (this.Node["items"] == null)
                    this.Node.AppendChild(XmlDoc.CreateElement("items"));
                return this.Node["items"];
            }
        }

        /// <summary>
        /// Gets or sets the itemReference's type.
        /// </summary>
        /// <value>The itemReference's type.</value>
        public string ItemReferenceType
        {
            get
            {
                // Throws if the element has no "type" attribute.
                return this.Node.Attributes["type"].Value;
            }
            set
            {
                this.Node.Attributes["type"].Value = value;
            }
        }

        /// <summary>
        /// Adds an item.
        /// </summary>
        /// <param name="name">The name of item.</param>
        /// <param name="value">The value of item.</param>
        /// <returns></returns>
        public XmlElement AddItem(string name, string value)
        {
            XmlElement item = this.XmlDoc.CreateElement("item");
            // The item name becomes an element name, so it must be a valid XML name or
            // CreateElement throws.
            XmlElement newchild = this.XmlDoc.CreateElement(name);
            newchild.InnerText = value;
            item.AppendChild(newchild);
            this.Items.AppendChild(item);
            return item;
        }

        /// <summary>
        /// Removes the item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveItem(string name)
        {
            // Only the first item holding a child called name is removed. The loop stops right
            // after, because the live node list changes once a node is taken out.
            foreach (XmlNode item in this.Items.GetElementsByTagName("item"))
            {
                if (item[name] != null)
                {
                    item.ParentNode.RemoveChild(item);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // RemoveAll also strips any attributes on the items element, not only its children.
            this.Items.RemoveAll();
        }

        /// <summary>
        /// Gets the <see cref="System.String"/> at the specified name.
        /// </summary>
        /// <value>The <see cref="System.String"/>.</value>
        public IEnumerable<string> this[string name]
        {
            get
            {
                // GetElementsByTagName searches all descendants, so this yields every element with
                // that name under items.
                foreach (XmlNode item in this.Items.GetElementsByTagName(name))
                {
                    yield return item.InnerText;
                }
            }
        }
    }
}
