using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Serialization;

namespace SourceCode.Forms.Authoring
{
  /// <summary>
  /// Named input-check pattern with a message, example and integer flags. Its id and name are
  /// required by Validate.
  /// </summary>
  public sealed class ValidationPattern : BaseObject
  {
    internal const string COLLECTION_NODE_NAME = "ValidationPatternCollection";
    internal const string ITEM_NODE_NAME = "ValidationPattern";

    #region Private Fields

    private string _name;
    private string _pattern;
    private string _message;
    private string _example;
    private int _flags;

    #endregion

    #region Constructor

    public ValidationPattern()
    {
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the name of the Validation.
    /// </summary>
    /// <value>A <see cref="string"/> containing the name of the Validation.</value>
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    /// <summary>
    /// Gets or sets the Pattern of the Validation pattern.
    /// </summary>
    /// <value>A <see cref="string"/> containing the Pattern of the Validation.</value>
    public string Pattern
    {
      get { return _pattern; }
      set { _pattern = value; }
    }

    /// <summary>
    /// Gets or sets the Message of the Validation pattern.
    /// </summary>
    /// <value>A <see cref="string"/> containing the Message of the Validation.</value>
    public string Message
    {
      get { return _message; }
      set { _message = value; }
    }

    /// <summary>
    /// Gets or sets the Example of the Validation pattern.
    /// </summary>
    /// <value>A <see cref="string"/> containing the Example of the Validation.</value>
    public string Example
    {
      get { return _example; }
      set { _example = value; }
    }

    /// <summary>
    /// Gets or sets the Options of the Validation pattern.
    /// </summary>
    /// <value>An <see cref="int"/> containing the Options of the Validation.</value>
    public int Flags
    {
      get { return _flags; }
      set { _flags = value; }
    }
    #endregion

    #region Protected Methods

    protected override PersistableObject CreateNonPublicInstance(string name)
    {
      return base.CreateNonPublicInstance(name);
    }

    protected override IEnumerable ContainedList
    {
      get { return null; }
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      if (content.HasProperty("Name"))
        Name = content.GetPropertyAsString("Name");

      if (content.HasProperty("Message"))
        Message = content.GetPropertyAsString("Message");

      if (content.HasProperty("Pattern"))
        Pattern = content.GetPropertyAsString("Pattern");

      if (content.HasProperty("Example"))
        Example = content.GetPropertyAsString("Example");

      if (content.HasProperty("Flags"))
        Flags = content.GetPropertyAsInteger("Flags");
    }

    protected override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      if (!String.IsNullOrEmpty(Name))
        content.SetProperty("Name", Name);

      if (!String.IsNullOrEmpty("Message"))
        content.SetProperty("Message", Message);

      if (!String.IsNullOrEmpty("Pattern"))
        content.SetProperty("Pattern", Pattern);

      //Example property is not mandatory
      if (!String.IsNullOrEmpty(Example))
        content.SetProperty("Example", Example);

      // Flags is always saved, even when it is 0.
      content.SetProperty("Flags", Flags);
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Reads the XmlNode associated with this pattern.
    /// </summary>
    /// <param name="reader">APIs for reading XML data</param>
    /// <exception cref="ArgumentNullException"><para>reader is null.</para></exception>
    internal void ReadXml(XmlReader reader)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          string attributeName = reader.Name;
          switch (attributeName)
          {
            case "ID":
              // The id attribute must be a well-formed GUID. Otherwise the Guid constructor throws
              // and the load stops.
              base.Guid = new Guid(reader.Value);
              break;
            default:
              base.ReadXmlAttribute(reader);
              break;
          }
        }
        while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }
      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        switch (reader.Name)
        {
          case "Name":
            Name = reader.ReadElementString();
            break;
          case "Message":
            Message = reader.ReadElementString();
            break;
          case "Pattern":
            Pattern = reader.ReadElementString();
            break;
          case "Example":
            Example = reader.ReadElementString();
            break;
          case "Flags":
            // A Flags element that is not an integer throws instead of being skipped.
            Flags = reader.ReadElementContentAsInt();
            break;
          default:
            reader.Skip();
            break;
        };
      }
      reader.ReadEndElement();
    }

    /// <summary>
    /// Writes the XmlNode associated with this pattern.
    /// </summary>
    /// <param name="writer">APIs for writing XML data.</param>
    /// <exception cref="ArgumentNullException"><para>writer is null.</para></exception>
    internal void WriteXml(XmlWriter writer)
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().Name);
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      // Attributes
      writer.WriteAttributeString("ID", base.Guid.ToString());
      base.WriteXmlAttributes(writer);

      // Elements
      if (Name != null)
        writer.WriteElementString("Name", Name);
      if (Message != null)
        writer.WriteElementString("Message", Message);
      if (Pattern != null)
        writer.WriteElementString("Pattern", Pattern);
      if (Example != null)
        writer.WriteElementString("Example", Example);
      // Flags is written with the current culture's format, while the reader parses it as an XML
      // integer.
      writer.WriteElementString("Flags", Flags.ToString());
    }



    protected override void Dispose(bool disposing)
    {
      _name = null;
      _pattern = null;
      _example = null;
      _message = null;
      base.Dispose(disposing);
    }

    #endregion

    #region Protected Methods

    protected override ValidationErrorCollection Validate()
    {
      if (IsDisposed)
        throw new ObjectDisposedException(GetType().FullName);

      ValidationErrorCollection errors = base.Validate();

      // Missing id and name are both reported as errors, using false as the flag.
      if (Guid.Equals(Guid.Empty))
        errors.Add(new ValidationError(Properties.Resources.ValidationValidationPatternGuidNullOrEmpty, false, this, "ValidationValidationPatternGuidNullOrEmpty"));
      if (String.IsNullOrEmpty(Name))
        errors.Add(new ValidationError(Properties.Resources.ValidationValidationPatternNameNullOrEmpty, false, this, "ValidationValidationPatternNameNullOrEmpty"));

      return errors;
    }

    #endregion

    #region Public Methods

    public override T Clone<T>()
    {
      return base.Clone<ValidationPattern>() as T;
    }

    #endregion
  }
}
