/*
 * Holds the SmartMethodDefinition items owned by one SmartObjectDefinition, rejects duplicate
 * names on Add, and reads and writes them under a "methods" XML element. Removing a method also
 * removes the parent's default-method entries that carry its name. When reading, each new method
 * is added to the collection before its own ReadXml runs, so it already sits in the collection
 * when its Name is set from the XML.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Authoring
{
	public class SmartMethodDefinitionCollection : PersistableObjectCollectionBaseXmlTextSerializable<SmartObjectDefinition, SmartMethodDefinition>
	{
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="smartObject">SmartObjectDefinition</param>
        public SmartMethodDefinitionCollection (SmartObjectDefinition smartObject) : base(smartObject)
        {
        }

        /// <summary>
        /// Add
        /// </summary>
        /// <param name="item">SmartMethodDefinition</param>
        /// <returns>int</returns>
        public override int Add(SmartMethodDefinition item)
        {
            // An index of -1 means no method has this name yet; any other index means the name is
            // taken.
            if (GetItemIndexByName(item.Name) != -1)
            {
                throw new Exception(string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorObjectNameNotUnique, item.Name));
            }
            return base.Add(item);
        }

        /// <summary>
        /// Property to get and set a SmartMethodDefinition in the collection
        /// </summary>
        public override SmartMethodDefinition this[string systemName]
        {
            get
            {
                // Resolves the name to an index, then reads through the integer indexer.
                int idx = GetIndexByName(systemName);
                return this[idx];
            }
            set
            {
                base[systemName] = value;
            }
        }

        /// <summary>
        /// Remove
        /// </summary>
        /// <param name="item">SmartMethodDefinition</param>
        public override void Remove(SmartMethodDefinition item)
        {
            // A null item skips the base removal, and RemoveDefaultMethod also returns early for
            // null, so passing null does nothing.
            if(item != null)
                base.Remove(item);
            RemoveDefaultMethod(item);

        }

        /// <summary>
        /// RemoveAt
        /// </summary>
        /// <param name="index">int</param>
        public override void RemoveAt(int index)
        {
            // The item is read before base.RemoveAt, because after removal this index would point
            // at a different item or past the end.
            this.RemoveDefaultMethod(this[index]);
            base.RemoveAt(index);
        }

        internal int GetIndexByName(string methodName)
        {
            return GetItemIndexByName(methodName);
        }

        /// <summary>
        /// ReadXml
        /// </summary>
        /// <param name="reader">xml reader to read</param>
        public override void ReadXml(XmlTextReader reader)
        {
            ReadCollection("methods", "method", reader);
        }

        private void ReadCollection(string colName, string itemName, XmlTextReader reader)
        {
            if (reader.IsStartElement(colName))
            {
                if(!reader.IsEmptyElement)
                {
                    reader.ReadStartElement();
                    // If the first child is an empty element with no attributes, it is skipped
                    // rather than read as a method.
                    if (!reader.IsEmptyElement || reader.AttributeCount > 0)
                    {
                        while (reader.IsStartElement(itemName))
                        {
                            // Records the position so that an item read that does not move the
                            // reader throws instead of looping forever on the same element.
                            int lpInX = reader.LinePosition;
                            int lnInX = reader.LineNumber;
                            SmartMethodDefinition item = new SmartMethodDefinition();
                            this.Add(item);
                            item.ReadXml(reader);

                            // defensive check against xml reads that don't advance the reader
                            if (lpInX == reader.LinePosition && lnInX == reader.LineNumber)
                            {
                                throw new Exception(string.Format("Error intenal loop: {0}", GetItemType().ToString()));
                            }
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    // A self-closing element has no end tag, so the whole element is skipped and
                    // ReadEndElement is not called.
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// WriteXml
        /// </summary>
        /// <param name="writer">xml writer to write</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            // The container is written even when there are no methods, and ReadCollection accepts
            // the resulting empty element through its Skip branch.
            writer.WriteStartElement("methods");
            foreach (object item in InnerList)
            {
                (item as SmartMethodDefinition).WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        private void RemoveDefaultMethod(SmartMethodDefinition item)
        {
            if (item == null)
                return;
            if (Parent != null)
            {
                // ToArray takes a snapshot, so removing entries inside the loop does not change
                // the list being enumerated.
                foreach (DefaultMethod m in this.Parent.Default.DefaultMethods.ToArray())
                {
                    if (item.Name == m.MethodName)
                        this.Parent.Default.DefaultMethods.Remove(m);
                }
            }
        }
	}
}
