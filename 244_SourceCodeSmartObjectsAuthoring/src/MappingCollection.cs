/*
 * Holds the Mapping items of one XmlServiceObjectProperty or XmlServiceObjectMethodParameter,
 * whichever was passed to the constructor as parent. It keeps that parent's HasMapping flag in
 * step with whether the collection has items: Add sets the flag, and Remove clears it once the
 * count reaches zero. ClearMapping removes by name through Remove. ReadXml rebuilds the items from
 * a "mappings" element, and WriteXml writes them back inside one.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using SourceCode.Framework;

using System.Xml;

#endregion

namespace SourceCode.SmartObjects.Authoring
{
    public class MappingCollection :
        ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, Mapping>
    {
        internal MappingCollection(XmlServiceObjectProperty xmlServiceObjectProperty) : base(xmlServiceObjectProperty) { }
        internal MappingCollection(XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter) : base(xmlServiceObjectMethodParameter) {; }

        /// <summary>
        /// Removes only the first mapping whose Name equals the argument; any later mapping with
        /// the same name stays. It goes through this class's Remove, so removing the last item
        /// clears HasMapping.
        /// </summary>
        internal void ClearMapping(string name)
        {
            // The loop walks this array rather than the collection itself, since Remove changes
            // the collection during the walk.
            Mapping[] items = this.ToArray();
            foreach (Mapping mapping in items)
            {
                if (mapping.Name == name)
                {
                    this.Remove(mapping);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds a mapping to the collection
        /// </summary>
        /// <remarks>You can only add a mapping when the parent is an XmlServiceObjectProperty or XmlServiceObjectMethodParameter</remarks>
        /// <param name="mapping"></param>
        /// <returns></returns>
        internal int Add(Mapping mapping)
        {
            // Any parent that is not an XmlServiceObjectProperty is cast to
            // XmlServiceObjectMethodParameter, so a parent of another type throws
            // InvalidCastException here.
            if (this.Parent is XmlServiceObjectProperty)
            {
                XmlServiceObjectProperty xmlServiceObjectProperty = (XmlServiceObjectProperty)this.Parent;
                // The index comes from the base collection; the flag is set only after the add has
                // succeeded.
                int index = base.Add(mapping);
                xmlServiceObjectProperty.HasMapping = true;
                return index;
            }
            else
            {
                XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter = (XmlServiceObjectMethodParameter)this.Parent;
                int index = base.Add(mapping);
                xmlServiceObjectMethodParameter.HasMapping = true;
                return index;
            }
        }

        internal void Remove(Mapping mapping)
        {
            if (this.Parent is XmlServiceObjectProperty)
            {
                XmlServiceObjectProperty xmlServiceObjectProperty = mapping.XmlServiceObjectProperty;
                base.Remove(mapping);
                // The flag is cleared only when the last item goes. Example: with two mappings,
                // removing one leaves HasMapping true.
                if (this.Count == 0)
                    xmlServiceObjectProperty.HasMapping = false;
            }
            else
            {
                XmlServiceObjectMethodParameter xmlServiceObjectMethodParameter = (XmlServiceObjectMethodParameter)this.Parent;
                base.Remove(mapping);
                if (this.Count == 0)
                    xmlServiceObjectMethodParameter.HasMapping = false;
            }
        }

        #region XML Serialization
        public override void ReadXml(XmlTextReader reader)
        {
            ReadCollection("mappings", "mapping", reader);
        }

        /// <summary>
        /// An empty "mappings/" element is skipped. A missing element reads nothing and leaves the
        /// reader where it was.
        /// </summary>
        void ReadCollection(string colName, string itemName, XmlTextReader reader)
        {
            if (reader.IsStartElement(colName))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    // If the first child is an empty element with no attributes, it is treated as
                    // an empty collection and skipped before the closing tag is read.
                    if (reader.IsEmptyElement && reader.AttributeCount == 0) reader.Skip();//skip empty collection
                    else
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // Reader position is recorded so the loop can detect an item read that
                            // consumed nothing. In that case the reader would sit on the same
                            // start element, and the while loop would never end.
                            int linepos = reader.LinePosition;
                            int linenum = reader.LineNumber;
                            Mapping item = new Mapping();
                            // Each item is added before its content is read, so HasMapping is
                            // already set while the item reads itself.
                            this.Add(item);
                            item.ReadXml(reader);
                            if (linepos == reader.LinePosition && linenum == reader.LineNumber)
                                throw new Exception(string.Format("Error intenal loop: {0}", GetItemType().ToString()));
                        }
                    }
                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// The "mappings" element is always written, even when there are no items, and items are
        /// written in InnerList order.
        /// </summary>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("mappings");

            foreach (Mapping item in InnerList)
                item.WriteXml(writer);

            writer.WriteEndElement();
        }
        #endregion
    }
}
