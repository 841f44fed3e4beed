/*
 * Keeps a parent's controls keyed by each control's Guid and reads and writes them either as a
 * counted archive or as a sequence of Control elements. Both public ReadXml overloads funnel into
 * one private reader, which passes the given Form, or else the View, to each new Control, so every
 * control read gets the same parent.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class ControlCollection : KeyedCollection<Guid, Control>
    {
        internal ControlCollection()
        {
        }

        protected override Guid GetKeyForItem(Control item)
        {
            // Keys are taken when a control is added, so its Guid must already be final at that
            // moment.
            return item.Guid;
        }

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// The count comes first, so a reader knows how many control records follow.
			ax.AddInt32(Count);

			foreach (var item in Items)
				item.Save(ax);
		}

        #region XML

        internal void ReadXml(XmlReader reader, Form parent)
        {
            ReadXml(reader, parent, null);
        }

        internal void ReadXml(XmlReader reader, View parent)
        {
            ReadXml(reader, null, parent);
        }

        private void ReadXml(XmlReader reader, Form form, View view)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SourceCode.Forms.Runtime.SR.GetString("ErrorArgumentNull", "reader"));

            // Reading replaces the contents rather than merging with them.
            this.Clear();

            Boolean isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
                return;
            
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Control.ITEM_NODE_NAME))
                {
                    Control control = null;

                    if (form != null)
                    {
                        control = new Control(form);
                    }
                    else
                    {
                        control = new Control(view);
                    }
                    // ReadXml must run before Add: the key is the ID attribute read there, and
                    // adding first would store the control under Guid.Empty.
                    control.ReadXml(reader);
                    this.Add(control);
                }
                else
                {
                    // Whitespace and any element other than Control are skipped.
                    reader.Skip();
                }
            }
            reader.ReadEndElement();
        }

        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SourceCode.Forms.Runtime.SR.GetString("ErrorArgumentNull", "writer"));

            // No wrapper element is written; the caller writes the Controls node around this
            // output.
            foreach (Control item in this)
            {
                writer.WriteStartElement(Control.ITEM_NODE_NAME);
                item.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
