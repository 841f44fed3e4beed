/*
 * Reports, as an exception, the views that are not checked in, copied from the constructor's array
 * into a collection created with the exception.
 */
namespace SourceCode.Forms.Management
{
  using System;
  using System.Collections.ObjectModel;
  using System.Diagnostics;

  /// <summary>
  /// One or more views are not checked in.
  /// </summary>
  [Serializable]
  public class ViewsNotCheckedInException : FormsManagementException
  {
    private readonly Collection<ViewInfo> _views = new Collection<ViewInfo>();

    public ViewsNotCheckedInException(ViewInfo[] views)
      : base(SR.GetString(SR.ErrorViewsNotCheckedIn))
    {
      // Keeps array order; a null array throws NullReferenceException.
      foreach (ViewInfo item in views)
      {
        _views.Add(item);
      }
    }

    public Collection<ViewInfo> Views
    {
      // Returns the live collection, so a caller that changes it changes the exception's list.
      get { return _views; }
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
