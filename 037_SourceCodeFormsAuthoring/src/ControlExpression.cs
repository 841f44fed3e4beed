namespace SourceCode.Forms.Authoring
{
  using System;
  using System.Collections;
  using System.Xml;
  using System.ComponentModel;
  using SourceCode.Framework;
  using SourceCode.Framework.Collections;
  using SourceCode.Framework.Interfaces;
  using System.Globalization;
  using SourceCode.Forms.Authoring.Filters;

  /// <summary>
  ///   This class defines an Expression used by a View or Form. </summary>
  public class ControlExpression : BaseObject
  {
    /// <summary>
    /// Names of the XML elements for the collection and for each item; ControlExpressionCollection
    /// matches items on ITEM_NODE_NAME, and it doubles as the serialized property key and the
    /// change-notification name of Expression.
    /// </summary>
    internal const string COLLECTION_NODE_NAME = "Expressions";
    internal const string ITEM_NODE_NAME = "Expression";

    /// <summary>
    /// Owned by this object: Dispose disposes it and Clone replaces it with a cloned copy.
    /// </summary>
    private SourceCode.Forms.Authoring.Filters.Expression _expression;
    private string _displayValue;
    private string _name;
    private ResourceStringsCollection _resourceStrings;

    /// <summary>
    ///   Default constructor for the ControlExpression object. </summary>
    /// <remarks>
    ///   This default constructor is required for the parent collection's serialization. </remarks>
    internal ControlExpression()
    { }

    /// <summary>
    ///   Initializes a new instance of the ControlExpression class. </summary>
    /// <param name="name">The value indicating the name of the control expression.</param>
    /// <param name="expression">The value indicating the value of the control expression.</param>
    /// <exception cref="System.ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="expression"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para></exception>
    public ControlExpression(string name, SourceCode.Forms.Authoring.Filters.Expression expression)
    {
      // Check to see if the value passed in as name is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(name))
      {
        // ArgumentNullException is thrown for an empty name as well as a null one, so callers
        // catching ArgumentException still see both cases.
        throw new ArgumentNullException("name", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "name"));
      }

      // Check to see if the value passed in as expression is null and throw an exception if true
      if (expression == null)
      {
        throw new ArgumentNullException("expression", SR.GetString("ErrorArgumentNull", "expression"));
      }

      // Assignments go through the notifying setters, so the object is marked modified until
      // SetModified(false) below resets it.
      this.Name = name;
      this.Expression = expression;

      // A freshly constructed expression starts unmodified; only later edits set the Modified
      // flag.
      this.SetModified(false);
    }

    /// <summary>
    ///   Initializes a new instance of the ControlExpression class. </summary>
    /// <param name="name">The value indicating the name of the control expression.</param>
    /// <param name="displayValue">The value indicating the display value of the control expression.</param>
    /// <param name="expression">The value indicating the value of the control expression.</param>
    /// <exception cref="System.ArgumentNullException"><para><paramref name="name"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="displayValue"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para>
    /// <para>- or -</para>
    /// <para><paramref name="expression"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</para></exception>
    public ControlExpression(string name, string displayValue, SourceCode.Forms.Authoring.Filters.Expression expression) : this (name, expression)
    {
      // Check to see if the value passed in as name is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(name))
      {
        // This repeats the check already made by the chained constructor, which has already run
        // and assigned Name and Expression by this point.
        throw new ArgumentNullException("name", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "name"));
      }
      
      // Check to see if the value passed in as displayValue is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(displayValue))
      {
        throw new ArgumentNullException("displayValue", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "displayValue"));
      }

      // Check to see if the value passed in as expression is null and throw an exception if true
      if (expression == null)
      {
        throw new ArgumentNullException("expression", SR.GetString("ErrorArgumentNull", "expression"));
      }

      // Name and Expression are assigned a second time here, after the chained constructor; the
      // values are the same ones.
      this.Name = name;
      this.DisplayValue = displayValue;
      this.Expression = expression;

      // Reset again because DisplayValue and the repeated assignments marked the object modified.
      this.SetModified(false);
    }

    /// <summary>
    ///   Initializes a new instance of the ControlExpression class. </summary>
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
    public ControlExpression(string name, string displayName, string displayValue, SourceCode.Forms.Authoring.Filters.Expression expression) : this(name, expression)
    {
      // Check to see if the value passed in as name is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(name))
      {
        // The chained constructor has already validated name and expression; only displayName and
        // displayValue are new checks here.
        throw new ArgumentNullException("name", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "name"));
      }

      // Check to see if the value passed in as displayName is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(displayName))
      {
        throw new ArgumentNullException("displayName", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "displayName"));
      }

      // Check to see if the value passed in as displayValue is null or empty and throw an exception if true
      if (string.IsNullOrEmpty(displayValue))
      {
        throw new ArgumentNullException("displayValue", String.Format(Properties.Resources.ErrorArgumentNullOrEmpty, "displayValue"));
      }

      // Check to see if the value passed in as expression is null and throw an exception if true
      if (expression == null)
      {
        throw new ArgumentNullException("expression", SR.GetString("ErrorArgumentNull", "expression"));
      }

      this.Name = name;
      // DisplayName is stored under the current UI culture, so a different culture at read time
      // may not find this value.
      this.DisplayName = displayName;
      this.DisplayValue = displayValue;
      this.Expression = expression;

      // Reset after all assignments so a new object reports itself as unmodified.
      this.SetModified(false);
    }

    /// <summary>
    ///   Name of the ControlExpression </summary>
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        this.OnNotifyPropertyChanged("Name", ref _name, value);
      }
    }

    /// <summary>
    ///   Display Name of the ControlExpression </summary>
    public string DisplayName
    {
      get
      {
        // Reads the "DisplayName" string for the current UI culture from the lazily created
        // resource strings collection, so the same object can return different text per thread
        // culture.
        return this.ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"];
      }
      set
      {
        this.ResourceStrings[CultureInfo.CurrentUICulture.Name, "DisplayName"] = value;
      }
    }

    /// <summary>
    ///   DisplayValue of the ControlExpression </summary>
    public string DisplayValue
    {
      get
      {
        return _displayValue;
      }
      set
      {
        this.OnNotifyPropertyChanged("DisplayValue", ref _displayValue, value);
      }
    }

    /// <summary>
    ///   Expression value of the ControlExpression </summary>
    public SourceCode.Forms.Authoring.Filters.Expression Expression
    {
      get
      {
        return _expression;
      }
      set
      {
        // The change notification uses ITEM_NODE_NAME ("Expression") as the property name.
        this.OnNotifyPropertyChanged(ITEM_NODE_NAME, ref _expression, value);
      }
    }

    /// <summary>
    /// View that contains this control expression.
    /// </summary>
    public View View
    {
      // Null when the container is not a View, for example when the expression belongs to a Form.
      get
      {
        return this.Container as View;
      }
    }

    /// <summary>
    /// Created on first access, so merely reading DisplayName allocates an empty collection; throws
    /// once disposed.
    /// </summary>
    internal ResourceStringsCollection ResourceStrings
    {
      get
      {
        if (this.IsDisposed)
        {
          throw new ObjectDisposedException(this.GetType().FullName);
        }

        // Create an empty resource strings collection if it doesnt exist.
        if (_resourceStrings == null)
        {
          _resourceStrings = new ResourceStringsCollection(this);
        }

        return _resourceStrings;
      }
    }
    
    /// <summary>
    /// Form that contains this control expression.
    /// </summary>
    public Form Form
    {
      // Null when the container is not a Form.
      get
      {
        return this.Container as Form;
      }
    }

    /// <summary>
    /// Only a View container yields a contained list; under a Form this returns null.
    /// </summary>
    protected override IEnumerable ContainedList
    {
      get 
      {
        if (this.Container != null && this.Container is View)
          return (this.Container as View).Expressions;

        return null;
      }
    }

    #region "Methods"

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Each property is applied only when present, so missing keys leave existing values
      // untouched.
      if (content.HasProperty(ITEM_NODE_NAME))
      {
        // Expression is stored as an XML string and parsed back through Expression.FromXml.
        this.Expression = Authoring.Filters.Expression.FromXml(content.GetPropertyAsString(ITEM_NODE_NAME));
      }
      
      if (content.HasProperty("Name"))
      {
        this.Name = content.GetPropertyAsString("Name");
      }

      if (content.HasProperty("DisplayName"))
      {
        this.DisplayName = content.GetPropertyAsString("DisplayName");
      }

      if (content.HasProperty("DisplayValue"))
      {
        this.DisplayValue = content.GetPropertyAsString("DisplayValue");
      }
    }

    /// <summary>
    /// Empty strings and a null Expression are not written, so they load back as unchanged values
    /// rather than as empty ones.
    /// </summary>
    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (this.Expression != null)
      {
        content.SetProperty(ITEM_NODE_NAME, this.Expression.ToXml());
      }
      
      if (!string.IsNullOrEmpty(this.Name))
      {
        content.SetProperty("Name", this.Name);
      }

      if (!string.IsNullOrEmpty(this.DisplayName))
      {
        content.SetProperty("DisplayName", this.DisplayName);
      }

      if (!string.IsNullOrEmpty(this.DisplayValue))
      {
        content.SetProperty("DisplayValue", this.DisplayValue);
      }
    }

    /// <summary>
    ///   Reads a ControlExpression object from an XmlReader. </summary>
    /// <param name="reader">The XmlReader to be read.</param>
    /// <exception cref="System.ObjectDisposedException">The object is already disposed.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="reader"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">There is a load or parse error or the reader is in an invalid state in the XML.</exception>
    /// <exception cref="System.InvalidOperationException">The reader is in an invalid state in the XML.</exception>
    internal void ReadXml(XmlReader reader)
    {
      // Check to see if the object has been disposed and throw an exception if true.
      if (this.IsDisposed)
      {
        // Throws if disposed or if reader is null, before any node is consumed.
        throw new ObjectDisposedException(this.GetType().Name);
      }

      // Check to see if the value passed in is null.
      if (reader == null)
      {
        throw new System.ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
      }

      // Read the attributes of the element
      if (reader.HasAttributes)
      {
        // Every attribute is visited: "ID" sets the Guid, and all others are handed to the base
        // attribute reader. An ID that is not a valid Guid throws FormatException.
        reader.MoveToFirstAttribute();

        while (true)
        {
          switch (reader.Name)
          {
              // Read the Guid of the element
            case "ID":
              this.Guid = new Guid(reader.Value);
              break;
            default:
              this.ReadXmlAttribute(reader);
              break;
          }

          if (!reader.MoveToNextAttribute())
          {
            break;
          }
        }

        // Returns the reader to the element so the element name and empty-element test below apply
        // to it.
        reader.MoveToElement();
      }

      // Get the name of the node
      string elementName = reader.Name;

      // IsEmptyElement must be read before ReadStartElement, because that call moves the reader
      // past the start tag.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty)
      {
        return;
      }

      // Read the items
      while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
      {
        switch (reader.Name)
        {
          case "Name":
            this.Name = reader.ReadElementString("Name");
            break;
          case "DisplayName":
            this.DisplayName = reader.ReadElementString("DisplayName");
            break;
          // A "Display" element is read past and discarded.
          case "Display":
            reader.Skip();
            break;
          case "DisplayValue":
            this.DisplayValue = reader.ReadElementString("DisplayValue");
            break;
          default:
            // Any other element is parsed as the expression, and a later one replaces an earlier
            // one. The backing field is set directly, so no change notification fires, and the
            // container is attached by hand.
            if (reader.NodeType == XmlNodeType.Element)
            {
              // Create an Expression from the element
              _expression = Authoring.Filters.Expression.FromXml(reader);
              if (_expression != null)
              {
                _expression.SetContainer(this);
              }
            }
            else
            {
              // Skipping text, whitespace and other non-element nodes keeps the loop moving
              // forward.
              reader.Skip();
            }
            break;
        }
      }

      // Consumes this element's end tag so the parent reader continues at the next sibling.
      reader.ReadEndElement();
    }

    /// <summary>
    ///   Writes the ControlExpression object out as Xml. </summary>
    /// <param name="writer">XmlWriter to write out the ControlExpression object.</param>
    /// <exception cref="System.ObjectDisposedException">The object is already disposed.</exception>
    /// <exception cref="System.ArgumentNullException"><paramref name="writer"/> is <see langword="null"/> (<see langword="Nothing"/> in Visual Basic).</exception>
    /// <exception cref="System.Xml.XmlException">Invalid xml parameters passed. eg. xml = null exception.</exception>
    internal void WriteXml(XmlWriter writer)
    {
      // Check to see if the object has been disposed and throw an exception if true.
      if (this.IsDisposed)
      {
        // Writes only attributes and child elements; the caller must have opened the element and
        // must close it.
        throw new ObjectDisposedException(this.GetType().Name);
      }

      // Check to see if the value passed into this function is null.
      if (writer == null)
      {
        throw new System.ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
      }

      // Write the ID Attribute
      writer.WriteAttributeString("ID", this.Guid.ToString());

      // Write the remaining attributes
      this.WriteXmlAttributes(writer);

      if (!string.IsNullOrEmpty(_name))
      {
        // Write the Name element
        writer.WriteElementString("Name", _name);
      }

      // DisplayName reflects only the current UI culture, so strings held for other cultures are
      // not written here.
      if (!string.IsNullOrEmpty(this.DisplayName))
      {
        // Write the DisplayName element
        writer.WriteElementString("DisplayName", this.DisplayName);
      }

      if (!string.IsNullOrEmpty(_displayValue))
      {
        // Write the DisplayValue element
        writer.WriteElementString("DisplayValue", _displayValue);
      }

      // Write the expression
      if (_expression != null)
      {
        _expression.ToXml(writer);
      }
    }

    /// <summary>
    ///   Dispose of the object </summary>
    /// <param name="disposing">bool value indicating if should dispose of the object</param>
    protected override void Dispose(bool disposing)
    {
      // Runs once; a second Dispose only reaches the base call. Owned children are disposed only
      // when disposing is true, but the references are cleared in both cases.
      if (!this.IsDisposed)
      {
        if (disposing)
        {
          if (_expression != null)
          {
            _expression.Dispose();
          }

          if (_resourceStrings != null)
          {
            _resourceStrings.Dispose();
          }
        }

        _name = null;
        _expression = null;
        _resourceStrings = null;
      }

      // Tell parent to do it's cleaning as well
      base.Dispose(disposing);
    }

    /// <summary>
    ///   Validate this control expression </summary>
    /// <returns>A collection of validation errors, if any.</returns>
    /// <exception cref="System.ObjectDisposedException">The object is already disposed.</exception>
    protected override ValidationErrorCollection Validate()
    {
      // A missing Guid is reported as a validation error rather than thrown.
      if (this.IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      // Get the errors from the parent
      ValidationErrorCollection errors = base.Validate();

      // No GUID
      if (this.Guid.Equals(Guid.Empty))
      {
        errors.Add(new ValidationError(Properties.Resources.ValidationControlExpressionGuidNullOrEmpty, 
                                            false, this, "ValidationControlExpressionGuidNullOrEmpty"));
      }

      return errors;
    }

    /// <summary>
    /// Only the nested expression gets new Guids here; this object's own Guid is left to the base
    /// class.
    /// </summary>
    internal override void UpdateClonedGuids()
    {
      if (_expression != null)
        _expression.UpdateClonedGuids();
    }

    /// <summary>
    /// The expression is deep-cloned, and the resource strings are copied per culture so the clone
    /// never shares them with the source. DisplayName comes from those copied strings.
    /// </summary>
    public override T Clone<T>()
    {
      ControlExpression expression = base.Clone<ControlExpression>();

      if (_expression != null)
        expression.Expression = _expression.Clone<SourceCode.Forms.Authoring.Filters.Expression>();

      if (_resourceStrings != null)
      {
        // Clears whatever the base clone left in the collection, so each culture is added only
        // once.
        expression.ResourceStrings.Clear();

        foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
        {
          ResourceStrings strings = ((ResourceStrings)entry.Value);
          expression.ResourceStrings.Add(strings.Culture, strings.Clone<ResourceStrings>());
        }
      }

      expression.Name = _name;
      expression.DisplayValue = _displayValue;

      return expression as T;
    }

    #endregion
  }
}
