/*
 * Keeps validation groups keyed by their Guid and moves them as a group: Save writes the count and
 * then each group, ReadXml clears the list and rebuilds it from ValidationGroup child elements,
 * and WriteXml writes each group inside its own element.
 */
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class ValidationGroupCollection : KeyedCollection<System.Guid, ValidationGroup>
   {
      internal ValidationGroupCollection()
      {
      }

      /// <summary>
      /// The key is read when an item is added, so two groups with the same ID, including two read
      /// without an ID attribute and thus both Guid.Empty, make Add throw ArgumentException.
      /// </summary>
      protected override System.Guid GetKeyForItem(ValidationGroup item)
      {
         return item.Guid;
      }

      internal void Save(ArchiveX ax)
      {
         if (ax == null)
         {
            throw new System.ArgumentNullException("ax");
         }

         ax.AddInt32(Count);

         foreach (ValidationGroup item in Items)
         {
            item.Save(ax);
         }
      }

      internal void ReadXml(XmlReader reader)
      {
         if (reader == null)
         {
            throw new System.ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
         }

         Clear();

         bool isEmptyElement = reader.IsEmptyElement;
         reader.ReadStartElement();

         if (isEmptyElement)
            return;

         // Any end tag ends the loop, so this relies on each group's ReadXml consuming its own end
         // tag; other child elements are skipped.
         while (reader.NodeType != XmlNodeType.EndElement)
         {
            if (reader.Name.Equals(ValidationGroup.ITEM_NODE_NAME))
            {
               ValidationGroup item = new ValidationGroup();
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
         {
            throw new System.ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
         }

         foreach (ValidationGroup item in this)
         {
            writer.WriteStartElement(ValidationGroup.ITEM_NODE_NAME);
            item.WriteXml(writer);
            writer.WriteEndElement();
         }
      }
   }
}
