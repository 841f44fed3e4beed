/*
 * Keeps the sources of a view keyed by their Guid and moves them as a group: Save writes a count
 * followed by each source's archive data, ReadXml clears the list and rebuilds it from Source
 * child elements, and WriteXml writes each item inside its own Source element.
 */
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class SourceCollection : System.Collections.ObjectModel.KeyedCollection<System.Guid, Source>
   {
      internal SourceCollection()
      {
      }

      protected override System.Guid GetKeyForItem(Source item)
      {
         return item.Guid;
      }

      internal void Save(ArchiveX ax)
      {
         if (ax == null)
            throw new System.ArgumentNullException("ax");

         ax.AddInt32(Count);

         foreach (Source item in Items)
         {
            item.Save(ax);
         }
      }

      /// <summary>
      /// All items read here share the same parent, and because the collection is keyed by Guid,
      /// two Source elements with the same ID, or two without an ID and so both Guid.Empty, make
      /// Add throw ArgumentException.
      /// </summary>
      internal void ReadXml(XmlReader reader, View parent)
      {
         if (reader == null)
            throw new System.ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

         Clear();

         bool isEmptyElement = reader.IsEmptyElement;
         reader.ReadStartElement();

         if (isEmptyElement)
            return;

         while (reader.NodeType != XmlNodeType.EndElement)
         {
            if (reader.Name.Equals(Source.ITEM_NODE_NAME))
            {
               Source item = new Source(parent);
               item.ReadXml(reader);
               Add(item);
            }
            else
               reader.Skip();
         }

         reader.ReadEndElement();
      }

      internal void WriteXml(XmlWriter writer)
      {
         if (writer == null)
            throw new System.ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

         foreach (Source item in this)
         {
            writer.WriteStartElement(Source.ITEM_NODE_NAME);
            item.WriteXml(writer);
            writer.WriteEndElement();
         }
      }
   }
}
