namespace SourceCode.Forms.Authoring
{
  using System;
  using System.Collections.Generic;
  using System.Xml;
  using SourceCode.Framework;
  using SourceCode.Framework.Collections;
  using BaseList = System.Collections.Generic.List<SourceCode.Forms.Authoring.BaseObject>;
	
	/// <summary>
	///   Collection of Parameter objects </summary>
  /// <remarks>
  ///   Parameter that are added and removed from this collection will set the Modified property.</remarks>
  public sealed class ViewParameterCollection : BaseCollection<View, ViewParameter>
	{
    /// <summary>
    /// Element names used when reading and writing parameters; only elements named "Parameter" are
    /// loaded as items.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "Parameters";
    internal const string ITEM_NODE_NAME = "Parameter";

    internal ViewParameterCollection(View parent) : base (parent) { }
    
		/// <summary>
		///   Add a parameter to the collection </summary>
		/// <param name="name">This value is set to the copy of the Parameter object.</param>
    /// <param name="dataType">This value is set to the copy of the Parameter object.</param>
    /// <param name="defaultValue">This value is set to the copy of the Parameter object.</param>
    public ViewParameter Add(string name, ParameterDataType dataType, string defaultValue)
    {
      // Create a new Parameter based on the values passed in
      ViewParameter parameter = new ViewParameter(name, dataType, defaultValue);

      // Add the Parameter to the Collection
      this.Add(parameter);

      // Return the newly added Parameter
      return parameter;
    }

    /// <summary>
    /// Any ArgumentException from the constructor is thrown before the collection is touched, so
    /// nothing is added on failure.
    /// </summary>
    public ViewParameter Add(string name, string displayName, ParameterDataType dataType, string defaultValue)
    {
      // Create a new Parameter based on the values passed in
      ViewParameter parameter = new ViewParameter(name, displayName, dataType, defaultValue);

      // Add the Parameter to the Collection
      this.Add(parameter);

      // Return the newly added Parameter
      return parameter;
    }

    /// <summary>
    ///   Reads a ViewParameterCollection object from an XmlReader. </summary>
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

      // Existing parameters are discarded first, so the XML replaces the collection's contents.
      this.Clear();

      // IsEmptyElement must be read before ReadStartElement moves the reader past the start tag.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty)
      {
        return;
      }

      // Read the items
      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(ITEM_NODE_NAME))
        {
          // Loaded parameters skip the constructor checks and may have no name.
          ViewParameter viewParameter = new ViewParameter();
          viewParameter.ReadXml(reader);
          this.Add(viewParameter);
        }
        else
        {
          reader.Skip();
        }
      }

      reader.ReadEndElement();
    }

    /// <summary>
    ///   Writes the ViewParameterCollection object out as Xml. </summary>
    /// <param name="writer">XmlWriter to write out the ViewParameterCollection object.</param>
    /// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">Invalid xml parameters passed. eg. xml = null exception.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      // The collection writes each item's start and end tags; the item writes only what goes
      // inside.
      foreach (ViewParameter viewParameter in this)
      {
        writer.WriteStartElement(ITEM_NODE_NAME);
        viewParameter.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Gets the Item Index of an object within the collection by its name
    /// </summary>
    /// <param name="name">The name of the item to find.</param>
    /// <returns>A 0 based index to the item in the collection.  -1 is returned if the item was not found.</returns>
    protected override int GetItemIndexByName(string name)
    {
      for (int index = 0; index < this.Count; index++)
      {
        // Matching ignores case. A parameter with a null Name makes this throw
        // NullReferenceException.
        if (this[index].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
          return index;
      }

      return -1;
    }
	}
}
