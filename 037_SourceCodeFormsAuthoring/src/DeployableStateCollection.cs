/*
 * Holds a list of deployable states and converts it to and from XML. ToXml wraps each state's
 * WriteXml output in a State element under SourceCode.Forms/States. FromXml seeks the first States
 * element and rebuilds the list from its State children.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
    public sealed class DeployableStateCollection : BaseList<DeployableState>
    {
        public DeployableStateCollection() : base() { }

        /// <summary>
        /// If no States element is found, the list is left as it was, because ReadXml, which clears
        /// it, is never called.
        /// </summary>
        public void FromXml(string xml)
        {
            using (StringReader stringReader = new StringReader(xml))
            {
                using (XmlReader xmlReader = XmlHelper.CreateXmlReader(stringReader))
                {
                    // Skip the SourceCode.Forms node.
                    if (xmlReader.ReadToFollowing("States"))
                    {
                        ReadXml(xmlReader);
                    }
                }
            }
        }
        public string ToXml()
        {
            StringBuilder stringBuilder = new StringBuilder();
            using (XmlWriter xmlWriter = XmlHelper.CreateXmlWriter(stringBuilder))
            {
                xmlWriter.WriteStartElement("SourceCode.Forms");
                xmlWriter.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
                xmlWriter.WriteStartElement(("States"));
                this.WriteXml(xmlWriter);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Clears the list first, so reading replaces rather than appends. It expects the reader on
        /// the States start element. Each State child becomes a new state filled by
        /// DeployableState.ReadXml, which consumes that child's end tag, and other children are
        /// skipped. The loop ends at the next end element, the States end tag.
        /// </summary>
        internal void ReadXml(System.Xml.XmlReader reader)
        {
            if (reader == null) throw new ArgumentNullException("reader");

            // Ensure the collection is empty
            this.Clear();

            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmptyElement) return;

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                #region Read Nodes
                if (reader.Name.Equals("State"))
                {
                    DeployableState state = new DeployableState();
                    state.ReadXml(reader);
                    this.Add(state);
                }
                else
                {
                    reader.Skip();
                }
                #endregion
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Opens and closes one State element per entry while the state writes its attributes and
        /// children, matching what ReadXml expects back.
        /// </summary>
        internal void WriteXml(System.Xml.XmlWriter writer)
        {
            if (writer == null) throw new ArgumentNullException("writer");

            foreach (DeployableState state in this)
            {
                writer.WriteStartElement("State");
                state.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
