namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;

  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// Represents an exception where one or more formsViews are checked out by other users.
  /// </summary>
  [Serializable]
  public class ViewsCheckedOutByOtherUserException : FormsManagementException
  {
    /// <summary>
    /// Stays null until Views is first read. None of the constructors fill it, so callers add the
    /// views after construction.
    /// </summary>
    private Collection<ViewInfo> _views;
    /// <summary>
    /// Initializes a new instance of the ViewsCheckedOutByOtherUserException class.
    /// </summary>
    public ViewsCheckedOutByOtherUserException()
      : base(SR.GetString(SR.ErrorCheckedOutByOtherUser, Resources.ViewPlural))
    {
    }
    /// <summary>
    /// Initializes a new instance of the ViewsCheckedOutByOtherUserException class with a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public ViewsCheckedOutByOtherUserException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ViewsCheckedOutByOtherUserException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected ViewsCheckedOutByOtherUserException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      // The key must match the one written in GetObjectData, and GetValue throws
      // SerializationException if it is absent. Because the writer goes through the property, the
      // collection read back is never null.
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
      // must not clash with keys added by the base classes.
      info.AddValue("Views", Views);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets a List of Views that were checked out.
    /// </summary>
    public Collection<ViewInfo> Views
    {
      get
      {
        // Never returns null, so code that throws this exception can add views to the result
        // directly.
        if (_views == null)
        {
          _views = new Collection<ViewInfo>();
        }
        return _views;
      }
    }

    /// <summary>
    /// Represents a formsView that was Checked Out.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} ({Guid}), CheckedOutBy = {CheckedOutBy}")]
    public class ViewInfo
    {
      /// <summary>
      /// Initializes a new instance of the formsViewInfo class.
      /// </summary>
      /// <param name="guid">The guid of the formsView.</param>
      /// <param name="name">The name of the formsView.</param>
      /// <param name="checkedOutBy">The user that has the formsView checked out.</param>
      public ViewInfo(Guid guid, string name, string checkedOutBy)
      {
        // DebuggerDisplay names Name, Guid and CheckedOutBy as strings. Renaming any of them
        // breaks the debugger text without a compile error. This type differs from the other
        // ViewInfo classes, so instances cannot be shared between them.
        Guid = guid;
        Name = name;
        CheckedOutBy = checkedOutBy;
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

      /// <summary>
      /// Gets the Name of the user that has the formsView checked out.
      /// </summary>
      public string CheckedOutBy
      {
        get;
        private set;
      }
    }
  }
}
