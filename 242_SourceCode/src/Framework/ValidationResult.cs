namespace SourceCode.Framework
{
  using System;
  using System.Xml;
  using System.Collections.Generic;
  using System.Collections;
  using SourceCode.Framework.Collections;

  /// <summary>
  /// Provides the results of the validation for an object.
  /// </summary>
  public class ValidationResult : PersistableContainerObject
  {

    /// <summary>
    /// Defines the name of the validation status attribute to be used when storing validation status in an XML stream.
    /// </summary>
    public const string ValidationStatusAttributeName = "ValidationStatus";

    /// <summary>
    /// Defines the name of the validation messages attribute to be used when storing validation messages in an XML stream.
    /// </summary>
    public const string ValidationMessagesAttributeName = "ValidationMessages";

    private ValidationStatus _status;
    /// <summary>
    /// Created lazily, so an object with no messages allocates no collection.
    /// </summary>
    private ValidationErrorCollection _messages;

    /// <summary>
    /// Initializes a new instance of the ValidationResult class with the specified owning object for the results.
    /// </summary>
    /// <param name="parent">The parent container.</param>
    public ValidationResult(PersistableContainerObject parent)
    {
      this.Container = parent;
    }

    /// <summary>
    /// Gets or sets the last validation status for the object.
    /// </summary>
    public ValidationStatus Status
    {
      get
      {
        return _status;
      }
      set
      {
        // Goes through the change notification helper so listeners see status changes, including
        // those made by AddState and RemoveState.
        this.OnNotifyPropertyChanged("Status", ref _status, value);
      }
    }

    /// <summary>
    /// Gets the validation messages for the object.
    /// </summary>
    public ValidationErrorCollection Messages
    {
      get
      {
        if (IsDisposed)
        {
          throw new ObjectDisposedException(this.GetType().FullName);
        }

        if (_messages == null)
        {
          // The collection is owned by the parent container, not by this result object.
          _messages = new ValidationErrorCollection(this.Container);
        }

        return _messages;
      }
    }

    /// <summary>
    /// Gets an IEnumerable that represents a collection of filtered contained objects stored within the parent container.
    /// </summary>
    /// <exception cref="NotImplementedException"></exception>
    protected internal override IEnumerable ContainedList
    {
      get { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Sets an error message for the object.
    /// </summary>
    /// <param name="message">The error message.</param>
    public void SetMessage(string message)
    {
      // Replaces all messages. A null or empty message just clears them.
      this.Messages.Clear();

      if (!string.IsNullOrEmpty(message))
      {
        this.Messages.Add(new ValidationError(message));
      }
    }

    /// <summary>
    /// Adds an error message for the object.
    /// </summary>
    /// <param name="message">The error message.</param>
    public void AddMessage(string message)
    {
      if (string.IsNullOrEmpty(message))
      {
        throw new ArgumentException("message");
      }

      this.Messages.Add(new ValidationError(message));
    }

    /// <summary>
    /// Removes an error message for the object.
    /// </summary>
    /// <param name="message">The error message.</param>
    public void RemoveMessage(string message)
    {
      if (string.IsNullOrEmpty(message))
      {
        throw new ArgumentException("message");
      }

      ValidationError messageToRemove = null;
      // Only the first message with equal text is removed. Duplicates stay.
      foreach (ValidationError error in this.Messages)
      {
        if (error.Message == message)
        {
          messageToRemove = error;
          break;
        }
      }

      // When nothing matches, null is passed to Remove.
      this.Messages.Remove(messageToRemove);
    }

    /// <summary>
    /// Clears all messages related to the validation of the object.
    /// </summary>
    public void ClearMessages()
    {
      this.Messages.Clear();
    }

    /// <summary>
    /// Sets the current validation state of the object to the flag.
    /// </summary>
    /// <param name="flag">The flag.</param>
    public void SetState(ValidationStatus flag)
    {
      this.Status = flag;
    }

    /// <summary>
    /// Adds the specified flag to the last validation status.
    /// </summary>
    /// <param name="flag">The flag.</param>
    public void AddState(ValidationStatus flag)
    {
      // Flags combine; for example, adding flag 4 to status 1 gives status 5.
      this.Status |= flag;
    }

    /// <summary>
    /// Clears the specified validation status from the last validation state for the object.
    /// </summary>
    /// <param name="flag">The flag.</param>
    public void RemoveState(ValidationStatus flag)
    {
      this.Status &= ~flag;
    }

    /// <summary>
    /// Clears the last validation state for the object to <see cref="ValidationStatus.Missing"/>.
    /// </summary>
    public void ClearState()
    {
      this.Status = ValidationStatus.Missing;
    }

    /// <summary>
    /// Checks if the specified flag is currently part of the last validation state for the object.
    /// </summary>
    /// <param name="flag">The flag.</param>
    /// <returns>True if the flag is set, otherwise False.</returns>
    public bool CheckState(ValidationStatus flag)
    {
      // True only when every bit in flag is set. A flag of zero is always reported as set.
      return (this.Status & flag) == flag;
    }

    /// <summary>
    /// Can be overridden to provide customized loading of xml content that defines the state of this object.
    /// </summary>
    /// <param name="content">The serialization content.</param>
    protected internal override void OnLoad(ISerializationInfo content)
    {
      base.OnLoad(content);

      // Messages are read only when a status was stored, matching OnSave, which writes them only
      // with a status.
      if (content.HasProperty("Status"))
      {
        // Parsing ignores case. An unknown name throws ArgumentException.
        this.Status = (ValidationStatus)(Enum.Parse(typeof(ValidationStatus), content.GetPropertyAsString("Status"), true));

        if (content.HasProperty("Messages"))
        {
          //load the validation message
          content.GetReferenceListProperty("Messages", this.Messages);
        }
      }
    }

    /// <summary>
    /// Can be overridden to provide customized storing of xml content that defines the state of this object.
    /// </summary>
    /// <param name="content">The serialization content.</param>
    protected internal override void OnSave(ISerializationInfo content)
    {
      base.OnSave(content);

      // Resolved is not written; a loaded object without a Status property keeps its default
      // status.
      if (this.Status != ValidationStatus.Resolved)
      {
        content.SetProperty("Status", this.Status.ToString());

        // Reads the field, not the property, so saving never creates an empty collection.
        if (this._messages != null && this._messages.Count > 0)
        {
          //save the validation messages
          content.SetListProperty("Messages", this.Messages);
        }
      }
    }

    /// <summary>
    /// Writes xml attributes that define the validation result of an object.
    /// </summary>
    /// <param name="writer">The writer.</param>
    /// <remarks>Must be called while the writer is on the containing object's element.</remarks>
    public void WriteXmlAttributes(XmlWriter writer)
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (writer == null)
      {
        throw new ArgumentNullException("writer");
      }

      // Nothing is written when the Resolved bit is set or the status is Missing. Readers then
      // keep their current values.
      if (((this.Status & ValidationStatus.Resolved) != ValidationStatus.Resolved) && this.Status != ValidationStatus.Missing)
      {
        //only store the results if the item isn't resolved or unknown yet
        writer.WriteAttributeString(ValidationStatusAttributeName, this.Status.ToString());

        if (_messages != null && _messages.Count > 0)
        {
          //store the messages
          List<string> flat = new List<string>();
          foreach (ValidationError message in _messages)
          {
            flat.Add(message.Message);
          }

          // Messages are joined with semicolons. A message that itself contains a semicolon splits
          // into several messages when read back.
          string flatMessage = string.Join(";", flat.ToArray());
          writer.WriteAttributeString(ValidationMessagesAttributeName, flatMessage);
        }
      }
    }

    /// <summary>
    /// Reads the xml attributes that define the validation status of the object.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <remarks>Must be called from the containing object's attributes being read.</remarks>
    /// <returns>True if the attribute has been read as a validation result attribute, otherwise False.</returns>
    public bool ReadXmlAttribute(XmlReader reader)
    {
      if (IsDisposed)
      {
        throw new ObjectDisposedException(this.GetType().FullName);
      }

      if (reader == null)
      {
        throw new ArgumentNullException("reader");
      }

      // A reader not on an attribute node also returns true.
      bool result = true;

      if (reader.NodeType == XmlNodeType.Attribute)
      {
        string name = reader.Name;
        switch (name)
        {
          case ValidationResult.ValidationStatusAttributeName:
            this.Status = (ValidationStatus)(Enum.Parse(typeof(ValidationStatus), reader.Value, true));
            break;
          case ValidationResult.ValidationMessagesAttributeName:
            // Empty pieces are dropped, so "a;;b" reads back as two messages.
            string[] messages = reader.Value.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            // Replaces, rather than adds to, the existing messages.
            this.Messages.Clear();
            foreach (string message in messages)
            {
              this.Messages.Add(new ValidationError(message));
            }
            break;
          default:
            result = false;
            break;
        }
      }

      return result;
    }
  }
}
