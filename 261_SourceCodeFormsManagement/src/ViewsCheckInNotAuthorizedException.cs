namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;

  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// Exception specifying that the check in operation is not authorized.
  /// </summary>
  [Serializable]
  public class ViewsCheckInNotAuthorizedException : FormsManagementException
  {
    /// <summary>
    /// Stays null until Views is first read. The constructors never fill it, so views are added
    /// after construction.
    /// </summary>
    private Collection<ViewInfo> _views;
    /// <summary>
    /// Initializes a new instance of the ViewsCheckInNotAuthorizedException class.
    /// </summary>
    public ViewsCheckInNotAuthorizedException()
      : base(SR.GetString(SR.ErrorViewsCheckInNotAuthorized, Resources.ViewPlural))
    {
    }
    /// <summary>
    /// Initializes a new instance of the ViewsCheckInNotAuthorizedException class with a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public ViewsCheckInNotAuthorizedException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ViewsCheckInNotAuthorizedException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected ViewsCheckInNotAuthorizedException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // The key must match the one written in GetObjectData, and GetValue throws
      // SerializationException if it is absent. Data written by this class always holds a
      // collection, possibly empty.
      _views = (Collection<ViewInfo>)info.GetValue("Views", typeof(Collection<ViewInfo>));
    }

    /// <summary>
    /// Populates a SerializationInfo object with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The object to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Reads through the property so that a null field is written as an empty collection. The key
      // must not repeat one added by the base classes.
      info.AddValue("Views", Views);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the collection of views on which the operation failed.
    /// </summary>
    /// <value>The default value is an empty collection.</value>
    public Collection<ViewInfo> Views
    {
      get
      {
        // Creating the collection here gives the empty default promised in the property's
        // documentation.
        if (_views == null)
        {
          _views = new Collection<ViewInfo>();
        }

        return _views;
      }
    }

    /// <summary>
    /// Represents a formsView whose check in was not authorized.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class ViewInfo
    {
      /// <summary>
      /// Initializes a new instance of the ViewInfo class.
      /// </summary>
      /// <param name="guid">The guid of the formsView.</param>
      /// <param name="name">The name of the formsView.</param>
      public ViewInfo(Guid guid, string name)
      {
        // This ViewInfo is separate from the same-named classes in the other view exceptions.
        // DebuggerDisplay refers to Name and Guid by string, so renaming either property breaks
        // the debugger text.
        Guid = guid;
        Name = name;
      }

      /// <summary>
      /// Gets the Guid of the formsView.
      /// </summary>
      public Guid Guid
      {
        get;
        private set;
      }

      /// <summary>
      /// Gets the name of the formsView.
      /// </summary>
      public string Name
      {
        get;
        private set;
      }
    }
  }
}
