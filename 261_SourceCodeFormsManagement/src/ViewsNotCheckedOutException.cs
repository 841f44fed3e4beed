/*
 * Reports, as an exception, the views that are not checked out, as guid and name pairs added to
 * Views after construction. The list survives runtime serialization under the key "Views":
 * GetObjectData writes it and the protected constructor restores it.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  /// <summary>
  /// One or more views are not checked out.
  /// </summary>
  [Serializable]
  public class ViewsNotCheckedOutException : FormsManagementException
  {
    private Collection<ViewInfo> _views;

    public ViewsNotCheckedOutException()
      : base(SR.GetString(SR.ErrorViewsNotCheckedOut))
    {
    }

    protected ViewsNotCheckedOutException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // info.GetValue throws a SerializationException when the stored data has no "Views" entry.
      _views = (Collection<ViewInfo>)info.GetValue("Views", typeof(Collection<ViewInfo>));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Going through the getter stores an empty collection, not null, when no view was ever
      // added.
      info.AddValue("Views", Views);
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Gets the views that are not checked out.
    /// </summary>
    public Collection<ViewInfo> Views
    {
      get
      {
        if (_views == null)
        {
          _views = new Collection<ViewInfo>();
        }
        return _views;
      }
    }

    [Serializable]
    [DebuggerDisplay("{Name} ({Guid})")]
    public class ViewInfo
    {
      public ViewInfo(Guid guid, string name)
      {
        Guid = guid;
        Name = name;
      }

      public Guid Guid { get; private set; }

      public string Name { get; private set; }
    }
  }
}
