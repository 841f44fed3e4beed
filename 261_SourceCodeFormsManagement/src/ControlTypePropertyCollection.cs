namespace SourceCode.Forms.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// The properties of a control type, parsed from its Properties XML.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    internal sealed class ControlTypePropertyCollection : IEnumerable<ControlTypeProperty>
    {
        private readonly List<ControlTypeProperty> _items = new List<ControlTypeProperty>();

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>
        /// Replaces the items with the Prop children of the root element; other children are skipped.
        /// </summary>
        internal void FromXml(string xml)
        {
            ThrowHelper.CheckNull("xml", xml);

            _items.Clear();
            using (XmlReader reader = XmlHelper.CreateXmlReader(xml))
            {
                reader.MoveToContent();
                if (reader.IsEmptyElement)
                    return;

                reader.ReadStartElement();
                while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == ControlTypeProperty.ITEM_NODE_NAME)
                    {
                        ControlTypeProperty item = new ControlTypeProperty();
                        item.ReadXml(reader);
                        _items.Add(item);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
        }

        public IEnumerator<ControlTypeProperty> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
