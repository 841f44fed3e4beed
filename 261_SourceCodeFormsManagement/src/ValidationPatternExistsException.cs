namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;

  /// <summary>
  /// Represents an exception where a ValidationPattern already exists on the server.
  /// </summary>
  [Serializable]
  public class ValidationPatternExistsException : FormsManagementException
  {
    /// <summary>
    /// Initializes a new instance of the ValidationPatternExistsException class.
    /// </summary>
    /// <param name="name">The ValidationPattern name.</param>
    public ValidationPatternExistsException(string name)
      : base(SR.GetString(SR.ErrorValidationPatternExists, name))
    {
      // The same name is also formatted into the message, so the message and the property name the
      // same pattern.
      Name = name;
    }

    /// <summary>
    /// Gets the name of the ValidationPattern.
    /// </summary>
    public string Name
    {
      get;
      private set;
    }

    /// <summary>
    /// Initializes a new instance of the ValidationPatternExistsException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected ValidationPatternExistsException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The key must match the one written in GetObjectData. A null Name round-trips as null.
      Name = (string)info.GetValue("Name", typeof(string));
    }

    /// <summary>
    /// Populates a SerializationInfo object with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The object to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The key must not repeat a key added by the base classes, because AddValue throws on
      // duplicate names.
      info.AddValue("Name", Name);
      base.GetObjectData(info, context);
    }
  }
}
