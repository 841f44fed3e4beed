/*
 * Holds handlers keyed by each handler's Guid and moves them between memory, an ArchiveX stream
 * and XML. ReadXml consumes the wrapping element, builds one Handler per "Handler" child with the
 * given Action or Event as parent, and adds it. WriteXml writes only the "Handler" children, so
 * the caller opens and closes the wrapper. Save writes the count before the items, so a reader
 * knows how many follow.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
  internal sealed class HandlerCollection : KeyedCollection<Guid, Handler>
  {
    internal HandlerCollection() { }

    /// <summary>
    /// The key is the handler's Guid, so adding a second handler with the same Guid makes
    /// KeyedCollection throw ArgumentException.
    /// </summary>
    protected override Guid GetKeyForItem(Handler item)
    {
      return item.Guid;
    }

    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      ax.AddInt32(Count);

      foreach (var handler in Items)
      {
        handler.Save(ax);
      }
    }

    internal void ReadXml(XmlReader reader, Action parent)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      // Clearing first means reading replaces any existing handlers instead of appending to them.
      Clear();

      // IsEmptyElement must be captured before ReadStartElement moves past the start tag. A
      // self-closing wrapper has no end tag, so returning early keeps ReadEndElement from running.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // Any child that is not "Handler" is skipped with its whole subtree. Handler.ReadXml is
        // expected to leave the reader past its element, so each branch advances the loop.
        if (reader.Name.Equals("Handler"))
        {
          Handler handler = new Handler(parent);
          handler.ReadXml(reader);
          Add(handler);
        }
        else
          reader.Skip();
      }

      reader.ReadEndElement();
    }

    internal void ReadXml(XmlReader reader, Event parent)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      Clear();

      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals("Handler"))
        {
          Handler handler = new Handler(parent);
          handler.ReadXml(reader);
          Add(handler);
        }
        else
          reader.Skip();
      }

      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      foreach (Handler handler in this)
      {
        writer.WriteStartElement("Handler");
        handler.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }
}
