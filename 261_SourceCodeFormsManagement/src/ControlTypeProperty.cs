namespace SourceCode.Forms.Management
{
    using System;
    using System.Diagnostics;
    using System.Xml;

    /// <summary>
    /// One property of a control type, read from a Prop element of <see cref="ControlTypeInfo.Properties"/>.
    /// </summary>
    [DebuggerDisplay("ID={ID}, DisplayName={DisplayName}")]
    internal sealed class ControlTypeProperty
    {
        internal const string ITEM_NODE_NAME = "Prop";

        public string ID { get; private set; }

        public string DisplayName { get; private set; }

        public string InitialValue { get; private set; }

        /// <summary>
        /// Reads the id and friendlyname attributes, whose names match regardless of case, and the InitialValue element, and moves
        /// past the whole element.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (string.Equals(reader.Name, "id", StringComparison.OrdinalIgnoreCase))
                        this.ID = reader.Value;
                    else if (string.Equals(reader.Name, "friendlyname", StringComparison.OrdinalIgnoreCase))
                        this.DisplayName = reader.Value;
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            if (!reader.IsEmptyElement)
            {
                using (XmlReader property = reader.ReadSubtree())
                {
                    while (property.Read())
                    {
                        if (property.NodeType == XmlNodeType.Element && property.Name == "InitialValue")
                            this.InitialValue = property.ReadElementContentAsString();
                    }
                }
            }

            reader.Skip();
        }
    }
}
