namespace SourceCode.Forms.Authoring
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using SourceCode.Framework;
  using SourceCode.Framework.Collections;
  using BaseList = System.Collections.Generic.List<SourceCode.Forms.Authoring.BaseObject>;
  using SourceCode.Forms.Authoring.Filters;
	
	/// <summary>
	///   Collection of ControlExpression objects </summary>
  /// <remarks>
  ///   ControlExpressions that are added and removed from this collection will set the Modified property.</remarks>
  public sealed class ControlExpressionCollection : BaseCollection<BaseObject, ControlExpression>
	{
    /// <summary>
    /// The collection can be owned by either a Form or a View.
    /// </summary>
    internal ControlExpressionCollection(Form parent) : base (parent) { }
    internal ControlExpressionCollection(View parent) : base (parent) { }

    /// <summary>
    ///   Add a Control Expression to the collection </summary>
    /// <param name="name">The value indicating the name of the control expression.</param>
    /// <param name="expression">The value indicating the value of the control expression.</param>
    /// <exception cref="System.ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="expression"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para></exception>
    public ControlExpression Add(string name, SourceCode.Forms.Authoring.Filters.Expression expression)
    {
      // Create a new Control Expression based on the values passed in
      ControlExpression expr = new ControlExpression(name, expression);

      // Add the Control Expression to the Collection
      this.Add(expr);

      // Return the newly added ControlExpression
      return expr;
    }

    /// <summary>
    ///   Add a Control Expression to the collection </summary>
    /// <param name="name">The value indicating the name of the control expression.</param>
    /// <param name="displayValue">The value indicating the display value of the control expression.</param>
    /// <param name="expression">The value indicating the value of the control expression.</param>
    /// <exception cref="System.ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="displayValue"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="expression"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para></exception>
    public ControlExpression Add(string name, string displayValue, SourceCode.Forms.Authoring.Filters.Expression expression)
    {
      // Create a new Control Expression based on the values passed in
      ControlExpression expr = new ControlExpression(name, displayValue, expression);

      // Add the Control Expression to the Collection
      this.Add(expr);

      // Return the newly added ControlExpression
      return expr;
    }

    /// <summary>
    ///   Add a Control Expression to the collection </summary>
    /// <param name="name">The value indicating the name of the control expression.</param>
    /// <param name="displayName">The value indicating the display name of the control expression.</param>
    /// <param name="displayValue">The value indicating the display value of the control expression.</param>
    /// <param name="expression">The value indicating the value of the control expression.</param>
    /// <exception cref="System.ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="displayValue"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="displayName"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="expression"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para></exception>
    public ControlExpression Add(string name, string displayName, string displayValue, SourceCode.Forms.Authoring.Filters.Expression expression)
    {
      // Create a new Control Expression based on the values passed in
      ControlExpression expr = new ControlExpression(name, displayName, displayValue, expression);

      // Add the Control Expression to the Collection
      this.Add(expr);

      // Return the newly added ControlExpression
      return expr;
    }

    /// <summary>
    ///   Reads a ControlExpressionCollection object from an XmlReader. </summary>
    /// <param name="reader">The XmlReader to be read.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="reader"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">There is a load or parse error or the reader is in an invalid state in the XML.</exception>
    /// <exception cref="System.InvalidOperationException">The reader is in an invalid state in the XML.</exception>
    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      // Existing items are discarded before reading, so the XML replaces the collection instead of
      // merging into it.
      this.Clear();

      // IsEmptyElement is checked before ReadStartElement moves the reader past the start tag.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty)
      {
        return;
      }

      // Read the items
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        // Only elements named "Expression" become items; every other node is skipped.
        if (reader.Name.Equals(ControlExpression.ITEM_NODE_NAME))
        {
          // The parameterless constructor bypasses argument checks, so loaded items may have an
          // empty name or a null expression.
          ControlExpression controlExpression = new ControlExpression();
          controlExpression.ReadXml(reader);
          this.Add(controlExpression);
        }
        else
        {
          reader.Skip();
        }
      }

      reader.ReadEndElement();
    }

    /// <summary>
    ///   Writes the ControlExpressionCollection object out as Xml. </summary>
    /// <param name="writer">XmlWriter to write out the ControlExpressionCollection object.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">Invalid xml parameters passed. eg. xml = null exception.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      // The collection writes each item's start and end tags around the item's own attributes and
      // child elements.
      foreach (ControlExpression controlExpression in this)
      {
        writer.WriteStartElement(ControlExpression.ITEM_NODE_NAME);
        controlExpression.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Gets the Item Index of an object within the collection by its GUID
    /// </summary>
    /// <param name="name">The GUID of the item to find.</param>
    /// <returns>A 0 based index to the item in the collection.  -1 is returned if the item was not found.</returns>
    protected override int GetItemIndexByName(string name)
    {
      // Despite the parameter name, the lookup compares against each item's Guid string, ignoring
      // case; it returns -1 when nothing matches.
      for (int index = 0; index < this.Count; index++)
      {
        if (this[index].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
          return index;
      }

      return -1;
    }
	}
}
