/*
 * Keeps the ordered Mapping items of an Action and reads or writes them as XML child elements, one
 * element per mapping, with each element's attributes handled by Mapping.ReadXml and
 * Mapping.WriteXml.
 */
using System;
using System.Xml;
using sscf = SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Data;

namespace SourceCode.Forms.Authoring.Eventing
{
  /// <summary>
  /// Represents a collection of <see cref="T:SourceCode.Forms.Authoring.Eventing.Mapping">Mapping</see> objects
  /// </summary>
  public sealed class MappingCollection : sscf.BaseCollection<sscf.Eventing.Action, sscf.Eventing.Mapping>
  {
    #region Constructors

    internal MappingCollection(sscf.Eventing.Action parent)
      : base(parent)
    { }

    #endregion Constructors

    #region Internal Methods
    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
      // Existing items are dropped, so reading replaces the whole collection.
      Clear();
      if (reader.IsEmptyElement)
      {
        reader.ReadStartElement();
      }
      else
      {
        reader.ReadStartElement();
        // Stops at the collection's end tag; each Mapping.ReadXml call consumes its own end tag,
        // so the loop never stops at an item's end tag.
        while (reader.NodeType != XmlNodeType.EndElement)
        {
          // Both "Parameter" and "Result" elements are loaded as mappings; any other element is
          // skipped.
          if (reader.Name.Equals("Parameter") || reader.Name.Equals("Result"))
          {
            var param = new Mapping();
            param.ReadXml(reader);
            Add(param);
          }
          else
            reader.Skip();
        }
        reader.ReadEndElement();
      }
    }

    /// <summary>
    /// Every item is written under itemName, and the caller picks the element name.
    /// </summary>
    internal void WriteXml(XmlWriter writer, string itemName)
    {
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      foreach (Mapping mapping in this)
      {
        writer.WriteStartElement(itemName);
        mapping.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
    #endregion Internal Methods

    #region Protected Overrides

    /// <summary>
    /// Gets the index of the item by name.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <returns>The index of the by name or -1 if the name is not found.</returns>
    protected override int GetItemIndexByName(string name)
    {
      for (int index = 0; index < Count; index++)
      {
        // Matches by Guid text ignoring case, so both "ABC…" and "abc…" forms of the same Guid
        // find the item.
        if (((PersistableObject)this[index]).Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
          return index;
      }
      return -1;
    }
    #endregion Protected Overrides
  }
}
