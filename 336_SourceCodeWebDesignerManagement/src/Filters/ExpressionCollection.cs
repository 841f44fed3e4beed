/*
 * Keeps an ordered list of filter expressions and moves it between two forms: a binary archive,
 * written as a count followed by each expression, and an XML string with an Expressions root whose
 * children are the expressions. Load and ReadXml clear the list before filling it, so reading
 * replaces the contents rather than appending to them.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.WebDesigner.Management.Filters
{
  #region ExpressionCollection

  public class ExpressionCollection : Collection<Expression>
  {

    #region Methods

    internal void Load(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // Existing items are dropped first so the archive's contents fully replace the list.
      Items.Clear();
      int count = ax.GetInt32();
      for (int i = 0; i < count; i++)
      {
        Expression expression = Expression.Create(ax);
        Items.Add(expression);
      }
    }

    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // The count goes first so Load knows how many expressions to read back before the archive
      // moves on to other data.
      ax.AddInt32(Count);
      foreach (Expression expression in Items)
      {
        expression.Save(ax);
      }
    }

    public static ExpressionCollection FromXml(string xml)
    {
      // Null or empty input gives null, not an empty collection.
      if (String.IsNullOrEmpty(xml))
        return null;

      ExpressionCollection expressions = new ExpressionCollection();
      using (StringReader sr = new StringReader(xml))
      {
        // With no XmlResolver, external entities and DTD references in the input are not fetched.
        using (XmlReader xmlReader = new XmlTextReader(sr) { XmlResolver = null })
        {
          // The first Read lands on the root element, since ToXml writes no XML declaration.
          if (xmlReader.Read())
            expressions.ReadXml(xmlReader);
        }
      }

      return expressions;
    }

    public string ToXml()
    {
      StringBuilder sb = new StringBuilder();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.OmitXmlDeclaration = true;
      // Line breaks inside values are written as character references so they come back unchanged
      // on a later read.
      settings.NewLineHandling = NewLineHandling.Entitize;
      using (XmlWriter writer = XmlWriter.Create(sb, settings))
      {
        writer.WriteStartElement("Expressions");
        WriteXml(writer);
        // An empty collection produces a self-closing Expressions element, which ReadXml treats as
        // an empty list.
        writer.WriteEndElement();
      }

      return sb.ToString();
    }

    internal void ReadXml(XmlReader reader)
    {
      Clear();
      string name = reader.Name;
      bool empty = reader.IsEmptyElement;

      reader.ReadStartElement();

      if (empty)
        return;

      // Child expressions are read until the container's end element; a child for which FromXml
      // returns null is not added.
      while (reader.NodeType != XmlNodeType.EndElement && reader.Name != name)
      {
        Expression expression = Expression.FromXml(reader);
        if (expression != null)
          Add(expression);
      }

      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (Count > 0)
      {
        foreach (Expression expression in this)
        {
          if (expression != null)
            expression.ToXml(writer);
        }
      }
    }

    #endregion

  }

  #endregion
}
