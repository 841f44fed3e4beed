/*
 * Holds a list of Form objects and turns it into, and back from, an XML string. ToXml wraps the
 * items in a SourceCode.Forms root that carries a Version attribute and a Forms element. FromXml
 * parses a string, can optionally read that version, finds the Forms element and passes the reader
 * to ReadXml. ReadXml rebuilds the list by calling Form.ReadXml for each Form child.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Resources;
using System.Diagnostics.CodeAnalysis;

using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Forms.Authoring
{
  [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
  public sealed class FormCollection : BaseList<Form>
  {
    #region Public Constructor

    public FormCollection()
      : base()
    {
    }

    #endregion

    #region Public Methods

    public void FromXml(string xml)
    {
      int version;
      // The public path never reads the version header; the out value is reported as 0 and
      // discarded.
      FromXml(xml, false, out version);
    }

    internal void FromXml(string xml, bool readVersion, out int version)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name, Properties.Resources.ErrorObjectDisposed);

      if (xml == null)
        throw new ArgumentNullException("xml");

      using (StringReader sr = new StringReader(xml))
      {
        using (XmlReader reader = XmlHelper.CreateXmlReader(sr))
        {
          if (readVersion)
            Global.ReadVersion(reader, out version);
          else
            version = 0;

          // Accepts a reader already on Forms or searches forward for one; if none is found
          // ReadXml is not called, so the existing items stay.
          if (String.Equals(reader.Name, "Forms") || reader.ReadToFollowing("Forms"))
            ReadXml(reader);
        }
      }
    }

    public string ToXml()
    {
      StringBuilder builder = new StringBuilder();

      using (XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
      {
        writer.WriteStartElement("SourceCode.Forms");
        // The "0.#" format drops a zero fraction, so a version of 2 is written as "2" and 2.5 as
        // "2.5".
        writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
        writer.WriteStartElement("Forms");
        WriteXml(writer);
        writer.WriteEndElement();
        writer.WriteEndElement();
      }

      // Read only after the using block, so the writer has been disposed and its output flushed
      // into the builder.
      return builder.ToString();
    }

    #endregion

    #region Internal Methods

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Clears first, so an empty Forms element yields an empty list rather than keeping old
      // items.
      Clear();
      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;

      // Read 'Form' elements.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // Each Form.ReadXml must consume its whole element, otherwise this loop would not advance
        // past it.
        if (reader.Name.Equals("Form"))
        {
          Form item = new Form();
          item.ReadXml(reader);
          Add(item);
        }
        else
        {
          reader.Skip();
        }
      }
      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");

      // Write each item.
      foreach (Form item in this)
      {
        // Only the per-item Form wrapper is written here; the enclosing Forms element is written
        // by the caller.
        writer.WriteStartElement("Form");
        item.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    #endregion
  }
}
