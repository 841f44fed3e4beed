/*
 * Keeps the panels owned by a Form and reads and writes them as Panel XML elements. Convenience
 * Add methods build a Panel from a name, a display name and a layout. Name lookups used by the
 * base collection ignore case.
 */
using System;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
  [Serializable()]
  public sealed class PanelCollection : BaseCollection<Form, Panel>
  {
    #region Internal Constructors

    internal PanelCollection(Form parent)
      : base(parent)
    {
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Each Add overload builds the panel through the matching Panel constructor, so a null or
    /// empty name throws before anything is added; the new panel is returned.
    /// </summary>
    public Panel Add(string name)
    {
      Panel item = new Panel(name);
      Add(item);
      return item;
    }

    public Panel Add(string name, string displayName)
    {
      Panel item = new Panel(name, displayName);
      Add(item);
      return item;
    }

    public Panel Add(string name, PanelLayout layout)
    {
      Panel item = new Panel(name, layout);
      Add(item);
      return item;
    }

    public Panel Add(string name, string displayName, PanelLayout layout)
    {
      Panel item = new Panel(name, displayName, layout);
      Add(item);
      return item;
    }

    #endregion

    #region Internal Methods

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Existing panels are cleared first, and an empty Panels element leaves the collection
      // empty.
      Clear();
      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;

      // Read 'Panel' elements.
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals("Panel"))
        {
          Panel item = new Panel();
          // The panel joins the collection before its XML is read, so it is already contained
          // while its content loads.
          this.Add(item);
          item.ReadXml(reader);

        }
        else
        {
          // Children that are not Panel elements are skipped whole.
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
      foreach (Panel item in this)
      {
        writer.WriteStartElement("Panel");
        item.WriteXml(writer);
        writer.WriteEndElement();
      }
    } 

		#endregion

		#region Internal Methods

		/// <summary>
		/// Ordinal, case-insensitive match, so "Main" and "MAIN" find the same panel; returns -1
		/// when none matches.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					return i;
			}

			// Not found.
			return -1;
		}

    #endregion
  }
}
