namespace SourceCode.Forms.Management
{
  using System;
  using System.Runtime.Serialization;
  using System.Runtime.Serialization.Formatters;
  using System.Security.Permissions;
  using System.Diagnostics;

  /// <summary>
  /// Represents an exception where a formsView was not Checked Out.
  /// </summary>
  [Serializable]
  public class ViewNotCheckedOutException : FormsManagementException
  {
    /// <summary>
    /// Initializes a new instance of the ViewNotCheckedOutException using a view guid.
    /// </summary>
    /// <param name="viewGuid">The formsView guid.</param>
    public ViewNotCheckedOutException(Guid viewGuid)
      : base(SR.GetString(SR.ErrorViewNotCheckedOut, viewGuid))
    {
      // Only the guid is known here, so View.Name is null.
      View = new ViewInfo(viewGuid, null);
    }
    /// <summary>
    /// Initializes a new instance of the ViewNotCheckedOutException using a view name.
    /// </summary>
    /// <param name="viewName">The formsView name.</param>
    public ViewNotCheckedOutException(string viewName)
      : base(SR.GetString(SR.ErrorViewNotCheckedOut, viewName))
    {
      // Only the name is known here, so View.Guid is Guid.Empty. A null viewName is stored as it
      // is.
      View = new ViewInfo(Guid.Empty, viewName);
    }

    /// <summary>
    /// Initializes a new instance of the ViewNotCheckedOutException class.
    /// </summary>
    public ViewNotCheckedOutException()
    {
    }
    /// <summary>
    /// Initializes a new instance of the ViewNotCheckedOutException class with a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The inner exception.</param>
    public ViewNotCheckedOutException(string message, Exception inner)
      : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the ViewNotCheckedOutException class.
    /// </summary>
    /// <param name="info">The data for serializing or deserializing the object.</param>
    /// <param name="context">Describes the source and destination of the object.</param>
    protected ViewNotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // View is null for instances built with the parameterless or message/inner constructors.
      // GetValue then returns null, and readers must allow for it.
      View = (ViewInfo)info.GetValue("View", typeof(ViewInfo));
    }

    /// <summary>
    /// Gets the View that was not Checked Out.
    /// </summary>
    public ViewInfo View
    {
      get;
      private set;
    }

    /// <summary>
    /// Populates a SerializationInfo object with the data needed to serialize the target object.
    /// </summary>
    /// <param name="info">The object to populate with data.</param>
    /// <param name="context">The destination for this serialization.</param>
    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Written even when null, so the constructor above always finds the key.
      info.AddValue("View", View);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Represents a formsView that was not checked out.
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class ViewInfo
    {
      /// <summary>
      /// Initializes a new instance of the formsViewInfo class.
      /// </summary>
      /// <param name="guid">The guid of the formsView.</param>
      /// <param name="name">The name of the formsView.</param>
      public ViewInfo(Guid guid, string name)
      {
        // DebuggerDisplay refers to Name and Guid by string. Renaming either property breaks the
        // debugger text without a compile error.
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
