/*
 * Ordered list of mappings that can be archived, written as XML under an item element name the
 * caller chooses, and read back either from a positioned XmlReader or from an XML string. ToXml
 * and FromXml form a string round trip, while ReadXml and WriteXml work inside a larger document.
 */
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using System;
using System.IO;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
  internal sealed class MappingCollection : Collection<Mapping>
  {
    internal MappingCollection() { }

    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // The count comes first, so a reader knows how many mappings follow.
      ax.AddInt32(Count);

      foreach (Mapping mapping in Items)
        mapping.Save(ax);
    }

    public string ToXml(string itemName, bool writeCollectionNode = true)
    {
      StringBuilder result = new StringBuilder();
      using (XmlWriter xw = XmlHelper.CreateXmlWriter(result))
      {
        // When writeCollectionNode is false, the string holds the item elements with no "Mappings"
        // wrapper around them.
        if (writeCollectionNode)
          xw.WriteStartElement(Mapping.COLLECTION_NODE_NAME);

        WriteXml(xw, itemName);

        if (writeCollectionNode)
          xw.WriteEndElement();
      }
      return result.ToString();
    }

    internal static MappingCollection FromXml(string definition, Action parent, string itemName)
    {
      // Null or empty input returns null rather than an empty collection, so callers must check
      // for null.
      if (string.IsNullOrEmpty(definition))
        return null;
    
      MappingCollection result = new MappingCollection();
      using (StringReader sr = new StringReader(definition))
      {
        using (XmlReader xr = XmlHelper.CreateXmlReader(sr))
        {
          // ReadToFollowing jumps to the first element with the item name at any depth, passing
          // over any wrapper. If none is found, the collection is returned empty. The loop ends at
          // the parent's end tag or at end of input.
          if (xr.ReadToFollowing(itemName))
          {
            while (xr.NodeType != XmlNodeType.EndElement && xr.NodeType != XmlNodeType.None)
            {
              if (xr.Name.Equals(itemName))
              {
                Mapping mapping = new Mapping(parent);
                // Mapping.ReadXml consumes the whole item element, including its end tag, and
                // leaves the reader on the next sibling.
                mapping.ReadXml(xr);
                result.Add(mapping);
              }
              else
                xr.Skip();
            }
          }
        }
      }
      return result;
    }

    internal void ReadXml(XmlReader reader, Action parent, string itemName)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Clearing makes the read replace the current contents.
      Clear();

      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(itemName))
        {
          Mapping mapping = new Mapping(parent);
          mapping.ReadXml(reader);
          Add(mapping);
        }
        else
          reader.Skip();
      }

      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer, string itemName)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      foreach (Mapping mapping in this)
      {
        writer.WriteStartElement(itemName);
        mapping.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }
}
